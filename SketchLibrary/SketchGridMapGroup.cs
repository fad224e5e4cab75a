/*
 * Keeps a polygon cell layer and a point node layer for the grids of sketch areas, plus two
 * per-area adjacency maps: node to its cells and cell to its nodes. A group is set up in one of
 * two ways. InitFeatureSets builds empty feature sets with their columns and styles. Deserialize
 * finds the loaded layers and rebuilds the maps from the comma-separated Grids and Nodes
 * attributes. DisplayGrids replaces an area's grid with new features and writes those attributes
 * back. The FeatureRemoved handlers cascade deletions through the maps, and handlers are detached
 * around removals the class makes itself.
 */
using System;
using System.Data;
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using ModelManagement;
using System.Collections.Generic;
using System.Linq;
using GridLibrary;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    /// <summary>
    /// 区块网格图层组
    /// </summary>
    public class SketchGridMapGroup : MapGroup
    {
        /// <summary>
        /// 区块节点与网格单元的邻接关系，<区块区域，<节点，关联网格集合>>
        /// </summary>
        public Dictionary<SketchAreaFeature, Dictionary<SketchGridNodeFeature, List<SketchGridFeature>>> N_G_Feature
        {
            // Returns the live dictionary rather than a copy, so a caller that edits it edits the
            // group's adjacency state.
            get { return n_g_Feature; }
        }

        /// <summary>
        /// 区块网格单元与其节点集合的邻接关系<区块区域，<网格单元，包含节点集合>>
        /// </summary>
        public Dictionary<SketchAreaFeature, Dictionary<SketchGridFeature, List<SketchGridNodeFeature>>> G_N_Feature
        {
            get { return g_n_Feature; }
        }
        /// <summary>
        /// 网格图层
        /// </summary>
        public IMapFeatureLayer GridLayer { get; private set; }
        /// <summary>
        /// 网格单元数据集
        /// </summary>
        public SketchGridShapefile GridFeatureSet { get; private set; }
        /// <summary>
        /// 节点图层
        /// </summary>
        public IMapFeatureLayer NodeLayer { get; private set; }
        /// <summary>
        /// 区块节点数据集（目前用点数据集绘制）
        /// </summary>
        public SketchGridNodePointShapefile NodeFeatureSet { get; private set; }
        /// <summary>
        /// 区块区域数据集
        /// </summary>
        public SketchAreaShapefile AreaFeatureSet { get; set; }

        /// <summary>
        /// 节点与网格集的邻接关系
        /// </summary>
        private Dictionary<SketchAreaFeature, Dictionary<SketchGridNodeFeature, List<SketchGridFeature>>> n_g_Feature = new Dictionary<SketchAreaFeature, Dictionary<SketchGridNodeFeature, List<SketchGridFeature>>>();
        /// <summary>
        /// 网格与节点集的邻接关系
        /// </summary>
        private Dictionary<SketchAreaFeature, Dictionary<SketchGridFeature, List<SketchGridNodeFeature>>> g_n_Feature = new Dictionary<SketchAreaFeature, Dictionary<SketchGridFeature, List<SketchGridNodeFeature>>>();
        public SketchGridMapGroup() : base()
        {

        }

        public SketchGridMapGroup(IMap map, string name) : base(map, name)
        {

        }

        public SketchGridMapGroup(ICollection<IMapLayer> container, IMapFrame frame, IProgressHandler progressHandler)
            : base(container, frame, progressHandler)
        {

        }

        #region 方法
        /// <summary>
        /// 工程加载时对图层组进行反序列化
        /// </summary>
        /// <param name="progressHandler"></param>
        public void Deserialize(IProgressHandler progressHandler)
        {
            // Both layers must be found in this loop and AreaFeatureSet must already be set,
            // because the steps below use all three directly.
            ProgressHandler = progressHandler;
            //找到网格要素集和节点要素集
            foreach (IMapLayer layer in Layers)
            {
                // Layers are matched by data set type, so their order in the group does not
                // matter; if several layers match, the last one wins.
                if (layer.DataSet is SketchGridShapefile)
                {
                    GridLayer = layer as IMapFeatureLayer;
                    GridFeatureSet = layer.DataSet as SketchGridShapefile;
                    GridFeatureSet.IndexMode = true;//开启空间索引
                }
                else if (layer.DataSet is SketchGridNodePointShapefile)
                {
                    NodeLayer = layer as IMapFeatureLayer;
                    NodeFeatureSet = layer.DataSet as SketchGridNodePointShapefile;
                    NodeFeatureSet.IndexMode = true;//开启空间索引
                }
            }
            #region 创建邻接关系
            // Only nodes and cells whose AreaID equals this area's ID are collected, so rows that
            // point to an area not in AreaFeatureSet are left out of both maps.
            foreach (SketchAreaFeature areaFeature in AreaFeatureSet.Features)
            {
                int areaID = Convert.ToInt32(areaFeature.DataRow["ID"]);
                List<SketchGridNodeFeature> nodeList = NodeFeatureSet.Features.Where(item => Convert.ToInt32(item.DataRow["AreaID"]) == areaID).Select(item => item as SketchGridNodeFeature).ToList();
                List<SketchGridFeature> gridList = GridFeatureSet.Features.Where(item => Convert.ToInt32(item.DataRow["AreaID"]) == areaID).Select(item => item as SketchGridFeature).ToList();

                Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> n_g = new Dictionary<SketchGridNodeFeature, List<SketchGridFeature>>();
                foreach (SketchGridNodeFeature node in nodeList)
                {
                    // The GridNode is rebuilt from the NO attribute and the first coordinate of
                    // the point geometry.
                    node.Node = new GridNode { NO = Convert.ToInt32(node.DataRow["NO"]), Point = node.Geometry.Coordinates[0] };
                    List<SketchGridFeature> grids = new List<SketchGridFeature>();
                    // Example: Grids "3,7,,9" splits to 3, 7 and 9 because empty entries are
                    // dropped. An ID with no matching cell in this area is skipped, and a node
                    // with no matched cells gets no entry in n_g.
                    string[] gridIds = node.DataRow["Grids"].ToString().Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                    for (int k = 0; k < gridIds.Length; k++)
                    {
                        int gridID = Convert.ToInt32(gridIds[k]);
                        SketchGridFeature grid = gridList.FirstOrDefault(item => Convert.ToInt32(item.DataRow["ID"]) == gridID);
                        if (grid == null) continue;

                        grids.Add(grid);
                    }
                    if (grids.Count > 0)
                    {
                        n_g[node] = grids;
                    }
                }
                // An area with no matched pairs gets no key at all, so later TryGetValue lookups
                // for it fail rather than finding an empty map.
                if (n_g.Count > 0)
                {
                    n_g_Feature[areaFeature] = n_g;
                }

                Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> g_n = new Dictionary<SketchGridFeature, List<SketchGridNodeFeature>>();
                foreach (SketchGridFeature grid in gridList)
                {
                    // NodeNOs is filled below from the matched nodes, in the order of the Nodes
                    // string, with unmatched IDs skipped.
                    grid.Grid = new Grid { NO = Convert.ToInt32(grid.DataRow["NO"]) };
                    List<SketchGridNodeFeature> nodes = new List<SketchGridNodeFeature>();
                    string[] nodeIds = grid.DataRow["Nodes"].ToString().Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                    for (int k = 0; k < nodeIds.Length; k++)
                    {
                        int nodeID = Convert.ToInt32(nodeIds[k]);
                        SketchGridNodeFeature node = nodeList.FirstOrDefault(item => Convert.ToInt32(item.DataRow["ID"]) == nodeID);
                        if (node == null) continue;

                        nodes.Add(node);
                    }
                    foreach (SketchGridNodeFeature node in nodes)
                    {
                        grid.Grid.NodeNOs.Add(Convert.ToInt32(node.DataRow["NO"]));
                    }

                    if (nodes.Count > 0)
                    {
                        g_n[grid] = nodes;
                    }
                }
                if (g_n.Count > 0)
                {
                    g_n_Feature[areaFeature] = g_n;
                }
            }
            #endregion
            //绑定事件
            GridFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(GridFeatureSet_FeatureRemoved);
            // The handlers are attached only after the maps are filled; InitFeatureSets attaches
            // the same pair for a new group.
            NodeFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(NodeFeatureSet_FeatureRemoved);

            if (GridFeatureSet.Features.Count > 0)
            {
                // Sorting the default view by ID descending puts the largest ID first. The loop
                // reads only that row and seeds ElementID with it; for example, IDs 4, 11 and 7
                // give 11. The sort stays set on the table's DefaultView afterwards.
                DataView view = GridFeatureSet.Attributes.Table.DefaultView;
                view.Sort = "ID desc";
                foreach (DataRowView drView in view)
                {
                    ElementID.Instance.AreaGridID = Convert.ToInt32(drView["ID"]);
                    break;
                }
            }
            if (NodeFeatureSet.Features.Count > 0)
            {
                DataView view = NodeFeatureSet.Attributes.Table.DefaultView;
                view.Sort = "ID desc";
                foreach (DataRowView drView in view)
                {
                    ElementID.Instance.AreaGridNodeID = Convert.ToInt32(drView["ID"]);
                    break;
                }
            }

            // Assigning a new MapLabelLayer and then the saved one runs the LabelLayer setter
            // again with the deserialized label layer. The same is done for nodes below.
            if (GridLayer.LabelLayer != null)
            {
                IMapLabelLayer mapLabelLayer = GridLayer.LabelLayer;
                GridLayer.LabelLayer = new MapLabelLayer();
                GridLayer.LabelLayer = mapLabelLayer;
            }

            if (NodeLayer.LabelLayer != null)
            {
                IMapLabelLayer mapLabelLayer = NodeLayer.LabelLayer;
                NodeLayer.LabelLayer = new MapLabelLayer();
                NodeLayer.LabelLayer = mapLabelLayer;
            }
        }
        /// <summary>
        /// 初始化区块网格图层组
        /// </summary>
        public void InitFeatureSets()
        {
            //加载属性
            LegendText = "区块网格";
            GridFeatureSet = new SketchGridShapefile();
            GridFeatureSet.IndexMode = true;//开启空间索引
            // Column order matters: both removal handlers read index 1 of the saved row values as
            // AreaID, so ID and AreaID must stay first and second in both tables.
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("ID", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("AreaID", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("Nodes", typeof(string)));
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("NO", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("I", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("J", typeof(int)));
            GridFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("Elevation", typeof(double)));
            GridFeatureSet.AttributesPopulated = true;

            NodeFeatureSet = new SketchGridNodePointShapefile();
            NodeFeatureSet.IndexMode = true;//开启空间索引
            NodeFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("ID", typeof(int)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("AreaID", typeof(int)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("Grids", typeof(string)));
            NodeFeatureSet.Attributes.Table.Columns.Add(new System.Data.DataColumn("NO", typeof(int)));
            NodeFeatureSet.AttributesPopulated = true;

            // Layers.Add wraps the set in a map layer. The casts below expect a PolygonSymbolizer
            // whose first pattern is a SimplePattern.
            GridLayer = Layers.Add(GridFeatureSet);
            GridLayer.LegendText = "单元";
            var polySym = GridLayer.Symbolizer as PolygonSymbolizer;
            var lineSym = polySym.OutlineSymbolizer as LineSymbolizer;
            lineSym.Strokes[0].SetColor(System.Drawing.Color.Blue);
            lineSym.SetWidth(0.5);
            var simplePattern = polySym.Patterns[0] as SimplePattern;
            simplePattern.SetFillColor(System.Drawing.Color.LightGray);
            simplePattern.Opacity = 0.5f;

            // The point layer is cast the same way and expects a SimpleSymbol as its first symbol.
            NodeLayer = Layers.Add(NodeFeatureSet);
            NodeLayer.LegendText = "节点";
            var pointSym = NodeLayer.Symbolizer as PointSymbolizer;
            var simpleSym = pointSym.Symbols[0] as SimpleSymbol;
            simpleSym.SetColor(System.Drawing.Color.Red);
            simpleSym.Size = new Size2D(6, 6);
            simpleSym.PointShape = PointShape.Rectangle;//方形
            //绑定事件
            GridFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(GridFeatureSet_FeatureRemoved);
            NodeFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(NodeFeatureSet_FeatureRemoved);
        }
        /// <summary>
        /// 当网格要素被删除时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GridFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            // Runs after a cell leaves GridFeatureSet. It records an undo item, then updates the
            // node side of the maps and removes nodes left with no cells.
            SketchGridFeature removedFeature = e.Feature as SketchGridFeature;
            if (removedFeature == null) return;

            // AreaID is read by position from the row values saved before removal; index 1 is
            // AreaID in the column order created by InitFeatureSets.
            int areaID = Convert.ToInt32((removedFeature.DataRowItemArrayBeforeRemoved as object[])[1]);
            SketchAreaFeature area = AreaFeatureSet.Features.FirstOrDefault(item => Convert.ToInt32(item.DataRow["ID"]) == areaID) as SketchAreaFeature;
            if (area == null) return;

            Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> g_n;
            List<SketchGridNodeFeature> nodes;
            // Nothing happens, not even an undo entry, unless the cell is in this area's cell map.
            if (g_n_Feature.TryGetValue(area, out g_n) && g_n.TryGetValue(removedFeature, out nodes))
            {
                //加入撤销重做列表，只保留删除操作
                UndoRedoDataItem_RemoveAreaGrid item = new UndoRedoDataItem_RemoveAreaGrid();
                // The undo item holds the removed cell and a copy of its node list. Recording a
                // new action clears the redo list.
                item.Operator = Operator.RemoveAreaGrid;
                item.Item = removedFeature;
                item.RemovedNodes.AddRange(nodes);
                UndoRedoManagement.Instance.Add(item);
                UndoRedoManagement.Instance.RedoList.Clear();//清空恢复队列
                //在节点与单元邻接关系表，通过单元获取相关节点
                Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> n_g;
                // With no node map for the area, there is nothing to update on the node side, so
                // only the cell entry is dropped.
                if (!n_g_Feature.TryGetValue(area, out n_g))
                {
                    g_n.Remove(removedFeature);
                    return;
                }

                // The node handler is detached so that deleting an orphaned node here does not
                // start that handler's cell deletions; it is reattached after the loop.
                NodeFeatureSet.FeatureRemoved -= new System.EventHandler<FeatureEventArgs>(NodeFeatureSet_FeatureRemoved);
                foreach (SketchGridNodeFeature node in nodes)
                {
                    List<SketchGridFeature> grids;
                    if (!n_g.TryGetValue(node, out grids)) continue;

                    // Example: cell 5 has nodes A and B, A lists cells 5 and 6, and B lists only
                    // 5. A keeps 6 and its Grids becomes "6". B has no cells left, so it is
                    // removed from NodeFeatureSet and from n_g.
                    grids.Remove(removedFeature);
                    //如果节点没有任何关联的网格了，则删除该节点要素
                    if (grids.Count == 0)
                    {
                        NodeFeatureSet.Features.Remove(node);
                        n_g.Remove(node);
                    }
                    else
                    {
                        // Rebuilds the comma-joined Grids attribute from the remaining cells' ID
                        // attributes, in list order.
                        string newGrids = grids[0].DataRow["ID"].ToString();
                        for (int ii = 1; ii < grids.Count; ii++)
                        {
                            newGrids = newGrids + "," + grids[ii].DataRow["ID"].ToString();
                        }
                        node.DataRow["Grids"] = newGrids;
                    }
                }
                NodeFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(NodeFeatureSet_FeatureRemoved);

                // The cell entry is dropped last, after its node list has been walked.
                g_n.Remove(removedFeature);
            }
        }
        /// <summary>
        ///  当区块节点要素被删除时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NodeFeatureSet_FeatureRemoved(object sender, FeatureEventArgs e)
        {
            // Removing a node removes every cell that uses it. The grid handler stays attached, so
            // each cell removal also runs GridFeatureSet_FeatureRemoved and records its own undo
            // item.
            SketchGridNodeFeature removedFeature = e.Feature as SketchGridNodeFeature;
            if (removedFeature == null) return;

            int areaID = Convert.ToInt32((removedFeature.DataRowItemArrayBeforeRemoved as object[])[1]);
            SketchAreaFeature area = AreaFeatureSet.Features.FirstOrDefault(item => Convert.ToInt32(item.DataRow["ID"]) == areaID) as SketchAreaFeature;
            if (area == null) return;

            Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> n_g;
            if (!n_g_Feature.TryGetValue(area, out n_g)) return;

            List<SketchGridFeature> grids;
            if (!n_g.TryGetValue(removedFeature, out grids))
            {
                n_g.Remove(removedFeature);
                return;
            }

            //找到与该节点要素有邻接关系的网格单元集合，然后删除这些网格单元要素
            foreach (SketchGridFeature grid in grids.ToArray())
            {
                GridFeatureSet.Features.Remove(grid);
            }
            // When the node's last cell went, the grid handler already removed this entry, so this
            // call may find nothing to remove.
            n_g.Remove(removedFeature);
        }
        /// <summary>
        /// 显示区域内的网格
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="nodes"></param>
        /// <param name="grids"></param>
        public void DisplayGrids(SketchAreaFeature feature, List<GridNode> nodes, List<Grid> grids)
        {
            // Any existing grid of the area is removed first, with the handlers detached, so the
            // area ends up with only the new grid and no undo items are recorded.
            ClearAreaFeatureGrid(feature);
            //创建网格相关要素以及它们的邻接关系
            Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> n_g;
            Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> g_n;
            CreateFeatures(nodes, grids, out n_g, out g_n);
            // Unlike Deserialize, the area gets both keys here even if the maps are empty.
            n_g_Feature[feature] = n_g;
            g_n_Feature[feature] = g_n;
            int areaID = Convert.ToInt32(feature.DataRow["ID"]);
            // Nodes and then cells are added in ascending NO order, so rows follow NO. Each gets
            // its ID from ElementID and its AreaID from the area's ID.
            var sortedGridNodeKeys = n_g.Keys.OrderBy(item => item.Node.NO);
            foreach (SketchGridNodeFeature node in sortedGridNodeKeys)
            {
                NodeFeatureSet.Features.Add(node);
                node.DataRow["ID"] = ElementID.Instance.AreaGridNodeID;
                node.DataRow["AreaID"] = areaID;
                node.DataRow["NO"] = node.Node.NO;
            }
            // After the bulk add, the shape indices are cleared and the extent, draw states and
            // vertices are refreshed; the same sequence follows for cells.
            NodeFeatureSet.ShapeIndices = null;
            NodeFeatureSet.UpdateExtent();
            NodeLayer.AssignFastDrawnStates();
            NodeFeatureSet.InvalidateVertices();

            var sortedGridKeys = g_n.Keys.OrderBy(item => item.Grid.NO);
            foreach (SketchGridFeature grid in sortedGridKeys)
            {
                GridFeatureSet.Features.Add(grid);
                grid.DataRow["ID"] = ElementID.Instance.AreaGridID;
                grid.DataRow["AreaID"] = areaID;
                grid.DataRow["NO"] = grid.Grid.NO;
            }
            GridFeatureSet.ShapeIndices = null;
            GridFeatureSet.UpdateExtent();
            GridLayer.AssignFastDrawnStates();
            GridFeatureSet.InvalidateVertices();

            // Both the inner map frame and its parent are invalidated after both sets change.
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();

            //更新要素中节点集合属性和单元集合属性
            foreach (KeyValuePair<SketchGridNodeFeature, List<SketchGridFeature>> pair in n_g)
            {
                // The ID strings are written only after every node and cell has an ID, so they
                // hold the new IDs. Example: a node touching cells with IDs 12, 13 and 20 gets
                // Grids "12,13,20".
                string gridIds = pair.Value[0].ID.ToString();
                for (int i = 1; i < pair.Value.Count; i++)
                {
                    gridIds = gridIds + "," + pair.Value[i].ID;
                }
                pair.Key.DataRow["Grids"] = gridIds;
            }
            foreach (KeyValuePair<SketchGridFeature, List<SketchGridNodeFeature>> pair in g_n)
            {
                // Same join for each cell's Nodes, in the cell's NodeNOs order, which is also the
                // order of its ring points.
                string nodeIds = pair.Value[0].ID.ToString();
                for (int i = 1; i < pair.Value.Count; i++)
                {
                    nodeIds = nodeIds + "," + pair.Value[i].ID;
                }
                pair.Key.DataRow["Nodes"] = nodeIds;
            }
        }
        /// <summary>
        /// 创建网格相关要素以及它们的邻接关系
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="grids"></param>
        /// <param name="n_g"></param>
        /// <param name="g_n"></param>
        private void CreateFeatures(List<GridNode> nodes, List<Grid> grids, out Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> n_g, out Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> g_n)
        {
            // Only creates features and maps; DisplayGrids adds them to the feature sets and sets
            // their attributes.
            n_g = new Dictionary<SketchGridNodeFeature, List<SketchGridFeature>>();
            g_n = new Dictionary<SketchGridFeature, List<SketchGridNodeFeature>>();

            List<SketchGridNodeFeature> nodeList = new List<SketchGridNodeFeature>();
            //首先创建节点要素
            foreach (GridNode node in nodes)
            {
                var nodeFeature = new SketchGridNodeFeature(node.Point);
                nodeFeature.Node = node;
                nodeList.Add(nodeFeature);
            }
            //接下来创建要素单元并建立邻接关系
            List<SketchGridFeature> featureList = new List<SketchGridFeature>();
            foreach (Grid item in grids)
            {
                var nodeCol = new List<SketchGridNodeFeature>();
                var gridNodeList = new List<Coordinate>();
                foreach (int nodeNO in item.NodeNOs)
                {
                    // Every node number of a cell must match a node passed in, because the matched
                    // feature and its point are used directly.
                    SketchGridNodeFeature curNodeFeature = nodeList.FirstOrDefault(first => first.Node.NO == nodeNO);
                    nodeCol.Add(curNodeFeature);
                    gridNodeList.Add(curNodeFeature.Node.Point);
                }
                // The ring is closed by repeating the first point. Example: NodeNOs 1, 2, 5, 4
                // give points p1, p2, p5, p4, p1.
                gridNodeList.Add(gridNodeList[0]);
                var gridFeature = new SketchGridFeature(gridNodeList);
                gridFeature.Grid = item;
                featureList.Add(gridFeature);

                // A cell's node list follows its NodeNOs order.
                g_n[gridFeature] = nodeCol;
            }

            //最后根据网格建立节点与网格的邻接关系
            foreach (SketchGridNodeFeature item in nodeList)
            {
                // Every node gets an entry, with an empty list if no cell uses its number; each
                // lookup scans all cells.
                var queryItems = featureList.Where(gf => gf.Grid.NodeNOs.Contains(item.Node.NO));
                n_g[item] = new List<SketchGridFeature>(queryItems);
            }
        }
        /// <summary>
        /// 清除区域要素对应的网格
        /// </summary>
        /// <param name="feature"></param>
        public void ClearAreaFeatureGrid(SketchAreaFeature feature)
        {
            if (feature == null) return;

            Dictionary<SketchGridNodeFeature, List<SketchGridFeature>> n_g;
            if (n_g_Feature.TryGetValue(feature, out n_g) && n_g != null)
            {
                // Handlers are detached during these bulk removals so no cascade runs and no undo
                // items are added; they are reattached afterwards.
                NodeFeatureSet.FeatureRemoved -= new System.EventHandler<FeatureEventArgs>(NodeFeatureSet_FeatureRemoved);
                foreach (var item in n_g.Keys)
                {
                    NodeFeatureSet.Features.Remove(item);
                }
                NodeFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(NodeFeatureSet_FeatureRemoved);
            }

            Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> g_n;
            if (g_n_Feature.TryGetValue(feature, out g_n) && g_n != null)
            {
                GridFeatureSet.FeatureRemoved -= new System.EventHandler<FeatureEventArgs>(GridFeatureSet_FeatureRemoved);
                foreach (var item in g_n.Keys)
                {
                    GridFeatureSet.Features.Remove(item);
                }
                GridFeatureSet.FeatureRemoved += new System.EventHandler<FeatureEventArgs>(GridFeatureSet_FeatureRemoved);
            }

            // Both map entries of the area are dropped, whether or not they existed.
            n_g_Feature.Remove(feature);
            g_n_Feature.Remove(feature);
        }
        /// <summary>
        /// 区块节点移动时处理相关联的网格
        /// </summary>
        /// <param name="affectedFeature"></param>
        public void DealVertexMoved(SketchGridNodeFeature affectedFeature)
        {
            if (affectedFeature == null) return;

            // The node argument only gates the call; the vertices of all cells are re-initialized
            // from the current features.
            GridFeatureSet.InitializeVertices();
        }
        /// <summary>
        /// 获取区块区域的网格要素
        /// </summary>
        /// <param name="grids"></param>
        /// <returns></returns>
        public bool GetAreaGridFeatures(SketchAreaFeature areaFeature, out List<SketchGridFeature> grids)
        {
            // On a false return the out list is empty, not null.
            grids = new List<SketchGridFeature>();

            Dictionary<SketchGridFeature, List<SketchGridNodeFeature>> g_n;
            if (!g_n_Feature.TryGetValue(areaFeature, out g_n))
            {
                return false;
            }

            // Returns a new list of the area's cells, so changing it does not change the map.
            grids = g_n.Keys.ToList();

            return true;
        }
        #endregion
    }
}
