/*
 * Builds the elevation program's input text: the point count, then one "X Y" line per point, with
 * Z not written. Numbers use round-trip format and the invariant culture, so they read back
 * exactly with a dot separator on any locale.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ModelManagement.Templates
{
    /// <summary>
    /// 高程程序的输入文件：第一行点数，之后每行 "X Y"
    /// </summary>
    public class AllPoint
    {
        public List<Coordinate> Points { get; set; }

        public AllPoint(List<Coordinate> points)
        {
            Points = points;
        }

        public string TransformText()
        {
            var text = new StringBuilder();
            text.AppendLine(Points.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var point in Points)
            {
                text.AppendLine(point.X.ToString("R", CultureInfo.InvariantCulture) + " " + point.Y.ToString("R", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }
    }
}
