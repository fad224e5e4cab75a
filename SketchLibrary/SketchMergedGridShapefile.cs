/*
 * Polygon shapefile for the merged mesh that persists the mesh's structure and elevation settings
 * through the serializer and rebuilds each record as a SketchMergedGridFeature. In index mode,
 * GetFeature turns the record's parts into rings and sorts them into shells and holes. It attaches
 * each hole to the innermost shell enclosing it and returns a Polygon or MultiPolygon carrying the
 * record's attribute row.
 */
using DotSpatial.Data;
using DotSpatial.Serialization;
using GeoAPI.Geometries;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Data;

namespace SketchLibrary
{
    public class SketchMergedGridShapefile : PolygonShapefile
    {
        [Serialize("IsElevationCalculated")]
        public bool IsElevationCalculated { get; set; }

        [Serialize("IsGridStructure")]
        public bool IsGridStructure { get; set; }

        /// <summary>
        /// Each Has flag tells whether the matching elevation bound holds a value; the bounds
        /// themselves default to 0.
        /// </summary>
        [Serialize("HasElevationMinValue")]
        public bool HasElevationMinValue { get; set; }

        [Serialize("ElevationMinValue")]
        public double ElevationMinValue { get; set; }

        [Serialize("HasElevationMaxValue")]
        public bool HasElevationMaxValue { get; set; }

        [Serialize("ElevationMaxValue")]
        public double ElevationMaxValue { get; set; }

        public SketchMergedGridShapefile()
        { }

        public SketchMergedGridShapefile(string fileName)
            : base(fileName)
        { }

        public override IFeature GetFeature(int index)
        {
            // Without index mode the features are already in memory and are returned directly.
            if (!IndexMode)
                return Features[index];
            if (FeatureGeometryFactory == null) FeatureGeometryFactory = NetTopologySuite.Geometries.GeometryFactory.Default;
            ShapeRange shape = ShapeIndices[index];
            List<ILinearRing> exteriorsList = new List<ILinearRing>();
            List<ILinearRing> interiorsList = new List<ILinearRing>();

            //多部件
            foreach (DotSpatial.Data.PartRange part in shape.Parts)
            {
                var cList = new List<Coordinate>();
                // vertexIndex walks the flat M and Z arrays alongside the part's vertices, starting
                // at the part's first vertex.
                var vertexIndex = part.StartIndex;
                foreach (DotSpatial.Data.Vertex vert in part)
                {
                    Coordinate c = new Coordinate(vert.X, vert.Y);
                    if (M != null && M.Length != 0)
                    {
                        c.M = M[vertexIndex];
                    }

                    if (Z != null && Z.Length != 0)
                    {
                        c.Z = Z[vertexIndex];
                    }
                    vertexIndex++;
                    cList.Add(c);
                }

                ILinearRing ring = FeatureGeometryFactory.CreateLinearRing(cList.ToArray());
                // A single-part record is always a shell, whatever its winding. With several
                // parts, counter-clockwise rings are holes and clockwise rings are shells,
                // following the shapefile winding convention.
                if (shape.Parts.Count == 1)
                {
                    exteriorsList.Add(ring);
                }
                else if ((CGAlgorithms.IsCCW(ring.Coordinates)))
                {
                    interiorsList.Add(ring);
                }
                else
                {
                    exteriorsList.Add(ring);
                }
            }

            // ringLists[i] collects the holes of exteriorsList[i], parallel by index.
            List<ILinearRing>[] ringLists = new List<ILinearRing>[exteriorsList.Count];
            for (int i = 0; i < exteriorsList.Count; i++)
            {
                ringLists[i] = new List<ILinearRing>();
            }
            foreach (ILinearRing hole in interiorsList)
            {
                ILinearRing holeRing = hole;
                Envelope minShellEnvelope = null;
                Envelope holeRingExtent = holeRing.EnvelopeInternal;
                Coordinate holePoint = holeRing.Coordinates[0];
                int shellIndex = -1;
                for (int j = 0; j < exteriorsList.Count; j++)
                {
                    ILinearRing shellRing = exteriorsList[j];
                    Envelope shellEnvelope = shellRing.EnvelopeInternal;
                    // A shell qualifies only if its envelope contains the hole's envelope and the
                    // hole's first vertex lies inside the shell ring or equals one of its
                    // vertices.
                    if (!shellEnvelope.Contains(holeRingExtent)) continue;
                    if (!CGAlgorithms.IsPointInRing(holePoint, shellRing.Coordinates) &&
                        !FeatureSet.PointInList(holePoint, shellRing.Coordinates)) continue;
                    // Among qualifying shells, one whose envelope lies inside the current best
                    // replaces it, so nested shells resolve to the innermost; for example, a hole
                    // inside shell B, which lies inside shell A, goes to B in either visiting
                    // order.
                    if (minShellEnvelope == null || minShellEnvelope.Contains(shellEnvelope))
                    {
                        minShellEnvelope = shellEnvelope;
                        shellIndex = j;
                    }
                }
                // A hole with no qualifying shell is left out of the geometry.
                if (shellIndex > -1) ringLists[shellIndex].Add(hole);
            }
            IPolygon[] polySet = new IPolygon[exteriorsList.Count];
            for (int i = 0; i < exteriorsList.Count; i++)
            {
                polySet[i] = FeatureGeometryFactory.CreatePolygon(exteriorsList[i], ringLists[i].ToArray());
            }
            IGeometry geom;
            // One shell yields a plain Polygon and several yield a MultiPolygon; a record whose
            // parts are all holes produces an empty MultiPolygon.
            if (polySet.Length == 1)
            {
                geom = polySet[0];
            }
            else
            {
                geom = FeatureGeometryFactory.CreateMultiPolygon(polySet);
            }
            // The attribute row is taken as in the node shapefile: from the loaded table when
            // populated, otherwise from a one-row page.
            return new SketchMergedGridFeature(geom)
            {
                ParentFeatureSet = this, ShapeIndex = shape, DataRow = AttributesPopulated == true ? DataTable.Rows[index] : Attributes.SupplyPageOfData(index, 1).Rows[0]
            };
        }
    }
}
