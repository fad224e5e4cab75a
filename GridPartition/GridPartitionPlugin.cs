/*
 * Adds a group of sketch and grid buttons to the application header and enables a subset of them
 * each time a layer is selected. Which buttons are enabled depends on the selected feature layer's
 * dataset type and on whether a parent SketchMapGroup can be found for it. Clicks either hand the
 * map to a lazily created, reused map function (draw, edit, fetch, block setting, boundary) or
 * call an operation on the active sketch group. Two fields carry state from one event to the next:
 * activeLayer and activeSketchGroup, which are reset on every LayerSelected. A third,
 * preBindedMapGroup, tracks which sketch group's SaveSketch is currently attached to project
 * serialization. Grid partitioning and clearing an imported grid record undo items in the shared
 * UndoRedoManagement instance and empty its redo list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Controls;
using DotSpatial.Controls.Header;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GridPartition.Properties;
using SketchLibrary;
using UndoRedoManagementLibrary;

namespace GridPartition
{
    /// <summary>
    /// Extension that adds the sketch and grid partition tools to the header.
    /// </summary>
    public class GridPartitionPlugin : Extension
    {
        #region Private Variables

        /// <summary>
        /// Header buttons, created in AddButtons and kept as fields so that MapLayers_LayerSelected
        /// can switch their Enabled flags; that handler dereferences all of them except the sketch
        /// button, so they must exist before it runs.
        /// </summary>
        SimpleActionItem sketchToolStripItem;
        SimpleActionItem drawLineToolStripItem;
        SimpleActionItem editToolStripItem;
        SimpleActionItem fetchLineToolStripItem;
        SimpleActionItem extractionToolStripItem;
        SimpleActionItem boundaryToolStripItem;
        SimpleActionItem gridToolStripItem;
        SimpleActionItem mergeGridToolStripItem;
        SimpleActionItem elevationToolStripItem;
        SimpleActionItem calculateGridElevationToolStripItem;
        SimpleActionItem setGridElevationToolStripItem;
        SimpleActionItem exportGridToolStripItem;
        SimpleActionItem importGridToolStripItem;
        SimpleActionItem clearImportedGridToolStripItem;
        /// <summary>
        /// Undo and redo are enabled whenever a sketch group is resolved, whether or not the undo
        /// or redo list holds anything.
        /// </summary>
        SimpleActionItem undoToolStripItem;
        SimpleActionItem redoToolStripItem;

        /// <summary>
        /// Feature layer from the last selection; it is set only after the dataset null check
        /// passes and is null otherwise. The map tools receive it as their Layer, and the draw and
        /// edit tools also use it as a snap layer.
        /// </summary>
        IMapFeatureLayer activeLayer;

        /// <summary>
        /// Created on the first draw click and reused afterwards. Its line categories are copied
        /// from the sketch group that is active at creation time, and this file sets them nowhere
        /// else.
        /// </summary>
        DrawLineFunction drawLineFunction;

        /// <summary>
        /// Created on the first fetch click; its SketchMapGroup is reassigned on every click, so it
        /// follows the current selection.
        /// </summary>
        FetchLineFunction fetchLineFunction;

        /// <summary>
        /// Sketch group that owns the selected layer, found by walking the legend parents. Every
        /// sketch-wide operation in this class returns without doing anything when this is null.
        /// </summary>
        SketchMapGroup activeSketchGroup;

        SketchExtractionFunction extractionFunction;

        /// <summary>
        /// Created on the first edit click with its six event handlers attached once. Undo and redo
        /// also clear its selection if it exists.
        /// </summary>
        MoveVertexFunction moveVertexFunction;

        BoundaryFunction boundaryFunction;

        /// <summary>
        /// Sketch group whose SaveSketch is currently attached to SerializationManager.Serializing.
        /// It is kept so that this handler can be detached before another group's handler is
        /// attached. Deactivate leaves it set, which lets a later Activate attach it again.
        /// </summary>
        SketchMapGroup preBindedMapGroup = null;

        #endregion

        #region Public methods

        /// <summary>
        /// Activate
        /// </summary>
        public override void Activate()
        {
            // The buttons are built before LayerSelected is subscribed, because the handler writes
            // to their Enabled properties.
            AddButtons();

            if (App.Map != null && App.Map.Layers != null)
            {
                App.Map.Layers.LayerSelected += MapLayers_LayerSelected;
            }

            // After a project loads, this handler rescans the map layers, restores sketch
            // contents, and moves the serialization binding to a loaded group.
            App.SerializationManager.Deserializing += SerializationManager_Deserializing;
            // Covers reactivation after Deactivate, which detached this group's SaveSketch but
            // kept the reference.
            if (preBindedMapGroup != null)
            {
                App.SerializationManager.Serializing += preBindedMapGroup.SaveSketch;
            }

            base.Activate();
        }

        private void SerializationManager_Deserializing(object sender, SerializingEventArgs e)
        {
            // Without a map or layer collection, neither the selection handler nor the save
            // binding is touched.
            if (App.Map != null && App.Map.Layers != null)
            {
                // Bound once, so that Deactivate detaches it.
                App.Map.Layers.LayerSelected -= MapLayers_LayerSelected;
                App.Map.Layers.LayerSelected += MapLayers_LayerSelected;

                // rebind the serializing event
                foreach (var layer in App.Map.Layers)
                {
                    // Each SketchMapGroup found takes over the binding from the previous one, so
                    // after the loop only the last sketch group in layer order is bound. If no
                    // sketch group is loaded, the binding that existed before deserialization
                    // stays in place.
                    if (!(layer is SketchMapGroup)) { continue; }

                    if (preBindedMapGroup != null)
                    {
                        App.SerializationManager.Serializing -= preBindedMapGroup.SaveSketch;
                        preBindedMapGroup = null;
                    }

                    SketchMapGroup sketchMapGroup = layer as SketchMapGroup;

                    // The group's contents are restored through the map's progress handler before
                    // its SaveSketch is attached.
                    sketchMapGroup.Deserialize(App.Map.ProgressHandler);
                    
                    App.SerializationManager.Serializing += sketchMapGroup.SaveSketch;
                    preBindedMapGroup = sketchMapGroup;
                }
            }
        }

        /// <summary>
        /// Deactivate
        /// </summary>
        public override void Deactivate()
        {
            // The handlers are detached here; Activate binds the last sketch group's SaveSketch
            // again.
            App.SerializationManager.Deserializing -= SerializationManager_Deserializing;
            // Mirrors Activate: the selection handler is detached only when a map and layer
            // collection exist.
            if (App.Map != null && App.Map.Layers != null)
            {
                App.Map.Layers.LayerSelected -= MapLayers_LayerSelected;
            }
            if (preBindedMapGroup != null)
            {
                App.SerializationManager.Serializing -= preBindedMapGroup.SaveSketch;
            }

            // Clears the header so that a later Activate can add fresh buttons through AddButtons.
            // The button fields still refer to the old items until AddButtons replaces them.
            App.HeaderControl.RemoveAll();

            base.Deactivate();
        }

        /// <summary>
        /// Add buttons
        /// </summary>
        private void AddButtons()
        {
            #region 绘制
            // Every button is placed under the kHome root key, with this string as both its
            // caption and its GroupCaption. The keys share the GridPartition_ prefix and differ
            // only in their suffix.
            string GridPartitionTabName = "GridPartition";

            // This is the only button enabled from the start, since creating a sketch needs no
            // selection. All the others start disabled until MapLayers_LayerSelected enables them.
            sketchToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, Sketch_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.sketch,
                ToolTipText = "新建草图",
                Key = "GridPartition_Sketch"
            };
            App.HeaderControl.Add(sketchToolStripItem);

            // This image resource is converted with ToBitmap, while the other buttons assign their
            // resource images directly.
            drawLineToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, DrawLine_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.drawline.ToBitmap(),
                ToolTipText = "绘制",
                Key = "GridPartition_DrawLine",
                Enabled = false
            };
            App.HeaderControl.Add(drawLineToolStripItem);

            // The edit button is enabled for both sketch line layers and merged-grid node layers,
            // so the same MoveVertexFunction handles both.
            editToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, Edit_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.move,
                ToolTipText = "编辑",
                Key = "GridPartition_Edit",
                Enabled = false
            };
            App.HeaderControl.Add(editToolStripItem);

            fetchLineToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, FetchLine_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.fetchline,
                ToolTipText = "从插值点中提取折线",
                Key = "GridPartition_FetchLine",
                Enabled = false
            };
            App.HeaderControl.Add(fetchLineToolStripItem);

            extractionToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, Extraction_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.extraction,
                ToolTipText = "区块设置",
                Key = "GridPartition_Extraction",
                Enabled = false
            };
            App.HeaderControl.Add(extractionToolStripItem);

            boundaryToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, Boundary_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.boundary,
                ToolTipText = "边界设置",
                Key = "GridPartition_Boundary",
                Enabled = false
            };
            App.HeaderControl.Add(boundaryToolStripItem);

            // The grid partition button is enabled only for sketch area layers;
            // GridPartition_Click also needs a resolved sketch group.
            gridToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, GridPartition_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.gridpartition,
                ToolTipText = "网格划分",
                Key = "GridPartition_GridPartition",
                Enabled = false
            };
            App.HeaderControl.Add(gridToolStripItem);

            mergeGridToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, MergeGrid_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.mergegrid,
                ToolTipText = "合并网格",
                Key = "GridPartition_MergeGrid",
                Enabled = false
            };
            App.HeaderControl.Add(mergeGridToolStripItem);

            elevationToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, LoadElevation_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.elevation,
                ToolTipText = "加载高程数据",
                Key = "GridPartition_LoadElevation",
                Enabled = false
            };
            App.HeaderControl.Add(elevationToolStripItem);

            calculateGridElevationToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, CalculateElevation_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.calculateelevation,
                ToolTipText = "计算网格高程",
                Key = "GridPartition_CalculateElevation",
                Enabled = false
            };
            App.HeaderControl.Add(calculateGridElevationToolStripItem);

            setGridElevationToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, SetGridElevation_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.setgridelevation,
                ToolTipText = "网格高程设置",
                Key = "GridPartition_SetGridElevation",
                Enabled = false
            };
            App.HeaderControl.Add(setGridElevationToolStripItem);

            // Export is enabled for merged-grid node and merged-grid cell layers; ExportGrid_Click
            // always exports the active group's merged grid, whichever of the two is selected.
            exportGridToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, ExportGrid_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.exportgrid,
                ToolTipText = "导出网格",
                Key = "GridPartition_ExportGrid",
                Enabled = false
            };
            App.HeaderControl.Add(exportGridToolStripItem);

            importGridToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, ImportGrid_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.importgrid,
                ToolTipText = "导入网格",
                Key = "GridPartition_ImportGrid",
                Enabled = false
            };
            App.HeaderControl.Add(importGridToolStripItem);

            clearImportedGridToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, ClearImportedGrid_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.clearimportedgrid,
                ToolTipText = "清空导入的网格",
                Key = "GridPartition_ClearImportedGrid",
                Enabled = false
            };
            App.HeaderControl.Add(clearImportedGridToolStripItem);

            undoToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, Undo_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.undo,
                ToolTipText = "撤销",
                Key = "GridPartition_Undo",
                Enabled = false
            };
            App.HeaderControl.Add(undoToolStripItem);

            redoToolStripItem = new SimpleActionItem("kHome", GridPartitionTabName, Redo_Click)
            {
                GroupCaption = GridPartitionTabName,
                SmallImage = Resources.redo,
                ToolTipText = "恢复",
                Key = "GridPartition_Redo",
                Enabled = false
            };
            App.HeaderControl.Add(redoToolStripItem);
            #endregion
        }


        /// <summary>
        /// LayerSelected event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapLayers_LayerSelected(object sender, LayerSelectedEventArgs e)
        {
            #region 放在函数里面变量的初始化
            // Every selection change starts from a clean slate. If the selection is not a usable
            // feature layer, both active fields stay null and only the sketch button remains
            // usable.
            this.activeSketchGroup = null;
            this.activeLayer = null;

            this.drawLineToolStripItem.Enabled = false;
            this.editToolStripItem.Enabled = false;
            this.fetchLineToolStripItem.Enabled = false;
            this.extractionToolStripItem.Enabled = false;
            this.boundaryToolStripItem.Enabled = false;
            this.gridToolStripItem.Enabled = false;
            this.mergeGridToolStripItem.Enabled = false;
            this.elevationToolStripItem.Enabled = false;
            this.calculateGridElevationToolStripItem.Enabled = false;
            this.setGridElevationToolStripItem.Enabled = false;
            this.exportGridToolStripItem.Enabled = false;
            this.undoToolStripItem.Enabled = false;
            this.redoToolStripItem.Enabled = false;
            this.importGridToolStripItem.Enabled = false;
            this.clearImportedGridToolStripItem.Enabled = false;
            #endregion

            #region drawline_movevertex移除
            // Map functions attached for the previous layer are taken off the map, so they stop
            // acting on it; the next button click adds them back. Contains is checked first so
            // Remove only runs for functions that are present.
            if (this.drawLineFunction != null)
            {
                if (App.Map.MapFunctions.Contains(this.drawLineFunction))
                {
                    App.Map.MapFunctions.Remove(this.drawLineFunction);
                }
            }

            if (this.moveVertexFunction != null)
            {
                if (App.Map.MapFunctions.Contains(this.moveVertexFunction))
                {
                    App.Map.MapFunctions.Remove(this.moveVertexFunction);
                }
            }
            #endregion

            #region 区块设置工具移除
            if (this.extractionFunction != null)
            {
                if (App.Map.MapFunctions.Contains(this.extractionFunction))
                {
                    App.Map.MapFunctions.Remove(this.extractionFunction);
                }
            }

            if (this.boundaryFunction != null)
            {
                if (App.Map.MapFunctions.Contains(this.boundaryFunction))
                {
                    App.Map.MapFunctions.Remove(this.boundaryFunction);
                }
            }
            #endregion

            // A group, raster, or feature layer without a dataset ends the handler here, with
            // every button except the sketch button disabled.
            IMapFeatureLayer selectedMapFeatureLayer = e.Layer as IMapFeatureLayer;
            if (selectedMapFeatureLayer == null || selectedMapFeatureLayer.DataSet == null) 
            { 
                return; 
            }

            #region 选中图层类型
            // The else-if chain enables buttons for the first dataset type that matches. For
            // example, a merged-grid cell layer enables draw, export, calculate elevation and set
            // elevation, while an interpolated-point layer enables only fetch line.
            if (selectedMapFeatureLayer.DataSet is SketchLineShapefile)
            {
                this.drawLineToolStripItem.Enabled = true;
                this.editToolStripItem.Enabled = true;
                this.extractionToolStripItem.Enabled = true;
            }
            else if (selectedMapFeatureLayer.DataSet is SketchAreaShapefile)
            {
                this.boundaryToolStripItem.Enabled = true;
                this.gridToolStripItem.Enabled = true;
            }
            else if (selectedMapFeatureLayer.DataSet is SketchInterpolatePointShapefile)
            {
                this.fetchLineToolStripItem.Enabled = true;
            }
            else if (selectedMapFeatureLayer.DataSet is SketchMergedGridNodePointShapefile)
            {
                this.editToolStripItem.Enabled = true;
                this.exportGridToolStripItem.Enabled = true;
            }
            else if (selectedMapFeatureLayer.DataSet is SketchMergedGridShapefile)
            {
                this.drawLineToolStripItem.Enabled = true;
                this.exportGridToolStripItem.Enabled = true;
                this.calculateGridElevationToolStripItem.Enabled = true;
                this.setGridElevationToolStripItem.Enabled = true;
            }
            #endregion

            // Assigned even when the dataset matches none of the sketch types above, so the map
            // tools can still be handed a plain feature layer.
            this.activeLayer = selectedMapFeatureLayer;

            #region 获得活动草图
            // The sketch group is either the layer's direct parent, or the grandparent when the
            // layer sits inside a grid, merged-grid or imported-grid subgroup.
            ILegendItem parent = selectedMapFeatureLayer.GetParentItem();
            if (parent != null)
            {
                if (parent is SketchMapGroup)
                {
                    this.activeSketchGroup = parent as SketchMapGroup;
                }
                else if (parent is SketchGridMapGroup || parent is SketchMergedGridMapGroup || parent is SketchImportedGridMapGroup)
                {
                    parent = parent.GetParentItem();
                    if (parent != null && parent is SketchMapGroup)
                    {
                        this.activeSketchGroup = parent as SketchMapGroup;
                    }
                }
            }
            else
            {
                // 在 Map 的 Title 上点击右键会进入此分支
                foreach (var layer in App.Map.Layers)
                {
                    // The fallback compares the selected layer with each sketch group's grid and
                    // merged-grid node and cell layers, and the first match wins. Imported-grid
                    // layers are not compared in this branch.
                    if (!(layer is SketchMapGroup)) { continue; }

                    SketchMapGroup sketchGroup = layer as SketchMapGroup;
                    if (sketchGroup.GridLayer.NodeLayer == selectedMapFeatureLayer || 
                        sketchGroup.GridLayer.GridLayer == selectedMapFeatureLayer ||
                        sketchGroup.MergedGridLayer.NodeLayer == selectedMapFeatureLayer || 
                        sketchGroup.MergedGridLayer.GridLayer == selectedMapFeatureLayer
                        )
                    {
                        this.activeSketchGroup = sketchGroup;
                        break;
                    }
                }
            }
            #endregion

            // These six sketch-wide buttons depend only on finding a group, not on the layer type.
            // For example, an area layer under a SketchMapGroup ends with boundary, grid partition
            // and these six enabled.
            if (this.activeSketchGroup != null)
            {
                this.mergeGridToolStripItem.Enabled = true;
                this.elevationToolStripItem.Enabled = true;
                this.undoToolStripItem.Enabled = true;
                this.redoToolStripItem.Enabled = true;
                this.importGridToolStripItem.Enabled = true;
                this.clearImportedGridToolStripItem.Enabled = true;
            }
        }

        /// <summary>
        /// Sketch Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sketch_Click(object sender, EventArgs e)
        {
            // The new group is built against the map frame's layer collection and frame, and
            // shares the map's progress handler.
            SketchMapGroup nMapGroup = new SketchMapGroup(App.Map.MapFrame.Layers, App.Map.MapFrame, App.Map.ProgressHandler)
            {
                LegendText = "草图"
            };

            // When the map has a projection, it is copied onto all five of the group's feature
            // sets; otherwise they keep whatever projection the group set up.
            if (App.Map.Projection != null)
            {
                nMapGroup.LineFeatureSet.Projection = App.Map.Projection;
                nMapGroup.OriginalPointFeatureSet.Projection = App.Map.Projection;
                nMapGroup.InterpolatePointFeatureSet.Projection = App.Map.Projection;
                nMapGroup.ElevationFeatureSet.Projection = App.Map.Projection;
                nMapGroup.AreaFeatureSet.Projection = App.Map.Projection;
            }

            // Makes the new group's line layer the map's selected layer.
            App.Map.Layers.SelectedLayer = nMapGroup.LineLayer;

            // 移除上一草图的草图保存函数的绑定
            if (preBindedMapGroup != null) { App.SerializationManager.Serializing -= preBindedMapGroup.SaveSketch; preBindedMapGroup = null; }
            // The new group replaces any previous one as the single sketch saved on the next
            // serialization.
            App.SerializationManager.Serializing += nMapGroup.SaveSketch;
            preBindedMapGroup = nMapGroup;
        }

        /// <summary>
        /// DrawLine Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DrawLine_Click(object sender, EventArgs e)
        {
            // The categories are read from activeSketchGroup only here, when the function is first
            // built; they are null if no group was resolved at that moment.
            if (this.drawLineFunction == null)
            {
                this.drawLineFunction = new DrawLineFunction(App.Map)
                {
                    Name = "DrawLine",
                    DoSnapping = true,
                    DefaultLineCategory = this.activeSketchGroup == null ? null : this.activeSketchGroup.DefaultLineCategory,
                    LineCategory_I = this.activeSketchGroup == null ? null : this.activeSketchGroup.LineCategory_I,
                    LineCategory_J = this.activeSketchGroup == null ? null : this.activeSketchGroup.LineCategory_J
                };
                // Subscribed once, together with the creation, so repeated clicks do not attach
                // duplicate handlers.
                this.drawLineFunction.FeatureAdded += DrawLineFunction_FeatureAdded;
            }

            // Re-added on each click because MapLayers_LayerSelected removes the function whenever
            // the selection changes.
            if (!App.Map.MapFunctions.Contains(this.drawLineFunction))
            {
                App.Map.MapFunctions.Add(this.drawLineFunction);
            }

            this.drawLineFunction.Layer = this.activeLayer;

            // The snap list is rebuilt on every click: the active layer first, then the
            // merged-grid node layer and the imported-grid node layer when they exist, so new
            // lines can snap to existing grid nodes.
            this.drawLineFunction.ClearSnapLayers();
            this.drawLineFunction.AddLayerToSnap(this.activeLayer);
            if (this.activeSketchGroup != null && this.activeSketchGroup.MergedGridLayer != null && this.activeSketchGroup.MergedGridLayer.NodeLayer != null)
            {
                this.drawLineFunction.AddLayerToSnap(this.activeSketchGroup.MergedGridLayer.NodeLayer);
            }
            if (this.activeSketchGroup != null && this.activeSketchGroup.ImportedGridLayer != null && this.activeSketchGroup.ImportedGridLayer.NodeLayer != null)
            {
                this.drawLineFunction.AddLayerToSnap(this.activeSketchGroup.ImportedGridLayer.NodeLayer);
            }

            // FunctionMode.None turns off the built-in map modes before this function is
            // activated, so the two do not both respond to the mouse.
            App.Map.FunctionMode = FunctionMode.None;
            App.Map.Cursor = Cursors.Hand;
            this.drawLineFunction.Activate();
        }

        /// <summary>
        /// Edit Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_Click(object sender, EventArgs e)
        {
            if (this.moveVertexFunction == null)
            {
                // Built once with the same category handling as the draw tool; its six events are
                // subscribed only on this first creation.
                this.moveVertexFunction = new MoveVertexFunction(App.Map)
                {
                    Name = "EditLine",
                    DoSnapping = true,
                    DefaultLineCategory = this.activeSketchGroup == null ? null : this.activeSketchGroup.DefaultLineCategory,
                    LineCategory_I = this.activeSketchGroup == null ? null : this.activeSketchGroup.LineCategory_I,
                    LineCategory_J = this.activeSketchGroup == null ? null : this.activeSketchGroup.LineCategory_J
                };
                this.moveVertexFunction.VertexMoved += MoveVertexFunction_VertexMoved;
                this.moveVertexFunction.VertexAdded += MoveVertexFunction_VertexAdded;
                this.moveVertexFunction.VertexRemoved += MoveVertexFunction_VertexRemoved;
                this.moveVertexFunction.LineInterpolated += MoveVertexFunction_LineInterpolated;
                this.moveVertexFunction.FeatureAdded += MoveVertexFunction_FeatureAdded;
                this.moveVertexFunction.TerminalPointSetted += MoveVertexFunction_TerminalPointSetted;
            }

            if (!App.Map.MapFunctions.Contains(this.moveVertexFunction))
            {
                App.Map.MapFunctions.Add(this.moveVertexFunction);
            }

            this.moveVertexFunction.Layer = this.activeLayer;

            // Any vertex selection left from a previous layer is cleared before the tool is
            // pointed at the current one.
            this.moveVertexFunction.ClearSelection();

            this.moveVertexFunction.ClearSnapLayers();
            // Unlike the draw tool, editing snaps only to the active layer itself.
            this.moveVertexFunction.AddLayerToSnap(this.activeLayer);

            App.Map.FunctionMode = FunctionMode.None;
            App.Map.Cursor = Cursors.Cross;
            this.moveVertexFunction.Activate();
        }

        /// <summary>
        /// FetchLine Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FetchLine_Click(object sender, EventArgs e)
        {
            if (this.fetchLineFunction == null)
            {
                // Only snapping is configured at creation; the sketch group is assigned below on
                // every click and may be null.
                this.fetchLineFunction = new FetchLineFunction(App.Map) { DoSnapping = true };
            }

            if (!App.Map.MapFunctions.Contains(this.fetchLineFunction))
            {
                App.Map.MapFunctions.Add(this.fetchLineFunction);
            }

            this.fetchLineFunction.SketchMapGroup = this.activeSketchGroup;

            App.Map.FunctionMode = FunctionMode.None;
            App.Map.Cursor = Cursors.Cross;
            this.fetchLineFunction.Activate();
        }

        /// <summary>
        /// Extraction Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Extraction_Click(object sender, EventArgs e)
        {
            if (this.extractionFunction == null)
            {
                // The block-setting tool is created once and then reused; only its Layer changes
                // between clicks.
                this.extractionFunction = new SketchExtractionFunction(App.Map);
            }

            if (!App.Map.MapFunctions.Contains(this.extractionFunction))
            {
                App.Map.MapFunctions.Add(this.extractionFunction);
            }

            // Block setting and boundary run with the map in Measure mode, while drawing, editing
            // and fetching switch the map to None.
            App.Map.FunctionMode = FunctionMode.Measure;
            this.extractionFunction.Layer = this.activeLayer;
            this.extractionFunction.Activate();
        }

        /// <summary>
        /// Passes a dragged vertex on to the active sketch group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveVertexFunction_VertexMoved(object sender, VertexMovedEventArgs e)
        {
            // Every forwarding handler below drops the event when no sketch group is resolved; all
            // of them except the terminal-point handler also drop it when there is no affected
            // feature.
            if (this.activeSketchGroup == null || e.AffectedFeature == null) { return; }

            // The original coordinates are passed along with the moved feature, so the group has
            // both the old and new positions.
            this.activeSketchGroup.DealVertexMoved(e.AffectedFeature, e.OriginalCoordinates);
        }

        /// <summary>
        /// Passes an added vertex on to the active sketch group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveVertexFunction_VertexAdded(object sender, VertexMovedEventArgs e)
        {
            if (this.activeSketchGroup == null || e.AffectedFeature == null) { return; }

            // Adding and removing vertices share one group method; the flag is true for an added
            // vertex and false for a removed one.
            this.activeSketchGroup.DealVertexAddedOrRemoved(e.AffectedFeature, true);
        }

        /// <summary>
        /// Passes a removed vertex on to the active sketch group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveVertexFunction_VertexRemoved(object sender, VertexMovedEventArgs e)
        {
            if (this.activeSketchGroup == null || e.AffectedFeature == null) { return; }

            this.activeSketchGroup.DealVertexAddedOrRemoved(e.AffectedFeature, false);
        }

        /// <summary>
        /// Passes a line's new interpolation settings on to the active sketch group
        /// </summary>
        /// <param name="e"></param>
        /// <param name="di"></param>
        private void MoveVertexFunction_LineInterpolated(VertexMovedEventArgs e, UndoRedoDataItem_LineInterpolated di)
        {
            if (this.activeSketchGroup == null || e.AffectedFeature == null) { return; }

            // The undo data item built by the edit tool is passed through unchanged for the group
            // to use.
            this.activeSketchGroup.DealLineInterpolated(e.AffectedFeature, di);
        }

        /// <summary>
        /// Passes a line made by splitting at a vertex on to the active sketch group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveVertexFunction_FeatureAdded(object sender, VertexMovedEventArgs e)
        {
            if (this.activeSketchGroup == null || e.AffectedFeature == null) { return; }

            this.activeSketchGroup.DealFeatureAdded(e.AffectedFeature);
        }

        /// <summary>
        /// Needs no affected feature: it only checks for a group and then lets the group handle the
        /// terminal point change.
        /// </summary>
        private void MoveVertexFunction_TerminalPointSetted(object sender, VertexMovedEventArgs e)
        {
            if (this.activeSketchGroup == null) { return; }

            this.activeSketchGroup.DealTerminalPointSetted();
        }

        /// <summary>
        /// Passes a drawn feature on to the active sketch group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DrawLineFunction_FeatureAdded(object sender, VertexMovedEventArgs e)
        {
            if (this.activeSketchGroup == null || e.AffectedFeature == null) { return; }

            // Lines completed with the draw tool go through the same DealFeatureAdded path as
            // lines produced by the edit tool.
            this.activeSketchGroup.DealFeatureAdded(e.AffectedFeature);
        }

        /// <summary>
        /// Boundary Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Boundary_Click(object sender, EventArgs e)
        {
            if (this.boundaryFunction == null)
            {
                // Created once and reused; like block setting, it receives the current activeLayer
                // on every click.
                this.boundaryFunction = new BoundaryFunction(App.Map);
            }

            if (!App.Map.MapFunctions.Contains(this.boundaryFunction))
            {
                App.Map.MapFunctions.Add(this.boundaryFunction);
            }

            App.Map.FunctionMode = FunctionMode.Measure;
            this.boundaryFunction.Layer = this.activeLayer;
            this.boundaryFunction.Activate();
        }

        /// <summary>
        /// GridPartition Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridPartition_Click(object sender, EventArgs e)
        {
            // Partitioning needs a sketch group with at least one area feature; otherwise nothing
            // happens and no dialog is shown.
            if (this.activeSketchGroup == null || this.activeSketchGroup.AreaFeatureSet.Features.Count == 0) { return; }

            PartitionForm partitionForm = new PartitionForm
            {
                AreaLayer = this.activeSketchGroup.AreaLayer,
                AreaFeatureSet = this.activeSketchGroup.AreaFeatureSet,
                LineLayer = this.activeSketchGroup.LineLayer
            };
            
            // A cancelled dialog still clears the selection on the active layer.
            if (partitionForm.ShowDialog() != DialogResult.OK)
            {
                this.activeLayer.ClearSelection();
                return;
            }

            List<SketchAreaFeature> chosenAreaFeatures = new List<SketchAreaFeature>();
            // The indexes are positions in the group's AreaFeatureSet.Features, in the order the
            // form returns them.
            foreach (int index in partitionForm.SelectedAreaFeatureIndexes)
            {
                chosenAreaFeatures.Add(this.activeSketchGroup.AreaFeatureSet.Features[index] as SketchAreaFeature);
            }

            List<SketchAreaFeature> selectedAreaFeatures = new List<SketchAreaFeature>();
            List<bool> selectedAreaFeatureOptimizations = new List<bool>();
            for (int index = 0; index < chosenAreaFeatures.Count; index++)
            {
                SketchAreaFeature feature = chosenAreaFeatures[index];

                if (feature.Lines.Count(item => !item.IsInterpolateUserOriginalPoints && item.InterpolateValue <= 0.0) > 0)
                {
                    continue;
                }

                if (feature.BlockType == BlockType.Rectangle)
                {
                    if (feature.Lines.Count(item => item.LineType != "I" && item.LineType != "J") > 0)
                    {
                        continue;
                    }

                    if (feature.Lines.Count(item => item.LineType == "I" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 1) == 0)
                    {
                        continue;
                    }

                    if (feature.Lines.Count(item => item.LineType == "I" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 2) == 0)
                    {
                        continue;
                    }

                    if (feature.Lines.Count(item => item.LineType == "J" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 1) == 0)
                    {
                        continue;
                    }

                    if (feature.Lines.Count(item => item.LineType == "J" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 2) == 0)
                    {
                        continue;
                    }
                }

                selectedAreaFeatures.Add(feature);
                // The optimisation flag is read with the index into chosenAreaFeatures, so
                // SelectedAreaFeatureOptimizations must be parallel to SelectedAreaFeatureIndexes.
                // Skipped blocks drop out of both lists, so the two lists added here stay aligned
                // with each other.
                selectedAreaFeatureOptimizations.Add(partitionForm.SelectedAreaFeatureOptimizations[index]);
            }
            // When every block is filtered out, the method returns before any undo item is made,
            // any redraw happens, or the selection is cleared.
            if (selectedAreaFeatures.Count == 0) { return; }

            // One undo item covers the whole batch and holds each block's grid before and after
            // partitioning.
            UndoRedoDataItem_GridPartition undoItem = new UndoRedoDataItem_GridPartition();

            for (int index = 0; index < selectedAreaFeatures.Count; index++)
            {
                SketchAreaFeature feature = selectedAreaFeatures[index];
                // Before partitioning, the nodes and cells currently recorded for each block are
                // copied into new lists with ToList, so later changes to the dictionaries do not
                // alter this snapshot.
                if (this.activeSketchGroup.GridLayer.N_G_Feature.TryGetValue(feature, out Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> needToDelGridNodes))
                {
                    undoItem.OriginalNodeFeatures[feature] = needToDelGridNodes.Keys.Select(item => item as IFeature).ToList();
                }
                if (this.activeSketchGroup.GridLayer.G_N_Feature.TryGetValue(feature, out Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> needToDelGrids))
                {
                    undoItem.OriginalGridFeatures[feature] = needToDelGrids.Keys.Select(item => item as IFeature).ToList();
                }
            }

            for (int index = 0; index < selectedAreaFeatures.Count; index++)
            {
                SketchAreaFeature feature = selectedAreaFeatures[index];

                // The grid is built according to the block type, with the matching optimisation
                // flag. A block whose type matches none of the three branches gets no new grid but
                // is still listed in the undo item.
                if (feature.BlockType == BlockType.Rectangle)
                {
                    this.activeSketchGroup?.GridPartition_Rectangle(feature, selectedAreaFeatureOptimizations[index]);
                }
                else if (feature.BlockType == BlockType.Rectangle_Structureless)
                {
                    this.activeSketchGroup?.GridPartition_Rectangle_Structureless_WithHole(feature, selectedAreaFeatureOptimizations[index]);
                }
                else if (feature.BlockType == BlockType.Triangle)
                {
                    this.activeSketchGroup?.GridPartition_Triangle_WithHole(feature, selectedAreaFeatureOptimizations[index]);
                }
            }

            // The density category is reset once, after all blocks are partitioned, followed by
            // one repaint of the frame and the map.
            this.activeSketchGroup?.ResetIncreaseDensityCategory();
            this.activeLayer.ClearSelection();
            App.Map.MapFrame.Invalidate();
            App.Map.Invalidate();

            // After partitioning, the same lookup captures the new nodes and cells per block,
            // which pairs with the snapshot taken before.
            for (int index = 0; index < selectedAreaFeatures.Count; index++)
            {
                SketchAreaFeature feature = selectedAreaFeatures[index];
                if (this.activeSketchGroup.GridLayer.N_G_Feature.TryGetValue(feature, out Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> newGridNodes))
                {
                    undoItem.NodeFeatures[feature] = newGridNodes.Keys.Select(item => item as IFeature).ToList();
                }
                if (this.activeSketchGroup.GridLayer.G_N_Feature.TryGetValue(feature, out Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> newGrids))
                {
                    undoItem.GridFeatures[feature] = newGrids.Keys.Select(item => item as IFeature).ToList();
                }

                undoItem.AreaFeatures.Add(feature);
            }
            // A new action is added to the undo list and the redo list is emptied, so earlier
            // undone steps can no longer be redone.
            UndoRedoManagement.Instance.Add(undoItem);
            UndoRedoManagement.Instance.RedoList.Clear();
        }


        /// <summary>
        /// MergeGrid Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MergeGrid_Click(object sender, EventArgs e)
        {
            if (this.activeSketchGroup == null) { return; }

            // Merging is delegated entirely to the group; no undo item is recorded here.
            this.activeSketchGroup.MergeGrid();
        }

        /// <summary>
        /// LoadElevation Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadElevation_Click(object sender, EventArgs e)
        {
            if (this.activeSketchGroup == null) { return; }

            // Loading elevation data is delegated to the group, which handles any file choice
            // itself.
            this.activeSketchGroup.LoadElevation();
        }

        /// <summary>
        /// Export Grid Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportGrid_Click(object sender, EventArgs e)
        {
            // There are four export paths: a structured grid as Mike 21 corners, a structured grid
            // as the three IWIND files, an unstructured grid as Mike mesh files, or the group's
            // own ExportGrid with the options chosen in the form.
            if (this.activeSketchGroup == null) { return; }

            // The export source is always the merged grid; when it has no cells, a message is
            // shown and nothing is written.
            if (this.activeSketchGroup.MergedGridLayer.GridFeatureSet.Features.Count == 0)
            {
                MessageBox.Show("没有网格可以输出！");
                return;
            }

            if (this.activeSketchGroup.MergedGridLayer.GridFeatureSet.IsGridStructure)
            {
                #region IsGridStructure
                ExportGridForm_Structure_Step1 exportGridForm_Structure_Step1 = new ExportGridForm_Structure_Step1();
                if (exportGridForm_Structure_Step1.ShowDialog() != DialogResult.OK) { return; }

                if (exportGridForm_Structure_Step1.SelectFormat == 0) // Mike 21 格式
                {
                    ExportGridForm_Structure exportGridForm_Structure = new ExportGridForm_Structure();
                    if (exportGridForm_Structure.ShowDialog() != DialogResult.OK) { return; }

                    // An existing corners.inp is deleted only after the user confirms. If deletion
                    // fails, the error message is shown and the export is abandoned.
                    string path = Path.Combine(exportGridForm_Structure.SelectedPath, "corners.inp");
                    if (File.Exists(path))
                    {
                        DialogResult dialogResult = MessageBox.Show("\"corners.inp\"文件已存在，是否覆盖！", "文件覆盖确认", MessageBoxButtons.YesNo);
                        if (dialogResult != DialogResult.Yes) { return; }

                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("文件覆盖出错：" + ex.Message);
                            return;
                        }
                    }
                    this.activeSketchGroup.MergedGridLayer.ExportGrid_Structure(path);
                }
                else if (exportGridForm_Structure_Step1.SelectFormat == 1) // IWIND 格式
                {
                    // IWIND export requires the merged grid's elevation to be calculated first;
                    // otherwise a message is shown and no dialog opens.
                    if (!this.activeSketchGroup.MergedGridLayer.GridFeatureSet.IsElevationCalculated)
                    {
                        MessageBox.Show("网格尚未计算高程，请先计算高程！");
                        return;
                    }

                    ExportGridForm_Structure_IWIND exportGridForm_Structure_IWIND = new ExportGridForm_Structure_IWIND();
                    if (exportGridForm_Structure_IWIND.ShowDialog() != DialogResult.OK) { return; }

                    string gridextPath = Path.Combine(exportGridForm_Structure_IWIND.SelectedPath, "gridext.inp");
                    string cellPath = Path.Combine(exportGridForm_Structure_IWIND.SelectedPath, "cell.inp");
                    string depdatPath = Path.Combine(exportGridForm_Structure_IWIND.SelectedPath, "depdat.inp");
                    // One confirmation covers all three files, and each existing file is then
                    // deleted in turn. If one deletion fails, the method returns, and files
                    // deleted before it stay deleted.
                    if (File.Exists(gridextPath) || File.Exists(cellPath) || File.Exists(depdatPath))
                    {
                        DialogResult dialogResult = MessageBox.Show("\"gridext.inp\"/\"cell.inp\"/\"depdat.inp\"文件已存在，是否覆盖！", "文件覆盖确认", MessageBoxButtons.YesNo);
                        if (dialogResult != DialogResult.Yes) { return; }

                        if (File.Exists(gridextPath))
                        {
                            try
                            {
                                File.Delete(gridextPath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("\"gridext.inp\"文件覆盖出错：" + ex.Message);
                                return;
                            }
                        }
                        if (File.Exists(cellPath))
                        {
                            try
                            {
                                File.Delete(cellPath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("\"cell.inp\"文件覆盖出错：" + ex.Message);
                                return;
                            }
                        }
                        if (File.Exists(depdatPath))
                        {
                            try
                            {
                                File.Delete(depdatPath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("\"depdat.inp\"文件覆盖出错：" + ex.Message);
                                return;
                            }
                        }
                    }
                    // The corner order chosen in the dialog and the target folder are passed on;
                    // the file names above are only used for the overwrite check.
                    this.activeSketchGroup.MergedGridLayer.ExportGrid_Structure_IWIND(exportGridForm_Structure_IWIND.BottomLeftPointOrder, exportGridForm_Structure_IWIND.SelectedPath);
                }
                #endregion
            }
            else
            {
                ExportGridForm exportGridForm = new ExportGridForm();
                if (exportGridForm.ShowDialog() != DialogResult.OK) { return; }

                // In the unstructured case, the Mike flag decides between the mesh export and the
                // group's general export.
                if (exportGridForm.ExportMike)
                {
                    #region Mike21 格式
                    ExportMikeForm exportMikeForm = new ExportMikeForm();
                    if (exportMikeForm.ShowDialog() != DialogResult.OK) { return; }

                    string rectanglePath = Path.Combine(exportMikeForm.SelectedPath, "rectangle.mesh");
                    string trianglePath = Path.Combine(exportMikeForm.SelectedPath, "triangle.mesh");
                    // If either mesh file exists, a single confirmation covers both, and each file
                    // is deleted only if present. A failure on the first file stops before the
                    // second is tried.
                    if (File.Exists(rectanglePath) || File.Exists(trianglePath))
                    {
                        DialogResult dialogResult = MessageBox.Show("\"rectangle.mesh\"文件或\"triangle.mesh\"已存在，是否覆盖！", "文件覆盖确认", MessageBoxButtons.YesNo);
                        if (dialogResult != DialogResult.Yes) { return; }

                        try
                        {
                            if (File.Exists(rectanglePath)) { File.Delete(rectanglePath); }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("\"rectangle.mesh\"文件覆盖出错：" + ex.Message);
                            return;
                        }
                        try
                        {
                            if (File.Exists(trianglePath)) { File.Delete(trianglePath); }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("\"triangle.mesh\"文件覆盖出错：" + ex.Message);
                            return;
                        }
                    }

                    this.activeSketchGroup.MergedGridLayer.ExportGrid_Mike(exportMikeForm.SelectedPath);
                    #endregion
                }
                else
                {
                    // This path calls the group rather than the merged-grid layer, passing the
                    // target file and the node and unit selection flags from the form.
                    this.activeSketchGroup.ExportGrid(exportGridForm.ExportFile, exportGridForm.IsSelectedNode, exportGridForm.IsSelectedUnit, exportGridForm.IsSelectedUnit_I, exportGridForm.IsSelectedUnit_J, exportGridForm.IsSelectedUnit_Eve);
                }
            }
        }

        /// <summary>
        /// Undo Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Undo_Click(object sender, EventArgs e)
        {
            // Undo is ignored when no sketch group is resolved, even though the undo list is held
            // by the shared UndoRedoManagement instance.
            if (this.activeSketchGroup == null) { return; }

            // Clears any vertex selection held by the edit tool before the group's features are
            // changed.
            this.moveVertexFunction?.ClearSelection();

            // IsUndoRedoing is true only for the duration of the group's Undo call and is reset as
            // soon as it returns.
            this.activeSketchGroup.IsUndoRedoing = true;
            this.activeSketchGroup.Undo();
            this.activeSketchGroup.IsUndoRedoing = false;
        }

        /// <summary>
        /// Redo Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Redo_Click(object sender, EventArgs e)
        {
            if (this.activeSketchGroup == null) { return; }

            // Same sequence as undo: the edit selection is cleared, then the flag is held around
            // the group's Redo call.
            this.moveVertexFunction?.ClearSelection();

            this.activeSketchGroup.IsUndoRedoing = true;
            this.activeSketchGroup.Redo();
            this.activeSketchGroup.IsUndoRedoing = false;
        }

        /// <summary>
        /// Import Grid Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportGrid_Click(object sender, EventArgs e)
        {
            // Does nothing when no group or imported-grid layer exists; importing records no undo
            // item here.
            this.activeSketchGroup?.ImportedGridLayer?.ImportGrid();
        }

        /// <summary>
        /// Clear Imported Grid Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearImportedGrid_Click(object sender, EventArgs e)
        {
            // Clearing is skipped when there is no imported layer, or when both its node and cell
            // dictionaries are empty, so an empty clear never enters the undo list.
            if (this.activeSketchGroup == null || this.activeSketchGroup.ImportedGridLayer == null) { return; }
            if (this.activeSketchGroup.ImportedGridLayer.G_N_Feature.Keys.Count == 0 && this.activeSketchGroup.ImportedGridLayer.N_G_Feature.Keys.Count == 0)
            {
                return;
            }

            // The undo item is added before its lists are filled; because the added item is this
            // same object, the AddRange calls below still complete the recorded entry.
            UndoRedoDataItem_ImportGrid_Clear di = new UndoRedoDataItem_ImportGrid_Clear
            { Operator = Operator.ImportGrid_Clear };

            UndoRedoManagement.Instance.Add(di);
            UndoRedoManagement.Instance.RedoList.Clear();

            // Node and cell keys are captured before ClearGrid runs, so the undo item holds the
            // imported grid as it was.
            di.OriginalNodes.AddRange(this.activeSketchGroup.ImportedGridLayer.N_G_Feature.Keys);
            di.OriginalGrids.AddRange(this.activeSketchGroup.ImportedGridLayer.G_N_Feature.Keys);

            this.activeSketchGroup?.ImportedGridLayer?.ClearGrid();

            // The frame and the map are both repainted so the cleared grid disappears at once.
            App.Map.MapFrame.Invalidate();
            App.Map.Invalidate();
        }

        /// <summary>
        /// Calculate Grid Elevation Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalculateElevation_Click(object sender, EventArgs e)
        {
            // Does nothing when no group or merged-grid layer exists; the merged-grid layer
            // performs the calculation itself.
            this.activeSketchGroup?.MergedGridLayer?.CalculateElevation();
        }

        /// <summary>
        /// SetGridElevation Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetGridElevation_Click(object sender, EventArgs e)
        {
            // Also ignored when no group or merged-grid layer exists; the elevation settings are
            // handled by the merged-grid layer.
            this.activeSketchGroup?.MergedGridLayer?.SetGridElevation();
        }
        #endregion
    }
}
