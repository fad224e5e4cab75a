/*
 * Reads one line record from an index-mode shapefile into a SketchLineFeature with its attribute
 * row; outside index mode, the stored feature is returned. Each part becomes a LineString with M
 * and Z copied by vertex position, and the part count decides the geometry type.
 */
using System.Data;
using System.Collections.Generic;

using DotSpatial.Data;

using GeoAPI.Geometries;
using DotSpatial.NTSExtension;
using NetTopologySuite.Geometries;

namespace SketchLibrary
{
    /// <summary>
    /// 線図形のシェープファイル
    /// </summary>
    public class SketchLineShapefile : LineShapefile
    {
        public SketchLineShapefile()
            : base()
        {
        }

        /// <summary>
        /// 線図形のシェープファイル
        /// </summary>
        /// <param name="fileName">グリッドのシェープファイル名</param>
        public SketchLineShapefile(string fileName)
            : base(fileName)
        {
        }

        public override IFeature GetFeature(int index)
        {
            if (!IndexMode) return Features[index];
            ShapeRange shp = ShapeIndices[index];

            List<ILineString> lines = new List<ILineString>();
            foreach (PartRange part in shp.Parts)
            {
                // i is the file-wide vertex index used for M and Z, starting at the part's offset.
                int i = part.StartIndex;
                List<Coordinate> points = new List<Coordinate>();
                foreach (Vertex vrt in part)
                {
                    Coordinate c = new Coordinate(vrt.X, vrt.Y);
                    points.Add(c);
                    if (M != null && M.Length != 0)
                    {
                        c.M = M[i];
                    }
                    if (Z != null && Z.Length != 0)
                    {
                        c.Z = Z[i];
                    }
                    i++;
                }
                lines.Add(new LineString(points.ToArray()));
            }

            // The factory is assigned on first use only.
            if (FeatureGeometryFactory == null)
            {
                FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
            }
            IGeometry geometry;
            // Several parts give a MultiLineString, one part a LineString rebuilt through the
            // factory, and no parts an empty MultiLineString.
            if (shp.Parts.Count > 1)
            {
                geometry = FeatureGeometryFactory.CreateMultiLineString(lines.ToArray());
            }
            else if (shp.Parts.Count == 1)
            {
                geometry = FeatureGeometryFactory.CreateLineString(lines[0].Coordinates);
            }
            else
            {
                geometry = FeatureGeometryFactory.CreateMultiLineString(new ILineString[0]);
            }
            // DataRow is the loaded table row, or a one-row page read for this index when
            // attributes are not populated.
            return new SketchLineFeature(geometry)
            {
                ParentFeatureSet = this,
                ShapeIndex = shp,
                DataRow = AttributesPopulated ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
