/*
 * Keeps a sketch map's marker point layers, area features, grid data and undo/redo history in step
 * with edits to line features. When a line is removed, the marker points mapped to it are dropped,
 * and every area that lists the line is removed with its grid data; outside undo/redo these
 * removals are also recorded as one undo entry. Vertex moves and vertex add/remove events on lines
 * become undo entries, and add/remove also rebuilds the line's original markers through
 * DealLinePoints. Interpolation settings spread from one line to lines of type "I" or "J" that
 * share areas with it, and each affected line is re-interpolated. The category reset methods
 * reapply symbol categories to lines and interpolated points after such changes.
 */
namespace SketchLibrary
{
    using GeoAPI.Geometries;
    using GridLibrary;
    using ModelManagement;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using DotSpatial.Controls;
    using DotSpatial.Data;
    using DotSpatial.Symbology;
    using UndoRedoManagementLibrary;

    public partial class SketchMapGroup : MapGroup
    {
        #region Methods

        /// <summary>
        /// Runs when a feature leaves the line set. Each of the four mappings keys a line to one
        /// marker point, so a line with no entry in a mapping is skipped for that mapping.
        /// </summary>
        private void LineFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            // A null feature has nothing mapped to it, so nothing is cleaned up or recorded.
            if (e.Feature == null)
            {
                return;
            }
            IFeature pointFeature;
            if (this.originalFeatureMapping_Terminal.TryGetValue(e.Feature, out pointFeature))
            {
                this.OriginalPointFeatureSet.Features.Remove(pointFeature);
                this.originalFeatureMapping_Terminal.Remove(e.Feature);
            }

            if (this.originalFeatureMapping_Internal.TryGetValue(e.Feature, out pointFeature))
            {
                this.OriginalPointFeatureSet.Features.Remove(pointFeature);
                this.originalFeatureMapping_Internal.Remove(e.Feature);
            }
            if (this.interpolateFeatureMapping.TryGetValue(e.Feature, out pointFeature))
            {
                this.InterpolatePointFeatureSet.Features.Remove(pointFeature);
                this.interpolateFeatureMapping.Remove(e.Feature);
            }
            if (this.interpolateFeatureMapping_IncreaseDensity.TryGetValue(e.Feature, out pointFeature))
            {
                this.InterpolatePointFeatureSet.Features.Remove(pointFeature);
                this.interpolateFeatureMapping_IncreaseDensity.Remove(e.Feature);
            }
            // Setting ShapeIndices to null drops the cached index data so it reflects the
            // remaining points, and the extent is recomputed before the fast-draw states are
            // reassigned to the layer.
            this.OriginalPointFeatureSet.ShapeIndices = null;
            this.OriginalPointFeatureSet.UpdateExtent();
            this.originalLayer.AssignFastDrawnStates();
            this.InterpolatePointFeatureSet.ShapeIndices = null;
            this.InterpolatePointFeatureSet.UpdateExtent();
            this.interpolateLayer.AssignFastDrawnStates();

            // The categories are reassigned after the removals, and the line attributes are then
            // marked as populated.
            ResetOriginalPointCategory();
            ResetLineCategory();
            ResetIncreaseDensityCategory();
            this.LineFeatureSet.AttributesPopulated = true;

