/*
 * Reads one polygon record from an index-mode shapefile and returns it as a SketchAreaFeature with
 * the record's attribute row attached. When the file is not in index mode, the feature already
 * held in Features is returned instead. Each part becomes a linear ring carrying M and Z values.
 * Rings are split into shells and holes by winding, each hole goes to the smallest shell that
 * contains it, and the shells become one Polygon or a MultiPolygon.
 */
using System.Data;
using System.Collections.Generic;

using NetTopologySuite.Algorithm;
using DotSpatial.Data;

using GeoAPI.Geometries;
using DotSpatial.NTSExtension;

namespace SketchLibrary
{
    /// <summary>
    /// ポリゴン図形のシェープファイル
    /// </summary>
    public class SketchAreaShapefile : PolygonShapefile
    {
        public SketchAreaShapefile()
            : base()
        {
        }

        /// <summary>
        /// ポリゴン図形のシェープファイル
        /// </summary>
        /// <param name="fileName">グリッドのシェープファイル名</param>
        public SketchAreaShapefile(string fileName)
            : base(fileName)
        {
        }

        public override IFeature GetFeature(int index)
        {
            if (!IndexMode) return Features[index];
            // The default factory is assigned on first read and reused for later records.
            if (FeatureGeometryFactory == null) FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;

            ShapeRange shp = ShapeIndices[index];
            List<ILinearRing> shells = new List<ILinearRing>();
            List<ILinearRing> holes = new List<ILinearRing>();
            foreach (PartRange part in shp.Parts)
            {
                List<Coordinate> points = new List<Coordinate>();
                // i is the vertex's position in the file-wide arrays, so M[i] and Z[i] line up
                // with it; M and Z are skipped when null or empty.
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
                // A single-part record is always a shell whatever its winding; with several parts,
                // counter-clockwise rings are holes and the rest are shells.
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
                    // A shell qualifies when its envelope contains the hole's envelope and the
                    // hole's first point is inside the ring or equal to one of its coordinates.
                    if (tryEnv.Contains(holeEnv) &&
                        (CGAlgorithms.IsPointInRing(holePt, testShell.Coordinates) ||
                        FeatureSet.PointInList(holePt, testShell.Coordinates)))
                    {
                        // check if this new containing envelope is smaller than the current minimum 
                        // if so, assign it as the polygon shell
                        if (minShell == null || minShell.Contains(tryEnv))
                        {
                            // Example: shell A spans 0..10, shell B spans 2..8 and a hole spans
                            // 3..4. A is found first; A's envelope contains B's, so B replaces it
                            // as owner.
                            minShell = tryEnv;
                            found = i;
                        }
                    }
                }
                // A hole that no shell contains is added to no polygon.
                if (found > -1) holesBelongingToShell[found].Add(h);
            }
            // finally, compose each shell/holeset into a polygon
            IPolygon[] polygons = new IPolygon[shells.Count];
            for (int i = 0; i < shells.Count; i++)
            {
                polygons[i] = FeatureGeometryFactory.CreatePolygon(shells[i], holesBelongingToShell[i].ToArray());
            }
            // One shell gives a plain Polygon; zero or several give a MultiPolygon.
            IGeometry geometry = polygons.Length == 1 ? polygons[0] : FeatureGeometryFactory.CreateMultiPolygon(polygons);
            // The row comes from DataTable when attributes are populated; otherwise a one-row page
            // is read for this index.
            return new SketchAreaFeature(geometry)
            {
                ParentFeatureSet = this,
                ShapeIndex = shp,
                DataRow = AttributesPopulated ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
