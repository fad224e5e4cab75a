/*
 * A map tool that lets the user pick two interpolated points on one sketched polyline and adds a
 * new line feature covering the stretch between them. Each mouse move snaps the cursor to an
 * interpolated-point vertex within SnapTol pixels, and a left click counts only while snapped. The
 * first such click stores StartPoint; the second stores EndPoint and calls FetchLine. FetchLine
 * finds the polyline holding both points, orders their indices, builds the feature through
 * AddFetchedLine and records one combined undo entry. SketchMapGroup must be assigned before the
 * tool gets mouse input, because every handler reads it.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.NTSExtension;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using ModelManagement;
using NetTopologySuite.Geometries;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace GridPartition
{
    public class FetchLineFunction : SnappableMapFunction
    {
        public Coordinate StartPoint { get; set; }
        public Coordinate EndPoint { get; set; }

        private System.Drawing.Point _mousePosition;
        /// <summary>
        /// Last snap result, written by OnMouseMove and read by OnMouseUp, so a click uses the
        /// vertex the cursor was last drawn on.
        /// </summary>
        private Coordinate snappedCoord;

        public SketchMapGroup SketchMapGroup { get; set; }

        public FetchLineFunction(IMap map)
            : base(map)
        {
        }

        /// <summary>
        /// Returns the first matching vertex found in feature and part order, not the nearest one.
        /// Only features in InterpolatedPointCategory are checked, so increase-density point
        /// features are never snap targets.
        /// </summary>
        protected override bool ComputeSnappedLocation(GeoMouseArgs e, ref Coordinate snappedCoord)
        {
            if (SketchMapGroup.InterpolatePointFeatureSet == null || SketchMapGroup.InterpolatePointFeatureSet.Features.Count == 0)
            {
                return false;
            }

            // A square of SnapTol pixels each side of the cursor. For example, SnapTol 5 at pixel
            // (100, 200) gives the rectangle (95, 195, 10, 10), which is then turned into a
            // map-unit envelope.
            var screenRect = new Rectangle(e.X - SnapTol, e.Y - SnapTol, SnapTol * 2, SnapTol * 2);
            var extent = Map.PixelToProj(screenRect);
            if (extent == null)
            {
                return false;
            }
            var bbox = extent.ToEnvelope();

            foreach (var feature in SketchMapGroup.InterpolatePointFeatureSet.Features)
            {
                if (SketchMapGroup.InterpolateLayer.GetCategory(feature) != SketchMapGroup.InterpolatedPointCategory)
                {
                    continue;
                }
                var ngeoms = feature.Geometry.NumGeometries;
                for (int iPart = 0; iPart < ngeoms; iPart++)
                {
                    IGeometry geom = feature.Geometry.GetGeometryN(iPart);

                    foreach (Coordinate coord in geom.Coordinates)
                    {
                        if (bbox.Contains(coord))
                        {
                            snappedCoord = coord;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected override void OnDraw(MapDrawArgs e)
        {
            DoSnapDrawing(e.Graphics, this._mousePosition);
            base.OnDraw(e);
        }

        protected override void OnMouseMove(GeoMouseArgs e)
        {
            // Starts from the raw map location, so snappedCoord holds the cursor position whenever
            // nothing is in range.
            snappedCoord = e.GeographicLocation;
            // The previous flag is kept so DoMouseMoveForSnapDrawing can tell whether the snap
            // state changed on this move.
            bool lastSnappedFlag = IsSnapped;
            this.IsSnapped = this.ComputeSnappedLocation(e, ref snappedCoord);
            // When snapped, the marker is drawn at the vertex's pixel position rather than under
            // the cursor.
            this._mousePosition = this.IsSnapped ? Map.ProjToPixel(snappedCoord) : e.Location;
            DoMouseMoveForSnapDrawing(lastSnappedFlag, this._mousePosition);

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(GeoMouseArgs e)
        {
            // A right click cancels a half-finished pick; base.OnMouseUp is not called on this
            // path.
            if (e.Button == MouseButtons.Right)
            {
                this.StartPoint = null;
                this.EndPoint = null;
            }
            else
            {
                // Unsnapped left clicks are ignored entirely, so both endpoints are always
                // existing interpolated vertices.
                if (!IsSnapped)
                {
                    return;
                }
                if (this.StartPoint == null)
                {
                    this.StartPoint = snappedCoord;
                }
                else
                {
                    this.EndPoint = snappedCoord;
                    FetchLine(StartPoint, EndPoint);
                    // Both points are cleared even when FetchLine rejects the pair, so the next
                    // click always starts a new pick.
                    this.StartPoint = null;
                    this.EndPoint = null;
                }
                base.OnMouseUp(e);
            }
        }

        private void FetchLine(Coordinate start, Coordinate end)
        {
            if (start.Equals2D(end))
            {
                MessageBox.Show("不能是相同的点！");
                return;
            }
            SketchLineFeature line = null;
            // Keeps the first mapped line whose interpolated points contain both clicks. Setting
            // line back to null on each miss means it is still null after the loop when no line
            // matched.
            foreach (var item in SketchMapGroup.InterpolateFeatureMapping)
            {
                line = item.Key as SketchLineFeature;
                if (line.InterpolatedPoints.Count(item1 => item1.Equals2D(start)) > 0 && line.InterpolatedPoints.Count(item1 => item1.Equals2D(end)) > 0)
                {
                    break;
                }
                else
                {
                    line = null;
                }
            }
            if (line == null)
            {
                MessageBox.Show("只能选择同一条折线上的插值点！");
                return;
            }
            var startIndex = -1;
            var endIndex = -1;
            // The else-if cannot assign one index to both points, because start and end were
            // already shown to differ. The loop stops as soon as both indices are set.
            for (int i = 0; i < line.InterpolatedPoints.Count; i++)
            {
                if (line.InterpolatedPoints[i].Equals2D(start))
                {
                    startIndex = i;
                }
                else if (line.InterpolatedPoints[i].Equals2D(end))
                {
                    endIndex = i;
                }

                if (startIndex != -1 && endIndex != -1)
                {
                    break;
                }
            }
            if (startIndex == -1 || endIndex == -1)
            {
                MessageBox.Show("获取原始折线出错！");
                return;
            }
            // Puts the indices in ascending order, so picking index 7 and then index 3 copies the
            // range 3..7.
            if (startIndex > endIndex)
            {
                var temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }
            var newLine = AddFetchedLine(line, startIndex, endIndex);

            // Interpolation part of the undo record. It holds the new line's settings and new
            // lists of its points, so later edits to the feature's lists do not change the stored
            // ones.
            var entryData = new UndoRedoDataItem_LineInterpolated
            {
                Item = newLine,
                Operator = Operator.Interpolate,
                IsRegenerated = newLine.IsRegenerated,
                IsInterpolateUserOriginalPoints = newLine.IsInterpolateUserOriginalPoints,
                InterpolateType = (int)newLine.InterpolateType,
                InterpolateValue = newLine.InterpolateValue,
                IsIncreaseDensity = newLine.IsIncreaseDensity,
            };
            if (newLine.InterpolatedPoints != null && newLine.InterpolatedPoints.Count > 0)
            {
                entryData.InterpolatedPoints = new List<Coordinate>(newLine.InterpolatedPoints);
            }
            if (newLine.InterpolatedPoints_IncreaseDensity != null && newLine.InterpolatedPoints_IncreaseDensity.Count > 0)
            {
                entryData.InterpolatedPoints_IncreaseDensity = new List<Coordinate>(newLine.InterpolatedPoints_IncreaseDensity);
            }
            var entryData_AddLine = new UndoRedoDataItem_AddLine
            {
                Item = newLine,
                Operator = Operator.AddLine,
            };
            // Wraps the add-line and interpolation records in one FetchLine entry so one undo step
            // covers both.
            var undoRedoData = new UndoRedoDataItem_FetchLine
            {
                Item = newLine,
                Operator = Operator.FetchLine,
                DataItem_AddLine = entryData_AddLine,
                DataItem_LineInterpolated = entryData,
            };
            UndoRedoManagement.Instance.Add(undoRedoData);
            // A new action drops the redo history.
            UndoRedoManagement.Instance.RedoList.Clear();

            Map.MapFrame.Invalidate();
            Map.Invalidate();
        }

        /// <summary>
        /// Builds a new line from the inclusive range startIndex..endIndex of sourceLine's
        /// interpolated points. It registers the line, plus its interpolated and increase-density
        /// point features, in SketchMapGroup and returns it.
        /// </summary>
        private SketchLineFeature AddFetchedLine(SketchLineFeature sourceLine, int startIndex, int endIndex)
        {
            List<Coordinate> interpolatePoints = new List<Coordinate>();
            List<Coordinate> regeneratedInterpolatePoints = new List<Coordinate>();
            List<Coordinate> interpolatePoints_IncreaseDensity = new List<Coordinate>();
            // Inclusive range, so 3..7 copies five points. Separate Coordinate objects go to the
            // shape and to InterpolatedPoints, so neither shares instances with the other or with
            // the source.
            for (int i = startIndex; i <= endIndex; i++)
            {
                var coord = new Coordinate(sourceLine.InterpolatedPoints[i].X, sourceLine.InterpolatedPoints[i].Y);
                interpolatePoints.Add(coord);
                coord = new Coordinate(sourceLine.InterpolatedPoints[i].X, sourceLine.InterpolatedPoints[i].Y);
                regeneratedInterpolatePoints.Add(coord);
            }
            // Reads the density list from twice the start index to twice the end index. For the
            // range 3..7 that is indices 6 through 14, giving nine coordinates.
            for (int i = startIndex * 2; i <= endIndex * 2; i++)
            {
                var coord = new Coordinate(sourceLine.InterpolatedPoints_IncreaseDensity[i].X, sourceLine.InterpolatedPoints_IncreaseDensity[i].Y);
                interpolatePoints_IncreaseDensity.Add(coord);
            }

            var shape = new Shape(FeatureType.Line);
            shape.AddPart(interpolatePoints, SketchMapGroup.LineFeatureSet.CoordinateType);
            var lineFeature = new SketchLineFeature(shape);
            SketchMapGroup.LineFeatureSet.Features.Add(lineFeature);
            // One line ID is read and reused for the line row and for both point features' LineID
            // column, which links them.
            var lineId = ElementID.Instance.LineID;
            lineFeature.InterpolatedPoints = regeneratedInterpolatePoints;
            lineFeature.InterpolatedPoints_IncreaseDensity = interpolatePoints_IncreaseDensity;
            // For a count-based type the value becomes the segment count, so five copied points
            // give 4. For a distance type the source spacing is copied. Any other type leaves
            // InterpolateValue unset.
            if (sourceLine.InterpolateType == InterpolateType.InterpolateCountApplyEveryLine)
            {
                lineFeature.InterpolateValue = interpolatePoints.Count - 1;
            }
            else if (sourceLine.InterpolateType == InterpolateType.InterpolateDistance)
            {
                lineFeature.InterpolateValue = sourceLine.InterpolateValue;
            }
            lineFeature.DataRow["ID"] = lineId;
            lineFeature.DataRow["LineType"] = sourceLine.LineType;
            lineFeature.InterpolateType = sourceLine.InterpolateType;
            lineFeature.IsIncreaseDensity = sourceLine.IsIncreaseDensity;
            lineFeature.IsRegenerated = true;
            // Clearing ShapeIndices, then updating extent, draw states and vertices, makes the
            // layer reflect the feature just added.
            SketchMapGroup.LineFeatureSet.ShapeIndices = null;
            SketchMapGroup.LineFeatureSet.UpdateExtent();
            SketchMapGroup.LineLayer.AssignFastDrawnStates();
            SketchMapGroup.LineFeatureSet.InvalidateVertices();
            SketchMapGroup.DealLinePoints(lineFeature);

            {
                // Interpolated points with PointType 0 in InterpolatedPointCategory, so they
                // become snap targets for this tool. The mapping entry lets FetchLine later treat
                // the new line as a source.
                var ptFeat = new Feature(new MultiPoint(regeneratedInterpolatePoints.CastToPointArray()));
                SketchMapGroup.InterpolatePointFeatureSet.Features.Add(ptFeat);
                ptFeat.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                ptFeat.DataRow["LineID"] = lineId;
                ptFeat.DataRow["PointType"] = 0;
                SketchMapGroup.InterpolatePointFeatureSet.ShapeIndices = null;
                SketchMapGroup.InterpolatePointFeatureSet.UpdateExtent();
                SketchMapGroup.InterpolateLayer.AssignFastDrawnStates();
                SketchMapGroup.InterpolatePointFeatureSet.InvalidateVertices();
                SketchMapGroup.InterpolateLayer.SetCategory(ptFeat, SketchMapGroup.InterpolatedPointCategory);
                SketchMapGroup.InterpolateFeatureMapping[lineFeature] = ptFeat;
            }
            {
                // Increase-density points with PointType 1 get their own category and mapping, so
                // they are drawn but never snapped to.
                var ptFeat = new Feature(new MultiPoint(lineFeature.IncreaseDensityPoints.CastToPointArray()));
                SketchMapGroup.InterpolatePointFeatureSet.Features.Add(ptFeat);
                ptFeat.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                ptFeat.DataRow["LineID"] = lineId;
                ptFeat.DataRow["PointType"] = 1;
                SketchMapGroup.InterpolatePointFeatureSet.ShapeIndices = null;
                SketchMapGroup.InterpolatePointFeatureSet.UpdateExtent();
                SketchMapGroup.InterpolateLayer.AssignFastDrawnStates();
                SketchMapGroup.InterpolatePointFeatureSet.InvalidateVertices();
                SketchMapGroup.InterpolateLayer.SetCategory(ptFeat, SketchMapGroup.InterpolatedPointCategory_IncreaseDensity);
                SketchMapGroup.InterpolateFeatureMapping_IncreaseDensity[lineFeature] = ptFeat;
            }

            // Category resets run after both point features are added, so the new line and its
            // density points are included.
            SketchMapGroup.ResetIncreaseDensityCategory();
            SketchMapGroup.ResetLineCategory();

            return lineFeature;
        }
    }
}