            // Normal edit path: the removal is recorded as a new undo entry, and clearing the redo
            // list makes a fresh action end any pending redo history.
            if (!this.IsUndoRedoing)
            {
                UndoRedoDataItem_RemoveLine removeLineDataItem = new UndoRedoDataItem_RemoveLine { Operator = Operator.RemoveLine, Item = e.Feature };
                UndoRedoManagement.Instance.Add(removeLineDataItem);
                UndoRedoManagement.Instance.RedoList.Clear();
                // Each area that lists the removed line becomes a child RemoveArea item, so
                // undoing the line removal can also restore the areas built on it.
                foreach(IFeature item in this.AreaFeatureSet.Features)
                {
                    if (!(item is SketchAreaFeature))
                    {
                        continue;
                    }
                    SketchAreaFeature area = item as SketchAreaFeature;
                    if (!area.Lines.Contains(e.Feature))
                    {
                        continue;
                    }
                    UndoRedoDataItem_RemoveArea areaDataItem = new UndoRedoDataItem_RemoveArea { Operator = Operator.RemoveArea, Item = area };
                    removeLineDataItem.RemovedAreas.Add(areaDataItem);
                    
                }

                // The area-removal handler is detached so it does not run for these cascaded
                // removals. It is reattached at the end of the loop.
                this.AreaFeatureSet.FeatureRemoved -= this.AreaFeatureSet_FeatureRemoved;
                foreach(UndoRedoDataItem_RemoveArea areaDataItem in removeLineDataItem.RemovedAreas)
                {
                    // The grid nodes and grids tied to the area are copied into the undo item
                    // before ClearAreaFeatureGrid runs. A null or missing dictionary entry leaves
                    // that list empty.
                    Dictionary<SketchGridNodeFeature, List< SketchGridFeature >> nodesResult;
                    if (GridLayer.N_G_Feature.TryGetValue(areaDataItem.Item as SketchAreaFeature, out nodesResult) && nodesResult != null)
                    {
                        foreach(IFeature node in nodesResult.Keys)
                        {
                            UndoRedoDataItem_RemoveAreaNode removedNode = new UndoRedoDataItem_RemoveAreaNode { Operator = Operator.RemoveAreaNode, Item = node };
                            areaDataItem.RemovedNodes.Add(removedNode);
                        }
                    }

                    Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> gridResult;
                    if (GridLayer.G_N_Feature.TryGetValue(areaDataItem.Item as SketchAreaFeature, out gridResult) && gridResult != null)
                    {
                        foreach(SketchGridFeature grid in gridResult.Keys)
                        {
                            UndoRedoDataItem_RemoveAreaGrid removedGrid = new UndoRedoDataItem_RemoveAreaGrid { Operator = Operator.RemoveAreaGrid, Item = grid };
                            areaDataItem.RemovedGrids.Add(removedGrid);
                        }
                    }
                    // The area is removed only after its nodes and grids are recorded; clearing
                    // the grid first would leave nothing to record.
                    this.AreaFeatureSet.Features.Remove(areaDataItem.Item);
                    GridLayer.ClearAreaFeatureGrid(areaDataItem.Item as SketchAreaFeature);
                }
                this.AreaFeatureSet.FeatureRemoved += this.AreaFeatureSet_FeatureRemoved;
            }
            else
            {
                // During undo/redo no history is written. Matching areas are gathered first and
                // removed afterwards, so the feature list is not changed while it is being
                // enumerated.
                List<SketchAreaFeature> areas = new List<SketchAreaFeature>();
                foreach (IFeature item in this.AreaFeatureSet.Features.ToList())
                {
                    if (!(item is SketchAreaFeature))
                    {
                        continue;
                    }
                    SketchAreaFeature area = item as SketchAreaFeature;
                    if (!area.Lines.Contains(e.Feature))
                    {
                        continue;
                    }
                    areas.Add(area);
                }
                this.AreaFeatureSet.FeatureRemoved -= this.AreaFeatureSet_FeatureRemoved;
                foreach (SketchAreaFeature item in areas)
                {
                    // Here the grid is cleared before the area is removed, again with the
                    // area-removal handler detached.
                    GridLayer.ClearAreaFeatureGrid(item);
                    this.AreaFeatureSet.Features.Remove(item);
                }
                this.AreaFeatureSet.FeatureRemoved += this.AreaFeatureSet_FeatureRemoved;
            }
            // Both the inner map frame and its parent are invalidated so the removed line, markers
            // and areas disappear from the display.
            this.ParentMapFrame.MapFrame.Invalidate();
            this.ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Chooses its handling by the type of the moved feature. originalCoordinates holds the
        /// positions before the move and is stored as they stand for undo.
        /// </summary>
        public void DealVertexMoved(IFeature affectedFeature, Coordinate[] originalCoordinates)
        {
            if (affectedFeature == null)
            {
                return;
            }
            if (affectedFeature is SketchLineFeature)
            {
                // A line that is no longer in the line set is ignored, so no undo entry is made
                // for it.
                if (!this.LineFeatureSet.Features.Contains(affectedFeature))
                {
                    return;
                }
                // The vertex arrays of the original-point set are rebuilt from its current
                // features.
                this.OriginalPointFeatureSet.InitializeVertices();

                // The new positions are copied into fresh Coordinate objects holding only X and Y,
                // so later edits to the geometry do not change what the undo item stores.
                Coordinate[] coordinates = new Coordinate[affectedFeature.Geometry.Coordinates.Length];
                for (int i = 0; i < coordinates.Length; i++)
                {
                    Coordinate coordinate = affectedFeature.Geometry.Coordinates[i];
                    coordinates[i] = new Coordinate(coordinate.X, coordinate.Y);
                }
                UndoRedoDataItem_MovePoint_Line movePointDataItem = new UndoRedoDataItem_MovePoint_Line
                {
                    Operator = Operator.MovePoint_Line,
                    Item = affectedFeature,
                    OriginalCoordinates = originalCoordinates,
                    Coordinates = coordinates,
                };
                UndoRedoManagement.Instance.Add(movePointDataItem);
                UndoRedoManagement.Instance.RedoList.Clear();
            }
            else if (affectedFeature is SketchGridNodeFeature)
            {
                // Grid-node moves go entirely to GridLayer; no undo entry is created at this
                // level.
                if (this.GridLayer == null || this.GridLayer.NodeLayer == null)
                {
                    return;
                }
                GridLayer.DealVertexMoved(affectedFeature as SketchGridNodeFeature);
            }
            else if (affectedFeature is SketchMergedGridNodeFeature)
            {
                if (this.MergedGridLayer == null || this.MergedGridLayer.NodeLayer == null)
                {
                    return;
                }
                // A merged grid node is a single point, so only its first coordinate is stored,
                // before and after the move. The undo entry is added before MergedGridLayer
                // handles the move.
                UndoRedoDataItem_MovePoint_MergedGridNode movePointDataItem = new UndoRedoDataItem_MovePoint_MergedGridNode
                {
                    Item = affectedFeature,
                    Operator = Operator.MovePoint_MergedGridNode,
                    OriginalCoordinate = originalCoordinates[0],
                    Coordinate = new Coordinate(affectedFeature.Geometry.Coordinates[0].X, affectedFeature.Geometry.Coordinates[0].Y)
                };
                UndoRedoManagement.Instance.Add(movePointDataItem);
                UndoRedoManagement.Instance.RedoList.Clear();

                this.MergedGridLayer.DealVertexMoved(affectedFeature as SketchMergedGridNodeFeature);
            }
            
        }
        /// <summary>
        /// Responds to a vertex being added to or removed from a line in the line set. Only the
        /// line's two original-marker mappings are cleared; its interpolated markers are left as
        /// they are.
        /// </summary>
        public void DealVertexAddedOrRemoved(IFeature affectedFeature, bool added)
        {
            if (affectedFeature == null)
            {
                return;
            }
            if (!this.LineFeatureSet.Features.Contains(affectedFeature))
            {
                return;
            }
            // The terminal and internal markers are removed, and DealLinePoints then rebuilds them
            // from the line's current vertices.
            IFeature item;
            if (this.originalFeatureMapping_Terminal.TryGetValue(affectedFeature, out item))
            {
                this.OriginalPointFeatureSet.Features.Remove(item);
                this.originalFeatureMapping_Terminal.Remove(affectedFeature);
            }
            if (this.originalFeatureMapping_Internal.TryGetValue(affectedFeature, out item))
            {
                this.OriginalPointFeatureSet.Features.Remove(item);
                this.originalFeatureMapping_Internal.Remove(affectedFeature);
            }
            DealLinePoints(affectedFeature);

            if (!IsUndoRedoing)
            {
                if(added)
                {
                    // Both cases store CoordinatesBeforeAddRemovePoint in the same item type; only
                    // the Operator value tells an added point from a removed one.
                    UndoRedoManagement.Instance.Add(new UndoRedoDataItem_AddPoint { Operator = Operator.AddPoint, Item = affectedFeature, Points = affectedFeature.CoordinatesBeforeAddRemovePoint });
                    UndoRedoManagement.Instance.RedoList.Clear();
                }
                else
                {
                    UndoRedoManagement.Instance.Add(new UndoRedoDataItem_AddPoint { Operator = Operator.RemovePoint, Item = affectedFeature, Points = affectedFeature.CoordinatesBeforeAddRemovePoint });
                    UndoRedoManagement.Instance.RedoList.Clear();
                }
            }
        }

