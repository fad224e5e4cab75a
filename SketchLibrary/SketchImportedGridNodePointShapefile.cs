/*
 * Point shapefile that, in index mode, builds each feature on demand from the raw vertex, M and Z
 * arrays and returns it as a SketchImportedGridNodeFeature with its attribute row attached.
 */
using DotSpatial.Data;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;

namespace SketchLibrary
{
    public class SketchImportedGridNodePointShapefile : PointShapefile
    {
        public SketchImportedGridNodePointShapefile() : base()
        {
        }

        public SketchImportedGridNodePointShapefile(string fileName) : base(fileName)
        {
        }

        public override IFeature GetFeature(int index)
        {
            // Outside index mode the features are already loaded and are returned as stored.
            if (!IndexMode) return Features[index];
            ShapeRange shape = ShapeIndices[index];
            IPoint point;
            if (shape.ShapeType == ShapeType.NullShape)
            {
                point = Point.Empty;
            }
            else
            {
                // Vertex holds interleaved X,Y pairs, so for StartIndex 3 the point is read from
                // Vertex[6] and Vertex[7].
                Coordinate c = new Coordinate(Vertex[shape.StartIndex * 2], Vertex[shape.StartIndex * 2 + 1]);
                if (M != null && M.Length > 0)
                    c.M = M[shape.StartIndex];
                if (Z != null && Z.Length > 0)
                    c.Z = Z[shape.StartIndex];
                // The default factory is set once and reused by later calls.
                if (FeatureGeometryFactory == null)
                    FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
                point = FeatureGeometryFactory.CreatePoint(c);
            }
            // Uses the loaded table row when attributes are populated, otherwise pages in the
            // single row for this index.
            return new SketchImportedGridNodeFeature(point)
            {
                ParentFeatureSet = this,
                ShapeIndex = shape,
                DataRow = AttributesPopulated ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
