// Stand-in for DotSpatial.Data's IFeature and Feature (DotSpatial is not served): only the members
// this project calls. A feature keeps the Coordinate objects it is given, never copies.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DotSpatial.Data
{
    /// <summary>
    /// A geometry with its attribute row in the feature set that holds it.
    /// </summary>
    public interface IFeature
    {
        IGeometry Geometry { get; set; }

        DataRow DataRow { get; set; }

        IFeatureSet ParentFeatureSet { get; set; }

        ShapeRange ShapeIndex { get; set; }

        /// <summary>
        /// The row values saved when the feature left its set.
        /// </summary>
        object[] DataRowItemArrayBeforeRemoved { get; set; }

        /// <summary>
        /// Copies of each part's coordinates taken by SaveCoordinatesBeforeAddRemovePoint.
        /// </summary>
        List<List<Coordinate>> CoordinatesBeforeAddRemovePoint { get; }

        void SaveCoordinatesBeforeAddRemovePoint();

        void UpdateFromShape(Shape shape);
    }

    /// <summary>
    /// A feature on an NTS geometry.
    /// </summary>
    public class Feature : IFeature
    {
        #region Constructors

        public Feature()
        {
        }

        public Feature(IGeometry geometry)
        {
            Geometry = geometry;
        }

        /// <summary>
        /// A point on the given coordinate.
        /// </summary>
        public Feature(Coordinate coordinate)
            : this(GeometryFactory.Default.CreatePoint(coordinate))
        {
        }

        /// <summary>
        /// A polygon on the ring as given, a line string, a point or a multi-point, by type.
        /// </summary>
        public Feature(FeatureType featureType, IEnumerable<Coordinate> coordinates)
        {
            Shape shape = new Shape(featureType);
            shape.AddPart(coordinates, CoordinateType.Regular);
            Geometry = shape.ToGeometry();
        }

        public Feature(Shape shape)
        {
            Geometry = shape.ToGeometry();
        }

        #endregion

        #region Properties

        public IGeometry Geometry { get; set; }

        public DataRow DataRow { get; set; }

        public IFeatureSet ParentFeatureSet { get; set; }

        public ShapeRange ShapeIndex { get; set; }

        public object[] DataRowItemArrayBeforeRemoved { get; set; }

        public List<List<Coordinate>> CoordinatesBeforeAddRemovePoint { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps copies of each part's coordinates before a vertex is added or removed.
        /// </summary>
        public void SaveCoordinatesBeforeAddRemovePoint()
        {
            CoordinatesBeforeAddRemovePoint = new List<List<Coordinate>>();
            for (int i = 0; i < Geometry.NumGeometries; i++)
            {
                CoordinatesBeforeAddRemovePoint.Add(Geometry.GetGeometryN(i).Coordinates.Select(c => c.Copy()).ToList());
            }
        }

        /// <summary>
        /// Takes the shape's geometry.
        /// </summary>
        public void UpdateFromShape(Shape shape)
        {
            Geometry = shape.ToGeometry();
            ParentFeatureSet?.InvalidateVertices();
        }

        #endregion
    }

    /// <summary>
    /// Names the feature an event is about.
    /// </summary>
    public class FeatureEventArgs : EventArgs
    {
        public FeatureEventArgs(IFeature feature)
        {
            Feature = feature;
        }

        public IFeature Feature { get; private set; }
    }
}
