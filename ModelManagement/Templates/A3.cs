/*
 * Holds the interpolation mode, a line count setting and the source points that the interpolation
 * program takes as input.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;

namespace ModelManagement.Templates
{
    /// <summary>
    /// 插值程序的输入数据（A3.txt，由 InterpolationModel 写成二进制）
    /// </summary>
    public class A3
    {
        public InterpolateType CalType { get; set; }

        public double ResultLineCounts { get; set; }

        public List<Coordinate> SourcePoints { get; set; }
    }
}
