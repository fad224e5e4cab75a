/*
 * Reverts and reapplies sketch edits for undo and redo: grid partitions of area features,
 * line-type changes, merged-grid rebuilds, adding and removing single merged grids, and moves of
 * merged-grid nodes. Each operation reads its matching UndoRedoDataItem, removes one set of
 * features from GridLayer or MergedGridLayer, and re-adds the other set as fresh instances. The
 * new instances are written back into the data item so the next undo or redo works on the features
 * now in the layer. Merged nodes must be re-added before merged grids, because a grid finds its
 * corners by looking up nodes at the same coordinates. Every handler ends by invalidating the map
 * frame and its parent so the map redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotSpatial.Controls;
using DotSpatial.Data;
using GridLibrary;
using System.Data;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using UndoRedoManagementLibrary;
using System.Drawing;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        #region redo/undo method

        private void Undo_GridPartition(UndoRedoDataItem_GridPartition di)
        {
            // remove the grided node from node feature set
            GridLayer.NodeFeatureSet.FeatureRemoved -= GridLayer.NodeFeatureSet_FeatureRemoved;
            // Both FeatureRemoved handlers stay detached for the whole removal pass, so
            // GridLayer's own removal handling does not run for these removals. They are attached
            // again before anything is re-added.
            GridLayer.GridFeatureSet.FeatureRemoved -= GridLayer.GridFeatureSet_FeatureRemoved;

            // First pass: for each partitioned area, drop the partition's nodes and grids and the
            // area's entries in N_G_Feature and G_N_Feature. Items that are not SketchAreaFeature
            // are skipped.
            foreach (var areaFeature in di.AreaFeatures)
            {
                SketchAreaFeature sf = areaFeature as SketchAreaFeature;
                if (sf == null) continue;

                List<IFeature> nodes;
                if (di.NodeFeatures.TryGetValue(areaFeature, out nodes))
                {
                    foreach (var node in nodes)
                    {
                        GridLayer.NodeFeatureSet.Features.Remove(node);
                    }
                }

                GridLayer.N_G_Feature.Remove(sf);

                List<IFeature> grids;
                if (di.GridFeatures.TryGetValue(areaFeature, out grids))
                {
                    foreach (var grid in grids)
                    {
                        GridLayer.GridFeatureSet.Features.Remove(grid);
                    }
                }

                GridLayer.G_N_Feature.Remove(sf);
            }

            // recover the original grid node
            GridLayer.NodeFeatureSet.FeatureRemoved += GridLayer.NodeFeatureSet_FeatureRemoved;
            GridLayer.GridFeatureSet.FeatureRemoved += GridLayer.GridFeatureSet_FeatureRemoved;
            // Second pass: rebuild the pre-partition nodes and grids for each area from the copies
            // saved in the data item.
            foreach (var areaFeature in di.AreaFeatures)
            {
                SketchAreaFeature sf = areaFeature as SketchAreaFeature;
                if (sf == null) continue;

                // If no original nodes were saved for this area, this stays empty and
                // ReAddAreaGrid receives an empty node list.
                List<SketchGridNodeFeature> reaNodes = new List<SketchGridNodeFeature>();
                List<IFeature> nodes;
                if (di.OriginalNodeFeatures.TryGetValue(areaFeature, out nodes))
                {
                    List<SketchGridNodeFeature> lstNodes = nodes.Select(item => item as SketchGridNodeFeature).ToList();
                    reaNodes = ReAddAreaNode(sf, lstNodes);

                    // The saved entry is replaced with the instances actually added, so a later
                    // redo removes the live features. If nothing was re-added, the key stays
                    // removed, and a later TryGetValue finds nothing to remove for this area.
                    di.OriginalNodeFeatures.Remove(sf);

                    if (reaNodes.Count > 0)
                    {
                        di.OriginalNodeFeatures[sf] = reaNodes.Select(item => item as IFeature).ToList();
                    }
                }
                

                List<IFeature> grids;
                if (di.OriginalGridFeatures.TryGetValue(areaFeature, out grids))
                {
                    List<SketchGridFeature> lstGrids = grids.Select(item => item as SketchGridFeature).ToList();
                    // The grids are rebuilt against the nodes re-added just above, so they link to
                    // the live node instances rather than the stale saved ones.
                    List<SketchGridFeature> reaGrids = ReAddAreaGrid(sf, lstGrids, reaNodes);

                    di.OriginalGridFeatures.Remove(sf);

                    if (reaGrids.Count > 0)
                    {
                        di.OriginalGridFeatures[sf] = reaGrids.Select(item => item as IFeature).ToList();
                    }
                }
            }

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Mirror of Undo_GridPartition with the roles swapped: it removes the original features
        /// and re-adds the partition's nodes and grids. It then stores the new instances back into
        /// NodeFeatures and GridFeatures.
        /// </summary>
        private void Redo_GridPartition(UndoRedoDataItem_GridPartition di)
        {
            // remove the original node from node feature set
            GridLayer.NodeFeatureSet.FeatureRemoved -= GridLayer.NodeFeatureSet_FeatureRemoved;
            GridLayer.GridFeatureSet.FeatureRemoved -= GridLayer.GridFeatureSet_FeatureRemoved;

            foreach (var areaFeature in di.AreaFeatures)
            {
                SketchAreaFeature sf = areaFeature as SketchAreaFeature;
                if (sf == null) continue;

                List<IFeature> nodes;
                if (di.OriginalNodeFeatures.TryGetValue(areaFeature, out nodes))
                {
                    foreach (var node in nodes)
                    {
                        GridLayer.NodeFeatureSet.Features.Remove(node);
                    }
                }

                GridLayer.N_G_Feature.Remove(sf);

                List<IFeature> grids;
                if (di.OriginalGridFeatures.TryGetValue(areaFeature, out grids))
                {
                    foreach (var grid in grids)
                    {
                        GridLayer.GridFeatureSet.Features.Remove(grid);
                    }
                }

                GridLayer.G_N_Feature.Remove(sf);
            }

            // recover the grided node
            GridLayer.NodeFeatureSet.FeatureRemoved += GridLayer.NodeFeatureSet_FeatureRemoved;
            GridLayer.GridFeatureSet.FeatureRemoved += GridLayer.GridFeatureSet_FeatureRemoved;
            foreach (var areaFeature in di.AreaFeatures)
            {
                SketchAreaFeature sf = areaFeature as SketchAreaFeature;
                if (sf == null) continue;

                List<SketchGridNodeFeature> reaNodes = new List<SketchGridNodeFeature>();
                List<IFeature> nodes;
                if (di.NodeFeatures.TryGetValue(areaFeature, out nodes))
                {
                    List<SketchGridNodeFeature> lstNodes = nodes.Select(item => item as SketchGridNodeFeature).ToList();
                    reaNodes = ReAddAreaNode(sf, lstNodes);

                    di.NodeFeatures.Remove(sf);

                    if (reaNodes.Count > 0)
                    {
                        di.NodeFeatures[sf] = reaNodes.Select(item => item as IFeature).ToList();
                    }
                }


                List<IFeature> grids;
                if (di.GridFeatures.TryGetValue(areaFeature, out grids))
                {
                    List<SketchGridFeature> lstGrids = grids.Select(item => item as SketchGridFeature).ToList();
                    List<SketchGridFeature> reaGrids = ReAddAreaGrid(sf, lstGrids, reaNodes);

                    di.GridFeatures.Remove(sf);

                    if (reaGrids.Count > 0)
                    {
                        di.GridFeatures[sf] = reaGrids.Select(item => item as IFeature).ToList();
                    }
                }
            }

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Undo_SetLineType(UndoRedoDataItem_SetLineType di)
        {
            SketchAreaFeature itemAreaFea = di.Item as SketchAreaFeature;
            
            // Restores the area row and each line row from saved ItemArray snapshots. Lines are
            // matched by index, so OriginalLineDataRowItemArray must hold an entry for every line,
            // in the same order as Lines.
            itemAreaFea.DataRow.ItemArray = di.OriginalAreaDataRowItemArray;
            for (int i = 0; i < itemAreaFea.Lines.Count; i++)
            {
                SketchLineFeature itemLineFea = itemAreaFea.Lines[i];
                itemLineFea.DataRow.ItemArray = di.OriginalLineDataRowItemArray[i];
            }
              
            // Categories and labels are derived from the row values, so they are rebuilt only
            // after every row has been restored.
            ResetLineCategory();      
            lineLayer.LabelLayer.CreateLabels();
                  
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Same as Undo_SetLineType, but it applies the post-change snapshots AreaDataRowItemArray
        /// and LineDataRowItemArray.
        /// </summary>
        private void Redo_SetLineType(UndoRedoDataItem_SetLineType di)
        {
            SketchAreaFeature itemAreaFea = di.Item as SketchAreaFeature;

            itemAreaFea.DataRow.ItemArray = di.AreaDataRowItemArray;
            for (int i = 0; i < itemAreaFea.Lines.Count; i++)
            {
                SketchLineFeature itemLineFea = itemAreaFea.Lines[i];
                itemLineFea.DataRow.ItemArray = di.LineDataRowItemArray[i];
            }

            ResetLineCategory();      
            lineLayer.LabelLayer.CreateLabels();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Undo_MergeGrid(UndoRedoDataItem_MergeGrid di)
        {
            // The merged layer is emptied first, then the saved nodes are re-added before the
            // grids. ReAddMergedGrid can only find corners that already exist in NodeFeatureSet.
            MergedGridLayer.ClearGrid();

            ReAddMergedNode(di.OriginalNodes.Select(item => item as SketchMergedGridNodeFeature).ToList());
            ReAddMergedGrid(di.OriginalGrids.Select(item => item as SketchMergedGridFeature).ToList());

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Re-adds saved merged nodes and returns the live node for each one, without duplicates. A
        /// node whose X,Y already matches an existing feature (Equals2D) is reused as is, with no
        /// row restore. Example: two saved nodes at (5,5) give one new feature and a one-item list.
        /// </summary>
        private List<SketchMergedGridNodeFeature> ReAddMergedNode(List<SketchMergedGridNodeFeature> nodes)
        {
            List<SketchMergedGridNodeFeature> reaNodes = new List<SketchMergedGridNodeFeature>();

            // Null or empty input returns an empty list and leaves the node set's indices and
            // extent untouched.
            if (nodes == null || nodes.Count == 0) return reaNodes;

            foreach (var nf in nodes)
            {
                SketchMergedGridNodeFeature newNodeFea = MergedGridLayer.NodeFeatureSet.Features.FirstOrDefault(first => first.Geometry.Coordinates[0].Equals2D(nf.Geometry.Coordinates[0])) as SketchMergedGridNodeFeature;
                if (newNodeFea == null)
                {
                    // A new Coordinate is built from X and Y only, and the node's row is restored
                    // from its pre-removal snapshot. The GridNode number is then read back from
                    // the restored "NO" column.
                    Coordinate oldCoord = new Coordinate(nf.Geometry.Coordinates[0].X, nf.Geometry.Coordinates[0].Y);
                    newNodeFea = new SketchMergedGridNodeFeature(oldCoord);
                    MergedGridLayer.NodeFeatureSet.Features.Add(newNodeFea);

                    newNodeFea.DataRow.ItemArray = nf.DataRowItemArrayBeforeRemoved;

                    newNodeFea.Node = new GridNode()
                    { 
                        NO = Convert.ToInt32(newNodeFea.DataRow["NO"]),
                        Point = oldCoord
                    };

                    ResetUndoRedoItem(nf, newNodeFea);
                }

                if (!reaNodes.Contains(newNodeFea))
                {
                    reaNodes.Add(newNodeFea);
                }
            }

            // Done once after the loop: cached shape indices are cleared, and the extent and
            // fast-draw states are recomputed to cover the added nodes.
            MergedGridLayer.NodeFeatureSet.ShapeIndices = null;
            MergedGridLayer.NodeFeatureSet.UpdateExtent();
            MergedGridLayer.NodeLayer.AssignFastDrawnStates();

            return reaNodes;
        }

        /// <summary>
        /// Rebuilds each grid through the single-grid overload, then refreshes the grid set's
        /// indices, extent and draw states once for the whole batch.
        /// </summary>
        private List<SketchMergedGridFeature> ReAddMergedGrid(List<SketchMergedGridFeature> grids)
        {
            List<SketchMergedGridFeature> reaGrids = new List<SketchMergedGridFeature>();

            foreach (var grid in grids)
            {
                SketchMergedGridFeature newGridFea = ReAddMergedGrid(grid);
                reaGrids.Add(newGridFea);
            }

            MergedGridLayer.GridFeatureSet.ShapeIndices = null;
            MergedGridLayer.GridFeatureSet.UpdateExtent();
            MergedGridLayer.GridLayer.AssignFastDrawnStates();

            return reaGrids;
        }

        /// <summary>
        /// Rebuilds one merged grid from the live nodes at its corners and restores its row, Grid
        /// object and both node–grid maps. The loop skips the last coordinate because a polygon
        /// ring repeats its first point: a square with 5 coordinates gives 4 lookups. A corner with
        /// no matching node is skipped.
        /// </summary>
        private SketchMergedGridFeature ReAddMergedGrid(SketchMergedGridFeature grid)
        {
            List<SketchMergedGridNodeFeature> cornerNodes = new List<SketchMergedGridNodeFeature>();
            for (int i = 0; i < grid.Geometry.Coordinates.Length - 1; i++)
            {
                SketchMergedGridNodeFeature nodeFea =
                    MergedGridLayer.NodeFeatureSet.Features.FirstOrDefault(first => first.Geometry.Coordinates[0].Equals2D(grid.Geometry.Coordinates[i])) as SketchMergedGridNodeFeature;
                if (nodeFea == null) continue;
                cornerNodes.Add(nodeFea);
            }

            List<Coordinate> coords = new List<Coordinate>();
            foreach (var node in cornerNodes)
            {
                // The outline is taken from each node's Node.Point, not from the saved grid
                // geometry, so the grid follows the current node positions.
                coords.Add(node.Node.Point);
            }
            // The ring is closed by repeating the first corner. At least one corner node must have
            // been found, since coords[0] is read here.
            coords.Add(coords[0]);
            SketchMergedGridFeature newGridFea = new SketchMergedGridFeature(coords);
            MergedGridLayer.GridFeatureSet.Features.Add(newGridFea);

            newGridFea.DataRow.ItemArray = grid.DataRowItemArrayBeforeRemoved;

            newGridFea.Grid = new Grid()
            {
                NO = Convert.ToInt32(newGridFea.DataRow["NO"])
            };

            foreach (var nodeFea in cornerNodes)
            {
                newGridFea.Grid.NodeNOs.Add(nodeFea.Node.NO);
            }

            string val = newGridFea.DataRow["I"].ToString();
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    newGridFea.Grid.I = Convert.ToInt32(val);
                }
                catch
                {
                }
            }

            val = newGridFea.DataRow["J"].ToString();
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    newGridFea.Grid.J = Convert.ToInt32(val);
                }
                catch
                {
                }
            }

            // G_N_Feature maps the grid to its corners, and N_G_Feature gains this grid under each
            // corner node, creating the list on first use.
            MergedGridLayer.G_N_Feature[newGridFea] = cornerNodes;
            foreach (var nodeFea in cornerNodes)
            {
                List<SketchMergedGridFeature> grids;
                if (MergedGridLayer.N_G_Feature.TryGetValue(nodeFea, out grids))
                {
                    grids.Add(newGridFea);
                }
                else
                {
                    grids = new List<SketchMergedGridFeature>() { newGridFea };
                    MergedGridLayer.N_G_Feature[nodeFea] = grids;
                }

                // Each node's "Grids" column is rewritten as the comma-joined IDs of all its grids
                // in list order. For example, grids with IDs 3 and 7 give "3,7".
                string gridIDs = grids[0].DataRow["ID"].ToString();
                for (int i = 1; i < grids.Count; i++)
                {
                    gridIDs = gridIDs + "," + grids[i].DataRow["ID"].ToString();
                }

                nodeFea.DataRow["Grids"] = gridIDs;
            }

            ResetUndoRedoItem(grid, newGridFea);

            return newGridFea;
        }

        /// <summary>
        /// Same as Undo_MergeGrid, but the layer is rebuilt from the post-merge Nodes and Grids.
        /// </summary>
        private void Redo_MergeGrid(UndoRedoDataItem_MergeGrid di)
        {
            MergedGridLayer.ClearGrid();

            ReAddMergedNode(di.Nodes.Select(item => item as SketchMergedGridNodeFeature).ToList());
            ReAddMergedGrid(di.Grids.Select(item => item as SketchMergedGridFeature).ToList());

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Undo_MovePoint_MergedGridNode(UndoRedoDataItem_MovePoint_MergedGridNode di)
        {
            SketchMergedGridNodeFeature nodeFea = di.Item as SketchMergedGridNodeFeature;
            // The node's existing coordinate is changed in place. The vertex arrays of both
            // feature sets are then rebuilt from the current geometries so drawing picks up the
            // new position.
            nodeFea.Geometry.Coordinates[0].X = di.OriginalCoordinate.X;
            nodeFea.Geometry.Coordinates[0].Y = di.OriginalCoordinate.Y;

            MergedGridLayer.NodeFeatureSet.InitializeVertices();
            MergedGridLayer.GridFeatureSet.InitializeVertices();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Same as the undo, but it writes the moved-to Coordinate instead of OriginalCoordinate.
        /// </summary>
        private void Redo_MovePoint_MergedGridNode(UndoRedoDataItem_MovePoint_MergedGridNode di)
        {
            SketchMergedGridNodeFeature nodeFea = di.Item as SketchMergedGridNodeFeature;
            nodeFea.Geometry.Coordinates[0].X = di.Coordinate.X;
            nodeFea.Geometry.Coordinates[0].Y = di.Coordinate.Y;

            MergedGridLayer.NodeFeatureSet.InitializeVertices();
            MergedGridLayer.GridFeatureSet.InitializeVertices();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Undo_RemoveMergedGrid(UndoRedoDataItem_RemoveMergedGrid di)
        {
            // The nodes saved when the grid was removed are re-added first, so the grid can find
            // its corners. di.Item is then pointed at the rebuilt grid so a later redo removes the
            // live instance.
            ReAddMergedNode(di.RemovedNodes.Select(item => item as SketchMergedGridNodeFeature).ToList());

            SketchMergedGridFeature gridFeature = di.Item as SketchMergedGridFeature;
            SketchMergedGridFeature reaGridFea = ReAddMergedGrid(gridFeature);
            di.Item = reaGridFea;

            // The single-grid overload does not refresh the grid set, so indices, extent and draw
            // states are updated here.
            MergedGridLayer.GridFeatureSet.ShapeIndices = null;
            MergedGridLayer.GridFeatureSet.UpdateExtent();
            MergedGridLayer.GridLayer.AssignFastDrawnStates();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Redo_RemoveMergedGrid(UndoRedoDataItem_RemoveMergedGrid di)
        {
            // The FeatureRemoved handler is detached only for this one Remove, so the layer's own
            // removal handling does not run for it.
            MergedGridLayer.GridFeatureSet.FeatureRemoved -= MergedGridLayer.GridFeatureSet_FeatureRemoved;
            MergedGridLayer.GridFeatureSet.Features.Remove(di.Item);
            MergedGridLayer.GridFeatureSet.FeatureRemoved += MergedGridLayer.GridFeatureSet_FeatureRemoved;

            SketchMergedGridFeature gridFeature = di.Item as SketchMergedGridFeature;
            List<SketchMergedGridNodeFeature> lstNodes;
            // The grid's corner nodes are copied into RemovedNodes before
            // RemoveGridFeature_NodeFeatures runs and before the map entry is dropped. Otherwise
            // undo would have no nodes to restore.
            if (MergedGridLayer.G_N_Feature.TryGetValue(gridFeature, out lstNodes))
            {
                di.RemovedNodes.Clear();
                di.RemovedNodes.AddRange(lstNodes.Select(item => item as IFeature).ToList());
            }
            MergedGridLayer.RemoveGridFeature_NodeFeatures(gridFeature);
            MergedGridLayer.G_N_Feature.Remove(gridFeature);

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Undo_AddMergedGrid(UndoRedoDataItem_AddMergedGrid di)
        {
            // Undoing an add removes the grid the same way Redo_RemoveMergedGrid does, saving its
            // corner nodes into GridNodes for a later redo.
            MergedGridLayer.GridFeatureSet.FeatureRemoved -= MergedGridLayer.GridFeatureSet_FeatureRemoved;
            MergedGridLayer.GridFeatureSet.Features.Remove(di.Item);
            MergedGridLayer.GridFeatureSet.FeatureRemoved += MergedGridLayer.GridFeatureSet_FeatureRemoved;

            SketchMergedGridFeature gridFeature = di.Item as SketchMergedGridFeature;
            List<SketchMergedGridNodeFeature> lstNodes;
            if (MergedGridLayer.G_N_Feature.TryGetValue(gridFeature, out lstNodes))
            {
                di.GridNodes.Clear();
                di.GridNodes.AddRange(lstNodes.Select(item => item as IFeature).ToList());
            }
            MergedGridLayer.RemoveGridFeature_NodeFeatures(gridFeature);
            MergedGridLayer.G_N_Feature.Remove(gridFeature);

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Redo_AddMergedGrid(UndoRedoDataItem_AddMergedGrid di)
        {
            // Re-adds the saved corner nodes, then rebuilds the grid on them and stores the new
            // instance in di.Item.
            ReAddMergedNode(di.GridNodes.Select(item => item as SketchMergedGridNodeFeature).ToList());

            SketchMergedGridFeature gridFeature = di.Item as SketchMergedGridFeature;
            SketchMergedGridFeature reaGridFea = ReAddMergedGrid(gridFeature);
            di.Item = reaGridFea;

            MergedGridLayer.GridFeatureSet.ShapeIndices = null;
            MergedGridLayer.GridFeatureSet.UpdateExtent();
            MergedGridLayer.GridLayer.AssignFastDrawnStates();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
        #endregion
    }
}