        /// <summary>
        /// Applies a line's new interpolation settings. di is the caller's undo item, and the
        /// previous state of every other line changed here is appended to di.OtherLineInterpolated.
        /// </summary>
        public void DealLineInterpolated(IFeature affectedFeature, UndoRedoDataItem_LineInterpolated di)
        {
            if(!(affectedFeature is SketchLineFeature))
            {
                return;
            }
            SketchLineFeature slf = affectedFeature as SketchLineFeature;
            // A line that interpolates its own original points is handled alone and does not
            // spread its settings.
            if(slf.IsInterpolateUserOriginalPoints)
            {
                this.DealSingleLineInterpolated(affectedFeature);
            }
            else
            {
                List<SketchLineFeature> foundList = new List<SketchLineFeature>();
                this.GetRelatedInterpolatedLine(slf, foundList);
                // The source line appears in foundList and is re-interpolated, but only the other
                // lines have their state saved and their settings overwritten.
                foreach (SketchLineFeature item in foundList)
                {
                    if(item != slf)
                    {
                        UndoRedoDataItem_LineInterpolated otherDI = new UndoRedoDataItem_LineInterpolated { Item = item, Operator = Operator.Interpolate };
                        otherDI.IsRegenerated = item.IsRegenerated;
                        otherDI.IsInterpolateUserOriginalPoints = item.IsInterpolateUserOriginalPoints;
                        otherDI.InterpolateType = (int)item.InterpolateType;
                        otherDI.InterpolateValue = item.InterpolateValue;
                        otherDI.IsIncreaseDensity = item.IsIncreaseDensity;
                        // Point lists are copied only when non-empty; otherwise they keep whatever
                        // default the item gives them.
                        if(item.InterpolatedPoints != null && item.InterpolatedPoints.Count > 0)
                        {
                            otherDI.InterpolatedPoints = new List<Coordinate>(item.InterpolatedPoints);
                        }
                        if (item.InterpolatedPoints_IncreaseDensity != null && item.InterpolatedPoints_IncreaseDensity.Count > 0)
                        {
                            otherDI.InterpolatedPoints_IncreaseDensity = new List<Coordinate>(item.InterpolatedPoints_IncreaseDensity);
                        }
                        di.OtherLineInterpolated.Add(otherDI);

                        // The settings are copied after the old state is saved, so undo can
                        // restore the values the line had before.
                        item.InterpolateType = slf.InterpolateType;
                        item.InterpolateValue = slf.InterpolateValue;
                        item.IsIncreaseDensity = slf.IsIncreaseDensity;
                    }
                    this.DealSingleLineInterpolated(item);
                }
            }
            // The categories are reset once, after all related lines have been re-interpolated.
            ResetIncreaseDensityCategory();
        }

