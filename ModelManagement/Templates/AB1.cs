/*
 * Holds the four boundary point lists of a rectangular area, top, right, bottom and left, plus
 * four numeric parameters, as input for the rectangle grid program.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;

namespace ModelManagement.Templates
{
    /// <summary>
    /// 长方形网格程序的输入数据（AB1.txt，由 RectangleModel 写成二进制）
    /// </summary>
    public class AB1
    {
        public List<Coordinate> TopPoints { get; set; }

        public List<Coordinate> RightPoints { get; set; }

        public List<Coordinate> BottomPoints { get; set; }

        public List<Coordinate> LeftPoints { get; set; }

        public double C1 { get; set; }

        public double C2 { get; set; }

        public double C3 { get; set; }

        public double C4 { get; set; }
    }
}
