// Stand-in for DotSpatial.Data's IDataSet, IFeatureSet, FeatureSet, the feature list and
// AttributeTable (DotSpatial is not served): only the members this project calls. Shapefile
// reading and writing is handed on to NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using NetTopologySuite.Geometries;

namespace DotSpatial.Data
{
    public interface IDataSet
    {
        Extent Extent { get; }

        string Filename { get; set; }
    }

    public interface IFeatureSet : IDataSet
    {
        event EventHandler<FeatureEventArgs> FeatureRemoved;

        FeatureList Features { get; }

        DataTable DataTable { get; set; }

        AttributeTable Attributes { get; }

        bool AttributesPopulated { get; set; }

        bool IndexMode { get; set; }

        FeatureType FeatureType { get; }

        CoordinateType CoordinateType { get; }

        ProjectionInfo Projection { get; set; }

        List<ShapeRange> ShapeIndices { get; set; }

        double[] Vertex { get; }

        double[] M { get; }

        double[] Z { get; }

        GeometryFactory FeatureGeometryFactory { get; set; }

        IFeature GetFeature(int index);

        void UpdateExtent();

        void InvalidateVertices();

        void InitializeVertices();

        void SaveAs(string fileName, bool overwrite);
    }

    /// <summary>
    /// A coordinate system, kept as its ESRI well-known text (the .prj file's content).
    /// </summary>
    public class ProjectionInfo
    {
        public string EsriString { get; set; }
    }

    /// <summary>
    /// Features with an attribute table: each feature owns one row, in the same order.
    /// </summary>
    public partial class FeatureSet : IFeatureSet
    {
        #region Fields

        private DataTable dataTable = new DataTable();
        private List<ShapeRange> shapeIndices;
        private double[] vertex;
        private Extent extent;

        #endregion

        #region Constructors

        public FeatureSet()
        {
            Features = new FeatureList(this);
            Attributes = new AttributeTable(this);
            M = new double[0];
            Z = new double[0];
        }

        public FeatureSet(FeatureType featureType)
            : this()
        {
            FeatureType = featureType;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after a feature left Features and before its row is deleted.
        /// </summary>
        public event EventHandler<FeatureEventArgs> FeatureRemoved;

        #endregion

        #region Properties

        public FeatureList Features { get; private set; }

        public DataTable DataTable
        {
            get { return dataTable; }
            set { dataTable = value; }
        }

        public AttributeTable Attributes { get; private set; }

        public bool AttributesPopulated { get; set; }

        public bool IndexMode { get; set; }

        public FeatureType FeatureType { get; protected set; }

        public CoordinateType CoordinateType { get; protected set; }

        public ProjectionInfo Projection { get; set; }

        public string Filename { get; set; }

        public GeometryFactory FeatureGeometryFactory { get; set; }

        /// <summary>
        /// The features' bounds; null while there are none.
        /// </summary>
        public Extent Extent
        {
            get
            {
                if (extent == null)
                {
                    UpdateExtent();
                }
                return extent;
            }
        }

        /// <summary>
        /// One range a feature; built from the features when unset.
        /// </summary>
        public List<ShapeRange> ShapeIndices
        {
            get
            {
                if (shapeIndices == null)
                {
                    InitializeVertices();
                }
                return shapeIndices;
            }
            set
            {
                shapeIndices = value;
            }
        }

        /// <summary>
        /// Every vertex of every feature, x and y interleaved.
        /// </summary>
        public double[] Vertex
        {
            get
            {
                if (vertex == null)
                {
                    InitializeVertices();
                }
                return vertex;
            }
        }

        /// <summary>
        /// M values a vertex; empty unless the file read carries them.
        /// </summary>
        public double[] M { get; private set; }

        /// <summary>
        /// Z values a vertex; empty unless the file read carries them.
        /// </summary>
        public double[] Z { get; private set; }

        #endregion

        #region Methods

        public void UpdateExtent()
        {
            Envelope envelope = new Envelope();
            foreach (IFeature feature in Features)
            {
                if (feature.Geometry != null)
                {
                    envelope.ExpandToInclude(feature.Geometry.EnvelopeInternal);
                }
            }
            extent = envelope.ToExtent();
        }

        public void InvalidateVertices()
        {
            vertex = null;
            shapeIndices = null;
            extent = null;
        }

        /// <summary>
        /// Builds Vertex and ShapeIndices from the features' geometries.
        /// </summary>
        public void InitializeVertices()
        {
            BuildVertices(Features.Select(f => f.Geometry).ToList());
            M = new double[0];
            Z = new double[0];
        }

        private void BuildVertices(List<IGeometry> geometries)
        {
            List<Coordinate> all = new List<Coordinate>();
            List<List<int>> partSizes = new List<List<int>>();
            foreach (IGeometry geometry in geometries)
            {
                List<int> sizes = new List<int>();
                foreach (Coordinate[] part in Parts(geometry))
                {
                    sizes.Add(part.Length);
                    all.AddRange(part);
                }
                partSizes.Add(sizes);
            }

            vertex = new double[all.Count * 2];
            for (int i = 0; i < all.Count; i++)
            {
                vertex[i * 2] = all[i].X;
                vertex[i * 2 + 1] = all[i].Y;
            }

            shapeIndices = new List<ShapeRange>();
            int start = 0;
            foreach (List<int> sizes in partSizes)
            {
                ShapeRange range = new ShapeRange(sizes.Count == 0 ? ShapeType.NullShape : ShapeTypeOf(FeatureType), start);
                foreach (int size in sizes)
                {
                    range.Parts.Add(new PartRange(vertex, start, size));
                    start += size;
                }
                shapeIndices.Add(range);
            }
        }

        /// <summary>
        /// The parts of a geometry: one a line or point group; a polygon's shell, then its holes.
        /// </summary>
        private static IEnumerable<Coordinate[]> Parts(IGeometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
            {
                yield break;
            }
            if (geometry is MultiPoint || geometry is Point)
            {
                yield return geometry.Coordinates;
                yield break;
            }
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                IGeometry g = geometry.GetGeometryN(i);
                if (g is Polygon polygon)
                {
                    yield return polygon.ExteriorRing.Coordinates;
                    foreach (LineString hole in polygon.InteriorRings)
                    {
                        yield return hole.Coordinates;
                    }
                }
                else
                {
                    yield return g.Coordinates;
                }
            }
        }

