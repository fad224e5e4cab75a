/*
 * Reads one point record from an index-mode shapefile and returns it as a SketchGridNodeFeature
 * with its attribute row attached. Outside index mode, the stored feature in Features is returned.
 */
using System.Data;

using DotSpatial.Data;

using GeoAPI.Geometries;
using DotSpatial.NTSExtension;

namespace SketchLibrary
{
    /// <summary>
    /// ポイント図形のシェープファイル
    /// </summary>
    public class SketchGridNodePointShapefile : PointShapefile
    {
        public SketchGridNodePointShapefile()
            : base()
        {
        }

        /// <summary>
        /// ポイント図形のシェープファイル
        /// </summary>
        /// <param name="fileName">グリッドのシェープファイル名</param>
        public SketchGridNodePointShapefile(string fileName)
            : base(fileName)
        {
        }

        public override IFeature GetFeature(int index)
        {
            if (!IndexMode) return Features[index];
            ShapeRange shp = ShapeIndices[index];

            IPoint geometry;
            if (shp.ShapeType == ShapeType.NullShape)
            {
                // A null-shape record becomes an empty point and no coordinates are read.
                geometry = NetTopologySuite.Geometries.Point.Empty;
            }
            else
            {
                // Vertex holds interleaved X,Y pairs, so a record starting at point 5 reads
                // Vertex[10] and Vertex[11], while M and Z use index 5 directly.
                Coordinate c = new Coordinate(Vertex[shp.StartIndex * 2], Vertex[shp.StartIndex * 2 + 1]);
                if (M != null && M.Length != 0)
                {
                    c.M = M[shp.StartIndex];
                }
                if (Z != null && Z.Length != 0)
                {
                    c.Z = Z[shp.StartIndex];
                }
                // The geometry factory is created only when first needed.
                if (FeatureGeometryFactory == null) FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
                geometry = FeatureGeometryFactory.CreatePoint(c);
            }
            return new SketchGridNodeFeature(geometry)
            {
                ParentFeatureSet = this,
                ShapeIndex = shp,
                DataRow = AttributesPopulated ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
