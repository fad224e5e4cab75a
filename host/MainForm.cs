// The start's main window: stands in for the host map application's window, doing only the host's
// part (header tool strip, layer tree, map, Select, Pan, delete selected, the File menu,
// extension loading).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Controls;
using DotSpatial.Controls.Header;

namespace GridPartition.Host
{
    /// <summary>
    /// The host application's main window: the header tool strip the extensions fill, the tools
    /// Select, Pan and "delete selected", the File menu (new, open, save, save as), the layer tree
    /// and the map. It loads the extensions of its Plugins folder and deactivates them when it
    /// closes.
    /// </summary>
    public class MainForm : Form
    {
        #region Fields

        private const string ProjectFilter = "网格划分工程 (*.gpproj)|*.gpproj";
        private readonly Map map;
        private readonly TreeView legend;
        private readonly AppManager app;
        private readonly SplitContainer split;
        /// <summary>
        /// Set while a RebuildTree call is queued through BeginInvoke, so a burst of layer events
        /// leads to a single rebuild.
        /// </summary>
        private bool rebuildPending;
        /// <summary>
        /// True while RebuildTree sets the tree's selection itself, so Legend_AfterSelect does not
        /// write that selection back to the map.
        /// </summary>
        private bool syncing;

        #endregion

        public MainForm()
        {
            Text = "网格划分";
            Width = 1024;
            Height = 720;

            // The map starts in Select mode, matching the first button of the tool strip.
            map = new Map { Dock = DockStyle.Fill, FunctionMode = FunctionMode.Select };
            legend = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(legend);
            split.Panel2.Controls.Add(map);

            ToolStrip tools = new ToolStrip();
            tools.Items.Add(new ToolStripButton("选择", null, (s, e) => map.FunctionMode = FunctionMode.Select) { ToolTipText = "点选或框选所选图层的要素，按住Shift追加" });
            tools.Items.Add(new ToolStripButton("平移", null, (s, e) => map.FunctionMode = FunctionMode.Pan) { ToolTipText = "拖动地图，滚轮缩放" });
            tools.Items.Add(new ToolStripButton("删除所选要素", null, DeleteSelected_Click));
            ToolStrip header = new ToolStrip();
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("文件(&F)");
            file.DropDownItems.Add(new ToolStripMenuItem("新建(&N)", null, New_Click, Keys.Control | Keys.N));
            file.DropDownItems.Add(new ToolStripMenuItem("打开(&O)…", null, Open_Click, Keys.Control | Keys.O));
            file.DropDownItems.Add(new ToolStripMenuItem("保存(&S)", null, Save_Click, Keys.Control | Keys.S));
            file.DropDownItems.Add(new ToolStripMenuItem("另存为(&A)…", null, SaveAs_Click));
            menu.Items.Add(file);
            MainMenuStrip = menu;

            // WinForms docks the last added control first, so the menu ends up on top, then the
            // header strip, then the tool strip, and the split fills the rest.
            Controls.Add(split);
            Controls.Add(tools);
            Controls.Add(header);
            Controls.Add(menu);

            // The header control wraps the header strip, so buttons the extensions add later
            // appear there.
            app = new AppManager { Map = map, HeaderControl = new ToolStripHeaderControl(header) };

            // Changes to the layer list and to the selected layer both only schedule a rebuild
            // instead of rebuilding at once.
            map.MapFrame.LayersChanged += (s, e) => ScheduleRebuild();
            map.Layers.LayerSelected += (s, e) => ScheduleRebuild();
            legend.AfterSelect += Legend_AfterSelect;
        }

        #region Methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The layer tree panel gets 220 pixels, and FixedPanel.Panel1 keeps that width when
            // the window is resized.
            split.SplitterDistance = 220;
            // Extensions load after the handle exists, so layers they add can already reach
            // ScheduleRebuild, which needs IsHandleCreated.
            app.LoadExtensions();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            app.DeactivateExtensions();
            base.OnFormClosing(e);
        }

        private void New_Click(object sender, EventArgs e)
        {
            app.SerializationManager.New();
            ShowProjectName();
        }

