// Stand-in for DotSpatial.Data's Shape, ShapeRange, PartRange, Vertex and the feature, shape and
// coordinate type enums (DotSpatial is not served): only the members this project calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DotSpatial.Data
{
    public enum FeatureType
    {
        Unspecified,
        Point,
        Line,
        Polygon,
        MultiPoint
    }

    public enum CoordinateType
    {
        Regular,
        M,
        Z
    }

    /// <summary>
    /// Shapefile shape types.
    /// </summary>
    public enum ShapeType
    {
        NullShape = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        MultiPoint = 8
    }

    /// <summary>
    /// Parts of coordinates that make one geometry: several parts make a multi-geometry; polygon
    /// parts after the first are holes.
    /// </summary>
    public class Shape
    {
        private readonly List<Coordinate[]> parts = new List<Coordinate[]>();

        public Shape(FeatureType featureType)
        {
            FeatureType = featureType;
        }

        public FeatureType FeatureType { get; private set; }

        /// <summary>
        /// Adds a part on the given Coordinate objects.
        /// </summary>
        public void AddPart(IEnumerable<Coordinate> coordinates, CoordinateType coordType)
        {
            parts.Add(coordinates.ToArray());
        }

        /// <summary>
        /// Builds the geometry on the parts' own coordinates; an open polygon ring is closed on its
        /// first coordinate.
        /// </summary>
        public IGeometry ToGeometry()
        {
            GeometryFactory factory = GeometryFactory.Default;
            switch (FeatureType)
            {
                case FeatureType.Point:
                case FeatureType.MultiPoint:
                    Point[] points = parts.SelectMany(p => p).Select(c => factory.CreatePoint(c)).ToArray();
                    if (FeatureType == FeatureType.Point && points.Length == 1)
                    {
                        return points[0];
                    }
                    return factory.CreateMultiPoint(points);
                case FeatureType.Line:
                    LineString[] lines = parts.Select(p => factory.CreateLineString(p)).ToArray();
                    return lines.Length == 1 ? (IGeometry)lines[0] : factory.CreateMultiLineString(lines);
                case FeatureType.Polygon:
                    LinearRing[] rings = parts.Select(p => factory.CreateLinearRing(Close(p))).ToArray();
                    if (rings.Length == 0)
                    {
                        return factory.CreatePolygon();
                    }
                    return factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
                default:
                    return GeometryCollection.Empty;
            }
        }

        private static Coordinate[] Close(Coordinate[] ring)
        {
            if (ring.Length == 0 || ring[0].Equals2D(ring[ring.Length - 1]))
            {
                return ring;
            }
            return ring.Concat(new[] { ring[0] }).ToArray();
        }
    }

    /// <summary>
    /// Where one shape's vertices sit in its feature set's Vertex array.
    /// </summary>
    public class ShapeRange
    {
        public ShapeRange(ShapeType shapeType, int startIndex)
        {
            ShapeType = shapeType;
            StartIndex = startIndex;
            Parts = new List<PartRange>();
        }

        public ShapeType ShapeType { get; set; }

        /// <summary>
        /// Index of the shape's first vertex.
        /// </summary>
        public int StartIndex { get; set; }

        public List<PartRange> Parts { get; private set; }
    }

    /// <summary>
    /// One part of a shape: a run of vertices in the interleaved x,y array.
    /// </summary>
    public class PartRange : IEnumerable<Vertex>
    {
        private readonly double[] vertices;

        public PartRange(double[] vertices, int startIndex, int numVertices)
        {
            this.vertices = vertices;
            StartIndex = startIndex;
            NumVertices = numVertices;
        }

        /// <summary>
        /// Index of the part's first vertex in the whole array.
        /// </summary>
        public int StartIndex { get; private set; }

        public int NumVertices { get; private set; }

        public IEnumerator<Vertex> GetEnumerator()
        {
            for (int i = StartIndex; i < StartIndex + NumVertices; i++)
            {
                yield return new Vertex(vertices[i * 2], vertices[i * 2 + 1]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public struct Vertex
    {
        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X;

        public double Y;
    }
}
