/*
 * Undo and redo handlers for the sketch map group: each takes one recorded data item, applies or
 * reverses a single edit on line features, interpolation point features or area features, and then
 * refreshes feature-set indices, extents, categories and the map frame. Several handlers swap
 * state with their data item so that the same item can later be played in the other direction. The
 * add-point handlers put the line's previous coordinates into di.Points, and the interpolation
 * handler exchanges every interpolation setting between the line and the item. Re-adding a removed
 * feature produces a new feature object, so the handlers write that object back into the item and
 * later steps act on the live feature. The set-terminal-point handlers step the shared undo
 * manager three times and then push their own item onto the opposite stack.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.NTSExtension;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    /// <summary>
    /// Sketch地图组类
    /// </summary>
    public partial class SketchMapGroup : MapGroup
    {
        #region 撤销/重做

        /// <summary>
        /// Rebuilds the removed grid feature gf of an area from the node features in nodes. Each
        /// ring vertex of gf is matched to a node by 2D position. A new polygon is made from the
        /// matched nodes, and the attribute row saved at removal is restored. The node-to-grid and
        /// grid-to-node maps are then registered, and every corner node's "Grids" column is
        /// rewritten. Returns the new feature, which is a different object from gf.
        /// </summary>
        private SketchGridFeature ReAddAreaGrid(SketchAreaFeature area, SketchGridFeature gf, List<SketchGridNodeFeature> nodes)
        {
            // The per-area node-to-grid map is created and stored on first use, so later lookups
            // for this area find the same dictionary.
            Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> nodeGrids;
            if (!GridLayer.N_G_Feature.TryGetValue(area, out nodeGrids))
            {
                nodeGrids = new Dictionary<SketchGridNodeFeature, List<SketchGridFeature>>();
                GridLayer.N_G_Feature[area] = nodeGrids;
            }
            Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> gridNodes;
            if (!GridLayer.G_N_Feature.TryGetValue(area, out gridNodes))
            {
                gridNodes = new Dictionary<SketchGridFeature, List<SketchGridNodeFeature>>();
                GridLayer.G_N_Feature[area] = gridNodes;
            }

            var cornerNodes = new List<SketchGridNodeFeature>();
            // Length - 1 skips the closing coordinate, which repeats the first; a four-cornered
            // ring has 5 coordinates, so i runs from 0 to 3.
            for (var i = 0; i < gf.Geometry.Coordinates.Length - 1; i++)
            {
                // A vertex with no node at the same X and Y is skipped, so the rebuilt polygon can
                // have fewer corners than gf.
                var node = nodes.FirstOrDefault(first => first.Node.Point.Equals2D(gf.Geometry.Coordinates[i]));
                if (node == null)
                    continue;
                cornerNodes.Add(node);
            }

            var coordinates = new List<Coordinate>();
            foreach (var n in cornerNodes)
            {
                coordinates.Add(n.Node.Point);
            }
            // Close the ring again; this needs at least one matched node, since coordinates[0]
            // fails on an empty list.
            coordinates.Add(coordinates[0]);
            var newGf = new SketchGridFeature(coordinates);
            GridLayer.GridFeatureSet.Features.Add(newGf);

            // Restores the attributes captured when gf was removed; the NO and ID values read
            // below come from this restored row.
            newGf.DataRow.ItemArray = gf.DataRowItemArrayBeforeRemoved;
            newGf.Grid = new Grid()
            {
                NO = Convert.ToInt32(newGf.DataRow["NO"])
            };
            foreach (var node in cornerNodes)
            {
                newGf.Grid.NodeNOs.Add(node.Node.NO);
            }
            // The corner list is stored as the grid's node list and also drives the node-to-grid
            // registration below, so both maps list the same nodes.
            gridNodes[newGf] = cornerNodes;

            List<SketchGridFeature> gfs;
            foreach (var node in cornerNodes)
            {
                if (nodeGrids.TryGetValue(node, out gfs))
                {
                    gfs.Add(newGf);
                }
                else
                {
                    gfs = new List<SketchGridFeature>() { newGf };
                    nodeGrids[node] = gfs;
                }
                // The "Grids" column is rebuilt from every grid now listed for the node, in list
                // order; grids with IDs 4 and then 9 give "4,9".
                string grids = gfs[0].DataRow["ID"].ToString();
                for (int i = 1; i < gfs.Count; i++)
                {
                    grids = grids + "," + gfs[i].DataRow["ID"].ToString();
                }
                node.DataRow["Grids"] = grids;
            }

            // Runs only after newGf has its geometry, attributes, Grid and map entries set, and
            // receives both the removed feature and its replacement.
            ResetUndoRedoItem(gf, newGf);

            return newGf;
        }
       
        #region 线段要素相关的撤销重做

        /// <summary>
        /// Removes the line from LineFeatureSet only; no extent update or repaint happens here.
        /// </summary>
        private void Redo_RemoveLine(UndoRedoDataItem_RemoveLine di)
        {
            LineFeatureSet.Features.Remove(di.Item);
        }
        /// <summary>
        /// Writes the saved coordinates back into the line's existing coordinate objects, index by
        /// index. It then updates the mapped original-point features: the terminal feature takes
        /// the first and last coordinates as its two points, and the internal feature takes the
        /// coordinates offset by one. For a 4-coordinate line, the terminal feature gets [0] and
        /// [3], and a 2-point internal feature gets [1] and [2]. The line loop indexes
        /// OriginalCoordinates by the line's own length.
        /// </summary>
        private void UndoSketchLineFeatureMovePoint(UndoRedoDataItem_MovePoint_Line di)
        {
            // Returns without changing anything when the item is missing, is not a line, or holds
            // no saved coordinates.
            if (di == null || !(di.Item is SketchLineFeature) || di.OriginalCoordinates == null || di.OriginalCoordinates.Length == 0)
                return;

            SketchLineFeature lineFeature = di.Item as SketchLineFeature;
            for (int i = 0; i < lineFeature.Geometry.Coordinates.Length; i++)
            {
                lineFeature.Geometry.Coordinates[i].X = di.OriginalCoordinates[i].X;
                lineFeature.Geometry.Coordinates[i].Y = di.OriginalCoordinates[i].Y;
            }
            IFeature f;
            if (originalFeatureMapping_Terminal.TryGetValue(lineFeature, out f))
            {
                f.Geometry.Coordinates[0].X = di.OriginalCoordinates[0].X;
                f.Geometry.Coordinates[0].Y = di.OriginalCoordinates[0].Y;
                f.Geometry.Coordinates[1].X = di.OriginalCoordinates[di.OriginalCoordinates.Length - 1].X;
                f.Geometry.Coordinates[1].Y = di.OriginalCoordinates[di.OriginalCoordinates.Length - 1].Y;
            }
            if (originalFeatureMapping_Internal.TryGetValue(lineFeature, out f))
            {
                for (int i = 0; i < f.Geometry.Coordinates.Length; i++)
                {
                    f.Geometry.Coordinates[i].X = di.OriginalCoordinates[i + 1].X;
                    f.Geometry.Coordinates[i].Y = di.OriginalCoordinates[i + 1].Y;
                }
            }

            // The coordinates were edited in place, so the vertex caches of both feature sets are
            // invalidated before categories are reset and the frame is repainted.
            LineFeatureSet.InvalidateVertices();
            OriginalPointFeatureSet.InvalidateVertices();

            ResetLineCategory();
            ResetOriginalPointCategory();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
        /// <summary>
        /// Mirror of the undo step, using di.Coordinates (the moved positions) instead of
        /// OriginalCoordinates, with the same terminal and offset-by-one internal mapping.
        /// </summary>
        private void RedoSketchLineFeatureMovePoint(UndoRedoDataItem_MovePoint_Line di)
        {
            if (di == null || !(di.Item is SketchLineFeature) || di.Coordinates == null || di.Coordinates.Length == 0)
                return;

            SketchLineFeature lineFeature = di.Item as SketchLineFeature;
            for (int i = 0; i < lineFeature.Geometry.Coordinates.Length; i++)
            {
                lineFeature.Geometry.Coordinates[i].X = di.Coordinates[i].X;
                lineFeature.Geometry.Coordinates[i].Y = di.Coordinates[i].Y;
            }
            IFeature f;
            if (originalFeatureMapping_Terminal.TryGetValue(lineFeature, out f))
            {
                f.Geometry.Coordinates[0].X = di.Coordinates[0].X;
                f.Geometry.Coordinates[0].Y = di.Coordinates[0].Y;
                f.Geometry.Coordinates[1].X = di.Coordinates[di.Coordinates.Length - 1].X;
                f.Geometry.Coordinates[1].Y = di.Coordinates[di.Coordinates.Length - 1].Y;
            }
            if (originalFeatureMapping_Internal.TryGetValue(lineFeature, out f))
            {
                for (int i = 0; i < f.Geometry.Coordinates.Length; i++)
                {
                    f.Geometry.Coordinates[i].X = di.Coordinates[i + 1].X;
                    f.Geometry.Coordinates[i].Y = di.Coordinates[i + 1].Y;
                }
            }

            LineFeatureSet.InvalidateVertices();
            OriginalPointFeatureSet.InvalidateVertices();

            ResetLineCategory();
            ResetOriginalPointCategory();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Replaces the line's geometry with the parts stored in di.Points, skipping any part with
        /// fewer than 2 coordinates. The line's current coordinates are stored back into di.Points,
        /// so the item then holds what a redo must restore.
        /// </summary>
        private void UndoSketchLineFeatureAddPoint(UndoRedoDataItem_AddPoint di)
        {
            if (di == null || !(di.Item is SketchLineFeature) || di.Points == null || di.Points.Count == 0)
                return;

            SketchLineFeature lineFeature = di.Item as SketchLineFeature;
            // Must run before UpdateFromShape so that CoordinatesBeforeAddRemovePoint holds the
            // geometry being replaced, which is moved into di.Points two steps later.
            lineFeature.SaveCoordinatesBeforeAddRemovePoint();
            Shape shape = new Shape(LineFeatureSet.FeatureType);
            foreach (var item in di.Points)
            {
                if (item.Count < 2)
                    continue;
                shape.AddPart(item, LineFeatureSet.CoordinateType);
            }

            di.Points = lineFeature.CoordinatesBeforeAddRemovePoint;
            lineFeature.UpdateFromShape(shape);

            // Clearing ShapeIndices makes the feature set rebuild its shape indices after the
            // geometry change; the extent and fast-draw states are refreshed to match.
            LineFeatureSet.ShapeIndices = null;
            LineFeatureSet.UpdateExtent();
            lineLayer.AssignFastDrawnStates();
            LineFeatureSet.InvalidateVertices();

            // 增加Vertex点
            DealVertexAddedOrRemoved(lineFeature, false);

            ResetLineCategory();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
        /// <summary>
        /// Same swap as the undo step; the only difference is that true is passed to
        /// DealVertexAddedOrRemoved.
        /// </summary>
        private void RedoSketchLineFeatureAddPoint(UndoRedoDataItem_AddPoint di)
        {
            if (di == null || !(di.Item is SketchLineFeature) || di.Points == null || di.Points.Count == 0)
                return;

            SketchLineFeature lineFeature = di.Item as SketchLineFeature;
            lineFeature.SaveCoordinatesBeforeAddRemovePoint();
            Shape shape = new Shape(LineFeatureSet.FeatureType);
            foreach (var item in di.Points)
            {
                if (item.Count < 2)
                    continue;
                shape.AddPart(item, LineFeatureSet.CoordinateType);
            }

            di.Points = lineFeature.CoordinatesBeforeAddRemovePoint;
            lineFeature.UpdateFromShape(shape);

            LineFeatureSet.ShapeIndices = null;
            LineFeatureSet.UpdateExtent();
            lineLayer.AssignFastDrawnStates();
            LineFeatureSet.InvalidateVertices();

            // 增加Vertex点
            DealVertexAddedOrRemoved(lineFeature, true);

            ResetLineCategory();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        // 修改线段的起始端点
        private void UndoSetTerminalPoint(UndoRedoDataItem_SetTerminalPoint di)
        {
            // Undoes the next three entries of the shared undo stack, then pushes di onto the redo
            // stack so that a later redo reaches RedoSetTerminalPoint, which redoes three entries
            // in turn.
            Undo();
            Undo();
            Undo();

            UndoRedoManagementLibrary.UndoRedoManagement.Instance.RedoList.Push(di);
        }
        private void RedoSetTerminalPoint(UndoRedoDataItem_SetTerminalPoint di)
        {
            Redo();
            Redo();
            Redo();

            UndoRedoManagementLibrary.UndoRedoManagement.Instance.UndoList.Push(di);
        }

        /// <summary>
        /// Toggle swap: the line takes the item's flag, and the item's flag is inverted. If the
        /// item holds true, the line becomes true and the item false, so the next call sets the
        /// line back to false. Undo and redo are identical for this reason.
        /// </summary>
        private void Undo_LineInterpolated_IncreaseDensity(UndoRedoDataItem_LineInterpolated_IncreaseDensity di)
        {
            if (di == null || !(di.Item is SketchLineFeature))
                return;

            SketchLineFeature li = di.Item as SketchLineFeature;
            li.IsIncreaseDensity = di.IsIncreaseDensity;
            di.IsIncreaseDensity = !di.IsIncreaseDensity;
        }

        private void Redo_LineInterpolated_IncreaseDensity(UndoRedoDataItem_LineInterpolated_IncreaseDensity di)
        {
            if (di == null || !(di.Item is SketchLineFeature))
                return;

            SketchLineFeature li = di.Item as SketchLineFeature;
            li.IsIncreaseDensity = di.IsIncreaseDensity;
            di.IsIncreaseDensity = !di.IsIncreaseDensity;
        }

        /// <summary>
        /// Applies the swap to the main line and then to each line in OtherLineInterpolated; redo
        /// runs the same calls because each single step is its own inverse.
        /// </summary>
        private void Undo_LineInterpolated(UndoRedoDataItem_LineInterpolated di)
        {
            Undo_Redo_LineInterpolated_Single(di);

            foreach (var ndi in di.OtherLineInterpolated)
            {
                Undo_Redo_LineInterpolated_Single(ndi);
            }
        }

        private void Redo_LineInterpolated(UndoRedoDataItem_LineInterpolated di)
        {
            Undo_Redo_LineInterpolated_Single(di);

            foreach (var ndi in di.OtherLineInterpolated)
            {
                Undo_Redo_LineInterpolated_Single(ndi);
            }
        }
        /// <summary>
        /// Exchanges the interpolation state between the line and the data item, so calling it
        /// twice restores the start. It then removes the line's existing interpolation point
        /// features and rebuilds them from the restored state: one multipoint for the default
        /// points and one for the increase-density points. Point lists are copied, so the line and
        /// the item never share a list, and an empty list is stored as null.
        /// </summary>
        private void Undo_Redo_LineInterpolated_Single(UndoRedoDataItem_LineInterpolated di)
        {
            if (di == null || !(di.Item is SketchLineFeature))
                return;

            SketchLineFeature li = di.Item as SketchLineFeature;

            // Snapshot of the line's current state, taken before the line is overwritten, so it
            // can be handed to the item afterwards.
            bool _IsRegenerated = li.IsRegenerated;
            bool _IsInterpolateUserOriginalPoints = li.IsInterpolateUserOriginalPoints;
            int _InterpolateType = (int)li.InterpolateType;
            double _InterpolateValue = li.InterpolateValue;
            bool _IsIncreaseDensity = li.IsIncreaseDensity;
            List<Coordinate> _InterpolatedPoints = null;
            if (li.InterpolatedPoints != null && li.InterpolatedPoints.Count > 0)
            {
                _InterpolatedPoints = new List<Coordinate>(li.InterpolatedPoints);
            }
            List<Coordinate> _InterpolatedPoints_IncreaseDensity = null;
            if (li.InterpolatedPoints_IncreaseDensity != null && li.InterpolatedPoints_IncreaseDensity.Count > 0)
            {
                _InterpolatedPoints_IncreaseDensity = new List<Coordinate>(li.InterpolatedPoints_IncreaseDensity);
            }

            // Applies the item's state to the line; InterpolateType is held in the item as an int
            // and cast back here.
            li.IsRegenerated = di.IsRegenerated;
            li.IsInterpolateUserOriginalPoints = di.IsInterpolateUserOriginalPoints;
            li.InterpolateType = (InterpolateType)di.InterpolateType;
            li.InterpolateValue = di.InterpolateValue;
            li.IsIncreaseDensity = di.IsIncreaseDensity;
            li.InterpolatedPoints = null;
            if (di.InterpolatedPoints != null && di.InterpolatedPoints.Count > 0)
            {
                li.InterpolatedPoints = new List<Coordinate>(di.InterpolatedPoints);
            }
            li.InterpolatedPoints_IncreaseDensity = null;
            if (di.InterpolatedPoints_IncreaseDensity != null && di.InterpolatedPoints_IncreaseDensity.Count > 0)
            {
                li.InterpolatedPoints_IncreaseDensity = new List<Coordinate>(di.InterpolatedPoints_IncreaseDensity);
            }

            // The item now holds the state the line had before this call, ready for the opposite
            // operation.
            di.IsRegenerated = _IsRegenerated;
            di.IsInterpolateUserOriginalPoints = _IsInterpolateUserOriginalPoints;
            di.InterpolateType = _InterpolateType;
            di.InterpolateValue = _InterpolateValue;
            di.IsIncreaseDensity = _IsIncreaseDensity;
            di.InterpolatedPoints = _InterpolatedPoints;
            di.InterpolatedPoints_IncreaseDensity = _InterpolatedPoints_IncreaseDensity;

            IFeature interpolatedFeature;
            // Old display features are removed from both the point set and the mapping before new
            // ones are built, so at most one feature of each kind remains mapped per line.
            if (interpolateFeatureMapping.TryGetValue(li, out interpolatedFeature))
            {
                InterpolatePointFeatureSet.Features.Remove(interpolatedFeature);
                interpolateFeatureMapping.Remove(li);
            }
            if (interpolateFeatureMapping_IncreaseDensity.TryGetValue(li, out interpolatedFeature))
            {
                InterpolatePointFeatureSet.Features.Remove(interpolatedFeature);
                interpolateFeatureMapping_IncreaseDensity.Remove(li);
            }

            // The line's ID is written into each rebuilt point feature's LineID column to tie the
            // points to their line.
            var lineID = Convert.ToInt32(li.DataRow["ID"]);
            if (li.InterpolatedPoints != null && li.InterpolatedPoints.Count > 0)
            {
                MultiPoint ips = new MultiPoint(li.InterpolatedPoints.CastToPointArray());
                interpolatedFeature = new Feature(ips);
                InterpolatePointFeatureSet.Features.Add(interpolatedFeature);
                // Each rebuilt feature takes its ID from ElementID.Instance.InterpolatedPointID
                // instead of reusing the ID of the removed feature.
                interpolatedFeature.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                interpolatedFeature.DataRow["PointType"] = (int)EInterpolatePointType.Default;
                interpolatedFeature.DataRow["LineID"] = lineID;
                InterpolatePointFeatureSet.ShapeIndices = null;
                InterpolatePointFeatureSet.UpdateExtent();
                interpolateLayer.AssignFastDrawnStates();
                InterpolatePointFeatureSet.InvalidateVertices();
                interpolateLayer.SetCategory(interpolatedFeature, InterpolatedPointCategory);
                interpolateFeatureMapping[li] = interpolatedFeature;
            }
            // This branch reads the IncreaseDensityPoints property, not the
            // InterpolatedPoints_IncreaseDensity list restored above.
            var increaseDensityPoints = li.IncreaseDensityPoints;
            if (increaseDensityPoints != null && increaseDensityPoints.Count > 0)
            {
                MultiPoint ips = new MultiPoint(increaseDensityPoints.CastToPointArray());
                interpolatedFeature = new Feature(ips);
                InterpolatePointFeatureSet.Features.Add(interpolatedFeature);
                interpolatedFeature.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                interpolatedFeature.DataRow["PointType"] = (int)EInterpolatePointType.IncreaseDensity;
                interpolatedFeature.DataRow["LineID"] = lineID;
                InterpolatePointFeatureSet.ShapeIndices = null;
                InterpolatePointFeatureSet.UpdateExtent();
                interpolateLayer.AssignFastDrawnStates();
                InterpolatePointFeatureSet.InvalidateVertices();
                interpolateLayer.SetCategory(interpolatedFeature, InterpolatedPointCategory_IncreaseDensity);
                interpolateFeatureMapping_IncreaseDensity[li] = interpolatedFeature;
            }
            ResetIncreaseDensityCategory();
        }

        /// <summary>
        /// Swaps the interpolation state back first, while the line is still in the feature set,
        /// and then removes the line. Nothing happens unless both the add-line item and the
        /// interpolation item are present.
        /// </summary>
        private void Undo_FetchLine(UndoRedoDataItem_FetchLine di)
        {
            if (di == null || !(di.Item is SketchLineFeature) || di.DataItem_AddLine == null || di.DataItem_LineInterpolated == null)
                return;

            Undo_Redo_LineInterpolated_Single(di.DataItem_LineInterpolated);

            SketchLineFeature li = di.DataItem_AddLine.Item as SketchLineFeature;
            LineFeatureSet.Features.Remove(li);
        }

        /// <summary>
        /// ReAddSketchLineFeature returns a new feature, so all three item references are pointed
        /// at it before the interpolation swap. That swap reads di.Item and keys the point-feature
        /// mappings on the line.
        /// </summary>
        private void Redo_FetchLine(UndoRedoDataItem_FetchLine di)
        {
            if (di == null || !(di.Item is SketchLineFeature) || di.DataItem_AddLine == null || di.DataItem_LineInterpolated == null)
                return;

            IFeature feature = ReAddSketchLineFeature(di.Item as SketchLineFeature);
            di.Item = feature;
            di.DataItem_AddLine.Item = feature;
            di.DataItem_LineInterpolated.Item = feature;

            Undo_Redo_LineInterpolated_Single(di.DataItem_LineInterpolated);
        }

        #endregion 线段要素撤销/重做

        #region 面要素相关的撤销重做

        /// <summary>
        /// The re-added area replaces di.Item before ReAddAreaGridAndNode runs, which receives the
        /// whole item. The area layer's indices, extent, draw states and labels are then rebuilt,
        /// and the frame is repainted.
        /// </summary>
        private void Undo_RemoveArea(UndoRedoDataItem_RemoveArea di)
        {
            SketchAreaFeature sf = ReAddArea(di.Item as SketchAreaFeature);
            di.Item = sf;
            ReAddAreaGridAndNode(di);
            AreaFeatureSet.ShapeIndices = null;
            AreaFeatureSet.UpdateExtent();
            AreaLayer.AssignFastDrawnStates();
            AreaFeatureSet.InvalidateVertices();
            AreaLayer.LabelLayer.CreateLabels();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Redo_RemoveArea(UndoRedoDataItem_RemoveArea di)
        {
            // Removes di.Item from GridLayer.AreaFeatureSet and refreshes the area layer; the
            // area's grids and nodes are not touched here.
            GridLayer.AreaFeatureSet.Features.Remove(di.Item);
            AreaFeatureSet.ShapeIndices = null;
            AreaFeatureSet.UpdateExtent();
            AreaLayer.AssignFastDrawnStates();
            AreaFeatureSet.InvalidateVertices();
            AreaLayer.LabelLayer.CreateLabels();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Same removal and refresh as Redo_RemoveArea, reversing an area addition.
        /// </summary>
        private void Undo_AddArea(UndoRedoDataItem_AddArea di)
        {
            GridLayer.AreaFeatureSet.Features.Remove(di.Item);
            AreaFeatureSet.ShapeIndices = null;
            AreaFeatureSet.UpdateExtent();
            AreaLayer.AssignFastDrawnStates();
            AreaFeatureSet.InvalidateVertices();
            AreaLayer.LabelLayer.CreateLabels();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
        /// <summary>
        /// ReAddArea returns a new feature object, which is stored in di.Item so that a later undo
        /// removes the feature actually on the map.
        /// </summary>
        private void Redo_AddArea(UndoRedoDataItem_AddArea di)
        {
            SketchAreaFeature sf = ReAddArea(di.Item as SketchAreaFeature);
            di.Item = sf;
            AreaFeatureSet.ShapeIndices = null;
            AreaFeatureSet.UpdateExtent();
            AreaLayer.AssignFastDrawnStates();
            AreaFeatureSet.InvalidateVertices();
            AreaLayer.LabelLayer.CreateLabels();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        #endregion 面要素撤销/重做

        #endregion 撤销/重做
    }
}
