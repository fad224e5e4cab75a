/*
 * Manages the merged grid's two layers, cells as polygons and nodes as points, linked by two
 * dictionaries. IDs are mirrored into each cell's Nodes column and each node's Grids column. Cells
 * come from the merge result (DisplayGrids), from drawing (AddMergedGrid) or from a saved project
 * (Deserialize), and all three link through LinkGrid. Removal handlers on both sets keep the links
 * consistent and cascade deletes; they detach each other while removing, so nothing re-enters. The
 * links feed the exporters and the elevation step, which gets node elevations from an external
 * program and averages them per cell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    /// <summary>
    /// 合并网格图层组：合并结果的单元和节点，以及它们的导出、高程计算和高程着色
    /// </summary>
    public class SketchMergedGridMapGroup : MapGroup
    {
        /// <summary>
        /// Maps each node feature to the cells that use it; the reverse of g_n_Feature.
        /// </summary>
        private Dictionary<SketchMergedGridNodeFeature, List<SketchMergedGridFeature>> n_g_Feature =
            new Dictionary<SketchMergedGridNodeFeature, List<SketchMergedGridFeature>>();

        /// <summary>
        /// Returns the live dictionary, not a copy; changes made through it skip the column updates
        /// LinkGrid does.
        /// </summary>
        public Dictionary<SketchMergedGridNodeFeature, List<SketchMergedGridFeature>> N_G_Feature
        {
            get { return n_g_Feature; }
        }

        /// <summary>
        /// Maps each cell feature to its corner node features, in corner order.
        /// </summary>
        private Dictionary<SketchMergedGridFeature, List<SketchMergedGridNodeFeature>> g_n_Feature =
            new Dictionary<SketchMergedGridFeature, List<SketchMergedGridNodeFeature>>();

        public Dictionary<SketchMergedGridFeature, List<SketchMergedGridNodeFeature>> G_N_Feature
        {
            get { return g_n_Feature; }
        }

        #region 构造函数

        public SketchMergedGridMapGroup()
        { }

        public SketchMergedGridMapGroup(IMap map, string name)
            : base(map, name)
        { }

        public SketchMergedGridMapGroup(ICollection<IMapLayer> container, IMapFrame frame, IProgressHandler progressHandler)
            : base(container, frame, progressHandler)
        { }

        #endregion

        /// <summary>
        /// 所属的草图图层组
        /// </summary>
        public SketchMapGroup SketchMapGroup { get; set; }

        /// <summary>
        /// Set only by InitFeatureSets or Deserialize; the layers and sets are null until one of
        /// them runs.
        /// </summary>
        public IMapFeatureLayer GridLayer { get; private set; }
        public SketchMergedGridShapefile GridFeatureSet { get; private set; }

        public IMapFeatureLayer NodeLayer { get; private set; }
        public SketchMergedGridNodePointShapefile NodeFeatureSet { get; private set; }

        #region 初始化

        /// <summary>
        /// Rebuilds the links from a saved project, as SketchImportedGridMapGroup.Deserialize does:
        /// cells are recreated from their Nodes column on the kept node features.
        /// </summary>
        public void Deserialize(IProgressHandler progressHandler)
        {
            this.ProgressHandler = progressHandler;

            List<SketchMergedGridFeature> originalList = null;
            // Layers are found by the type of their data set: the loaded cell set is only read and
            // is replaced by a fresh one, while the loaded node set is kept.
            foreach (IMapLayer layer in Layers)
            {
                if (layer.DataSet is SketchMergedGridShapefile)
                {
                    GridLayer = layer as IMapFeatureLayer;
                    SketchMergedGridShapefile originalFeatureSet = GridLayer.DataSet as SketchMergedGridShapefile;
                    // The loaded cells are listed before the data set is swapped, so they can
                    // still be read while rebuilding.
                    originalList = originalFeatureSet.Features.Select(item => item as SketchMergedGridFeature).ToList();

                    GridFeatureSet = CreateGridFeatureSet();
                    // CreateGridFeatureSet starts with no elevation state, so the flags and the
                    // colour range are carried over from the loaded set.
                    GridFeatureSet.IsGridStructure = originalFeatureSet.IsGridStructure;
                    GridFeatureSet.IsElevationCalculated = originalFeatureSet.IsElevationCalculated;
                    GridFeatureSet.HasElevationMinValue = originalFeatureSet.HasElevationMinValue;
                    GridFeatureSet.ElevationMinValue = originalFeatureSet.ElevationMinValue;
                    GridFeatureSet.HasElevationMaxValue = originalFeatureSet.HasElevationMaxValue;
                    GridFeatureSet.ElevationMaxValue = originalFeatureSet.ElevationMaxValue;
                    GridLayer.DataSet = GridFeatureSet;
                }
                else if (layer.DataSet is SketchMergedGridNodePointShapefile)
                {
                    NodeLayer = layer as IMapFeatureLayer;
                    NodeFeatureSet = layer.DataSet as SketchMergedGridNodePointShapefile;
                    NodeFeatureSet.IndexMode = true;
                }
            }

            //添加节点
            List<SketchMergedGridNodeFeature> nodes = NodeFeatureSet.Features.Select(item => item as SketchMergedGridNodeFeature).ToList();
            // Each node gets its GridNode back from its NO column and its own first coordinate; a
            // missing or non-numeric NO makes Convert throw.
            foreach (SketchMergedGridNodeFeature node in nodes)
            {
                node.Node = new GridNode()
                {
                    NO = Convert.ToInt32(node.DataRow["NO"]),
                    Point = node.Geometry.Coordinates[0],
                };
            }

            //添加网格
            foreach (SketchMergedGridFeature gridFeature in originalList)
            {
                List<SketchMergedGridNodeFeature> nodeList = new List<SketchMergedGridNodeFeature>();
                List<Coordinate> coordinates = new List<Coordinate>();
                // Nodes holds node feature IDs joined with commas, as LinkGrid writes them; empty
                // entries are skipped.
                string[] nodeIDs = gridFeature.DataRow["Nodes"].ToString().Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string nodeID in nodeIDs)
                {
                    // Matches the text of each node feature's ID; an ID with no node is skipped,
                    // so the cell is rebuilt on fewer corners.
                    SketchMergedGridNodeFeature node = nodes.FirstOrDefault(first => first.Node != null && first.ID.ToString() == nodeID);
                    if (node == null)
                        continue;
                    coordinates.Add(node.Node.Point);
                    nodeList.Add(node);
                }
                // Repeats the first corner to close the ring, built from the nodes' own Point
                // objects.
                coordinates.Add(coordinates[0]);
                SketchMergedGridFeature feature = new SketchMergedGridFeature(coordinates);
                GridFeatureSet.Features.Add(feature);
                // Features are added to their set before their DataRow is written, the order used
                // throughout this class; all six columns are copied.
                foreach (string column in new string[] { "ID", "Nodes", "NO", "I", "J", "Elevation" })
                {
                    feature.DataRow[column] = gridFeature.DataRow[column];
                }

                feature.Grid = new Grid() { NO = Convert.ToInt32(feature.DataRow["NO"]) };
                foreach (SketchMergedGridNodeFeature nodeFeature in nodeList)
                {
                    feature.Grid.NodeNOs.Add(nodeFeature.Node.NO);
                }
                string IJ = feature.DataRow["I"].ToString();
                if (IJ != "" && IJ != "-1")
                    feature.Grid.I = Convert.ToInt32(IJ);
                IJ = feature.DataRow["J"].ToString();
                if (IJ != "" && IJ != "-1")
                    feature.Grid.J = Convert.ToInt32(IJ);

                LinkGrid(feature, nodeList);
            }
            GridFeatureSet.ShapeIndices = null;
            GridFeatureSet.UpdateExtent();
            GridLayer.AssignFastDrawnStates();
            GridFeatureSet.InvalidateVertices();

            SetSymbology();

            // Deserialize and InitFeatureSets each attach these handlers, so only one of them
            // should run for a group.
            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;

            //初始化ElementID
            if (GridFeatureSet.Features.Count > 0)
            {
                // The shared counters are read for the IDs of new cells and nodes, so they are set
                // to the largest saved ID; an empty set leaves its counter alone.
                ElementID.Instance.MergedGridID = GridFeatureSet.Features.Max(item => Convert.ToInt32(item.DataRow["ID"]));
            }
            if (NodeFeatureSet.Features.Count > 0)
            {
                ElementID.Instance.MergedGridNodeID = NodeFeatureSet.Features.Max(item => Convert.ToInt32(item.DataRow["ID"]));
            }
            if (GridLayer.LabelLayer != null)
            {
                // Assigning a temporary label layer and then the saved one runs the LabelLayer
                // setter again with the loaded labels.
                IMapLabelLayer temp = GridLayer.LabelLayer;
                GridLayer.LabelLayer = new MapLabelLayer();
                GridLayer.LabelLayer = temp;
            }
            if (NodeLayer.LabelLayer != null)
            {
                IMapLabelLayer temp = NodeLayer.LabelLayer;
                NodeLayer.LabelLayer = new MapLabelLayer();
                NodeLayer.LabelLayer = temp;
            }
        }

        public void InitFeatureSets()
        {
            LegendText = "合并的网格";

            GridFeatureSet = CreateGridFeatureSet();

            // Grids holds the IDs of the node's cells joined with commas, kept up to date by
            // LinkGrid and the removal code.
            NodeFeatureSet = new SketchMergedGridNodePointShapefile();
            NodeFeatureSet.IndexMode = true;
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Grids", typeof(string)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("NO", typeof(int)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Elevation", typeof(double)));
            NodeFeatureSet.AttributesPopulated = true;

            // Layers.Add returns the map layer made for each set; the cell layer is added below
            // the node layer.
            GridLayer = Layers.Add(GridFeatureSet);
            NodeLayer = Layers.Add(NodeFeatureSet);
            SetSymbology();

            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;
        }

        /// <summary>
        /// Builds an empty cell set with the columns that Deserialize copies and the exporters
        /// read; Nodes holds the corner node IDs joined with commas.
        /// </summary>
        private SketchMergedGridShapefile CreateGridFeatureSet()
        {
            SketchMergedGridShapefile featureSet = new SketchMergedGridShapefile();
            featureSet.IndexMode = true;
            featureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            featureSet.Attributes.Table.Columns.Add(new DataColumn("Nodes", typeof(string)));
            featureSet.Attributes.Table.Columns.Add(new DataColumn("NO", typeof(int)));
            featureSet.Attributes.Table.Columns.Add(new DataColumn("I", typeof(int)));
            featureSet.Attributes.Table.Columns.Add(new DataColumn("J", typeof(int)));
            featureSet.Attributes.Table.Columns.Add(new DataColumn("Elevation", typeof(double)));
            featureSet.AttributesPopulated = true;
            return featureSet;
        }

        /// <summary>
        /// Needs both layers set; the casts take the layers' default polygon and point symbolizers.
        /// </summary>
        private void SetSymbology()
        {
            GridLayer.LegendText = "单元";
            PolygonSymbolizer p = GridLayer.Symbolizer as PolygonSymbolizer;
            LineSymbolizer ls = p.OutlineSymbolizer as LineSymbolizer;
            ls.Strokes[0].SetColor(Color.Blue);
            ls.SetWidth(0.5);
            SimplePattern sp = p.Patterns[0] as SimplePattern;
            sp.SetFillColor(Color.LightGray);
            sp.Opacity = 0.5f;

            NodeLayer.LegendText = "节点";
            PointSymbolizer ps = NodeLayer.Symbolizer as PointSymbolizer;
            SimpleSymbol ss = ps.Symbols[0] as SimpleSymbol;
            ss.SetColor(Color.Red);
            ss.Size = new Size2D(6, 6);
            ss.PointShape = PointShape.Ellipse;
        }

        #endregion

        #region 单元与节点

        /// <summary>
        /// A cell deleted by the user is recorded for undo with its nodes; then its links go and
        /// nodes left with no cell are deleted with it.
        /// </summary>
        public void GridFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            SketchMergedGridFeature grid = e.Feature as SketchMergedGridFeature;
            if (grid == null)
                return;
            List<SketchMergedGridNodeFeature> nodeList;
            // A cell unknown to the links is ignored.
            if (!g_n_Feature.TryGetValue(grid, out nodeList))
                return;
            // Removals done by undo or redo are not recorded again; with no SketchMapGroup every
            // removal is recorded.
            if (SketchMapGroup == null || !SketchMapGroup.IsUndoRedoing)
            {
                UndoRedoDataItem_RemoveMergedGrid item = new UndoRedoDataItem_RemoveMergedGrid();
                item.Operator = Operator.RemoveMergedGrid;
                item.Item = grid;
                // The nodes go into the undo item before RemoveGridFeature_NodeFeatures deletes
                // those that only this cell used.
                item.RemovedNodes.AddRange(nodeList);
                UndoRedoManagement.Instance.Add(item);
                // A new edit makes the redo history invalid.
                UndoRedoManagement.Instance.RedoList.Clear();
            }
            RemoveGridFeature_NodeFeatures(grid);
            // Dropped only after the node cleanup, which looks the cell up here to find its nodes.
            g_n_Feature.Remove(grid);
        }

        /// <summary>
        /// Drops the cell from its nodes' links; a node left with no cell is removed from the
        /// layer, the others get their Grids column rewritten. The cell's own entry in G_N_Feature
        /// is left to the caller.
        /// </summary>
        public void RemoveGridFeature_NodeFeatures(SketchMergedGridFeature gridFeature)
        {
            List<SketchMergedGridNodeFeature> nodeList;
            if (!g_n_Feature.TryGetValue(gridFeature, out nodeList))
                return;
            // Detached so that deleting an orphan node does not cascade back through
            // NodeFeatureSet_FeatureRemoved to cells.
            NodeFeatureSet.FeatureRemoved -= NodeFeatureSet_FeatureRemoved;
            foreach (SketchMergedGridNodeFeature node in nodeList)
            {
                List<SketchMergedGridFeature> gridList;
                if (!n_g_Feature.TryGetValue(node, out gridList))
                    continue;
                gridList.Remove(gridFeature);
                if (gridList.Count == 0)
                {
                    // Example: a cell on nodes 1, 2, 3 and 4, where only node 4 is shared with
                    // another cell, deletes nodes 1 to 3 and rewrites node 4's Grids to the other
                    // cell's ID.
                    NodeFeatureSet.Features.Remove(node);
                    n_g_Feature.Remove(node);
                }
                else
                {
                    node.DataRow["Grids"] = string.Join(",", gridList.Select(item => item.DataRow["ID"].ToString()));
                }
            }
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;
        }

        /// <summary>
        /// Deleting a node deletes every cell on it, and with them the nodes those cells leave with
        /// no cell. The cell handler is detached, so none of these removals are recorded for undo.
        /// </summary>
        void NodeFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            SketchMergedGridNodeFeature node = e.Feature as SketchMergedGridNodeFeature;
            if (node == null)
                return;
            List<SketchMergedGridFeature> gridList;
            if (!n_g_Feature.TryGetValue(node, out gridList))
                return;
            GridFeatureSet.FeatureRemoved -= GridFeatureSet_FeatureRemoved;
            // Iterates a copy because RemoveGridFeature_NodeFeatures removes each cell from this
            // same list.
            foreach (SketchMergedGridFeature grid in gridList.ToArray())
            {
                GridFeatureSet.Features.Remove(grid);
                RemoveGridFeature_NodeFeatures(grid);
                g_n_Feature.Remove(grid);
            }
            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;
            // RemoveGridFeature_NodeFeatures may already have dropped this entry once its list
            // emptied; removing a missing key does nothing.
            n_g_Feature.Remove(node);
        }

        /// <summary>
        /// Removes every linked node and cell with both handlers detached, so nothing is recorded
        /// or cascades, then empties both dictionaries; features outside the dictionaries stay on
        /// the layers.
        /// </summary>
        public void ClearGrid()
        {
            NodeFeatureSet.FeatureRemoved -= NodeFeatureSet_FeatureRemoved;
            foreach (IFeature node in n_g_Feature.Keys)
            {
                NodeFeatureSet.Features.Remove(node);
            }
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;

            GridFeatureSet.FeatureRemoved -= GridFeatureSet_FeatureRemoved;
            foreach (IFeature grid in g_n_Feature.Keys)
            {
                GridFeatureSet.Features.Remove(grid);
            }
            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;

            n_g_Feature.Clear();
            g_n_Feature.Clear();
        }

        /// <summary>
        /// Shows the merge result in place of the current cells: a node feature a node, a cell
        /// feature a cell on its nodes' points, with NO, I and J kept.
        /// </summary>
        public void DisplayGrids(List<GridNode> nodes, List<Grid> grids)
        {
            ClearGrid();
            // The new cells have no elevations, so colouring by elevation is refused until
            // CalculateElevation runs again.
            GridFeatureSet.IsElevationCalculated = false;

            Dictionary<int, SketchMergedGridNodeFeature> nodeFeatures = new Dictionary<int, SketchMergedGridNodeFeature>();
            // Nodes are indexed by NO so each cell can find its corners from Grid.NodeNOs; a
            // NodeNO with no node makes the lookup throw.
            foreach (GridNode node in nodes.OrderBy(item => item.NO))
            {
                SketchMergedGridNodeFeature nodeFeature = new SketchMergedGridNodeFeature(node.Point);
                nodeFeature.Node = node;
                NodeFeatureSet.Features.Add(nodeFeature);
                nodeFeature.DataRow["ID"] = ElementID.Instance.MergedGridNodeID;
                nodeFeature.DataRow["NO"] = node.NO;
                nodeFeatures[node.NO] = nodeFeature;
            }

            foreach (Grid grid in grids.OrderBy(item => item.NO))
            {
                List<SketchMergedGridNodeFeature> nodeList = grid.NodeNOs.Select(item => nodeFeatures[item]).ToList();
                List<Coordinate> coordinates = nodeList.Select(item => item.Node.Point).ToList();
                // Closes the ring by repeating the first corner.
                coordinates.Add(coordinates[0]);
                SketchMergedGridFeature feature = new SketchMergedGridFeature(coordinates);
                feature.Grid = grid;
                GridFeatureSet.Features.Add(feature);
                feature.DataRow["ID"] = ElementID.Instance.MergedGridID;
                feature.DataRow["NO"] = grid.NO;
                if (grid.I != -1)
                    feature.DataRow["I"] = grid.I;
                if (grid.J != -1)
                    feature.DataRow["J"] = grid.J;
                LinkGrid(feature, nodeList);
            }

            RefreshFeatureSets();
        }

        /// <summary>
        /// A cell drawn on the merged-grid layer (already in GridFeatureSet) gets its ID and NO and
        /// a node at each corner; a merged node already at that 2D point is used, and the cell's
        /// outline is rebuilt on its nodes' points so that it follows them when they move.
        /// </summary>
        public void AddMergedGrid(SketchMergedGridFeature feature)
        {
            feature.DataRow["ID"] = ElementID.Instance.MergedGridID;
            // One above the largest NO among linked cells, or 1 when there are none; example:
            // cells numbered 3 and 7 give 8.
            feature.Grid = new Grid() { NO = g_n_Feature.Keys.Select(item => item.Grid.NO).DefaultIfEmpty(0).Max() + 1 };
            feature.DataRow["NO"] = feature.Grid.NO;

            Coordinate[] corners = feature.Geometry.Coordinates;
            List<SketchMergedGridNodeFeature> nodeList = new List<SketchMergedGridNodeFeature>();
            // The last coordinate repeats the first to close the ring, so it is skipped.
            for (int i = 0; i < corners.Length - 1; i++)
            {
                // Any node feature at the same X and Y is reused, whether linked or not; Z is
                // ignored.
                SketchMergedGridNodeFeature node = NodeFeatureSet.Features.FirstOrDefault(first => first.Geometry.Coordinates[0].Equals2D(corners[i])) as SketchMergedGridNodeFeature;
                if (node == null)
                {
                    node = new SketchMergedGridNodeFeature(corners[i]);
                    // Numbered like the cell, from linked nodes; a node made for an earlier corner
                    // is registered on the line below, so the next new node gets a higher NO.
                    node.Node = new GridNode() { NO = n_g_Feature.Keys.Select(item => item.Node.NO).DefaultIfEmpty(0).Max() + 1, Point = corners[i] };
                    NodeFeatureSet.Features.Add(node);
                    node.DataRow["ID"] = ElementID.Instance.MergedGridNodeID;
                    node.DataRow["NO"] = node.Node.NO;
                    n_g_Feature[node] = new List<SketchMergedGridFeature>();
                }
                nodeList.Add(node);
                feature.Grid.NodeNOs.Add(node.Node.NO);
            }

            // The outline is rebuilt from the nodes' Point objects, so a reused node's point
            // replaces the drawn corner.
            Shape shape = new Shape(FeatureType.Polygon);
            List<Coordinate> coordinates = nodeList.Select(item => item.Node.Point).ToList();
            coordinates.Add(coordinates[0]);
            shape.AddPart(coordinates, CoordinateType.Regular);
            feature.UpdateFromShape(shape);

            LinkGrid(feature, nodeList);
            RefreshFeatureSets();
        }

        /// <summary>
        /// Links a cell with its nodes both ways and rewrites the Grids column of its nodes and
        /// the Nodes column of the cell.
        /// </summary>
        private void LinkGrid(SketchMergedGridFeature feature, List<SketchMergedGridNodeFeature> nodeList)
        {
            // Replaces any earlier node list for the cell but appends to the node lists, so each
            // cell must be linked once.
            g_n_Feature[feature] = nodeList;
            foreach (SketchMergedGridNodeFeature node in nodeList)
            {
                List<SketchMergedGridFeature> gridList;
                if (!n_g_Feature.TryGetValue(node, out gridList))
                {
                    gridList = new List<SketchMergedGridFeature>();
                    n_g_Feature[node] = gridList;
                }
                gridList.Add(feature);
                node.DataRow["Grids"] = string.Join(",", gridList.Select(item => item.DataRow["ID"].ToString()));
            }
            // Nodes is written from the node features' ID property, which Deserialize matches;
            // Grids holds the cells' ID column values.
            feature.DataRow["Nodes"] = string.Join(",", nodeList.Select(item => item.ID.ToString()));
        }

        private void RefreshFeatureSets()
        {
            // Clears cached shape indices and recomputes extent and draw states for both sets,
            // then repaints the map frame.
            NodeFeatureSet.ShapeIndices = null;
            NodeFeatureSet.UpdateExtent();
            NodeLayer.AssignFastDrawnStates();
            NodeFeatureSet.InvalidateVertices();

            GridFeatureSet.ShapeIndices = null;
            GridFeatureSet.UpdateExtent();
            GridLayer.AssignFastDrawnStates();
            GridFeatureSet.InvalidateVertices();

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// 合并网格节点移动时处理相关联的单元：单元与节点共用坐标对象，只需重建顶点
        /// </summary>
        public void DealVertexMoved(SketchMergedGridNodeFeature affectedFeature)
        {
            if (affectedFeature == null) return;

            // Rebuilds the vertex array of the whole cell set, not only of the cells on the moved
            // node.
            GridFeatureSet.InitializeVertices();
        }

        #endregion

        #region 导出

        private static string Format(double value)
        {
            // Round-trip, invariant format keeps exact doubles and a dot separator in every
            // export.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static double Elevation(IFeature feature)
        {
            // A null Elevation reads as 0 in exports and averages.
            return feature.DataRow["Elevation"] is DBNull ? 0 : Convert.ToDouble(feature.DataRow["Elevation"]);
        }

        /// <summary>
        /// corners.inp：每行一个单元 "I J x1 y1 x2 y2 x3 y3 x4 y4"，即结构网格导入读取的格式
        /// </summary>
        public void ExportGrid_Structure(string path)
        {
            List<string> lines = new List<string>();
            // Every linked cell is written in NO order with corners in its node order, so a
            // triangle gives a line of three points.
            foreach (KeyValuePair<SketchMergedGridFeature, List<SketchMergedGridNodeFeature>> kvp in g_n_Feature.OrderBy(item => item.Key.Grid.NO))
            {
                lines.Add(kvp.Key.Grid.I + " " + kvp.Key.Grid.J + " " + string.Join(" ", kvp.Value.Select(item => Format(item.Node.Point.X) + " " + Format(item.Node.Point.Y))));
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// IWIND 格式：gridext.inp（网格角点 "I J X Y"），cell.inp（单元细胞矩阵），depdat.inp
        /// （单元高程 "I J Elevation"）。bottomLeftPointOrder 是单元左下角点在其节点中的序号。
        /// </summary>
        public void ExportGrid_Structure_IWIND(int bottomLeftPointOrder, string folder)
        {
            // Only cells with both indices set and exactly four nodes are exported.
            List<SketchMergedGridFeature> grids = g_n_Feature.Keys.Where(item => item.Grid.I != -1 && item.Grid.J != -1 && g_n_Feature[item].Count == 4).ToList();
            if (grids.Count == 0)
                return;

            // The corner at bottomLeftPointOrder of cell (I,J) is point (I,J). Going round the cell
            // counterclockwise from it come (I+1,J), (I+1,J+1) and (I,J+1); the far corners of
            // the last column and row are taken from the cells beside them.
            Dictionary<Tuple<int, int>, Coordinate> points = new Dictionary<Tuple<int, int>, Coordinate>();
            foreach (SketchMergedGridFeature grid in grids)
            {
                // First pass: each cell supplies its own (I,J) point, so these always win over
                // corners filled in below.
                points[Tuple.Create(grid.Grid.I, grid.Grid.J)] = g_n_Feature[grid][bottomLeftPointOrder].Node.Point;
            }
            foreach (SketchMergedGridFeature grid in grids)
            {
                List<Coordinate> corners = g_n_Feature[grid].Select(item => item.Node.Point).ToList();
                // IsCCW needs a closed ring, so the first corner is appended. For clockwise nodes
                // a step of 3 is one step back; example: bottomLeftPointOrder 0 gives corners 3, 2
                // and 1 for (I+1,J), (I+1,J+1) and (I,J+1).
                bool ccw = NetTopologySuite.Algorithm.Orientation.IsCCW(corners.Concat(new[] { corners[0] }).ToArray());
                int step = ccw ? 1 : 3;
                int i = grid.Grid.I, j = grid.Grid.J;
                Tuple<int, int>[] keys = { Tuple.Create(i + 1, j), Tuple.Create(i + 1, j + 1), Tuple.Create(i, j + 1) };
                for (int k = 0; k < 3; k++)
                {
                    // The first cell to reach a missing point sets it, so a shared corner is
                    // written once.
                    if (!points.ContainsKey(keys[k]))
                    {
                        points[keys[k]] = corners[(bottomLeftPointOrder + step * (k + 1)) % 4];
                    }
                }
            }
            // Sorted by J and then I.
            File.WriteAllLines(Path.Combine(folder, "gridext.inp"), points.OrderBy(item => item.Key.Item2).ThenBy(item => item.Key.Item1)
                .Select(item => item.Key.Item1 + " " + item.Key.Item2 + " " + Format(item.Value.X) + " " + Format(item.Value.Y)));

            int minI = grids.Min(item => item.Grid.I), maxI = grids.Max(item => item.Grid.I);
            int minJ = grids.Min(item => item.Grid.J), maxJ = grids.Max(item => item.Grid.J);
            IWIND_Cell iwindCell = new IWIND_Cell(minI, maxI, minJ, maxJ);
            int[,] cell = iwindCell.GetCellData(grids);
            List<string> lines = new List<string>();
            for (int row = 0; row < iwindCell.Rows; row++)
            {
                // Row 0 is labelled maxJ+2 and each next row one less; example: maxJ 5 gives 7, 6,
                // 5 and so on, each padded to four characters and followed by the row's digits
                // with no separators.
                string line = (maxJ + 2 - row).ToString().PadLeft(4) + " ";
                for (int column = 0; column < iwindCell.Columns; column++)
                {
                    line += cell[row, column];
                }
                lines.Add(line);
            }
            File.WriteAllLines(Path.Combine(folder, "cell.inp"), lines);

            // Cells that lack an elevation are written with 0.
            File.WriteAllLines(Path.Combine(folder, "depdat.inp"), grids.OrderBy(item => item.Grid.J).ThenBy(item => item.Grid.I)
                .Select(item => item.Grid.I + " " + item.Grid.J + " " + Format(Elevation(item))));
        }

        /// <summary>
        /// Mike 网格格式：rectangle.mesh（四边形）和 triangle.mesh（三角形）
        /// </summary>
        public void ExportGrid_Mike(string folder)
        {
            // Cells are split by node count; a cell with any other count is written to neither
            // file.
            WriteMesh(Path.Combine(folder, "rectangle.mesh"), g_n_Feature.Where(item => item.Value.Count == 4).ToList(), 25);
            WriteMesh(Path.Combine(folder, "triangle.mesh"), g_n_Feature.Where(item => item.Value.Count == 3).ToList(), 21);
        }

        /// <summary>
        /// Header "item type, unit, node count, projection"; a line a node "NO X Y Z code" (code 1
        /// on the boundary, that is on an edge of one element only); then "element count, nodes
        /// per element, element type" and a line an element. Nodes and elements are numbered from 1
        /// within the file.
        /// </summary>
        private void WriteMesh(string file, List<KeyValuePair<SketchMergedGridFeature, List<SketchMergedGridNodeFeature>>> elements, int elementType)
        {
            // Only nodes used by these elements are written, renumbered from 1 in node NO order;
            // elements keep dictionary order.
            List<SketchMergedGridNodeFeature> nodes = elements.SelectMany(item => item.Value).Distinct().OrderBy(item => item.Node.NO).ToList();
            Dictionary<SketchMergedGridNodeFeature, int> numbers = new Dictionary<SketchMergedGridNodeFeature, int>();
            for (int i = 0; i < nodes.Count; i++)
            {
                numbers[nodes[i]] = i + 1;
            }

            // Counts elements per edge, keyed by the smaller and larger node number so direction
            // does not matter; example: two quadrilaterals sharing edge 2-5 count it twice, so
            // that edge marks neither node as boundary.
            Dictionary<Tuple<int, int>, int> edges = new Dictionary<Tuple<int, int>, int>();
            foreach (var element in elements)
            {
                for (int i = 0; i < element.Value.Count; i++)
                {
                    int a = numbers[element.Value[i]], b = numbers[element.Value[(i + 1) % element.Value.Count]];
                    Tuple<int, int> edge = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
                    edges[edge] = edges.TryGetValue(edge, out int count) ? count + 1 : 1;
                }
            }
            HashSet<int> boundary = new HashSet<int>(edges.Where(item => item.Value == 1).SelectMany(item => new[] { item.Key.Item1, item.Key.Item2 }));

            List<string> lines = new List<string>();
            // Fixed header text followed by the node count.
            lines.Add("100079 1000 " + nodes.Count + " NON-UTM");
            foreach (SketchMergedGridNodeFeature node in nodes)
            {
                int no = numbers[node];
                lines.Add(no + " " + Format(node.Node.Point.X) + " " + Format(node.Node.Point.Y) + " " + Format(Elevation(node)) + " " + (boundary.Contains(no) ? 1 : 0));
            }
            // Nodes per element is 4 for type 25 and 3 for any other type.
            lines.Add(elements.Count + " " + (elementType == 25 ? 4 : 3) + " " + elementType);
            for (int i = 0; i < elements.Count; i++)
            {
                lines.Add((i + 1) + " " + string.Join(" ", elements[i].Value.Select(item => numbers[item])));
            }
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// 非结构网格文本："节点数 单元数 四边形数 三角形数"，节点行 "NO X Y"，四边形行
        /// "NO n1 n2 n3 n4"，三角形行 "NO n1 n2 n3"；选中的 I、J、高程依次跟在单元行后。
        /// </summary>
        public void ExportGrid(string outputFile, bool isSelectedNode, bool isSelectedUnit, bool isSelectedUnit_I, bool isSelectedUnit_J, bool isSelectedUnit_Eve)
        {
            // Unchosen parts still write zero counts; example: nodes only gives "<node count> 0 0
            // 0".
            List<SketchMergedGridNodeFeature> nodes = isSelectedNode ? n_g_Feature.Keys.OrderBy(item => item.Node.NO).ToList() : new List<SketchMergedGridNodeFeature>();
            List<SketchMergedGridFeature> quads = new List<SketchMergedGridFeature>();
            List<SketchMergedGridFeature> triangles = new List<SketchMergedGridFeature>();
            if (isSelectedUnit)
            {
                // Quadrilaterals come first, each group in NO order; cells with other node counts
                // are left out.
                quads = g_n_Feature.Keys.Where(item => item.Grid.NodeNOs.Count == 4).OrderBy(item => item.Grid.NO).ToList();
                triangles = g_n_Feature.Keys.Where(item => item.Grid.NodeNOs.Count == 3).OrderBy(item => item.Grid.NO).ToList();
            }

            List<string> lines = new List<string>();
            lines.Add(nodes.Count + " " + (quads.Count + triangles.Count) + " " + quads.Count + " " + triangles.Count);
            foreach (SketchMergedGridNodeFeature node in nodes)
            {
                lines.Add(node.Node.NO + " " + Format(node.Node.Point.X) + " " + Format(node.Node.Point.Y));
            }
            foreach (SketchMergedGridFeature grid in quads.Concat(triangles))
            {
                // Corners are listed by node NO, the numbering used on the node lines.
                string line = grid.Grid.NO + " " + string.Join(" ", grid.Grid.NodeNOs);
                if (isSelectedUnit_I)
                    line += " " + grid.Grid.I;
                if (isSelectedUnit_J)
                    line += " " + grid.Grid.J;
                if (isSelectedUnit_Eve)
                    line += " " + Format(Elevation(grid));
                lines.Add(line);
            }
            File.WriteAllLines(outputFile, lines);
        }

        #endregion

        #region 高程

        /// <summary>
        /// 计算合并网格的高程：节点高程由高程程序按已加载的高程点求得，单元高程为其节点高程的平均值
        /// </summary>
        public void CalculateElevation()
        {
            if (g_n_Feature.Count == 0)
            {
                MessageBox.Show("没有合并的网格，请先合并网格！");
                return;
            }

            List<SketchMergedGridNodeFeature> nodes = n_g_Feature.Keys.ToList();
            // Only X and Y are sent; new CoordinateZ objects leave the node points themselves
            // untouched.
            List<Coordinate> points = nodes.Select(item => (Coordinate)new CoordinateZ(item.Node.Point.X, item.Node.Point.Y)).ToList();
            string fullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "elevation.exe");
            ElevationModel elevationModel = new ElevationModel(fullName, "AllPoint.txt", "AllPoint-out.txt", points);
            elevationModel.Run();
            // The result replaces the input list and is read by index, so the program's output
            // must keep node order and count.
            if (!elevationModel.ReadResult(out points))
            {
                MessageBox.Show("没有得到高程计算结果，请先加载高程！");
                return;
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].DataRow["Elevation"] = points[i].Z;
            }
            foreach (KeyValuePair<SketchMergedGridFeature, List<SketchMergedGridNodeFeature>> kvp in g_n_Feature)
            {
                // Example: nodes at 1, 2, 3 and 6 give 3.
                kvp.Key.DataRow["Elevation"] = kvp.Value.Average(item => Elevation(item));
            }
            GridFeatureSet.IsElevationCalculated = true;
        }

        /// <summary>
        /// 按高程为单元着色：对话框显示单元高程的范围并询问关注范围，范围外的高程按范围端点取色
        /// </summary>
        public void SetGridElevation()
        {
            if (!GridFeatureSet.IsElevationCalculated)
            {
                MessageBox.Show("网格尚未计算高程，请先计算高程！");
                return;
            }

            // Cells with no elevation, such as ones drawn after the last calculation, are neither
            // measured nor recoloured.
            List<SketchMergedGridFeature> grids = g_n_Feature.Keys.Where(item => !(item.DataRow["Elevation"] is DBNull)).ToList();
            if (grids.Count == 0)
                return;
            double min = grids.Min(item => Elevation(item));
            double max = grids.Max(item => Elevation(item));
            // The dialog opens on the saved range when there is one, otherwise on the data range.
            ElevationColorForm form = new ElevationColorForm(min, max,
                GridFeatureSet.HasElevationMinValue ? GridFeatureSet.ElevationMinValue : min,
                GridFeatureSet.HasElevationMaxValue ? GridFeatureSet.ElevationMaxValue : max);
            if (form.ShowDialog() != DialogResult.OK)
                return;

            GridFeatureSet.ElevationMinValue = form.MinValue;
            GridFeatureSet.HasElevationMinValue = true;
            GridFeatureSet.ElevationMaxValue = form.MaxValue;
            GridFeatureSet.HasElevationMaxValue = true;

            ElevationColor elevationColor = new ElevationColor() { MinValue = form.MinValue, MaxValue = form.MaxValue };
            PolygonScheme scheme = GridLayer.Symbology as PolygonScheme;
            // Keeps only the first category and drops colour categories from earlier runs.
            for (int i = scheme.Categories.Count - 1; i > 0; i--)
                scheme.Categories.RemoveAt(i);
            Dictionary<Color, PolygonCategory> categories = new Dictionary<Color, PolygonCategory>();
            foreach (SketchMergedGridFeature grid in grids)
            {
                // Example: range 10 to 20 colours 25 as 20 and 5 as 10.
                double value = Math.Min(Math.Max(Elevation(grid), form.MinValue), form.MaxValue);
                Color color = elevationColor.GetColor(value);
                PolygonCategory category;
                // One category per distinct colour, shared by all cells of that colour.
                if (!categories.TryGetValue(color, out category))
                {
                    category = new PolygonCategory(color, Color.Blue, 0.5);
                    scheme.Categories.Add(category);
                    categories[color] = category;
                }
                GridLayer.SetCategory(grid, category);
            }

            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        #endregion
    }
}