        /// <summary>
        /// Depth-first search that fills foundList with lineFeature and every line of the same "I"
        /// or "J" type reached through shared areas. Example: if A (I) shares area 1 with B (I),
        /// and B shares area 2 with C (I), the result is [A, B, C].
        /// </summary>
        private void GetRelatedInterpolatedLine(SketchLineFeature lineFeature, List<SketchLineFeature> foundList)
        {
            foundList.Add(lineFeature);
            // Lines of any other type are added alone and do not spread.
            if(lineFeature.LineType != "I" && lineFeature.LineType != "J")
            {
                return;
            }
            foreach (IFeature item in this.AreaFeatureSet.Features)
            {
                if (!(item is SketchAreaFeature))
                {
                    continue;
                }
                SketchAreaFeature area = item as SketchAreaFeature;
                if(!area.Lines.Contains(lineFeature))
                {
                    continue;
                }
                // In each area only the first matching line is followed. Skipping lines already in
                // foundList makes the recursion stop on cycles.
                SketchLineFeature found = area.Lines.FirstOrDefault(delegate (SketchLineFeature candidate)
                {
                    return candidate.LineType == lineFeature.LineType && candidate != lineFeature && !foundList.Contains(candidate);
                });
                if(found == null)
                {
                    continue;
                }
                GetRelatedInterpolatedLine(found, foundList);
            }
        }
        /// <summary>
        /// Normal interpolated markers and increase-density markers get separate categories.
        /// AttributesPopulated is false while categories are assigned and is set back to true
        /// afterwards.
        /// </summary>
        public void ResetIncreaseDensityCategory()
        {
            this.InterpolatePointFeatureSet.AttributesPopulated = false;
            foreach (IFeature item in this.interpolateFeatureMapping.Values)
            {
                this.interpolateLayer.SetCategory(item, this.InterpolatedPointCategory);
            }
            foreach (IFeature item in this.interpolateFeatureMapping_IncreaseDensity.Values)
            {
                this.interpolateLayer.SetCategory(item, this.InterpolatedPointCategory_IncreaseDensity);
            }
            this.ParentMapFrame.MapFrame.Invalidate();
            this.ParentMapFrame.Invalidate();
            this.InterpolatePointFeatureSet.AttributesPopulated = true;
        }

