/*
 * Writes the merge program's input text: the cell count on one line, then one line of corners per
 * cell. PointsText formats any corner list the same way, so MergeGridModel_Structureless reuses it
 * for both quadrilateral and triangle lines.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ModelManagement.Templates
{
    /// <summary>
    /// 网格拼接程序的输入文件：第一行网格数，之后每行一个网格的四个角点 "x1 y1 x2 y2 x3 y3 x4 y4"
    /// </summary>
    public class MergeGrid
    {
        public List<List<Coordinate>> RectanglePoints { get; set; }

        public MergeGrid(List<List<Coordinate>> rectanglePoints)
        {
            RectanglePoints = rectanglePoints;
        }

        public string TransformText()
        {
            var text = new StringBuilder();
            text.AppendLine(RectanglePoints.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var rectangle in RectanglePoints)
            {
                text.AppendLine(PointsText(rectangle));
            }
            return text.ToString();
        }

        /// <summary>
        /// 一个网格的角点，写成一行 "x1 y1 x2 y2 ..."
        /// </summary>
        public static string PointsText(IEnumerable<Coordinate> points)
        {
            // Any number of corners is written in the given order; example: corners (0,0) and
            // (1.5,2) give "0 0 1.5 2".
            return string.Join(" ", points.Select(point => point.X.ToString("R", CultureInfo.InvariantCulture) + " " + point.Y.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
