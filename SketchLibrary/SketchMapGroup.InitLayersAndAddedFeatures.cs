/*
 * Builds the sketch group's feature sets and layers, then keeps line vertices, area grids and the
 * undo/redo history in step as features are added or removed. InitFeatureSets creates each
 * shapefile with its attribute columns, adds the sub-groups and layers, sets up their symbols and
 * categories, and hooks the removal events of the area and line sets. DealFeatureAdded sends a new
 * feature either to the merged grid group or to line handling. For lines, DealLinePoints derives
 * endpoint and interior vertex features and stores them in two mapping dictionaries, which
 * ResetOriginalPointCategory reads to assign point categories. User changes are recorded in the
 * UndoRedoManagement singleton and the redo list is cleared, but this is skipped while
 * IsUndoRedoing is set.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Data;
using UndoRedoManagementLibrary;
using DotSpatial.NTSExtension;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        #region Private Methods
        /// <summary>
        /// Must run before any Deal method, because those methods use the feature sets, layers and
        /// categories assigned here. The order of the Layers.Add calls fixes each layer's position
        /// in the group's layer list.
        /// </summary>
        private void InitFeatureSets()
        {
            //1.导入的网格相关
            this.ImportedGridLayer = new SketchImportedGridMapGroup();
            // The imported grid group sets up its own feature sets before it joins this group's
            // layers.
            this.ImportedGridLayer.InitFeatureSets();
            this.Layers.Add(ImportedGridLayer);

            //2.高程点
            this.ElevationFeatureSet = new SketchElevationPointShapefile() { IndexMode = true };
            // Columns are added while AttributesPopulated is still false and the flag is set
            // afterwards. Here IDs come from the DataRow "ID" column, which DealFeatureAdded and
            // DealLinePoints write.
            this.ElevationFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            this.ElevationFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Elevation", typeof(double)));
            this.ElevationFeatureSet.AttributesPopulated = true;

            //3.折线
            this.LineFeatureSet = new SketchLineShapefile() { IndexMode = true };
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("LineType", typeof(string)));
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Display", typeof(string)));
            // Columns F3 to F7 are kept as named; this file never reads or writes them.
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("F3", typeof(bool)));
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("F4", typeof(bool)));
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("F5", typeof(int)));
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("F6", typeof(double)));
            this.LineFeatureSet.Attributes.Table.Columns.Add(new DataColumn("F7", typeof(bool)));
            this.LineFeatureSet.AttributesPopulated = true;

            //4.折线上的节点
            this.OriginalPointFeatureSet = new SketchOriginalPointShapefile() { IndexMode = true };
            // DealLinePoints fills all three columns: LineID is the owning line's ID, and
            // PointType is 0 for endpoints or 1 for interior vertices.
            this.OriginalPointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            this.OriginalPointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("LineID", typeof(int)));
            this.OriginalPointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("PointType", typeof(int)));
            this.OriginalPointFeatureSet.AttributesPopulated = true;

            //5.插值节点
            this.InterpolatePointFeatureSet = new SketchInterpolatePointShapefile() { IndexMode = true };
            this.InterpolatePointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            this.InterpolatePointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("LineID", typeof(int)));
            this.InterpolatePointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("PointType", typeof(int)));
            this.InterpolatePointFeatureSet.AttributesPopulated = true;

            //6.区块（分片）
            this.AreaFeatureSet = new SketchAreaShapefile() { IndexMode = true };
            // The area feature set is created here even though its layer is added later, because
            // GridLayer needs a reference to it before its own InitFeatureSets runs.
            this.AreaFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            this.AreaFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Name", typeof(string)));
            this.AreaFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Lines", typeof(string)));
            this.AreaFeatureSet.Attributes.Table.Columns.Add(new DataColumn("BlockType", typeof(int)));
            this.AreaFeatureSet.Attributes.Table.Columns.Add(new DataColumn("F4", typeof(string)));
            this.AreaFeatureSet.AttributesPopulated = true;

            // Every area removal goes through AreaFeatureSet_FeatureRemoved, which records undo
            // data and clears the area's grid.
            this.AreaFeatureSet.FeatureRemoved += AreaFeatureSet_FeatureRemoved;


            #region 图层设置
            //1.高程点
            this.ElevationLayer = this.Layers.Add(ElevationFeatureSet);
            this.ElevationLayer.LegendText = "高程";

            var pointSymbolizer_Ele = this.ElevationLayer.Symbolizer as PointSymbolizer;
            var symbol_Ele = pointSymbolizer_Ele.Symbols[0] as SimpleSymbol;
            symbol_Ele.SetColor(System.Drawing.Color.Blue);
            symbol_Ele.Size = new DotSpatial.Symbology.Size2D(10, 10);
            symbol_Ele.PointShape = DotSpatial.Symbology.PointShape.Star;


            this.MergedGridLayer = new SketchMergedGridMapGroup();
            // The back-reference is set before InitFeatureSets so the merged grid group can reach
            // this group during initialisation.
            this.MergedGridLayer.SketchMapGroup = this;
            this.MergedGridLayer.InitFeatureSets();
            this.Layers.Add(MergedGridLayer);

            this.GridLayer = new SketchGridMapGroup();
            // The grid group receives the area set before it initialises; its per-area
            // dictionaries are read later on area removal.
            this.GridLayer.AreaFeatureSet = this.AreaFeatureSet;
            this.GridLayer.InitFeatureSets();
            this.Layers.Add(GridLayer);


            //6.区块（分片）
            this.areaLayer = this.Layers.Add(AreaFeatureSet);
            this.areaLayer.ShowLabels = true;
            this.areaLayer.LegendText = "区块";

            var polygonSymbolizer = this.areaLayer.Symbolizer as PolygonSymbolizer;

            var lineSymb = polygonSymbolizer.OutlineSymbolizer as LineSymbolizer;
            lineSymb.Strokes[0].SetColor(System.Drawing.Color.Blue);
            // The outline stroke is coloured blue and its width is set to 0.
            lineSymb.SetWidth(0);

            var p = polygonSymbolizer.Patterns[0] as SimplePattern;
            p.SetFillColor(System.Drawing.Color.LightGray);
            p.Opacity = 0.5f;

            // A label layer is created only when the layer has none; "[Name]" draws each area's
            // Name attribute.
            if (areaLayer.LabelLayer == null)
            {
                MapLabelLayer label_temp = new MapLabelLayer();
                label_temp.Symbology.Categories[0].Expression = "[Name]";
                areaLayer.LabelLayer = label_temp;
            }


            //5.插值节点
            this.interpolateLayer = this.Layers.Add(InterpolatePointFeatureSet);
            this.interpolateLayer.LegendText = "插值节点";

            var pointScheme_Interpolate = this.interpolateLayer.Symbology as PointScheme;
            // The scheme's first category is relabelled and kept as the normal interpolated-point
            // category. A second, hollow diamond category with a red outline is added below and
            // kept in a field so features can be switched between the two.
            this.InterpolatedPointCategory = pointScheme_Interpolate.Categories[0] as PointCategory;
            this.InterpolatedPointCategory.LegendText = "正常";
            var symbol_Interpolate = this.InterpolatedPointCategory.Symbolizer.Symbols[0] as SimpleSymbol;
            symbol_Interpolate.SetColor(System.Drawing.Color.Red);
            symbol_Interpolate.Size = new DotSpatial.Symbology.Size2D(6, 6);
            symbol_Interpolate.PointShape = DotSpatial.Symbology.PointShape.Diamond;

            this.InterpolatedPointCategory_IncreaseDensity = new PointCategory();
            this.InterpolatedPointCategory_IncreaseDensity.LegendText = "加密";
            var symbol_Interpolate_IncreaseDensity = this.InterpolatedPointCategory_IncreaseDensity.Symbolizer.Symbols[0] as SimpleSymbol;
            symbol_Interpolate_IncreaseDensity.UseOutline = true;
            symbol_Interpolate_IncreaseDensity.OutlineColor = System.Drawing.Color.Red;
            symbol_Interpolate_IncreaseDensity.OutlineWidth = 1;
            symbol_Interpolate_IncreaseDensity.SetColor(System.Drawing.Color.Transparent);
            // It is drawn at 5 by 5 against the normal category's 6 by 6, so the two marks differ
            // in both fill and size.
            symbol_Interpolate_IncreaseDensity.Size = new DotSpatial.Symbology.Size2D(5, 5);
            symbol_Interpolate_IncreaseDensity.PointShape = DotSpatial.Symbology.PointShape.Diamond;
            pointScheme_Interpolate.Categories.Add(InterpolatedPointCategory_IncreaseDensity);


            //4.折线上的节点
            this.originalLayer = this.Layers.Add(OriginalPointFeatureSet);
            this.originalLayer.LegendText = "原始节点";

            var pointScheme_Original = this.originalLayer.Symbology as PointScheme;
            // The first category becomes the endpoint category and a second one is added for
            // interior vertices. ResetOriginalPointCategory assigns features to these two fields.
            this.terminalPointCategory = pointScheme_Original.Categories[0] as PointCategory;
            this.terminalPointCategory.LegendText = "端点";
            var symbol_Original_terminal = this.terminalPointCategory.Symbolizer.Symbols[0] as SimpleSymbol;
            symbol_Original_terminal.SetColor(System.Drawing.Color.Blue);
            symbol_Original_terminal.Size = new DotSpatial.Symbology.Size2D(8, 8);
            symbol_Original_terminal.PointShape = DotSpatial.Symbology.PointShape.Hexagon;

            this.internalPointCategory = new PointCategory();
            this.internalPointCategory.LegendText = "中间节点";
            var symbol_Original_internal = this.internalPointCategory.Symbolizer.Symbols[0] as SimpleSymbol;
            symbol_Original_internal.SetColor(System.Drawing.Color.Blue);
            symbol_Original_internal.Size = new DotSpatial.Symbology.Size2D(6, 6);
            symbol_Original_internal.PointShape = DotSpatial.Symbology.PointShape.Diamond;
            pointScheme_Original.Categories.Add(internalPointCategory);

            //3.折线
            this.lineLayer = this.Layers.Add(LineFeatureSet);
            this.lineLayer.ShowLabels = true;
            this.lineLayer.LegendText = "折线";
            // DealLinePoints calls CreateLabels on this label layer, so it depends on a label
            // layer existing after this block; "[Display]" labels each line with its Display
            // value.
            if (lineLayer.LabelLayer == null)
            {
                MapLabelLayer label_temp = new MapLabelLayer();
                label_temp.Symbology.Categories[0].Expression = "[Display]";
                lineLayer.LabelLayer = label_temp;
            }

            var lineSymbolizer = this.lineLayer.Symbolizer as LineSymbolizer;
            lineSymbolizer.Strokes[0].SetColor(System.Drawing.Color.Blue);
            lineSymbolizer.SetWidth(2);

            var lineScheme = this.lineLayer.Symbology as LineScheme;
            // The default category is kept, and two more categories, green and orange, are added
            // with their legend entries hidden so they stay off the legend.
            this.defaultLineCategory = lineScheme.Categories[0] as LineCategory;

            this.LineCategory_I = new LineCategory(System.Drawing.Color.Green, 2);
            this.LineCategory_I.LegendItemVisible = false;
            lineScheme.Categories.Add(LineCategory_I);

            this.LineCategory_J = new LineCategory(System.Drawing.Color.Orange, 2);
            this.LineCategory_J.LegendItemVisible = false;
            lineScheme.Categories.Add(LineCategory_J);
            #endregion

            
            // The line-removal handler is attached only after all layers and categories are
            // configured.
            this.LineFeatureSet.FeatureRemoved += LineFeatureSet_FeatureRemoved;

        }

        /// <summary>
        /// Non-area features are ignored. Outside undo/redo, it records a RemoveArea item, clears
        /// the redo list, and attaches the area's grid nodes and grids, taken from GridLayer's two
        /// dictionaries keyed by area, as child items. This lets the removal be undone as one step.
        /// </summary>
        private void AreaFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            var areaFeature = e.Feature as SketchAreaFeature;
            if (areaFeature == null)
                return;

            if (!IsUndoRedoing)
            {
                UndoRedoDataItem_RemoveArea item_RemoveArea = new UndoRedoDataItem_RemoveArea();
                item_RemoveArea.Operator = Operator.RemoveArea;
                item_RemoveArea.Item = areaFeature;

               // The item is added before its child lists are filled; because the same object is
               // referenced, the children still end up in the stored item.
               UndoRedoManagement.Instance.Add(item_RemoveArea);

                // Recording a fresh action empties the redo list, so steps that were undone
                // earlier cannot be redone across it.
                UndoRedoManagement.Instance.RedoList.Clear();

                Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> areaNodes;
                // An area with no dictionary entry, or a null entry, adds no node items;
                // RemovedNodes then stays as created.
                if (this.GridLayer.N_G_Feature.TryGetValue(areaFeature, out areaNodes) && areaNodes != null)
                {
                    foreach (var node in areaNodes.Keys)
                    {
                        UndoRedoDataItem_RemoveAreaNode item_RemoveAreaNode = new UndoRedoDataItem_RemoveAreaNode();
                        item_RemoveAreaNode.Operator = Operator.RemoveAreaNode;
                        item_RemoveAreaNode.Item = node;

                        item_RemoveArea.RemovedNodes.Add(item_RemoveAreaNode);

                    }
                }
                Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> areaGrids;
                if (this.GridLayer.G_N_Feature.TryGetValue(areaFeature, out areaGrids) && areaGrids != null)
                {
                    foreach (var grid in areaGrids.Keys)
                    {
                        UndoRedoDataItem_RemoveAreaGrid item_RemoveAreaGrid = new UndoRedoDataItem_RemoveAreaGrid();
                        item_RemoveAreaGrid.Operator = Operator.RemoveAreaGrid;
                        item_RemoveAreaGrid.Item = grid;

                        item_RemoveArea.RemovedGrids.Add(item_RemoveAreaGrid);

                    }
                }
                
            }
            // This runs whether or not an undo/redo is in progress. It comes after the
            // dictionaries have been read for the undo item.
            this.GridLayer.ClearAreaFeatureGrid(areaFeature);

        }
        /// <summary>
        /// Records a SetTerminalPoint marker with no Item attached, and only for user actions.
        /// </summary>
        public void DealTerminalPointSetted()
        {
            if (!IsUndoRedoing)
            {
                UndoRedoManagement.Instance.Add(new UndoRedoDataItem_SetTerminalPoint { Operator = Operator.SetTerminalPoint});
                UndoRedoManagement.Instance.RedoList.Clear();
            }
        }
        /// <summary>
        /// Features that are null, have null geometry or have zero parts are ignored. Merged grid
        /// features go to MergedGridLayer, and every other feature is handled as a line.
        /// </summary>
        public void DealFeatureAdded(IFeature affectedFeature)
        {

            if (affectedFeature != null && affectedFeature.Geometry != null && affectedFeature.Geometry.NumGeometries != 0)
            {
                if (affectedFeature is SketchMergedGridFeature)
                {
                    this.MergedGridLayer.AddMergedGrid(affectedFeature as SketchMergedGridFeature);

                    //保存新增图形的动作，处理格网
                    if (!IsUndoRedoing)
                    {
                        UndoRedoManagement.Instance.Add(new UndoRedoDataItem_AddMergedGrid
                        {
                            Item = affectedFeature,
                            Operator = Operator.AddMergedGrid
                        });

                        UndoRedoManagement.Instance.RedoList.Clear();
                    }

                }
                else
                {
                    // A fresh ID is assigned only for user additions. During undo/redo the feature
                    // keeps the ID already in its DataRow, so replayed lines keep their earlier
                    // identity.
                    if (!IsUndoRedoing)
                    {
                        int id = ElementID.Instance.LineID;
                        affectedFeature.DataRow["ID"] = id;
                    }
                    // This runs in both modes, so a redone line has its vertex features rebuilt.
                    this.DealLinePoints(affectedFeature);

                    //保存新增图形的动作，处理格网
                    if (!IsUndoRedoing)
                    {
                        UndoRedoManagement.Instance.Add(new UndoRedoDataItem_AddLine
                        {
                            Item = affectedFeature,
                            Operator = Operator.AddLine
                        });

                        UndoRedoManagement.Instance.RedoList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Builds up to two MultiPoint features for a line, one holding all endpoints and one
        /// holding all interior vertices. For example, parts [A,B,C] and [D,E] give terminals
        /// [A,C,D,E] and interior [B], so two features are added. A line made only of two-point
        /// parts yields just the terminal feature.
        /// </summary>
        public void DealLinePoints(IFeature affectedFeature)
        {
            if (affectedFeature == null || affectedFeature.Geometry == null || affectedFeature.Geometry.NumGeometries == 0)
                return;

            // The line's ID must already be in its DataRow; DealFeatureAdded writes it first for
            // user additions.
            int lineID = Convert.ToInt32(affectedFeature.DataRow["ID"]);

            List<Coordinate> terminalPoints, internalPoints;
            this.GetLineFeaturePoints(affectedFeature, out terminalPoints, out internalPoints);

            if (terminalPoints.Count > 0)
            {
                var p = new Feature(new MultiPoint(terminalPoints.CastToPointArray()));
                // The attribute values are written only after the feature has joined
                // OriginalPointFeatureSet.
                OriginalPointFeatureSet.Features.Add(p);
                p.DataRow["ID"] = ElementID.Instance.OriginalPointID;
                p.DataRow["LineID"] = lineID;
                p.DataRow["PointType"] = 0;

                // These steps reset the cached shape indices, extent, fast-draw states and
                // vertices so the set and layer reflect the feature just added.
                OriginalPointFeatureSet.ShapeIndices = null;
                OriginalPointFeatureSet.UpdateExtent();
                originalLayer.AssignFastDrawnStates();
                OriginalPointFeatureSet.InvalidateVertices();

                // Each line has one mapping entry; a second call for the same line replaces the
                // mapped feature.
                this.originalFeatureMapping_Terminal[affectedFeature] = p;
            }
            if (internalPoints.Count > 0)
            {
                var p = new Feature(new MultiPoint(internalPoints.CastToPointArray()));
                OriginalPointFeatureSet.Features.Add(p);
                p.DataRow["ID"] = ElementID.Instance.OriginalPointID;
                p.DataRow["LineID"] = lineID;
                p.DataRow["PointType"] = 1;

                OriginalPointFeatureSet.ShapeIndices = null;
                OriginalPointFeatureSet.UpdateExtent();
                originalLayer.AssignFastDrawnStates();
                OriginalPointFeatureSet.InvalidateVertices();

                this.originalFeatureMapping_Internal[affectedFeature] = p;
            }

            // Categories are reapplied to every mapped vertex feature, not only the new ones.
            ResetOriginalPointCategory();


            // Labels are regenerated so the new line's Display value appears.
            this.lineLayer.LabelLayer.CreateLabels();
        }

        /// <summary>
        /// Gives each mapped endpoint feature the terminal category and each mapped interior
        /// feature the internal category. AttributesPopulated is held false during the loops and
        /// set back to true at the end. Both loops cast the mapped values to Feature.
        /// </summary>
        public void ResetOriginalPointCategory()
        {
            //改变端点符号为正常
            OriginalPointFeatureSet.AttributesPopulated = false;
            foreach (Feature f in this.originalFeatureMapping_Terminal.Values)
            {
                this.originalLayer.SetCategory(f, this.terminalPointCategory);
            }
            foreach (Feature f in this.originalFeatureMapping_Internal.Values)
            {
                this.originalLayer.SetCategory(f, this.internalPointCategory);
            }
            OriginalPointFeatureSet.AttributesPopulated = true;
        }

        #endregion

        #region Help
        /// <summary>
        /// Parts with fewer than two coordinates are skipped. The first and last coordinates of
        /// each part are endpoints, and the rest are interior. A closed part contributes its
        /// repeated start point twice to terminalPoints, and a two-point part adds nothing to
        /// internalPoints.
        /// </summary>
        private void GetLineFeaturePoints(IFeature lineFeature, out List<Coordinate> terminalPoints, out List<Coordinate> internalPoints)
        {
            terminalPoints = new List<Coordinate>();
            internalPoints = new List<Coordinate>();

            for (int i = 0; i < lineFeature.Geometry.NumGeometries; i++)
            {
                var ls = lineFeature.Geometry.GetGeometryN(i);
                if (ls.Coordinates == null || ls.Coordinates.Length < 2)
                    continue;
                Coordinate[] coords = ls.Coordinates;

                terminalPoints.Add(coords[0]);
                terminalPoints.Add(coords[coords.Length - 1]);

                for (int j = 1; j < coords.Length - 1; j++)
                {
                    internalPoints.Add(coords[j]);
                }
            }
        }

        /// <summary>
        /// Joins every coordinate of each part that has at least two coordinates, endpoints
        /// included, in part order. For parts [A,B] and [C] the result is [A,B].
        /// </summary>
        private List<Coordinate> GetFeaturePoints(IFeature feature)
        {
            List<Coordinate> pList = new List<Coordinate>();
            for (int i = 0; i < feature.Geometry.NumGeometries; i++)
            {
                var ls = feature.Geometry.GetGeometryN(i);
                if (ls.Coordinates == null || ls.Coordinates.Length < 2)
                    continue;
                pList.AddRange(ls.Coordinates);
            }
            return pList;
        }
        #endregion
    }
}