        /// <summary>
        /// Lines of type "I" and "J" get their own categories; any other type, including null, gets
        /// DefaultLineCategory. Features that are not SketchLineFeature are skipped.
        /// </summary>
        public void ResetLineCategory()
        {
            foreach (IFeature item in this.LineFeatureSet.Features)
            {
                SketchLineFeature slf = item as SketchLineFeature;
                if(slf == null)
                {
                    continue;
                }
                if(slf.LineType == "I")
                {
                    this.LineLayer.SetCategory(item, this.LineCategory_I);
                }
                else if(slf.LineType == "J")
                {
                    this.LineLayer.SetCategory(item, this.LineCategory_J);
                }
                else
                {
                    this.LineLayer.SetCategory(item, DefaultLineCategory);
                }
            }
        }

        /// <summary>
        /// Recursive form that pushes sourceFeature's settings along chains of same-typed lines. It
        /// re-interpolates currentFeature only when IsInterpolateUserOriginalPoints is false, and
        /// doneList stops lines from being visited twice.
        /// </summary>
        private void DealLineInterpolated(IFeature sourceFeature, IFeature currentFeature, List<IFeature> doneList)
        {
            SketchLineFeature currentFeature_Line = currentFeature as SketchLineFeature;
            if(!currentFeature_Line.IsInterpolateUserOriginalPoints)
            {
                this.DealSingleLineInterpolated(currentFeature);
            }
            doneList.Add(currentFeature);

            // Only "I" and "J" lines spread further; others end the recursion after their own
            // handling.
            if(currentFeature_Line.LineType != "I" && currentFeature_Line.LineType != "J")
            {
                return;
            }
            SketchLineFeature source_Line = sourceFeature as SketchLineFeature;
            foreach (IFeature item in this.AreaFeatureSet.Features)
            {
                if(!(item is SketchAreaFeature))
                {
                    continue;
                }
                SketchAreaFeature area = item as SketchAreaFeature;
                if(!area.Lines.Contains(currentFeature_Line))
                {
                    continue;
                }
                SketchLineFeature found = area.Lines.FirstOrDefault(delegate(SketchLineFeature candidate)
                {
                    return candidate.LineType == currentFeature_Line.LineType && candidate != currentFeature_Line && !doneList.Contains(candidate);
                });
                if(found == null)
                {
                    continue;
                }

                // The settings are copied onto the found line before the recursive call, so that
                // its re-interpolation uses the source's values.
                found.InterpolateType = source_Line.InterpolateType;
                found.InterpolateValue = source_Line.InterpolateValue;
                found.IsIncreaseDensity = source_Line.IsIncreaseDensity;

                DealLineInterpolated(sourceFeature, found, doneList);
            }
        }
        /// <summary>
        /// Passes the first coordinate of the first geometry part to the two-argument overload.
        /// </summary>
        private void DealSingleLineInterpolated(IFeature affectedFeature)
        {
            Coordinate coordinate = affectedFeature.Geometry.GetGeometryN(0).Coordinates[0];
            this.DealSingleLineInterpolated(affectedFeature, coordinate);
        }
        #endregion Methods
    }
}
