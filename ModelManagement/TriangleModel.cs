/*
 * Narrows the triangle model with holes to one boundary: Points exposes the base's first boundary
 * list, and setting it replaces all boundaries with a one-item list.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;
using System.Linq;

namespace ModelManagement
{
    /// <summary>
    /// 空间无结构三角形网格生成类（单一边界）
    /// </summary>
    public class TriangleModel : TriangleModel_WithHole
    {
        /// <summary>
        /// 源数据边界点集
        /// </summary>
        public new List<Coordinate> Points
        {
            get { return base.Points?.FirstOrDefault(); }
            set { base.Points = new List<List<Coordinate>> { value }; }
        }

        public TriangleModel(string exeFile, string inputFileName, string outputFileName) : base(exeFile, inputFileName, outputFileName)
        {
        }
    }
}
