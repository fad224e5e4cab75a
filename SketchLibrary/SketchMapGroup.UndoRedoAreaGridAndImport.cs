/*
 * Undo and redo handlers for two kinds of sketch edits: removing one grid cell from an area grid,
 * and importing or clearing an imported grid. Undo rebuilds features from their saved data-row
 * arrays and coordinates as new objects. It re-links them through each layer's node-to-grids
 * (N_G_Feature) and grid-to-nodes (G_N_Feature) dictionaries and refreshes every node's "Grids"
 * column. Redo of an area-grid removal does that bookkeeping itself with the feature-set removal
 * handlers detached. Each handler ends by invalidating the map so it redraws.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Serialization;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        /// <summary>
        /// Index 1 of the saved row is read as the owning area's ID. Corner nodes are re-added
        /// before the grid so ReAddAreaGrid can link to them. The new grid object replaces di.Item
        /// so a later redo removes the live feature, not the stale one.
        /// </summary>
        private void Undo_RemoveAreaGrid(UndoRedoDataItem_RemoveAreaGrid di)
        {
            var gridFeature = di.Item as SketchGridFeature;
            int areaID = Convert.ToInt32(gridFeature.DataRowItemArrayBeforeRemoved[1]);
            var areaFeature = AreaFeatureSet.Features.FirstOrDefault(first => Convert.ToInt32(first.DataRow["ID"]) == areaID) as SketchAreaFeature;

            var reAddedNodes = ReAddAreaNode(areaFeature, di.RemovedNodes.Select(item => item as SketchGridNodeFeature).ToList());
            var reAddedGrid = ReAddAreaGrid(areaFeature, gridFeature, reAddedNodes);
            di.Item = reAddedGrid;
            // Dropping the cached shape index and recomputing the extent make the feature set
            // reflect the directly added grid, and AssignFastDrawnStates refreshes drawing state
            // for it.
            GridLayer.GridFeatureSet.ShapeIndices = null;
            GridLayer.GridFeatureSet.UpdateExtent();
            GridLayer.GridLayer.AssignFastDrawnStates();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        private void Redo_RemoveAreaGrid(UndoRedoDataItem_RemoveAreaGrid di)
        {
            var gridFeature = di.Item as SketchGridFeature;
            // Here the area ID comes from the live row's "AreaID" column, because di.Item is a
            // feature that is currently in the layer.
            int areaID = Convert.ToInt32(gridFeature.DataRow["AreaID"]);
            var areaFeature = AreaFeatureSet.Features.FirstOrDefault(first => Convert.ToInt32(first.DataRow["ID"]) == areaID) as SketchAreaFeature;

            // The layer's removal handler is detached so removing the feature does not run that
            // handler's logic; the node bookkeeping below is done here instead, and the handler is
            // re-attached right after.
            GridLayer.GridFeatureSet.FeatureRemoved -= GridLayer.GridFeatureSet_FeatureRemoved;
            GridLayer.GridFeatureSet.Features.Remove(gridFeature);
            GridLayer.GridFeatureSet.FeatureRemoved += GridLayer.GridFeatureSet_FeatureRemoved;


            // Node bookkeeping runs only when the area has both dictionaries and the grid has
            // recorded corners; otherwise only the grid feature is removed.
            if (GridLayer.N_G_Feature.TryGetValue(areaFeature, out Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> nodeGrids)
                && GridLayer.G_N_Feature.TryGetValue(areaFeature, out Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> gridNodes)
                && gridNodes.TryGetValue(gridFeature, out List<SketchGridNodeFeature> cornerNodes))
            {
                // RemovedNodes is cleared and refilled with the current corner nodes, so repeated
                // undo/redo cycles restore exactly these nodes without piling up duplicates.
                di.RemovedNodes.Clear();
                di.RemovedNodes.AddRange(cornerNodes.Select(item=>item as IFeature));
                // remove nodeFeature
                GridLayer.NodeFeatureSet.FeatureRemoved -= GridLayer.NodeFeatureSet_FeatureRemoved;
                foreach (var node in cornerNodes)
                {
                    // A corner missing from the node-to-grids map is skipped.
                    if (!nodeGrids.TryGetValue(node, out List<SketchGridFeature> grids))
                        continue;
                    grids.Remove(gridFeature);
                    // A node no longer used by any grid is deleted. A shared node stays and its
                    // "Grids" column is rewritten from the remaining grids, e.g. grids with IDs 3
                    // and 7 give "3,7".
                    if (grids.Count == 0)
                    {
                        GridLayer.NodeFeatureSet.Features.Remove(node);
                        nodeGrids.Remove(node);
                    }
                    else
                    {
                        string gridIDs = grids[0].DataRow["ID"].ToString();
                        for (int i = 1; i < grids.Count; i++)
                            gridIDs += "," + grids[i].DataRow["ID"].ToString();
                        node.DataRow["Grids"] = gridIDs;
                    }
                }
                GridLayer.NodeFeatureSet.FeatureRemoved += GridLayer.NodeFeatureSet_FeatureRemoved;

                // remove value in G_N_Feature;
                gridNodes.Remove(gridFeature);
            }

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();

        }
        private void Undo_ImportGrid(UndoRedoDataItem_ImportGrid di)
        {
            // The import's result is cleared first, then the pre-import grid is rebuilt. Nodes go
            // before grids because ReAddImportedGrid finds its corners by looking up nodes at
            // matching coordinates.
            ImportedGridLayer.ClearGrid();

            ReAddImportedNode(di.OriginalNodes.Select(item => item as SketchImportedGridNodeFeature).ToList());
            ReAddImportedGrid(di.OriginalGrids.Select(item => item as SketchImportedGridFeature).ToList());

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Each saved node is matched by X,Y against existing nodes and reused, or recreated from
        /// its saved row. Null or empty input returns an empty list without touching the layer.
        /// </summary>
        private List<SketchImportedGridNodeFeature> ReAddImportedNode(List<SketchImportedGridNodeFeature> nodes)
        {
            List<SketchImportedGridNodeFeature> reAddedNodes = new List<SketchImportedGridNodeFeature>();
            if (nodes == null || nodes.Count == 0)
                return reAddedNodes;

            foreach (var nf in nodes)
            {
                var nodef = ImportedGridLayer.NodeFeatureSet.Features.FirstOrDefault(first => first.Geometry.Coordinates[0].Equals2D(nf.Geometry.Coordinates[0])) as SketchImportedGridNodeFeature;
                if (nodef == null)
                {

                    Coordinate coordinate = new Coordinate(nf.Geometry.Coordinates[0].X, nf.Geometry.Coordinates[0].Y);
                    nodef = new SketchImportedGridNodeFeature(coordinate);
                    ImportedGridLayer.NodeFeatureSet.Features.Add(nodef);
                    nodef.DataRow.ItemArray = nf.DataRowItemArrayBeforeRemoved;
                    // NO is read from the restored row, so the row must be filled before the
                    // GridNode is built.
                    nodef.Node = new GridNode() { NO = Convert.ToInt32(nodef.DataRow["NO"]), Point = coordinate };
                    ResetUndoRedoItem(nf, nodef);
                }
                // Saved nodes sharing a coordinate resolve to one feature, and Contains keeps it
                // from being listed twice.
                if (!reAddedNodes.Contains(nodef))
                    reAddedNodes.Add(nodef);
            }
            ImportedGridLayer.NodeFeatureSet.ShapeIndices = null;
            ImportedGridLayer.NodeFeatureSet.UpdateExtent();
            ImportedGridLayer.NodeLayer.AssignFastDrawnStates();


            return reAddedNodes;
        }
        private List<SketchImportedGridFeature> ReAddImportedGrid(List<SketchImportedGridFeature> grids)
        {
            List<SketchImportedGridFeature> reAddedGrids = new List<SketchImportedGridFeature>();
            foreach (var grid in grids)
            {
                SketchImportedGridFeature gridFeature = ReAddImportedGrid(grid);
                reAddedGrids.Add(gridFeature);
            }
            ImportedGridLayer.GridFeatureSet.ShapeIndices = null;
            ImportedGridLayer.GridFeatureSet.UpdateExtent();
            ImportedGridLayer.GridLayer.AssignFastDrawnStates();

            return reAddedGrids;
        }
        private SketchImportedGridFeature ReAddImportedGrid(SketchImportedGridFeature grid)
        {
            List<SketchImportedGridNodeFeature> cornerNodes = new List<SketchImportedGridNodeFeature>();
            // The polygon ring repeats its first coordinate at the end, so a square with 5
            // coordinates has 4 corners.
            int cornerCount = grid.Geometry.Coordinates.Length - 1;
            for (int i = 0; i < cornerCount; i++)
            {
                var nodef = ImportedGridLayer.NodeFeatureSet.Features.FirstOrDefault(first => first.Geometry.Coordinates[0].Equals2D(grid.Geometry.Coordinates[i])) as SketchImportedGridNodeFeature;
                // A corner with no node at its coordinate is skipped, so the rebuilt polygon uses
                // only the nodes found.
                if (nodef == null)
                    continue;
                cornerNodes.Add(nodef);
            }

            List<Coordinate> coordinates = new List<Coordinate>();
            foreach (var node in cornerNodes)
            {
                coordinates.Add(node.Node.Point);
            }
            // The ring is closed with the first node's point. If no corner node was found, the
            // list is empty and indexing it throws.
            coordinates.Add(coordinates[0]);
            SketchImportedGridFeature gridFeature = new SketchImportedGridFeature(coordinates);

            ImportedGridLayer.GridFeatureSet.Features.Add(gridFeature);
            gridFeature.DataRow.ItemArray = grid.DataRowItemArrayBeforeRemoved;
            // The grid's NO comes from the restored row, and NodeNOs follows the corner order used
            // for the polygon.
            gridFeature.Grid = new Grid() { NO = Convert.ToInt32(gridFeature.DataRow["NO"]) };
            foreach (var node in cornerNodes)
            {
                gridFeature.Grid.NodeNOs.Add(node.Node.NO);
            }

            // Both directions are recorded: grid to corners, and each corner to every grid
            // containing it. The node's "Grids" column is then rebuilt as a comma-separated list
            // of those grids' IDs.
            ImportedGridLayer.G_N_Feature[gridFeature] = cornerNodes;
            foreach (SketchImportedGridNodeFeature node in cornerNodes)
            {
                if (ImportedGridLayer.N_G_Feature.TryGetValue(node, out List<SketchImportedGridFeature> grids))
                    grids.Add(gridFeature);
                else
                {
                    grids = new List<SketchImportedGridFeature> { gridFeature };
                    ImportedGridLayer.N_G_Feature[node] = grids;
                }

                string gridIDs = grids[0].DataRow["ID"].ToString();
                for (int i = 1; i < grids.Count; i++)
                    gridIDs += "," + grids[i].DataRow["ID"].ToString();
                node.DataRow["Grids"] = gridIDs;
            }

            // The saved feature and its replacement go to ResetUndoRedoItem.
            ResetUndoRedoItem(grid, gridFeature);
            return gridFeature;
        }
        /// <summary>
        /// Replays the import from the item's Nodes and Grids after clearing the layer.
        /// </summary>
        private void Redo_ImportGrid(UndoRedoDataItem_ImportGrid di)
        {
            ImportedGridLayer.ClearGrid();
            ReAddImportedNode(di.Nodes.Select(item => item as SketchImportedGridNodeFeature).ToList());
            ReAddImportedGrid(di.Grids.Select(item => item as SketchImportedGridFeature).ToList());

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
        /// <summary>
        /// ClearGrid is not called first. Any node already at a saved coordinate is reused by
        /// ReAddImportedNode instead of being duplicated.
        /// </summary>
        private void Undo_ImportGrid_Clear(UndoRedoDataItem_ImportGrid_Clear di)
        {

            ReAddImportedNode(di.OriginalNodes.Select(item => item as SketchImportedGridNodeFeature).ToList());
            ReAddImportedGrid(di.OriginalGrids.Select(item => item as SketchImportedGridFeature).ToList());

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
        private void Redo_ImportGrid_Clear(UndoRedoDataItem_ImportGrid_Clear di)
        {
            // Redoing a clear just empties the imported grid layer again.
            ImportedGridLayer.ClearGrid();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }
    }
}