        internal static ShapeType ShapeTypeOf(FeatureType featureType)
        {
            switch (featureType)
            {
                case FeatureType.Point:
                    return ShapeType.Point;
                case FeatureType.MultiPoint:
                    return ShapeType.MultiPoint;
                case FeatureType.Line:
                    return ShapeType.PolyLine;
                case FeatureType.Polygon:
                    return ShapeType.Polygon;
                default:
                    return ShapeType.NullShape;
            }
        }

        /// <summary>
        /// The feature at index: the stored one, or in index mode one built from Vertex and
        /// ShapeIndices on CoordinateZ coordinates (Z from the file when it has them).
        /// </summary>
        public virtual IFeature GetFeature(int index)
        {
            if (!IndexMode)
            {
                return Features[index];
            }
            GeometryFactory factory = FeatureGeometryFactory ?? GeometryFactory.Default;
            ShapeRange shape = ShapeIndices[index];
            List<Coordinate[]> parts = shape.Parts.Select(part => part.Select((v, i) => (Coordinate)new CoordinateZ(v.X, v.Y, Z.Length > 0 ? Z[part.StartIndex + i] : Coordinate.NullOrdinate)).ToArray()).ToList();
            IGeometry geometry;
            if (shape.ShapeType == ShapeType.NullShape)
            {
                geometry = FeatureType == FeatureType.Point ? (IGeometry)Point.Empty : GeometryCollection.Empty;
            }
            else if (FeatureType == FeatureType.Point)
            {
                geometry = factory.CreatePoint(parts[0][0]);
            }
            else if (FeatureType == FeatureType.MultiPoint)
            {
                geometry = factory.CreateMultiPoint(parts.SelectMany(p => p).Select(c => factory.CreatePoint(c)).ToArray());
            }
            else if (FeatureType == FeatureType.Line)
            {
                LineString[] lines = parts.Select(p => factory.CreateLineString(p)).ToArray();
                geometry = lines.Length == 1 ? (IGeometry)lines[0] : factory.CreateMultiLineString(lines);
            }
            else
            {
                geometry = BuildPolygon(factory, parts.Select(p => factory.CreateLinearRing(p)).ToList());
            }
            return new Feature(geometry)
            {
                ParentFeatureSet = this,
                ShapeIndex = shape,
                DataRow = DataTable.Rows[index]
            };
        }

