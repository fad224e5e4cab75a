/*
 * Reverses and re-applies edits on the sketch map by popping items from the shared
 * UndoRedoManagement singleton's undo and redo stacks. Undo pops from UndoList and chooses a
 * handler by the item's concrete type; if no type matches, it chooses by whether the item holds a
 * line or an area and then by its Operator. It then pushes the item onto RedoList, and Redo does
 * the mirror image, pushing onto UndoList. Removed lines and areas come back as new feature
 * objects rebuilt from stored geometry, with their saved attribute row copied in so IDs stay the
 * same. Each undo item is then repointed at the new object, so the next undo or redo acts on the
 * feature that is actually on the map. Re-adding a line also restores its interpolated point
 * features and any areas, grid nodes and grids removed with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.NTSExtension;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using NetTopologySuite.Geometries;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        #region Fields

        public const double Tolerance = 0.000001;
        /// <summary>
        /// Layer redrawn by ReAddSketchLineFeature after a line is put back into LineFeatureSet.
        /// </summary>
        private IMapFeatureLayer lineLayer;
        /// <summary>
        /// interpolateLayer draws the interpolated point features that ReInterpolateLine re-creates
        /// and assigns categories to.
        /// </summary>
        private IMapFeatureLayer originalLayer, interpolateLayer, areaLayer;
        private LineCategory defaultLineCategory;
        private PointCategory terminalPointCategory, internalPointCategory;

        #endregion Fields

        #region Properties

        public bool IsUndoRedoing { get; set; }

        #endregion Properties

        #region Methods

        #region Undo/Redo

        /// <summary>
        /// Takes the newest item from UndoList and reverses it; nothing happens when the stack is
        /// empty. Items of dedicated types are handled by type alone. Everything else is routed by
        /// whether Item is a line or an area and then by Operator. An item matching no branch is
        /// still moved to RedoList unchanged.
        /// </summary>
        public void Undo()
        {
            if (UndoRedoManagement.Instance.UndoList.Count == 0)
            {
                return;
            }
            UndoRedoDataItemBase dataItem = UndoRedoManagement.Instance.UndoList.Pop();

            if (dataItem is UndoRedoDataItem_SetTerminalPoint)
            {
                // This branch returns before the RedoList push at the end of the method, unlike
                // the other branches.
                UndoSetTerminalPoint(dataItem as UndoRedoDataItem_SetTerminalPoint);
                return;
            }
            else if (dataItem is UndoRedoDataItem_GridPartition)
            {
                Undo_GridPartition(dataItem as UndoRedoDataItem_GridPartition);
            }
            else if (dataItem is UndoRedoDataItem_SetLineType)
            {
                Undo_SetLineType(dataItem as UndoRedoDataItem_SetLineType);
            }
            else if (dataItem is UndoRedoDataItem_MergeGrid)
            {
                Undo_MergeGrid(dataItem as UndoRedoDataItem_MergeGrid);
            }
            else if (dataItem is UndoRedoDataItem_MovePoint_MergedGridNode)
            {
                Undo_MovePoint_MergedGridNode(dataItem as UndoRedoDataItem_MovePoint_MergedGridNode);
            }
            else if (dataItem is UndoRedoDataItem_RemoveMergedGrid)
            {
                Undo_RemoveMergedGrid(dataItem as UndoRedoDataItem_RemoveMergedGrid);
            }
            else if (dataItem is UndoRedoDataItem_AddMergedGrid)
            {
                Undo_AddMergedGrid(dataItem as UndoRedoDataItem_AddMergedGrid);
            }
            else if (dataItem is UndoRedoDataItem_RemoveAreaGrid)
            {
                Undo_RemoveAreaGrid(dataItem as UndoRedoDataItem_RemoveAreaGrid);
            }
            else if (dataItem is UndoRedoDataItem_ImportGrid)
            {
                Undo_ImportGrid(dataItem as UndoRedoDataItem_ImportGrid);
            }
            else if (dataItem is UndoRedoDataItem_ImportGrid_Clear)
            {
                Undo_ImportGrid_Clear(dataItem as UndoRedoDataItem_ImportGrid_Clear);
            }
            else
            {
                // For the generic item types, the held feature and the Operator together pick the
                // handler, and each type test guards the cast that follows it.
                if (dataItem.Item is SketchLineFeature)
                {
                    if (dataItem.Operator == Operator.AddLine)
                    {
                        if (dataItem is UndoRedoDataItem_AddLine)
                        {
                            Undo_AddLine(dataItem as UndoRedoDataItem_AddLine);
                        }
                    }
                    else if (dataItem.Operator == Operator.RemoveLine)
                    {
                        if (dataItem is UndoRedoDataItem_RemoveLine)
                        {
                            Undo_RemoveLine(dataItem as UndoRedoDataItem_RemoveLine);
                        }
                    }
                    else if (dataItem.Operator == Operator.MovePoint_Line)
                    {
                        if (dataItem is UndoRedoDataItem_MovePoint_Line)
                        {
                            UndoSketchLineFeatureMovePoint(dataItem as UndoRedoDataItem_MovePoint_Line);
                        }
                    }
                    else if (dataItem.Operator == Operator.AddPoint)
                    {
                        if (dataItem is UndoRedoDataItem_AddPoint)
                        {
                            UndoSketchLineFeatureAddPoint(dataItem as UndoRedoDataItem_AddPoint);
                        }
                    }
                    else if (dataItem.Operator == Operator.RemovePoint)
                    {
                        // Undoing a point removal re-applies the stored add-point change, so
                        // RemovePoint reuses the AddPoint item type with its handlers swapped;
                        // Redo swaps them back.
                        if (dataItem is UndoRedoDataItem_AddPoint)
                        {
                            RedoSketchLineFeatureAddPoint(dataItem as UndoRedoDataItem_AddPoint);
                        }
                    }
                    else if (dataItem.Operator == Operator.Interpolate)
                    {
                        // The increase-density item type is tested before the plain interpolation
                        // type, so an item matching both reaches the increase-density handler.
                        if (dataItem is UndoRedoDataItem_LineInterpolated_IncreaseDensity)
                        {
                            Undo_LineInterpolated_IncreaseDensity(dataItem as UndoRedoDataItem_LineInterpolated_IncreaseDensity);
                        }
                        else if (dataItem is UndoRedoDataItem_LineInterpolated)
                        {
                            Undo_LineInterpolated(dataItem as UndoRedoDataItem_LineInterpolated);
                        }
                    }
                    else if (dataItem.Operator == Operator.FetchLine)
                    {
                        if (dataItem is UndoRedoDataItem_FetchLine)
                        {
                            Undo_FetchLine(dataItem as UndoRedoDataItem_FetchLine);
                        }
                    }
                }
                else if (dataItem.Item is SketchAreaFeature)
                {
                    if (dataItem.Operator == Operator.RemoveArea)
                    {
                        Undo_RemoveArea(dataItem as UndoRedoDataItem_RemoveArea);
                    }
                    else if (dataItem.Operator == Operator.AddArea)
                    {
                        Undo_AddArea(dataItem as UndoRedoDataItem_AddArea);
                    }
                }
            }

            // Pushed only after the change has been reversed, so Redo later replays exactly this
            // item.
            UndoRedoManagement.Instance.RedoList.Push(dataItem);
        }

        /// <summary>
        /// Undoing an added line only takes the feature out of LineFeatureSet; the item keeps the
        /// object so Redo_AddLine can rebuild from it.
        /// </summary>
        private void Undo_AddLine(UndoRedoDataItem_AddLine di)
        {
            LineFeatureSet.Features.Remove(di.Item);
        }

        /// <summary>
        /// The rebuilt feature replaces di.Item so that a later Undo_AddLine removes the feature
        /// now on the map rather than the detached one.
        /// </summary>
        private void Redo_AddLine(UndoRedoDataItem_AddLine di)
        {
            IFeature feature = ReAddSketchLineFeature(di.Item as SketchLineFeature);
            di.Item = feature;
        }

        /// <summary>
        /// Builds a new SketchLineFeature from the stored one's geometry, one shape part per
        /// sub-geometry, so a two-part multiline becomes a two-part shape. It adds the feature to
        /// LineFeatureSet, restores its attribute row, and refreshes the layer, categories and map.
        /// Callers must store the returned feature back into their undo items.
        /// </summary>
        private IFeature ReAddSketchLineFeature(SketchLineFeature feature)
        {
            Shape s = new Shape(LineFeatureSet.FeatureType);
            for (int j = 0; j < feature.Geometry.NumGeometries; j++)
            {
                IGeometry g = feature.Geometry.GetGeometryN(j);
                s.AddPart(g.Coordinates, LineFeatureSet.CoordinateType);
            }
            Feature f = new SketchLineFeature(s);
            // Added before the saved attribute row is copied in below, so the old values, ID
            // included, are written to the row of the feature that is now in this set.
            LineFeatureSet.Features.Add(f);

            // Keep Feature's ID
            f.DataRow.ItemArray = feature.DataRowItemArrayBeforeRemoved;

            // Reset dataRowItemArrayBeforeRemoved and items
            ResetUndoRedoItem(feature, f);

            // Clearing ShapeIndices and invalidating vertices make DotSpatial rebuild cached shape
            // and vertex data that do not yet cover the new feature; UpdateExtent lets the extent
            // include it.
            LineFeatureSet.ShapeIndices = null;
            LineFeatureSet.UpdateExtent();
            lineLayer.AssignFastDrawnStates();
            LineFeatureSet.InvalidateVertices();

            // interplate
            DealLinePoints(f);
            LineFeatureSet.AttributesPopulated = true;
            // Categories are reapplied after the feature and its point handling are in place, so
            // the restored line is drawn with the right symbol.
            ResetLineCategory();

            // Both the map frame and its host control are invalidated so the change is repainted.
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();

            return f;
        }

        /// <summary>
        /// Add back to FeatuteSet
        /// Maintain FeatureSet's shapes' order
        /// </summary>
        private void Undo_RemoveLine(UndoRedoDataItem_RemoveLine di)
        {
            // The stored feature is detached from the map; its geometry and saved row are only
            // used to build the live replacement f.
            SketchLineFeature feature = di.Item as SketchLineFeature;
            SketchLineFeature f = ReAddSketchLineFeature(feature) as SketchLineFeature;

            if (feature.InterpolatedPoints != null && feature.InterpolatedPoints.Count > 0)
            {
                // Copies are made so the new feature does not share list instances with the stored
                // one; a null or empty list is left unset on f.
                f.InterpolatedPoints = new List<Coordinate>(feature.InterpolatedPoints);
            }
            if (feature.InterpolatedPoints_IncreaseDensity != null && feature.InterpolatedPoints_IncreaseDensity.Count > 0)
            {
                f.InterpolatedPoints_IncreaseDensity = new List<Coordinate>(feature.InterpolatedPoints_IncreaseDensity);
            }
            // Recreates the point features that draw the restored interpolation, since
            // ReAddSketchLineFeature does not rebuild them from these lists.
            ReInterpolateLine(f);

            // Areas
            foreach (UndoRedoDataItem_RemoveArea item in di.RemovedAreas)
            {
                // Areas removed together with the line come back too. Each item is repointed at
                // its rebuilt area so a later undo or redo on it touches the live feature.
                SketchAreaFeature area = ReAddArea(item.Item as SketchAreaFeature);
                item.Item = area;

                // Area's Node And Grid
                ReAddAreaGridAndNode(item);
            }
            // The area layer is refreshed and relabeled only when at least one area was restored.
            if (di.RemovedAreas.Count > 0)
            {
                AreaFeatureSet.ShapeIndices = null;
                AreaFeatureSet.UpdateExtent();
                AreaLayer.AssignFastDrawnStates();
                AreaFeatureSet.InvalidateVertices();
                AreaLayer.LabelLayer.CreateLabels();
            }

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();

            // Repoints the item at the new line so Redo's RemoveLine branch removes the feature
            // that is actually on the map.
            di.Item = f;
        }

        /// <summary>
        /// Adds up to two MultiPoint features to InterpolatePointFeatureSet for the line: one from
        /// InterpolatedPoints tagged Default and one from IncreaseDensityPoints tagged
        /// IncreaseDensity. Each carries a LineID taken from the line's own ID column. Each is
        /// recorded in its mapping keyed by the line, overwriting any earlier entry. A null or
        /// empty list adds nothing for that kind.
        /// </summary>
        private void ReInterpolateLine(SketchLineFeature line)
        {
            // Convert.ToInt32 throws if the ID cell is DBNull or not numeric, so the line's
            // attribute row must already be restored before this call.
            int lineID = Convert.ToInt32(line.DataRow["ID"]);
            if (line.InterpolatedPoints != null && line.InterpolatedPoints.Count > 0)
            {
                IFeature pointsFeature = new Feature(new MultiPoint(EnumerableExt.CastToPointArray(line.InterpolatedPoints)));
                InterpolatePointFeatureSet.Features.Add(pointsFeature);
                pointsFeature.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                pointsFeature.DataRow["PointType"] = (int)EInterpolatePointType.Default;
                pointsFeature.DataRow["LineID"] = lineID;

                InterpolatePointFeatureSet.ShapeIndices = null;
                InterpolatePointFeatureSet.UpdateExtent();
                interpolateLayer.AssignFastDrawnStates();
                InterpolatePointFeatureSet.InvalidateVertices();
                interpolateLayer.SetCategory(pointsFeature, InterpolatedPointCategory);
                // The mapping links this line to its point feature so that the feature can be
                // looked up by line later.
                interpolateFeatureMapping[line] = pointsFeature;
            }
            var points = line.IncreaseDensityPoints;
            if (points != null && points.Count > 0)
            {
                IFeature pointsFeature = new Feature(new MultiPoint(EnumerableExt.CastToPointArray(points)));
                InterpolatePointFeatureSet.Features.Add(pointsFeature);
                pointsFeature.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                pointsFeature.DataRow["PointType"] = (int)EInterpolatePointType.IncreaseDensity;
                pointsFeature.DataRow["LineID"] = lineID;

                InterpolatePointFeatureSet.ShapeIndices = null;
                InterpolatePointFeatureSet.UpdateExtent();
                interpolateLayer.AssignFastDrawnStates();
                InterpolatePointFeatureSet.InvalidateVertices();
                interpolateLayer.SetCategory(pointsFeature, InterpolatedPointCategory_IncreaseDensity);
                interpolateFeatureMapping_IncreaseDensity[line] = pointsFeature;
            }

            // Runs even when neither list had points.
            ResetIncreaseDensityCategory();
        }

        /// <summary>
        /// Rebuilds an area polygon for DotSpatial. The outer ring is reversed when
        /// counter-clockwise, so it is stored clockwise, and each hole is reversed when clockwise,
        /// so it is stored counter-clockwise. After the row is restored, the Lines column is split
        /// on '|' and ',' (for example "3|5,7" gives IDs 3, 5 and 7). Each ID is matched to a line
        /// currently in LineFeatureSet, and IDs with no match, or whose line is already listed, are
        /// skipped.
        /// </summary>
        private SketchAreaFeature ReAddArea(SketchAreaFeature area)
        {
            Polygon p = area.Geometry as Polygon;
            List<Coordinate> cs = new List<Coordinate>(p.Shell.Coordinates);
            if (p.Shell.IsCCW)
            {
                cs.Reverse();
            }
            Shape s = new Shape(FeatureType.Polygon);
            s.AddPart(cs, CoordinateType.Regular);
            foreach (var sub in p.Holes)
            {
                cs = new List<Coordinate>(sub.Coordinates);
                if (!sub.IsCCW)
                {
                    cs.Reverse();
                }
                s.AddPart(cs, CoordinateType.Regular);
            }
            SketchAreaFeature f = new SketchAreaFeature(s);
            AreaFeatureSet.Features.Add(f);

            // Keep Feature's ID
            f.DataRow.ItemArray = area.DataRowItemArrayBeforeRemoved;
            ResetUndoRedoItem(area, f);//Reset dataRowItemArrayBeforeRemoved and items

            // Lines
            string[] ids = f.DataRow["Lines"].ToString().Split(new string[] { "|", "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var lineID in ids)
            {
                // IDs are compared as strings, so "07" in the Lines column would not match a line
                // whose ID is 7.
                var lineFeature = LineFeatureSet.Features.FirstOrDefault(first => first is SketchLineFeature && first.DataRow["ID"].ToString() == lineID) as SketchLineFeature;
                if (lineFeature == null || f.Lines.Contains(lineFeature))
                {
                    continue;
                }
                f.Lines.Add(lineFeature);
            }

            return f;
        }

        /// <summary>
        /// Nodes are restored first because the grids are rebuilt against them; when no node comes
        /// back, the grids are skipped too.
        /// </summary>
        private void ReAddAreaGridAndNode(UndoRedoDataItem_RemoveArea area)
        {
            SketchAreaFeature sketchArea = area.Item as SketchAreaFeature;
            List<SketchGridNodeFeature> areaNodes = ReAddAreaNode(sketchArea, area.RemovedNodes);
            if (areaNodes.Count == 0)
            {
                return;
            }
            ReAddAreaGrid(sketchArea, area.RemovedGrids, areaNodes);
        }

        /// <summary>
        /// Unwraps the stored node features from their undo items and passes them to the overload
        /// below; null or empty input yields an empty list.
        /// </summary>
        private List<SketchGridNodeFeature> ReAddAreaNode(SketchAreaFeature area, List<UndoRedoDataItem_RemoveAreaNode> di_nodes)
        {
            List<SketchGridNodeFeature> nodes = new List<SketchGridNodeFeature>();
            if (di_nodes == null || di_nodes.Count == 0)
            {
                return nodes;
            }

            List<SketchGridNodeFeature> sketchNodes = di_nodes.Select(item => item.Item as SketchGridNodeFeature).ToList();

            return ReAddAreaNode(area, sketchNodes);
        }

        /// <summary>
        /// For each stored node, reuses the node already listed for this area in
        /// GridLayer.N_G_Feature when its point is equal in 2D. Otherwise it creates a new node
        /// feature at the stored X and Y, with the saved row and a GridNode whose NO is read from
        /// that row. The result follows input order and includes both reused and new nodes.
        /// </summary>
        private List<SketchGridNodeFeature> ReAddAreaNode(SketchAreaFeature area, List<SketchGridNodeFeature> nodes)
        {
            List<SketchGridNodeFeature> reAddedNodes = new List<SketchGridNodeFeature>();
            if (nodes == null || nodes.Count == 0)
            {
                return reAddedNodes;
            }

            List<SketchGridNodeFeature> areaNodes = new List<SketchGridNodeFeature>();
            Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> nodeGrids = null;
            // TryGetValue leaves nodeGrids null when the area has no entry, and then every stored
            // node is created anew.
            if (GridLayer.N_G_Feature.TryGetValue(area, out nodeGrids))
            {
                areaNodes.AddRange(nodeGrids.Keys);
            }

            foreach (SketchGridNodeFeature nf in nodes)
            {
                SketchGridNodeFeature nfeature = areaNodes.FirstOrDefault(first => first.Node.Point.Equals2D(nf.Node.Point));
                if (nfeature == null)
                {
                    // Only X and Y are copied, so any Z of the stored coordinate is dropped.
                    Coordinate c = new Coordinate(nf.Geometry.Coordinates[0].X, nf.Geometry.Coordinates[0].Y);
                    nfeature = new SketchGridNodeFeature(c);
                    GridLayer.NodeFeatureSet.Features.Add(nfeature);

                    // Keep Feature's ID
                    nfeature.DataRow.ItemArray = nf.DataRowItemArrayBeforeRemoved;

                    // Grid Node
                    nfeature.Node = new GridNode() { NO = Convert.ToInt32(nfeature.DataRow["NO"]), Point = c };

                    ResetUndoRedoItem(nf, nfeature);//Reset dataRowItemArrayBeforeRemoved and items
                }
                reAddedNodes.Add(nfeature);
            }

            // Node layer caches are refreshed once after the loop rather than per node.
            GridLayer.NodeFeatureSet.ShapeIndices = null;
            GridLayer.NodeFeatureSet.UpdateExtent();
            GridLayer.NodeLayer.AssignFastDrawnStates();

            return reAddedNodes;
        }

        /// <summary>
        /// Unwraps stored grid features from their undo items; does nothing for null or empty
        /// input.
        /// </summary>
        private void ReAddAreaGrid(SketchAreaFeature area, List<UndoRedoDataItem_RemoveAreaGrid> di_grids, List<SketchGridNodeFeature> nodes)
        {
            if (di_grids == null || di_grids.Count == 0)
            {
                return;
            }

            List<SketchGridFeature> sketchGrids = di_grids.Select(item => item.Item as SketchGridFeature).ToList();
            ReAddAreaGrid(area, sketchGrids, nodes);
        }

        /// <summary>
        /// Rebuilds each grid through the per-grid overload, which receives the restored nodes,
        /// then refreshes the grid layer's caches once. Returns the rebuilt grids in input order,
        /// or an empty list for null or empty input.
        /// </summary>
        private List<SketchGridFeature> ReAddAreaGrid(SketchAreaFeature area, List<SketchGridFeature> grids, List<SketchGridNodeFeature> nodes)
        {
            List<SketchGridFeature> reAddedGrids = new List<SketchGridFeature>();
            if (grids == null || grids.Count == 0)
            {
                return reAddedGrids;
            }

            foreach (SketchGridFeature item in grids)
            {
                SketchGridFeature grid = ReAddAreaGrid(area, item, nodes);
                reAddedGrids.Add(grid);
            }

            GridLayer.GridFeatureSet.ShapeIndices = null;
            GridLayer.GridFeatureSet.UpdateExtent();
            GridLayer.GridLayer.AssignFastDrawnStates();

            return reAddedGrids;
        }

        #region Redo

        /// <summary>
        /// Mirror of Undo: pops the newest item from RedoList, re-applies it and pushes it onto
        /// UndoList, doing nothing when RedoList is empty.
        /// </summary>
        public void Redo()
        {
            if (UndoRedoManagement.Instance.RedoList.Count == 0)
            {
                return;
            }
            UndoRedoDataItemBase dataItem = UndoRedoManagement.Instance.RedoList.Pop();

            if (dataItem is UndoRedoDataItem_SetTerminalPoint)
            {
                // As in Undo, this branch returns before the UndoList push at the end.
                RedoSetTerminalPoint(dataItem as UndoRedoDataItem_SetTerminalPoint);
                return;
            }
            else if (dataItem is UndoRedoDataItem_GridPartition)
            {
                Redo_GridPartition(dataItem as UndoRedoDataItem_GridPartition);
            }
            else if (dataItem is UndoRedoDataItem_SetLineType)
            {
                Redo_SetLineType(dataItem as UndoRedoDataItem_SetLineType);
            }
            else if (dataItem is UndoRedoDataItem_MergeGrid)
            {
                Redo_MergeGrid(dataItem as UndoRedoDataItem_MergeGrid);
            }
            else if (dataItem is UndoRedoDataItem_MovePoint_MergedGridNode)
            {
                Redo_MovePoint_MergedGridNode(dataItem as UndoRedoDataItem_MovePoint_MergedGridNode);
            }
            else if (dataItem is UndoRedoDataItem_RemoveMergedGrid)
            {
                Redo_RemoveMergedGrid(dataItem as UndoRedoDataItem_RemoveMergedGrid);
            }
            else if (dataItem is UndoRedoDataItem_AddMergedGrid)
            {
                Redo_AddMergedGrid(dataItem as UndoRedoDataItem_AddMergedGrid);
            }
            else if (dataItem is UndoRedoDataItem_RemoveAreaGrid)
            {
                Redo_RemoveAreaGrid(dataItem as UndoRedoDataItem_RemoveAreaGrid);
            }
            else if (dataItem is UndoRedoDataItem_ImportGrid)
            {
                Redo_ImportGrid(dataItem as UndoRedoDataItem_ImportGrid);
            }
            else if (dataItem is UndoRedoDataItem_ImportGrid_Clear)
            {
                Redo_ImportGrid_Clear(dataItem as UndoRedoDataItem_ImportGrid_Clear);
            }
            else
            {
                if (dataItem.Item is SketchLineFeature)
                {
                    SketchLineFeature line = dataItem.Item as SketchLineFeature;

                    if (dataItem.Operator == Operator.AddLine)
                    {
                        Redo_AddLine(dataItem as UndoRedoDataItem_AddLine);
                    }
                    else if (dataItem.Operator == Operator.RemoveLine)
                    {
                        // Redoing a removal only takes the line out of LineFeatureSet. It relies
                        // on Undo_RemoveLine having repointed the item at the live feature.
                        LineFeatureSet.Features.Remove(line);
                    }
                    else if (dataItem.Operator == Operator.MovePoint_Line)
                    {
                        RedoSketchLineFeatureMovePoint(dataItem as UndoRedoDataItem_MovePoint_Line);
                    }
                    else if (dataItem.Operator == Operator.AddPoint)
                    {
                        RedoSketchLineFeatureAddPoint(dataItem as UndoRedoDataItem_AddPoint);
                    }
                    else if (dataItem.Operator == Operator.RemovePoint)
                    {
                        // Re-removing a point runs the add-point undo, the reverse of the swap
                        // made in Undo.
                        UndoSketchLineFeatureAddPoint(dataItem as UndoRedoDataItem_AddPoint);
                    }
                    else if (dataItem.Operator == Operator.Interpolate)
                    {
                        if (dataItem is UndoRedoDataItem_LineInterpolated_IncreaseDensity)
                        {
                            Redo_LineInterpolated_IncreaseDensity(dataItem as UndoRedoDataItem_LineInterpolated_IncreaseDensity);
                        }
                        else if (dataItem is UndoRedoDataItem_LineInterpolated)
                        {
                            Redo_LineInterpolated(dataItem as UndoRedoDataItem_LineInterpolated);
                        }
                    }
                    else if (dataItem.Operator == Operator.FetchLine)
                    {
                        if (dataItem is UndoRedoDataItem_FetchLine)
                        {
                            Redo_FetchLine(dataItem as UndoRedoDataItem_FetchLine);
                        }
                    }
                }
                else if (dataItem.Item is SketchAreaFeature)
                {
                    if (dataItem.Operator == Operator.RemoveArea)
                    {
                        Redo_RemoveArea(dataItem as UndoRedoDataItem_RemoveArea);
                    }
                    else if (dataItem.Operator == Operator.AddArea)
                    {
                        Redo_AddArea(dataItem as UndoRedoDataItem_AddArea);
                    }
                }
            }

            // Back on UndoList so the change can be undone again.
            UndoRedoManagement.Instance.UndoList.Push(dataItem);
        }

        #endregion Redo

        #endregion Undo/Redo
        #endregion Methods
    }
}
