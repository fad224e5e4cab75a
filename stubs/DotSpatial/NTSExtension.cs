// Stand-in for DotSpatial.NTSExtension's EnumerableExt (DotSpatial is not served): only the member
// this project calls.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DotSpatial.NTSExtension
{
    public static class EnumerableExt
    {
        /// <summary>
        /// A Point a coordinate, on the same Coordinate objects.
        /// </summary>
        public static Point[] CastToPointArray(this IEnumerable<Coordinate> coordinates)
        {
            return coordinates.Select(c => new Point(c)).ToArray();
        }
    }
}
