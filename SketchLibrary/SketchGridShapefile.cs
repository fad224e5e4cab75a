/*
 * Rebuilds one grid-cell polygon from an index-mode shapefile and returns it as a
 * SketchGridFeature with its attribute row; outside index mode, the feature already in Features is
 * returned. Each part becomes a linear ring with M and Z copied by vertex position. Rings are
 * sorted into shells and holes by winding, and holes are attached to their tightest containing
 * shell. The shells then form a Polygon or MultiPolygon. The returned feature's Grid property is
 * not set here.
 */
using System.Data;
using System.Collections.Generic;

using NetTopologySuite.Algorithm;
using DotSpatial.Data;

using GeoAPI.Geometries;
using DotSpatial.NTSExtension;
using GridLibrary;

namespace SketchLibrary
{
    /// <summary>
    /// グリッド用の独自シェープファイル
    /// </summary>
    public class SketchGridShapefile : PolygonShapefile
    {
        public SketchGridShapefile()
            : base()
        {
        }

        /// <summary>
        /// グリッド用の独自シェープファイル
        /// </summary>
        /// <param name="fileName">グリッドのシェープファイル名</param>
        public SketchGridShapefile(string fileName)
            : base(fileName)
        {
        }
        
        public override IFeature GetFeature(int index)
        {
            if (!IndexMode) return Features[index];
            // The default factory is assigned only if none was set before.
            if (FeatureGeometryFactory == null) FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;

            ShapeRange shp = ShapeIndices[index];
            List<ILinearRing> shells = new List<ILinearRing>();
            List<ILinearRing> holes = new List<ILinearRing>();
            foreach (PartRange part in shp.Parts)
            {
                List<Coordinate> points = new List<Coordinate>();
                // i starts at the part's offset in the file-wide arrays and advances per vertex; a
                // part starting at 12 with 5 vertices uses M and Z indices 12 to 16.
                int i = part.StartIndex;
                foreach (Vertex vrt in part)
                {
                    Coordinate c = new Coordinate(vrt.X, vrt.Y);
                    if (M != null && M.Length != 0)
                    {
                        c.M = M[i];
                    }
                    if (Z != null && Z.Length != 0)
                    {
                        c.Z = Z[i];
                    }
                    i++;
                    points.Add(c);
                }
                ILinearRing ring = FeatureGeometryFactory.CreateLinearRing(points.ToArray());
                // With one part, the ring is a shell even if counter-clockwise; with more parts,
                // counter-clockwise means hole.
                if (shp.Parts.Count == 1)
                {
                    shells.Add(ring);
                }
                else
                {
                    if (CGAlgorithms.IsCCW(ring.Coordinates))
                    {
                        holes.Add(ring);
                    }
                    else
                    {
                        shells.Add(ring);
                    }
                }
            }

            // Shells
            List<ILinearRing>[] holesBelongingToShell = new List<ILinearRing>[shells.Count];
            for (int i = 0; i < shells.Count; i++)
            {
                holesBelongingToShell[i] = new List<ILinearRing>();
            }
            foreach (ILinearRing h in holes)
            {
                ILinearRing hole = h;
                Envelope minShell = null;
                Envelope holeEnv = hole.EnvelopeInternal;
                Coordinate holePt = hole.Coordinates[0];
                int found = -1;
                for (int i = 0; i < shells.Count; i++)
                {
                    ILinearRing testShell = shells[i];
                    Envelope tryEnv = testShell.EnvelopeInternal;
                    // Containment is tested by envelope first, then by the hole's first point
                    // lying inside the shell or matching one of its coordinates.
                    if (tryEnv.Contains(holeEnv) &&
                        (CGAlgorithms.IsPointInRing(holePt, testShell.Coordinates) ||
                        FeatureSet.PointInList(holePt, testShell.Coordinates)))
                    {
                        // check if this new containing envelope is smaller than the current minimum 
                        // if so, assign it as the polygon shell
                        if (minShell == null || minShell.Contains(tryEnv))
                        {
                            // Replacing only when the stored envelope contains the new one keeps
                            // the innermost of nested shells as the owner.
                            minShell = tryEnv;
                            found = i;
                        }
                    }
                }
                // Holes with no containing shell are attached to no polygon.
                if (found > -1) holesBelongingToShell[found].Add(h);
            }
            // finally, compose each shell/holeset into a polygon
            IPolygon[] polygons = new IPolygon[shells.Count];
            for (int i = 0; i < shells.Count; i++)
            {
                polygons[i] = FeatureGeometryFactory.CreatePolygon(shells[i], holesBelongingToShell[i].ToArray());
            }
            // A single shell gives a Polygon; any other count gives a MultiPolygon.
            IGeometry geometry = polygons.Length == 1 ? polygons[0] : FeatureGeometryFactory.CreateMultiPolygon(polygons);
            // DataRow comes from DataTable when attributes are loaded, otherwise from a single-row
            // page fetched for this index.
            return new SketchGridFeature(geometry)
            {
                ParentFeatureSet = this,
                ShapeIndex = shp,
                DataRow = AttributesPopulated ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