        private void Open_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = ProjectFilter, Title = "打开工程" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // On failure the message comes from the inner exception when there is one,
                    // else from the exception itself.
                    app.SerializationManager.OpenProject(dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "打开工程失败：" + (ex.InnerException ?? ex).Message, "打开工程");
                }
                // The caption and the map are refreshed after both a successful and a failed open.
                ShowProjectName();
                map.Invalidate();
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // With no current project file, Save works as Save As, and cancelling that dialog
            // saves nothing.
            if (string.IsNullOrEmpty(app.SerializationManager.CurrentProjectFile))
            {
                SaveAs_Click(sender, e);
                return;
            }
            Save(app.SerializationManager.CurrentProjectFile);
        }

        private void SaveAs_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = ProjectFilter, Title = "另存为工程" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Save(dialog.FileName);
                }
            }
        }

        private void Save(string fileName)
        {
            try
            {
                app.SerializationManager.SaveProject(fileName);
            }
            catch (Exception ex)
            {
                // Unlike Open, only the outer exception's message is shown here.
                MessageBox.Show(this, "保存工程失败：" + ex.Message, "保存工程");
            }
            // Refreshing the caption after a Save As shows the newly chosen file name.
            ShowProjectName();
        }

        /// <summary>
        /// The window's caption names the project file.
        /// </summary>
        private void ShowProjectName()
        {
            string file = app.SerializationManager.CurrentProjectFile;
            Text = string.IsNullOrEmpty(file) ? "网格划分" : "网格划分 - " + Path.GetFileName(file);
        }

        private void DeleteSelected_Click(object sender, EventArgs e)
        {
            // Only a feature layer has features to delete, so a selected layer of another kind, no
            // selected layer or an empty selection does nothing.
            IFeatureLayer layer = map.Layers.SelectedLayer as IFeatureLayer;
            if (layer == null || layer.Selection.Count == 0)
            {
                return;
            }
            layer.RemoveSelectedFeatures();
            // Redraws the map so the removed features disappear.
            map.Invalidate();
        }

        private void Legend_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!syncing)
            {
                // Each node's Tag holds the layer that AddNodes gave it, so picking a node makes
                // that layer the map's selected layer.
                map.Layers.SelectedLayer = e.Node.Tag as IMapLayer;
            }
        }

        /// <summary>
        /// Rebuilds the tree once the current work is done, so the texts set after a layer was
        /// added show too.
        /// </summary>
        private void ScheduleRebuild()
        {
            // BeginInvoke needs a window handle, so events raised before the handle exists are
            // dropped, and the tree is first built by a later event.
            if (!rebuildPending && IsHandleCreated)
            {
                rebuildPending = true;
                BeginInvoke(new Action(RebuildTree));
            }
        }

        private void RebuildTree()
        {
            // The flag is cleared first so that events raised during the rebuild can queue another
            // one.
            rebuildPending = false;
            syncing = true;
            legend.BeginUpdate();
            legend.Nodes.Clear();
            AddNodes(legend.Nodes, map.Layers);
            legend.ExpandAll();
            // FindNode returns null when no layer is selected or the layer is not in the tree, and
            // the tree then has no selected node.
            legend.SelectedNode = FindNode(legend.Nodes, map.Layers.SelectedLayer);
            legend.EndUpdate();
            syncing = false;
        }

        /// <summary>
        /// The top drawn layer comes first, as in a legend.
        /// </summary>
        private static void AddNodes(TreeNodeCollection nodes, IEnumerable<IMapLayer> layers)
        {
            // The recursive call reverses each group's layers as well, so the order inside a group
            // follows the same rule.
            foreach (IMapLayer layer in layers.Reverse())
            {
                // A null legend text becomes an empty node label.
                TreeNode node = nodes.Add(layer.LegendText ?? string.Empty);
                node.Tag = layer;
                if (layer is MapGroup group)
                {
                    AddNodes(node.Nodes, group.Layers);
                }
            }
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, IMapLayer layer)
        {
            foreach (TreeNode node in nodes)
            {
                // Tags are compared by reference, and the search is depth first, checking a node
                // before its children, so the first matching node is returned.
                if (node.Tag == layer)
                {
                    return node;
                }
                TreeNode found = FindNode(node.Nodes, layer);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        #endregion
    }
}
