/*
 * Loads structured or unstructured mesh files into a map group as two linked DotSpatial layers,
 * one of polygon cells and one of node points. Either InitFeatureSets (new group) or Deserialize
 * (saved group) must run first; both set the layer and feature-set properties, style the layers
 * and subscribe the two FeatureRemoved handlers. ImportGrid clears the current mesh, parses a file
 * into GridNode and Grid lists, and DisplayGrid turns them into features while filling two
 * mirrored dictionaries. Those dictionaries let a deleted cell take orphaned nodes with it, and a
 * deleted node take every cell that uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GridLibrary;
using GeoAPI.Geometries;
using System.IO;
using System.Drawing;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    /// <summary>
    /// Map group holding the imported cell layer and node layer, plus the cell-node links used to
    /// keep them consistent when features are removed.
    /// </summary>
    public class SketchImportedGridMapGroup : MapGroup
    {
        /// <summary>
        /// Maps each node feature to every cell feature that uses it; a node whose list empties is
        /// removed from the node set.
        /// </summary>
        private Dictionary<SketchImportedGridNodeFeature, List<SketchImportedGridFeature>> n_g_Feature =
            new Dictionary<SketchImportedGridNodeFeature, List<SketchImportedGridFeature>>();

        /// <summary>
        /// Returns the live dictionary, so changes made by callers bypass the cleanup done by the
        /// removal handlers.
        /// </summary>
        public Dictionary<SketchImportedGridNodeFeature, List<SketchImportedGridFeature>> N_G_Feature
        {
            get { return n_g_Feature; }
        }

        /// <summary>
        /// Maps each cell feature to its node features in ring order; it mirrors n_g_Feature, so a
        /// node listed for a cell has that cell in its own list.
        /// </summary>
        private Dictionary<SketchImportedGridFeature, List<SketchImportedGridNodeFeature>> g_n_Feature =
            new Dictionary<SketchImportedGridFeature, List<SketchImportedGridNodeFeature>>();

        /// <summary>
        /// Also the live dictionary rather than a copy.
        /// </summary>
        public Dictionary<SketchImportedGridFeature, List<SketchImportedGridNodeFeature>> G_N_Feature
        {
            get { return g_n_Feature; }
        }

        #region 构造函数

        public SketchImportedGridMapGroup()
        { }

        public SketchImportedGridMapGroup(IMap map, string name)
            : base(map, name)
        { }

        public SketchImportedGridMapGroup(ICollection<IMapLayer> container, IMapFrame frame, IProgressHandler progressHandler)
            : base(container, frame, progressHandler)
        { }

        #endregion

        /// <summary>
        /// These four properties stay null until InitFeatureSets or Deserialize runs; ImportGrid,
        /// ClearGrid and the handlers dereference them.
        /// </summary>
        public IMapFeatureLayer GridLayer { get; private set; }
        public SketchImportedGridShapefile GridFeatureSet { get; private set; }

        public IMapFeatureLayer NodeLayer { get; private set; }
        public SketchImportedGridNodePointShapefile NodeFeatureSet { get; private set; }

        /// <summary>
        /// Rebuilds runtime state for a group loaded with its layers: cell polygons are recreated
        /// from the node points and the saved Nodes column, GridNode and Grid objects are rebuilt
        /// from attribute rows, and both dictionaries, the styling, the handlers and the ID
        /// counters are restored.
        /// </summary>
        public void Deserialize(IProgressHandler progressHandler)
        {
            this.ProgressHandler = progressHandler;

            // Stays null unless a layer holds a SketchImportedGridShapefile; the cell loop below
            // reads it without a check.
            List<SketchImportedGridFeature> originalList = null;
            foreach (IMapLayer layer in Layers)
            {
                // The cell data set is swapped for a fresh one, while the node data set below is
                // kept and only reflagged.
                if (layer.DataSet is SketchImportedGridShapefile)
                {
                    GridLayer = layer as IMapFeatureLayer;
                    SketchImportedGridShapefile originalFeatureSet = GridLayer.DataSet as SketchImportedGridShapefile;
                    //保存原始要素，用于后续恢复数据
                    originalList = originalFeatureSet.Features.Select(item => item as SketchImportedGridFeature).ToList();

                    //重新生成符合制图数据规范要求的FeatureSet
                    GridFeatureSet = new SketchImportedGridShapefile();

                    GridFeatureSet.IndexMode = true;
                    GridFeatureSet.IsGridStructure = originalFeatureSet.IsGridStructure;

                    //添加表头
                    GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
                    // Same column schema as InitFeatureSets, so saved rows copy over column by
                    // column.
                    GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Nodes", typeof(string)));
                    GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("NO", typeof(int)));
                    GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("I", typeof(int)));
                    GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("J", typeof(int)));
                    GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Elevation", typeof(Double)));

                    GridFeatureSet.AttributesPopulated = true;

                    // From here the layer draws GridFeatureSet; the old features live only in
                    // originalList.
                    GridLayer.DataSet = GridFeatureSet;
                }
                else if (layer.DataSet is SketchImportedGridNodePointShapefile)
                {
                    NodeLayer = layer as IMapFeatureLayer;
                    NodeFeatureSet = layer.DataSet as SketchImportedGridNodePointShapefile;

                    // Node features are reused as loaded, so their IDs still match the tokens
                    // stored in the cells' Nodes column.
                    NodeFeatureSet.IndexMode = true;
                }
            }

            //添加节点
            List<SketchImportedGridNodeFeature> nodes = NodeFeatureSet.Features.Select(item => item as SketchImportedGridNodeFeature).ToList();
            // Every node gets a GridNode before the cell loop, whose lookup skips nodes with a
            // null Node.
            foreach (SketchImportedGridNodeFeature node in nodes)
            {
                node.Node = new GridNode()
                {
                    NO = Convert.ToInt32(node.DataRow["NO"]),
                    Point = node.Geometry.Coordinates[0],
                };
            }

            //添加网格
            foreach (SketchImportedGridFeature gridFeature in originalList)
            {
                List<SketchImportedGridNodeFeature> nodeList = new List<SketchImportedGridNodeFeature>();
                List<Coordinate> coordinates = new List<Coordinate>();
                // Nodes holds comma-separated node feature IDs; empty tokens are dropped, so
                // "3,,7" yields two IDs.
                string[] nodeIDs = gridFeature.DataRow["Nodes"].ToString().Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string nodeID in nodeIDs)
                {
                    // Linear search per token; an ID with no matching node is skipped, leaving
                    // that cell with fewer vertices.
                    SketchImportedGridNodeFeature node = nodes.FirstOrDefault(first => first.Node != null && first.ID.ToString() == nodeID);
                    if (node == null)
                        continue;
                    coordinates.Add(node.Node.Point);
                    nodeList.Add(node);
                }
                // Repeating the first vertex closes the polygon ring; four nodes give five
                // coordinates.
                coordinates.Add(coordinates[0]);
                //注意Geometry是IEnumerable<Coordinate>，所以传递point是不行的，要构造成Coordinate
                SketchImportedGridFeature feature = new SketchImportedGridFeature(coordinates);
                GridFeatureSet.Features.Add(feature);
                // The DataRow is written after Features.Add, the same order DisplayGrid uses.
                feature.DataRow["ID"] = gridFeature.DataRow["ID"];
                feature.DataRow["Nodes"] = gridFeature.DataRow["Nodes"];
                feature.DataRow["NO"] = gridFeature.DataRow["NO"];
                feature.DataRow["I"] = gridFeature.DataRow["I"];
                feature.DataRow["J"] = gridFeature.DataRow["J"];
                feature.DataRow["Elevation"] = gridFeature.DataRow["Elevation"];

                // The Grid's node numbers come from each node's NO column, not from the feature
                // IDs in the Nodes string.
                feature.Grid = new Grid() { NO = Convert.ToInt32(feature.DataRow["NO"]) };
                foreach (SketchImportedGridNodeFeature nodeFeature in nodeList)
                {
                    feature.Grid.NodeNOs.Add(Convert.ToInt32(nodeFeature.DataRow["NO"]));
                }
                string IJ = feature.DataRow["I"].ToString();
                if (IJ != "" && IJ != "-1")
                    feature.Grid.I = Convert.ToInt32(IJ);
                IJ = feature.DataRow["J"].ToString();
                if (IJ != "" && IJ != "-1")
                    feature.Grid.J = Convert.ToInt32(IJ);

                // Both dictionaries are filled here, as DisplayGrid does, so the removal handlers
                // can work on loaded meshes.
                g_n_Feature[feature] = nodeList;
                foreach (SketchImportedGridNodeFeature node in nodeList)
                {
                    List<SketchImportedGridFeature> list;
                    if (n_g_Feature.TryGetValue(node, out list))
                    {
                        list.Add(feature);
                    }
                    else
                    {
                        list = new List<SketchImportedGridFeature> { feature };
                        n_g_Feature[node] = list;
                    }
                }
            }
            // Clearing the shape indices and refreshing extent, draw states and vertices makes the
            // layer redraw from the rebuilt features.
            GridFeatureSet.ShapeIndices = null;
            GridFeatureSet.UpdateExtent();
            GridLayer.AssignFastDrawnStates();
            GridFeatureSet.InvalidateVertices();
            GridLayer.LegendText = "单元";

            // Same cell and node styling as InitFeatureSets: blue 0.5 outline with
            // half-transparent light grey fill, red 6x6 ellipses for nodes.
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

            // Handlers are attached after the dictionaries are filled, so no removal event can
            // reach half-built maps.
            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;

            //初始化ElementID
            if (GridFeatureSet.Features.Count > 0)
            {
                // Sorting the default view by ID descending puts the largest ID first; the loop
                // reads that single row and breaks, so ImportedGridID is set to the current
                // maximum.
                DataView view = GridFeatureSet.Attributes.Table.DefaultView;
                view.Sort = "ID desc";
                foreach (DataRowView eachView in view)
                {
                    ElementID.Instance.ImportedGridID = Convert.ToInt32(eachView["ID"]);
                    break;
                }
            }
            if (NodeFeatureSet.Features.Count > 0)
            {
                DataView view = NodeFeatureSet.Attributes.Table.DefaultView;
                view.Sort = "ID desc";
                foreach (DataRowView eachView in view)
                {
                    ElementID.Instance.ImportedGridNodeID = Convert.ToInt32(eachView["ID"]);
                    break;
                }
            }
            // Assigning a throwaway MapLabelLayer and then the saved one makes the LabelLayer
            // setter run twice, leaving the original label layer on a layer whose DataSet was
            // replaced.
            if (GridLayer.LabelLayer != null)
            {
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

        /// <summary>
        /// Sets up an empty group: creates both feature sets with their columns, adds them as
        /// layers, styles them and subscribes the removal handlers. Call it once, before
        /// ImportGrid.
        /// </summary>
        public void InitFeatureSets()
        {
            LegendText = "导入的网格";

            // IndexMode is set before any features are added, as in Deserialize.
            GridFeatureSet = new SketchImportedGridShapefile();
            GridFeatureSet.IndexMode = true;

            //添加表头
            GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Nodes", typeof(string)));
            GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("NO", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("I", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("J", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Elevation", typeof(Double)));

            GridFeatureSet.AttributesPopulated = true;


            // Nodes store their cell IDs in Grids, the counterpart of the cells' Nodes column.
            NodeFeatureSet = new SketchImportedGridNodePointShapefile();
            NodeFeatureSet.IndexMode = true;
            //添加表头
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("Grids", typeof(string)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new DataColumn("NO", typeof(int)));

            NodeFeatureSet.AttributesPopulated = true;

            // Layers.Add wraps the feature set and returns the layer, which is kept so styling and
            // redraws can reach it.
            GridLayer = Layers.Add(GridFeatureSet);
            GridLayer.LegendText = "单元";

            PolygonSymbolizer p = GridLayer.Symbolizer as PolygonSymbolizer;
            LineSymbolizer ls = p.OutlineSymbolizer as LineSymbolizer;
            ls.Strokes[0].SetColor(Color.Blue);
            ls.SetWidth(0.5);
            SimplePattern sp = p.Patterns[0] as SimplePattern;
            sp.SetFillColor(Color.LightGray);
            sp.Opacity = 0.5f;

            NodeLayer = Layers.Add(NodeFeatureSet);
            NodeLayer.LegendText = "节点";
            PointSymbolizer ps = NodeLayer.Symbolizer as PointSymbolizer;
            SimpleSymbol ss = ps.Symbols[0] as SimpleSymbol;
            ss.SetColor(Color.Red);
            ss.Size = new Size2D(6, 6);
            ss.PointShape = PointShape.Ellipse;

            // Without these subscriptions, deleting features in the map would leave the
            // dictionaries and the ID columns out of step.
            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;
        }

        /// <summary>
        /// Runs when a cell feature is removed from GridFeatureSet; cells not in g_n_Feature, such
        /// as ones removed by ClearGrid while the handler is detached, are ignored.
        /// </summary>
        public void GridFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            SketchImportedGridFeature grid = e.Feature as SketchImportedGridFeature;
            if (grid == null)
                return;
            List<SketchImportedGridNodeFeature> nodeList;
            if (!g_n_Feature.TryGetValue(grid, out nodeList))
                return;
            // The node cleanup reads this cell's entry from g_n_Feature, so it must run before the
            // entry is removed.
            RemoveGridFeature_NodeFeatures(grid);
            g_n_Feature.Remove(grid);
        }

        /// <summary>
        /// Detaches a cell from each of its nodes: a node left with no cells is deleted from the
        /// node set and n_g_Feature, and any other node has its Grids column rebuilt from the
        /// remaining cells' ID column. Example: a node shared by cells 4 and 9 loses 4 and gets
        /// Grids = "9". The cell's own g_n_Feature entry is left for the caller to remove.
        /// </summary>
        public void RemoveGridFeature_NodeFeatures(SketchImportedGridFeature gridFeature)
        {
            List<SketchImportedGridNodeFeature> nodeList;
            if (!g_n_Feature.TryGetValue(gridFeature, out nodeList))
                return;
            // The node handler is detached while orphaned nodes are deleted; otherwise each
            // removal would run NodeFeatureSet_FeatureRemoved and change n_g_Feature during this
            // loop.
            NodeFeatureSet.FeatureRemoved -= NodeFeatureSet_FeatureRemoved;
            foreach (SketchImportedGridNodeFeature node in nodeList)
            {
                List<SketchImportedGridFeature> gridList;
                if (!n_g_Feature.TryGetValue(node, out gridList))
                    continue;
                // Only the reverse link is dropped here; nodeList itself is not changed while it
                // is being walked.
                gridList.Remove(gridFeature);
                if (gridList.Count == 0)
                {
                    NodeFeatureSet.Features.Remove(node);
                    n_g_Feature.Remove(node);
                }
                else
                {
                    // The string is rebuilt from scratch, so the leading entry has no comma; a
                    // list of 2, 5 and 8 gives "2,5,8".
                    string IDGrids = gridList[0].DataRow["ID"].ToString();
                    for (int i = 1; i < gridList.Count; i++)
                    {
                        IDGrids += "," + gridList[i].DataRow["ID"].ToString();
                    }
                    node.DataRow["Grids"] = IDGrids;
                }
            }
            NodeFeatureSet.FeatureRemoved += NodeFeatureSet_FeatureRemoved;
        }

        /// <summary>
        /// Runs when a node feature is removed: every cell that uses the node is removed too, and
        /// each removal can in turn delete other nodes those cells leave with no cells.
        /// </summary>
        void NodeFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            SketchImportedGridNodeFeature node = e.Feature as SketchImportedGridNodeFeature;
            if (node == null)
                return;
            List<SketchImportedGridFeature> gridList;
            if (!n_g_Feature.TryGetValue(node, out gridList))
                return;
            GridFeatureSet.FeatureRemoved -= GridFeatureSet_FeatureRemoved;
            // ToArray is needed because RemoveGridFeature_NodeFeatures removes entries from this
            // same gridList, which would break a direct foreach.
            foreach (SketchImportedGridFeature grid in gridList.ToArray())
            {
                GridFeatureSet.Features.Remove(grid);
                RemoveGridFeature_NodeFeatures(grid);
                g_n_Feature.Remove(grid);
            }
            GridFeatureSet.FeatureRemoved += GridFeatureSet_FeatureRemoved;
            n_g_Feature.Remove(node);
        }

        /// <summary>
        /// Removes every node and cell feature that the dictionaries know of, then empties both
        /// dictionaries.
        /// </summary>
        public void ClearGrid()
        {
            // Handlers are detached because they change n_g_Feature and g_n_Feature, and changing
            // a dictionary while its Keys are enumerated throws InvalidOperationException.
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

            // Clearing only after both loops keeps the key collections stable while they are
            // enumerated.
            n_g_Feature.Clear();
            g_n_Feature.Clear();
        }

        /// <summary>
        /// Asks for the mesh type and a file, records an undo item, clears the current mesh and
        /// loads the new one. Cancelling either dialog returns before anything changes.
        /// </summary>
        public void ImportGrid()
        {

            ImportGridForm form = new ImportGridForm();
            if (form.ShowDialog() != DialogResult.OK)
                return;

            // The structured reader expects .inp files; the unstructured reader expects .txt
            // files.
            string fileFilter = "文本文件(*.txt)|*.txt";
            if (form.Grid_Structure)
                fileFilter = "文本文件(*.inp)|*.inp";
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = fileFilter;
            openFile.Multiselect = false;
            if (openFile.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            //读取到网格和节点后在生成IFeature之前，记录原始数据，一起构造撤销重做命令项
            UndoRedoDataItem_ImportGrid undoRedoItem = new UndoRedoDataItem_ImportGrid();
            // The item is registered and the redo list cleared before loading, so a new import
            // drops any pending redo steps.
            undoRedoItem.Operator = Operator.ImportGrid;
            UndoRedoManagement.Instance.Add(undoRedoItem);
            UndoRedoManagement.Instance.RedoList.Clear();

            // The previous features are captured before ClearGrid empties the dictionaries, so
            // undo can restore them.
            undoRedoItem.OriginalNodes.AddRange(n_g_Feature.Keys);
            undoRedoItem.OriginalGrids.AddRange(g_n_Feature.Keys);
            //清除之前的网格
            ClearGrid();

            // Neither reader's output lists are used here; the new state is read back from the
            // dictionaries that DisplayGrid filled.
            List<GridNode> nodes;
            List<Grid> grids;
            if (form.Grid_Structure)//结构网格
            {
                ReadNodesAndGrids_Structure(openFile.FileName, out nodes, out grids);
                // IsGridStructure is set only after reading, and is set even when the reader
                // returned early and added no features.
                GridFeatureSet.IsGridStructure = true;
            }
            else//非结构网格
            {
                ReadNodesAndGrids(openFile.FileName, out nodes, out grids);
                GridFeatureSet.IsGridStructure = false;
            }

            // If a reader returned early, these lists are empty, and the undo item records an
            // import that produced no mesh.
            undoRedoItem.Nodes.AddRange(n_g_Feature.Keys);
            undoRedoItem.Grids.AddRange(g_n_Feature.Keys);
        }

        /// <summary>
        /// 按矩阵网格(*.inp)格式解析输入文件
        /// </summary>
        private void ReadNodesAndGrids_Structure(string file, out List<GridNode> nodes, out List<Grid> grids)
        {
            // Each usable line is "I J X1 Y1 X2 Y2 X3 Y3 X4 Y4". Cells are numbered 1, 2, ... in
            // file order, and corners with equal X and Y share one node numbered in order of first
            // appearance. Example: "1 1 0 0 1 0 1 1 0 1" makes nodes 1 to 4; "2 1 1 0 2 0 2 1 1 1"
            // reuses nodes 2 and 3 and adds 5 and 6.
            nodes = new List<GridNode>();
            grids = new List<Grid>();

            // A missing file returns before DisplayGrid, so the group stays empty after ClearGrid.
            if (!(File.Exists(file)))
                return;

            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))//FileShare.ReadWrite表示允许其它程序读取
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    string line = sr.ReadLine();
                    //简单地讲，每一行由4个节点构成一个网格，4个节点之间以“空格”或“制表符”分割
                    while (line != null)
                    {
                        // Runs of spaces and tabs count as one separator because empty entries are
                        // removed.
                        string[] allContent = line.Trim().Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        // Lines with fewer than ten tokens, such as headers or blank lines, are
                        // skipped; tokens after the tenth are ignored.
                        if (allContent.Length < 10)
                        {
                            line = sr.ReadLine();
                            continue;
                        }
                        int I, J;
                        Double X1, Y1, X2, Y2, X3, Y3, X4, Y4;
                        // A line with any token that fails to convert is skipped as a whole,
                        // before a Grid or node is created for it.
                        try
                        {
                            I = Convert.ToInt32(allContent[0]);
                            J = Convert.ToInt32(allContent[1]);
                            X1 = Convert.ToDouble(allContent[2]);
                            Y1 = Convert.ToDouble(allContent[3]);
                            X2 = Convert.ToDouble(allContent[4]);
                            Y2 = Convert.ToDouble(allContent[5]);
                            X3 = Convert.ToDouble(allContent[6]);
                            Y3 = Convert.ToDouble(allContent[7]);
                            X4 = Convert.ToDouble(allContent[8]);
                            Y4 = Convert.ToDouble(allContent[9]);
                        }
                        catch { line = sr.ReadLine(); continue; }

                        Grid grid = new Grid();
                        grid.I = I;
                        grid.J = J;
                        grid.NO = grids.Count + 1;
                        grids.Add(grid);

                        Coordinate point = new Coordinate(X1, Y1);
                        // Linear search over all nodes for each corner, so reading time grows with
                        // the square of the node count.
                        GridNode node = nodes.FirstOrDefault(first => first.Point.Equals2D(point));
                        if (node == null)
                        {
                            node = new GridNode();
                            node.NO = nodes.Count + 1;
                            node.Point = point;
                            nodes.Add(node);
                        }
                        grid.NodeNOs.Add(node.NO);

                        point = new Coordinate(X2, Y2);
                        node = nodes.FirstOrDefault(first => first.Point.Equals2D(point));
                        if (node == null)
                        {
                            node = new GridNode();
                            node.NO = nodes.Count + 1;
                            node.Point = point;
                            nodes.Add(node);
                        }
                        grid.NodeNOs.Add(node.NO);

                        point = new Coordinate(X3, Y3);
                        node = nodes.FirstOrDefault(first => first.Point.Equals2D(point));
                        if (node == null)
                        {
                            node = new GridNode();
                            node.NO = nodes.Count + 1;
                            node.Point = point;
                            nodes.Add(node);
                        }
                        grid.NodeNOs.Add(node.NO);

                        point = new Coordinate(X4, Y4);
                        node = nodes.FirstOrDefault(first => first.Point.Equals2D(point));
                        if (node == null)
                        {
                            node = new GridNode();
                            node.NO = nodes.Count + 1;
                            node.Point = point;
                            nodes.Add(node);
                        }
                        grid.NodeNOs.Add(node.NO);

                        line = sr.ReadLine();
                    }
                }
            }

            //现在nodes中包含所有节点，grids中包含所有网格
            DisplayGrid(nodes, grids);
        }

        /// <summary>
        /// 按生成器按非结构网格导出格式解析输入文件
        /// </summary>
        private void ReadNodesAndGrids(string file, out List<GridNode> nodes, out List<Grid> grids)
        {
            // The first non-empty line with at least four tokens is the header: node count, an
            // ignored token, quad count, triangle count. After it come node lines "NO X Y", quad
            // lines "NO N1 N2 N3 N4" and triangle lines "NO N1 N2 N3", in that order. Numbers are
            // kept as given in the file.
            nodes = new List<GridNode>();
            grids = new List<Grid>();

            if (!(File.Exists(file)))
                return;

            // Lines before a usable header are dropped rather than collected as content.
            bool isFirstLine = true;
            int nodeNum = 0;
            int quadNum = 0;
            int triNum = 0;
            List<string[]> contents = new List<string[]>();
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))//FileShare.ReadWrite表示允许其它程序读取
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    string line = sr.ReadLine();
                    while (line != null)
                    {
                        line = line.Trim();
                        if (string.IsNullOrEmpty(line))
                        {
                            line = sr.ReadLine();
                            continue;
                        }
                        string[] allContent = line.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);

                        // A non-empty line with fewer than four tokens leaves isFirstLine true and
                        // is dropped, so the header search continues on the next line.
                        if (isFirstLine)
                        {
                            if (allContent.Length >= 4)
                            {
                                nodeNum = Convert.ToInt32(allContent[0]);
                                quadNum = Convert.ToInt32(allContent[2]);
                                triNum = Convert.ToInt32(allContent[3]);
                                isFirstLine = false;
                            }
                        }
                        else
                        {
                            // Blank lines were skipped above, so positions in contents count only
                            // non-empty lines after the header.
                            contents.Add(allContent);
                        }
                        line = sr.ReadLine();
                    }
                }
            }

            //读取节点
            var nodeContents = contents.Take(nodeNum).Where(item => item.Length == 3).ToList();//每个节点占据3个主要元素
            //读取四边形网格
            var quadContents = contents.Skip(nodeNum).Take(quadNum).Where(item => item.Length == 5).ToList();//每个网格占据5个主要元素
            //读取三角形网格
            var triContents = contents.Skip(nodeNum + quadNum).Take(triNum).Where(item => item.Length == 4).ToList();//每个三角形网格占据4个主要元素

            // Each section is cut by position and then filtered by token count, so one malformed
            // line shortens its section and returns here with no mesh shown. Example: header
            // counts 4, 2, 0 need four 3-token lines then two 5-token lines.
            if (nodeContents.Count != nodeNum || quadContents.Count != quadNum || triContents.Count != triNum)
                return;

            foreach (string[] nodeContent in nodeContents)
            {
                // These conversions have no try/catch here, unlike the structured reader.
                int NO = Convert.ToInt32(nodeContent[0]);
                Double X = Convert.ToDouble(nodeContent[1]);
                Double Y = Convert.ToDouble(nodeContent[2]);

                GridNode node = new GridNode();
                node.NO = NO;
                node.Point = new Coordinate(X, Y);
                nodes.Add(node);
            }

            //四边形网格
            foreach (string[] quadContent in quadContents)
            {
                int NO = Convert.ToInt32(quadContent[0]);
                int N1 = Convert.ToInt32(quadContent[1]);
                int N2 = Convert.ToInt32(quadContent[2]);
                int N3 = Convert.ToInt32(quadContent[3]);
                int N4 = Convert.ToInt32(quadContent[4]);

                Grid grid = new Grid();
                grid.NO = NO;
                grid.NodeNOs.Add(N1);
                grid.NodeNOs.Add(N2);
                grid.NodeNOs.Add(N3);
                grid.NodeNOs.Add(N4);
                grids.Add(grid);
            }

            //三角形网格
            foreach (string[] triContent in triContents)
            {
                int NO = Convert.ToInt32(triContent[0]);
                int N1 = Convert.ToInt32(triContent[1]);
                int N2 = Convert.ToInt32(triContent[2]);
                int N3 = Convert.ToInt32(triContent[3]);

                Grid grid = new Grid();
                grid.NO = NO;
                grid.NodeNOs.Add(N1);
                grid.NodeNOs.Add(N2);
                grid.NodeNOs.Add(N3);
                grids.Add(grid);
            }

            //去掉错误的网格
            for (int i = 0; i < grids.Count; i++)
            {
                // A cell naming a node number absent from the node section is dropped. The index
                // steps back after RemoveAt so the next cell, now at i, is still checked.
                bool hasMissingNode = false;
                foreach (int nodeNO in grids[i].NodeNOs)
                {
                    if (nodes.Count(item => item.NO == nodeNO) == 0)
                    {
                        hasMissingNode = true;
                        break;
                    }
                }
                if (hasMissingNode)
                {
                    // Cells are checked before nodes so that nodes used only by dropped cells are
                    // removed by the next loop.
                    grids.RemoveAt(i);
                    i--;
                }
            }
            //去掉未被网格关联的节点
            for (int i = 0; i < nodes.Count; i++)
            {
                // Nodes that no remaining cell references are dropped, so DisplayGrid never
                // creates a point with no cell.
                bool isUnused = true;
                foreach (Grid grid in grids)
                {
                    if (grid.NodeNOs.Contains(nodes[i].NO))
                    {
                        isUnused = false;
                        break;
                    }
                }
                if (isUnused)
                {
                    nodes.RemoveAt(i);
                    i--;
                }
            }

            //现在nodes中包含所有节点，grids中包含所有网格
            DisplayGrid(nodes, grids);
        }

        /// <summary>
        /// 显示网格
        /// </summary>
        private void DisplayGrid(List<GridNode> nodes, List<Grid> grids)
        {
            //生成ImportedGridFeature
            foreach (Grid grid in grids)
            {
                // Nodes resolve by NO; both readers ensure every number in NodeNOs exists in
                // nodes.
                List<GridNode> nodeList = new List<GridNode>();
                List<Coordinate> coordinates = new List<Coordinate>();
                foreach (int nodeNO in grid.NodeNOs)
                {
                    GridNode node = nodes.FirstOrDefault(first => first.NO == nodeNO);
                    nodeList.Add(node);
                    coordinates.Add(node.Point);
                }
                // Closes the ring, so a triangle gives four coordinates and a quad gives five.
                coordinates.Add(coordinates[0]);
                //注意Geometry是IEnumerable<Coordinate>，所以传递point是不行的，要构造成Coordinate
                SketchImportedGridFeature feature = new SketchImportedGridFeature(coordinates);
                feature.Grid = grid;
                List<SketchImportedGridNodeFeature> newList = new List<SketchImportedGridNodeFeature>();
                foreach (GridNode node in nodeList)
                {
                    // Nodes are looked up by number among the features already in n_g_Feature;
                    // ClearGrid emptied it, so only nodes created earlier in this call can match.
                    SketchImportedGridNodeFeature nodeFeature = n_g_Feature.Keys.FirstOrDefault(first => first.Node.NO == node.NO);
                    if (nodeFeature == null)
                    {
                        //统一使用第一个指向feature的坐标
                        nodeFeature = new SketchImportedGridNodeFeature(node.Point);
                        nodeFeature.Node = node;
                        // A new node starts its cell list with this cell; later cells sharing the
                        // node are appended in the else branch.
                        n_g_Feature[nodeFeature] = new List<SketchImportedGridFeature> { feature };
                    }
                    else
                    {
                        n_g_Feature[nodeFeature].Add(feature);
                    }
                    newList.Add(nodeFeature);
                }

                g_n_Feature[feature] = newList;
            }

            //为避免获取列表判断Count增长导致的公差问题，添加要素放在另一个循环中
            foreach (SketchImportedGridNodeFeature nodeFeature in n_g_Feature.Keys.OrderBy(item => item.Node.NO))
            {
                // Features are added in NO order, so the attribute rows follow node numbering
                // rather than dictionary order.
                NodeFeatureSet.Features.Add(nodeFeature);
                // The ID column takes the current ElementID counter value.
                nodeFeature.DataRow["ID"] = ElementID.Instance.ImportedGridNodeID;
                nodeFeature.DataRow["NO"] = nodeFeature.Node.NO;
            }
            // Clearing the shape indices and refreshing extent, draw states and vertices redraws
            // the layer with the added features.
            NodeFeatureSet.ShapeIndices = null;
            NodeFeatureSet.UpdateExtent();
            NodeLayer.AssignFastDrawnStates();
            NodeFeatureSet.InvalidateVertices();

            foreach (SketchImportedGridFeature gridFeature in g_n_Feature.Keys.OrderBy(item => item.Grid.NO))
            {
                GridFeatureSet.Features.Add(gridFeature);
                gridFeature.DataRow["ID"] = ElementID.Instance.ImportedGridID;
                gridFeature.DataRow["NO"] = gridFeature.Grid.NO;
                if (gridFeature.Grid.I != -1)//-1默认值
                    gridFeature.DataRow["I"] = gridFeature.Grid.I;
                if (gridFeature.Grid.J != -1)//-1默认值
                    gridFeature.DataRow["J"] = gridFeature.Grid.J;
            }
            GridFeatureSet.ShapeIndices = null;
            GridFeatureSet.UpdateExtent();
            GridLayer.AssignFastDrawnStates();
            GridFeatureSet.InvalidateVertices();


            // Both the inner map frame and the parent are invalidated so the view repaints with
            // the new layers.
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();

            //网格和节点关联
            foreach (KeyValuePair<SketchImportedGridNodeFeature, List<SketchImportedGridFeature>> kvp in n_g_Feature)
            {
                // Grids is built after both Features.Add loops, once every feature belongs to its
                // set; it joins the cells' feature ID values, for example "12,13".
                string gridIDs = kvp.Value[0].ID.ToString();
                for (int i = 1; i < kvp.Value.Count; i++)
                {
                    gridIDs += "," + kvp.Value[i].ID;
                }
                kvp.Key.DataRow["Grids"] = gridIDs;
            }
            foreach (KeyValuePair<SketchImportedGridFeature, List<SketchImportedGridNodeFeature>> kvp in g_n_Feature)
            {
                // Nodes holds the node features' ID values in ring order; Deserialize splits this
                // string and matches each token against node feature IDs.
                string nodeIDs = kvp.Value[0].ID.ToString();
                for (int i = 1; i < kvp.Value.Count; i++)
                {
                    nodeIDs += "," + kvp.Value[i].ID;
                }
                kvp.Key.DataRow["Nodes"] = nodeIDs;
            }
        }
    }
}
