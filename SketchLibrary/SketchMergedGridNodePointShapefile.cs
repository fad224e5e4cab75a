/*
 * Point shapefile whose GetFeature returns SketchMergedGridNodeFeature objects, so nodes read from
 * disk in index mode come back as the sketch node type with their attribute row attached.
 */
using DotSpatial.Data;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System.Data;

namespace SketchLibrary
{
    public class SketchMergedGridNodePointShapefile : PointShapefile
    {
        public SketchMergedGridNodePointShapefile()
            : base()
        {

        }

        public SketchMergedGridNodePointShapefile(string fileName)
            : base(fileName)
        {

        }

        public override IFeature GetFeature(int index)
        {
            if (!IndexMode)
                return Features[index];
            ShapeRange shape = ShapeIndices[index];
            IPoint geom;
            if (shape.ShapeType == ShapeType.NullShape)
            {
                geom = NetTopologySuite.Geometries.Point.Empty;
            }
            else
            {
                // Vertex holds x and y interleaved, so a shape starting at vertex 3 reads
                // Vertex[6] and Vertex[7], while M and Z are indexed per vertex and read at 3.
                Coordinate c = new Coordinate(Vertex[shape.StartIndex * 2], Vertex[(shape.StartIndex * 2) + 1]);
                if (M != null && M.Length != 0)
                {
                    c.M = M[shape.StartIndex];
                }

                if (Z != null && Z.Length != 0)
                {
                    c.Z = Z[shape.StartIndex];
                }

                if (FeatureGeometryFactory == null) FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
                geom = FeatureGeometryFactory.CreatePoint(c);
            }
            // The row comes from the loaded table when attributes are populated; otherwise a
            // one-row page is fetched for this index.
            return new SketchMergedGridNodeFeature(geom)
            {
                ParentFeatureSet = this, ShapeIndex = shape, DataRow = AttributesPopulated == true ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
