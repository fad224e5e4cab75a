// Stand-in for GeoAPI 1.x and NetTopologySuite 1.x, which are not served: GeoAPI's interface names
// are aliases of NetTopologySuite 2's geometry classes, and NTS 1's CGAlgorithms forwards to NTS 2.
global using IGeometry = NetTopologySuite.Geometries.Geometry;
global using IPoint = NetTopologySuite.Geometries.Point;
global using ILineString = NetTopologySuite.Geometries.LineString;
global using ILinearRing = NetTopologySuite.Geometries.LinearRing;
global using IPolygon = NetTopologySuite.Geometries.Polygon;
global using IMultiPolygon = NetTopologySuite.Geometries.MultiPolygon;
global using Coordinate = NetTopologySuite.Geometries.Coordinate;
global using Envelope = NetTopologySuite.Geometries.Envelope;

namespace GeoAPI.Geometries
{
}

namespace NetTopologySuite.Algorithm
{
    /// <summary>
    /// NTS 1's CGAlgorithms, forwarding to NTS 2's Orientation and PointLocation.
    /// </summary>
    internal static class CGAlgorithms
    {
        public static bool IsCCW(Coordinate[] ring)
        {
            return Orientation.IsCCW(ring);
        }

        public static bool IsPointInRing(Coordinate p, Coordinate[] ring)
        {
            return PointLocation.IsInRing(p, ring);
        }
    }
}
