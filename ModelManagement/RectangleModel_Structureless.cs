/*
 * Narrows the multi-boundary unstructured quadrilateral model to one boundary: Points reads the
 * base's first boundary list, and setting it replaces all boundaries with a one-item list.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;
using System.Linq;

namespace ModelManagement
{
    /// <summary>
    /// 空间无结构四边形网格生成类（单一边界），输入文件与带孔的模型相同
    /// </summary>
    public class RectangleModel_Structureless : RectangleModel_Structureless_WithHole
    {
        /// <summary>
        /// 源数据边界点集
        /// </summary>
        public new List<Coordinate> Points
        {
            // Null when the base holds no list or an empty list.
            get { return base.Points?.FirstOrDefault(); }
            set { base.Points = new List<List<Coordinate>> { value }; }
        }

        public RectangleModel_Structureless(string exeFile, string inputFileName, string outputFileName) : base(exeFile, inputFileName, outputFileName)
        {
        }
    }
}