        /// <summary>
        /// One ring is a shell; of several, counter-clockwise rings are holes of the smallest
        /// shell around them.
        /// </summary>
        private static IGeometry BuildPolygon(GeometryFactory factory, List<LinearRing> rings)
        {
            List<LinearRing> shells = rings.Where(r => rings.Count == 1 || !r.IsCCW).ToList();
            List<LinearRing>[] holes = shells.Select(s => new List<LinearRing>()).ToArray();
            foreach (LinearRing hole in rings.Except(shells))
            {
                int found = -1;
                for (int i = 0; i < shells.Count; i++)
                {
                    if (shells[i].EnvelopeInternal.Contains(hole.EnvelopeInternal) &&
                        (found < 0 || shells[found].EnvelopeInternal.Contains(shells[i].EnvelopeInternal)))
                    {
                        found = i;
                    }
                }
                if (found > -1)
                {
                    holes[found].Add(hole);
                }
            }
            Polygon[] polygons = shells.Select((s, i) => factory.CreatePolygon(s, holes[i].ToArray())).ToArray();
            return polygons.Length == 1 ? (IGeometry)polygons[0] : factory.CreateMultiPolygon(polygons);
        }

        /// <summary>
        /// True when a coordinate of the list has the point's X and Y.
        /// </summary>
        public static bool PointInList(Coordinate point, IEnumerable<Coordinate> list)
        {
            return list.Any(c => c.Equals2D(point));
        }

        internal void OnFeatureRemoved(IFeature feature)
        {
            FeatureRemoved?.Invoke(this, new FeatureEventArgs(feature));
        }

        #endregion
    }

    /// <summary>
    /// The features of a set. Adding gives the feature a new row of the set's table; removing
    /// saves the row values, raises FeatureRemoved while the row can still be read, then deletes it.
    /// </summary>
    public class FeatureList : Collection<IFeature>
    {
        private readonly FeatureSet owner;

        public FeatureList(FeatureSet owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adds features read from a file, which already own their rows.
        /// </summary>
        internal void AddLoaded(IFeature feature)
        {
            Items.Add(feature);
        }

        protected override void InsertItem(int index, IFeature item)
        {
            base.InsertItem(index, item);
            item.ParentFeatureSet = owner;
            if (item.DataRow == null || item.DataRow.Table != owner.DataTable || item.DataRow.RowState == DataRowState.Detached)
            {
                DataRow row = owner.DataTable.NewRow();
                owner.DataTable.Rows.InsertAt(row, index);
                item.DataRow = row;
            }
            owner.InvalidateVertices();
        }

        protected override void RemoveItem(int index)
        {
            IFeature item = this[index];
            bool hasRow = item.DataRow != null && item.DataRow.Table == owner.DataTable && item.DataRow.RowState != DataRowState.Detached;
            if (hasRow)
            {
                item.DataRowItemArrayBeforeRemoved = item.DataRow.ItemArray;
            }
            base.RemoveItem(index);
            owner.InvalidateVertices();
            owner.OnFeatureRemoved(item);
            if (hasRow)
            {
                owner.DataTable.Rows.Remove(item.DataRow);
            }
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }

    /// <summary>
    /// The attribute table of a feature set.
    /// </summary>
    public class AttributeTable
    {
        private readonly FeatureSet owner;

        public AttributeTable(FeatureSet owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The same DataTable as the set's DataTable.
        /// </summary>
        public DataTable Table
        {
            get { return owner.DataTable; }
        }

        /// <summary>
        /// A table holding copies of count rows from start.
        /// </summary>
        public DataTable SupplyPageOfData(int lowerPageBoundary, int rowsPerPage)
        {
            DataTable page = owner.DataTable.Clone();
            for (int i = lowerPageBoundary; i < Math.Min(lowerPageBoundary + rowsPerPage, owner.DataTable.Rows.Count); i++)
            {
                page.ImportRow(owner.DataTable.Rows[i]);
            }
            return page;
        }
    }
}
