/*
 * Polygon shapefile that, in index mode, rebuilds each feature's geometry from the raw vertex
 * arrays and returns it as a SketchImportedGridFeature with its attribute row. Each part becomes a
 * linear ring, rings are sorted into shells and holes by winding order, and each hole is attached
 * to the innermost shell that contains it. One shell gives a Polygon and any other count gives a
 * MultiPolygon. The class also carries a serialized IsGridStructure flag.
 */
using DotSpatial.Data;
using DotSpatial.Serialization;
using GeoAPI.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using System.Collections.Generic;

namespace SketchLibrary
{
    public class SketchImportedGridShapefile : PolygonShapefile
    {
        /// <summary>
        /// Persisted under the name IsGridStructure when the feature set is serialized.
        /// </summary>
        [SerializeAttribute("IsGridStructure")]
        public bool IsGridStructure { get; set; }
        public SketchImportedGridShapefile() : base()
        {
        }

        public SketchImportedGridShapefile(string fileName) : base(fileName)
        {
        }
        public override IFeature GetFeature(int index)
        {
            // Outside index mode the features are already built and are returned as stored.
            if (!IndexMode) return Features[index];
            if (FeatureGeometryFactory == null)
                FeatureGeometryFactory = GeometryFactory.Default;
            ShapeRange shape = ShapeIndices[index];
            List<ILinearRing> shells = new List<ILinearRing>();
            List<ILinearRing> holes = new List<ILinearRing>();

            foreach (PartRange part in shape.Parts)
            {
                List<Coordinate> ptList = new List<Coordinate>();
                // vertId is the absolute vertex index across the whole file, so the shared M and Z
                // arrays line up with this part's vertices.
                int vertId = part.StartIndex;
                foreach (Vertex v in part)
                {
                    Coordinate c = new Coordinate(v.X, v.Y);
                    if (M != null && M.Length > 0)
                        c.M = M[vertId];
                    if (Z != null && Z.Length > 0)
                        c.Z = Z[vertId];
                    vertId++;
                    ptList.Add(c);
                }
                ILinearRing ring = FeatureGeometryFactory.CreateLinearRing(ptList.ToArray());
                // A single-part shape is always a shell, whatever its winding. With several parts,
                // counter-clockwise rings become holes and clockwise rings become shells, as in
                // the shapefile ring convention.
                if (shape.Parts.Count == 1)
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
            // Holds one hole list per shell, indexed in step with shells.
            List<ILinearRing>[] shellHoleList = new List<ILinearRing>[shells.Count];
            for (int i = 0; i < shells.Count; i++)
            {
                shellHoleList[i] = new List<ILinearRing>();
            }
            foreach (ILinearRing hole in holes)
            {
                ILinearRing testRing = hole;
                Envelope minEnv = null;
                Envelope testEnv = testRing.EnvelopeInternal;
                // The hole's first vertex is the point tested against each candidate shell.
                Coordinate testPt = testRing.Coordinates[0];
                int shellIndex = -1;
                for (int j = 0; j < shells.Count; j++)
                {
                    ILinearRing tryShell = shells[j];
                    Envelope tryEnv = tryShell.EnvelopeInternal;
                    if (tryEnv.Contains(testEnv) && (CGAlgorithms.IsPointInRing(testPt, tryShell.Coordinates) || PointInList(testPt, tryShell.Coordinates)))
                    {
                        // Among matching shells, a later one replaces the current choice only if
                        // it fits inside the chosen envelope, so the innermost shell wins. For
                        // example, if shell A encloses shell B and both contain the hole, B is
                        // kept whichever order they come in.
                        if (minEnv == null || minEnv.Contains(tryEnv))
                        {
                            minEnv = tryEnv;
                            shellIndex = j;
                        }
                    }
                }
                // A hole that no shell contains is left out of the geometry.
                if (shellIndex > -1) shellHoleList[shellIndex].Add(hole);
            }
            IPolygon[] polygons = new IPolygon[shells.Count];
            for (int i = 0; i < shells.Count; i++)
            {
                polygons[i] = FeatureGeometryFactory.CreatePolygon(shells[i], shellHoleList[i].ToArray());
            }
            IGeometry result;
            // Zero shells yield an empty MultiPolygon.
            if (polygons.Length == 1)
            {
                result = polygons[0];
            }
            else
            {
                result = FeatureGeometryFactory.CreateMultiPolygon(polygons);
            }
            // The row comes from the loaded table when attributes are populated, otherwise from a
            // one-row page read for this index.
            return new SketchImportedGridFeature(result)
            {
                ParentFeatureSet = this,
                ShapeIndex = shape,
                DataRow = AttributesPopulated ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
