/*
 * Drives the grid-partition plug-in end to end through the host's own surfaces. The constructor
 * builds a 1000×1000 map, an AppManager with a ToolStrip header, and the activated plug-in, after
 * clearing the process-wide undo/redo stacks so each test sees only its own operations. Helpers
 * turn map coordinates into synthetic mouse events, click header items by key, open context menus
 * of map functions by reflection, and answer modal dialogs through Dialogs scopes that must be
 * opened before the click that shows the dialog. Each test chains several steps on one sketch
 * group and checks layer contents and undo/redo after each. Sharing the "ModelProgram" collection
 * makes xUnit run these tests one at a time with the model program tests.
 */
using DotSpatial.Controls;
using DotSpatial.Controls.Header;
using DotSpatial.Data;
using GridPartition;
using ModelManagement;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UndoRedoManagementLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plug-in as the host loads it: activated on an AppManager with a map and a header, its
    /// tool-strip items clicked, its map functions driven with mouse events on the map, its
    /// dialogs answered as a user would. One map unit is one pixel.
    /// </summary>
    [Collection("ModelProgram")]
    public partial class GridPartitionPluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own uniquely named folder
        /// for elevation input and exports; Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This control size is paired with the view extents of 0..1000 set in the constructor;
        /// changing one without the other breaks the coordinates used by every mouse helper.
        /// </summary>
        private readonly TestMap map = new TestMap { Size = new Size(1000, 1000) };
        private readonly ToolStrip header = new ToolStrip();
        private readonly AppManager app;
        /// <summary>
        /// Null until Click("Sketch") runs; every helper that touches sketch layers needs that
        /// click first.
        /// </summary>
        private SketchMapGroup sketch;

        public GridPartitionPluginTests()
        {
            Directory.CreateDirectory(folder);
            // The undo manager is a singleton that outlives test instances; without this clear,
            // counts such as the three AddLine entries or UndoList.Peek would also see earlier
            // tests' operations.
            UndoRedoManagement.Instance.UndoList.Clear();
            UndoRedoManagement.Instance.RedoList.Clear();
            map.ViewExtents = new Extent(0, 0, 1000, 1000);
            app = new AppManager { Map = map, HeaderControl = new ToolStripHeaderControl(header) };
            // The plug-in is added to Extensions before Activate so that DeactivateExtensions in
            // Dispose, and in the last test, reaches it.
            GridPartitionPlugin plugin = new GridPartitionPlugin { App = app };
            app.Extensions.Add(plugin);
            plugin.Activate();
        }

        public void Dispose()
        {
            // Deactivation takes the plug-in's tool-strip items away; the last test checks that
            // the header is empty afterwards.
            app.DeactivateExtensions();
            map.Dispose();
            Directory.Delete(folder, true);
        }

        private sealed class TestMap : Map
        {
            /// <summary>
            /// "down", "move" and "up" go to their handlers and any other word is sent as a double
            /// click; map coordinates are converted with ProjToPixel, so callers never deal in
            /// pixels.
            /// </summary>
            public void Mouse(string what, double x, double y, MouseButtons button = MouseButtons.Left)
            {
                System.Drawing.Point p = ProjToPixel(new Coordinate(x, y));
                // Only "double" gets a click count of 2; every other event reports one click.
                MouseEventArgs e = new MouseEventArgs(button, what == "double" ? 2 : 1, p.X, p.Y, 0);
                if (what == "down") OnMouseDown(e);
                else if (what == "move") OnMouseMove(e);
                else if (what == "up") OnMouseUp(e);
                else OnMouseDoubleClick(e);
            }
        }

        #region Helpers

        private bool Enabled(string key)
        {
            // Items are keyed "GridPartition_" plus the short name; the string indexer returns
            // null for an unknown key, so a mistyped key ends in a NullReferenceException here.
            return header.Items["GridPartition_" + key].Enabled;
        }

        private void Click(string key)
        {
            header.Items["GridPartition_" + key].PerformClick();
            // The sketch group is taken as the map's last layer right after its button is clicked;
            // the cast throws if another layer ends up last.
            if (key == "Sketch")
            {
                sketch = (SketchMapGroup)map.Layers.Last();
            }
        }

        private void Select(IMapLayer layer)
        {
            // The selected layer is what the plug-in enables its tools from; the last test checks
            // the enabled pattern for five layers.
            map.Layers.SelectedLayer = layer;
        }

        /// <summary>
        /// A left click (or another button) at a map location, after moving there.
        /// </summary>
        private void Tap(double x, double y, MouseButtons button = MouseButtons.Left)
        {
            // The move comes before the press so the active map function sees the pointer at the
            // spot before down and up, as a real pointer delivers it.
            map.Mouse("move", x, y);
            map.Mouse("down", x, y, button);
            map.Mouse("up", x, y, button);
        }

        private void Drag(double x0, double y0, double x1, double y1)
        {
            // A single move event carries the pointer from start to end; there is no move at the
            // start point before the press.
            map.Mouse("down", x0, y0);
            map.Mouse("move", x1, y1);
            map.Mouse("up", x1, y1);
        }

        /// <summary>
        /// Draws with the draw tool: a click a point, a right click to finish.
        /// </summary>
        private IFeature Draw(params double[] xy)
        {
            // Each x,y pair is tapped as a vertex and the right click goes to the first point; for
            // example, Draw(100, 500, 500, 500) taps (100,500) and (500,500), then right-taps
            // (100,500).
            Click("DrawLine");
            for (int i = 0; i < xy.Length; i += 2)
            {
                Tap(xy[i], xy[i + 1]);
            }
            Tap(xy[0], xy[1], MouseButtons.Right);
            // The result is the last feature of the selected layer, so the caller must have
            // selected the layer being drawn on, and the new feature must be appended last.
            return ((IFeatureLayer)map.Layers.SelectedLayer).DataSet.Features.Last();
        }

        /// <summary>
        /// Right-clicks at a location while the map function of type T is active and chooses the
        /// item of the context menu that shows.
        /// </summary>
        private void Menu<T>(string item, double x, double y)
        {
            // Single throws unless exactly one active map function has type T.
            MapFunction function = map.MapFunctions.Single(f => f is T);
            // The menu is found as the one non-public instance field of type ContextMenu on the
            // function's runtime type; Single throws if the type holds none or several.
            ContextMenu menu = (ContextMenu)function.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Single(f => f.FieldType == typeof(ContextMenu)).GetValue(function);
            // The menu pops up with its items taken away, so it closes at once; they are put back
            // for the choice.
            MenuItem[] items = null;
            EventHandler popup = delegate
            {
                items = menu.MenuItems.Cast<MenuItem>().ToArray();
                menu.MenuItems.Clear();
            };
            menu.Popup += popup;
            Tap(x, y, MouseButtons.Right);
            // The handler is removed before the items are restored, so later pop-ups of the same
            // menu keep their items.
            menu.Popup -= popup;
            // Null here means the right click did not pop the menu up at all.
            Assert.NotNull(items);
            menu.MenuItems.AddRange(items);
            // The item is matched on its exact text; Single throws if no item or more than one has
            // it.
            menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == item).PerformClick();
        }

        /// <summary>
        /// Selects a line with the edit tool and sets its interpolation in the dialog.
        /// </summary>
        private void Interpolate(double x, double y, params string[] fill)
        {
            // The left tap selects the line under the point with the edit tool; the Dialogs scope
            // is opened before the menu item so the settings dialog it shows is filled with the
            // given names and values.
            Tap(x, y);
            using (new Dialogs(Dialogs.Fill(fill)))
            {
                Menu<MoveVertexFunction>("插值设置", x, y);
            }
        }

        /// <summary>
        /// Fills the dialog and confirms it, which it refuses with a message; then it is cancelled.
        /// </summary>
        private static Action<Form> Refused(params string[] fill)
        {
            return form =>
            {
                // Filling happens first; the accept button is held in a local before AcceptButton
                // is cleared on the form.
                Dialogs.Fill(fill)(form);
                Button accept = (Button)form.AcceptButton;
                form.AcceptButton = null;
                // BeginInvoke queues the click until the form's message loop runs, so the refusal
                // message it raises comes after the dialog is shown; the first test finds that
                // message as the second entry of Seen.
                form.BeginInvoke(new Action(() =>
                {
                    accept.PerformClick();
                    // Setting DialogResult on a modal form closes it, so the call that opened the
                    // dialog returns instead of waiting.
                    form.DialogResult = DialogResult.Cancel;
                }));
            };
        }

        /// <summary>
        /// Draws the four sides of a square, each interpolated by count.
        /// </summary>
        private void Square(double x0, double y0, double x1, double y1, int count)
        {
            Select(sketch.LineLayer);
            // Five corners, ending back at the start, give four sides; Square(100, 100, 400, 400,
            // 3) draws (100,100)-(400,100), (400,100)-(400,400), (400,400)-(100,400) and
            // (100,400)-(100,100).
            double[] c = { x0, y0, x1, y0, x1, y1, x0, y1, x0, y0 };
            for (int i = 0; i < 8; i += 2)
            {
                Draw(c[i], c[i + 1], c[i + 2], c[i + 3]);
            }
            // Interpolation needs the edit tool, so all four sides are drawn before it is switched
            // on.
            Click("Edit");
            for (int i = 0; i < 8; i += 2)
            {
                // Each side is selected at its midpoint, e.g. (250,100) for the first side, and
                // given count interpolation with count as text.
                Interpolate((c[i] + c[i + 2]) / 2, (c[i + 1] + c[i + 3]) / 2, "rbCount", "True", "tbxValue", count.ToString());
            }
        }

        /// <summary>
        /// Selects the features of the layer the box touches with the host's Select tool.
        /// </summary>
        private void SelectBox(IMapLayer layer, double x0, double y0, double x1, double y1)
        {
            Select(layer);
            // The host's own Select mode does the selecting; callers pass identical corners for a
            // selection at a single point.
            map.FunctionMode = FunctionMode.Select;
            Drag(x0, y0, x1, y1);
        }

        /// <summary>
        /// Sets a block from the lines the box selects, with the block tool's menu item; returns
        /// the messages shown.
        /// </summary>
        private List<string> Block(string item, double x0, double y0, double x1, double y1)
        {
            // The box selects sketch lines, and the extraction tool's menu is then opened by a
            // right click at the box's first corner.
            SelectBox(sketch.LineLayer, x0, y0, x1, y1);
            Click("Extraction");
            using (var dialogs = new Dialogs())
            {
                Menu<SketchExtractionFunction>(item, x0, y0);
                // Seen is returned inside the using block, while the Dialogs scope is still alive.
                return dialogs.Seen;
            }
        }

        /// <summary>
        /// Partitions the blocks of the rows ticked in the partition dialog, optimised or not.
        /// </summary>
        private void Partition(bool optimize, params int[] rows)
        {
            Select(sketch.AreaLayer);
            // Each row r becomes the pairs (r,1) and (r,2), or (r,0) when not optimised, which
            // Cells skips; Partition(true, 0) passes {0,1,0,2} and ticks columns 1 and 2 of row 0.
            using (new Dialogs(Cells(rows.SelectMany(r => new[] { r, 1, r, optimize ? 2 : 0 }).ToArray())))
            {
                Click("GridPartition");
            }
        }

        /// <summary>
        /// Ticks cells (row, column pairs) of the dialog's table.
        /// </summary>
        private static Action<Form> Cells(params int[] rowColumns)
        {
            return form =>
            {
                // Controls holds only the form's direct children, so the table must sit directly
                // on the form, and there must be exactly one.
                DataGridView grid = form.Controls.OfType<DataGridView>().Single();
                for (int i = 0; i < rowColumns.Length; i += 2)
                {
                    // Column 0 is never ticked; Partition relies on this to leave the optimisation
                    // column alone.
                    if (rowColumns[i + 1] > 0)
                    {
                        grid.Rows[rowColumns[i]].Cells[rowColumns[i + 1]].Value = true;
                    }
                }
            };
        }

        private int[] GridCounts(SketchAreaFeature area)
        {
            // Returns the count from N_G_Feature and then the one from G_N_Feature for the area,
            // with 0 when the area has no entry; a square with count 3 per side gives {16, 9}.
            return new[] { sketch.GridLayer.N_G_Feature.TryGetValue(area, out var nodes) ? nodes.Count : 0, sketch.GridLayer.G_N_Feature.TryGetValue(area, out var grids) ? grids.Count : 0 };
        }

        private string Export(params Action<Form>[] answers)
        {
            // The merged grid layer is selected before the click; the messages are joined with "|"
            // so callers can use Contains or EndsWith on one string.
            Select(sketch.MergedGridLayer.GridLayer);
            using (var dialogs = new Dialogs(answers))
            {
                Click("ExportGrid");
                return string.Join("|", dialogs.Seen);
            }
        }

        private void Import(string file, bool structured)
        {
            // The structureless radio button gets the negation of structured, and the file dialog
            // that follows gets the path.
            using (new Dialogs(Dialogs.Fill("rbtnStructureless", (!structured).ToString()), Dialogs.File(file)))
            {
                Click("ImportGrid");
            }
        }

        private static double[] XY(IFeature feature)
        {
            // Coordinates are flattened to x,y,x,y… so a whole line can be compared with one
            // array.
            return feature.Geometry.Coordinates.SelectMany(c => new[] { c.X, c.Y }).ToArray();
        }

        private void Undo()
        {
            Click("Undo");
        }

        #endregion

        [Fact]
        public void LinesAreDrawnEditedInterpolatedAndUndone()
        {
            // Clicking Sketch selects the new group's line layer, which turns on the line tools
            // and leaves the grid tools off.
            Click("Sketch");
            Assert.Same(sketch.LineLayer, map.Layers.SelectedLayer);
            Assert.True(Enabled("DrawLine") && Enabled("Edit") && Enabled("Extraction") && Enabled("Undo"));
            Assert.False(Enabled("Boundary") || Enabled("GridPartition") || Enabled("FetchLine") || Enabled("ExportGrid"));

            var top = Draw(100, 500, 500, 500);
            // The second line snaps onto the first line's end; the third ends with a double click.
            var right = Draw(503, 497, 500, 100);
            // The third line starts where the second ends; down, double and up at the last point
            // finish it instead of a right click.
            Tap(500, 100);
            Tap(300, 100);
            Tap(100, 100);
            map.Mouse("down", 100, 100);
            map.Mouse("double", 100, 100);
            map.Mouse("up", 100, 100);
            var bottom = (SketchLineFeature)sketch.LineFeatureSet.Features.Last();
            // The second line was started at (503,497) but begins at (500,500), which shows the
            // snap onto the first line's end.
            Assert.Equal(new[] { 500.0, 500, 500, 100 }, XY(right));
            Assert.Equal(new[] { 500.0, 100, 300, 100, 100, 100 }, XY(bottom));
            // Only AddLine entries are counted, one per drawn line.
            Assert.Equal(3, UndoRedoManagement.Instance.UndoList.Count(d => d.Operator == Operator.AddLine));
            Assert.Equal(new[] { 2, 1 }, sketch.OriginalPointFeatureSet.Features.Where(f => f.DataRow["LineID"].Equals(bottom.DataRow["ID"])).Select(f => f.Geometry.NumPoints));

            // Dragging a vertex moves it in place; undo puts it back.
            Click("Edit");
            // The line is selected at (200,100) between vertices before its middle vertex
            // (300,100) is dragged.
            Tap(200, 100);
            Drag(300, 100, 300, 150);
            Assert.Equal(new[] { 500.0, 100, 300, 150, 100, 100 }, XY(bottom));
            Undo();
            Assert.Equal(new[] { 500.0, 100, 300, 100, 100, 100 }, XY(bottom));

            Tap(200, 100);
            // The vertex is asked for at (200,101), one unit off the line, and ends up at
            // (200,100) on it.
            Menu<MoveVertexFunction>("添加节点", 200, 101);
            Assert.Equal(new[] { 500.0, 100, 300, 100, 200, 100, 100, 100 }, XY(bottom));
            Menu<MoveVertexFunction>("删除节点", 300, 100);
            Assert.Equal(new[] { 500.0, 100, 200, 100, 100, 100 }, XY(bottom));
            // Undo reverses the delete first (four points), then the add (three points).
            Undo();
            Assert.Equal(4, bottom.Geometry.NumPoints);
            Undo();
            Assert.Equal(3, bottom.Geometry.NumPoints);

            // A terminal point splits the line; one undo joins it again.
            Tap(200, 100);
            // Splitting at (300,100) leaves four lines, one of them running (300,100)-(100,100).
            Menu<MoveVertexFunction>("设置为端点", 300, 100);
            Assert.Equal(4, sketch.LineFeatureSet.Features.Count);
            Assert.Contains(sketch.LineFeatureSet.Features, f => XY(f).SequenceEqual(new[] { 300.0, 100, 100, 100 }));
            Undo();
            Assert.Equal(3, sketch.LineFeatureSet.Features.Count);
            Assert.Equal(new[] { 500.0, 100, 300, 100, 100, 100 }, XY(sketch.LineFeatureSet.Features.Last()));
            Click("Redo");
            Assert.Equal(4, sketch.LineFeatureSet.Features.Count);

            // Interpolation by count, by distance and on the line's own vertices; increase density.
            Interpolate(300, 500, "rbCount", "True", "tbxValue", "4");
            Assert.Equal(new[] { 100.0, 200, 300, 400, 500 }, ((SketchLineFeature)top).InterpolatedPoints.Select(c => c.X));
            // Distance 100 on the 400-long right line gives 400 / 100 + 1 = 5 points.
            Interpolate(500, 300, "rbDistance", "True", "tbxValue", "100", "chbxIncreaseDensity", "True");
            var r = (SketchLineFeature)right;
            Assert.Equal(5, r.InterpolatedPoints.Count);
            Assert.True(r.IsIncreaseDensity);
            Assert.Equal(InterpolateType.InterpolateDistance, r.InterpolateType);
            // This menu item turns IsIncreaseDensity off; the first undo turns it back on and the
            // second removes the interpolation, leaving InterpolatedPoints null.
            Menu<MoveVertexFunction>("加密", 500, 300);
            Assert.False(r.IsIncreaseDensity);
            Undo();
            Assert.True(r.IsIncreaseDensity);
            Undo();
            Assert.Null(r.InterpolatedPoints);
            var half = (SketchLineFeature)sketch.LineFeatureSet.Features.Last();
            // The line at (200,100) interpolated on its own two vertices gives two points, and
            // three with increased density.
            Interpolate(200, 100, "rbUserPoints", "True");
            Assert.True(half.IsInterpolateUserOriginalPoints);
            Assert.Equal(2, half.InterpolatedPoints.Count);
            Assert.Equal(3, half.InterpolatedPoints_IncreaseDensity.Count);
            // An empty value is refused, and the dialog is then cancelled by Refused.
            using (var dialogs = new Dialogs(Refused("rbCount", "True", "tbxValue", "")))
            {
                Menu<MoveVertexFunction>("插值设置", 200, 100);
                Assert.Equal("请输入大于0的插值数值！", dialogs.Seen[1]);
            }
        }
        [Fact]
        public void QuadrilateralBlockIsPartitionedMergedGivenElevationExportedImportedAndFetched()
        {
            Click("Sketch");
            // Each side gets count 3, so four points per side.
            Square(100, 100, 400, 400, 3);

            // The narrow box selects only some of the sides and gets one message; the full box
            // sets the block with no message.
            Assert.Equal(new[] { "请选择4条边！" }, Block("设置为四边形区块", 90, 90, 250, 410));
            Assert.Empty(Block("设置为四边形区块", 90, 90, 410, 410));
            var block = (SketchAreaFeature)sketch.AreaFeatureSet.Features.Single();
            Assert.Equal(BlockType.Rectangle, block.BlockType);
            Assert.Equal(4, block.Lines.Count);

            // Boundary setting: I1 on the first side, J1 on the second; the opposite sides follow.
            // The user clicks the LineIndex header twice (a descending sort) before ticking.
            SelectBox(sketch.AreaLayer, 250, 250, 250, 250);
            // A point selection of the area turns on Boundary and GridPartition.
            Assert.True(Enabled("Boundary") && Enabled("GridPartition"));
            Click("Boundary");
            // The protected header-click handler is invoked by reflection with column 0 and row
            // -1, the header row.
            MethodInfo headerClick = typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<Form> sortAndTick = form =>
            {
                DataGridView grid = form.Controls.OfType<DataGridView>().Single();
                for (int i = 0; i < 2; i++)
                    headerClick.Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(0, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
                foreach (DataGridViewRow row in grid.Rows)
                    if ((int)row.Cells[0].Value < 2) row.Cells[1 + (int)row.Cells[0].Value].Value = true;
            };
            using (new Dialogs(sortAndTick))
            {
                Menu<BoundaryFunction>("边界设置", 250, 250);
            }
            Assert.Equal(new[] { "I1", "J1", "I2", "J2" }, block.Lines.Select(l => l.LineType + block.LineTypeNumbers[l]));
            Assert.Equal(new[] { "I", "J", "I", "J" }, block.Lines.Select(l => l.DataRow["LineType"]));

            // Partitioned with optimisation, then again without; one undo brings the first grid
            // back, the next takes it off the layer, and two redos bring the second grid alone.
            Partition(true, 0);
            // Count 3 per side gives a 4 × 4 node lattice and 3 × 3 cells.
            Assert.Equal(new[] { 16, 9 }, GridCounts(block));
            // Node points are sorted so the later comparison ignores their order.
            var first = sketch.GridLayer.N_G_Feature[block].Keys.Select(n => n.Node.Point).OrderBy(c => c.X).ThenBy(c => c.Y).ToList();
            Partition(false, 0);
            Assert.Equal(new[] { 16, 9 }, GridCounts(block));
            Undo();
            Assert.Equal(new[] { 16, 9 }, GridCounts(block));
            Assert.Equal(first, sketch.GridLayer.N_G_Feature[block].Keys.Select(n => n.Node.Point).OrderBy(c => c.X).ThenBy(c => c.Y));
            Undo();
            Assert.Equal(new[] { 0, 0 }, GridCounts(block));
            Assert.Empty(sketch.GridLayer.NodeFeatureSet.Features.Concat(sketch.GridLayer.GridFeatureSet.Features));
            Click("Redo");
            Click("Redo");
            Assert.Equal(new[] { 16, 9 }, GridCounts(block));
            // Distinct IDs that add up to 25 features show that undo and redo left no duplicate
            // nodes or cells on the layer.
            Assert.Equal(16, sketch.GridLayer.NodeFeatureSet.Features.Select(f => f.DataRow["ID"]).Distinct().Count());
            Assert.Equal(9, sketch.GridLayer.GridFeatureSet.Features.Select(f => f.DataRow["ID"]).Distinct().Count());
            Assert.Equal(25, sketch.GridLayer.NodeFeatureSet.Features.Count + sketch.GridLayer.GridFeatureSet.Features.Count);

            using (new Dialogs())
            {
                // An empty Dialogs scope is opened here because the merge click shows a dialog.
                Click("MergeGrid");
            }
            var merged = sketch.MergedGridLayer;
            Assert.True(merged.GridFeatureSet.IsGridStructure);
            Assert.Equal(9, merged.GridFeatureSet.Features.Count);

            // Elevation: loaded, calculated on the merged grid, coloured.
            string points = Path.Combine(folder, "z.txt");
            // Four elevation points at the corners of (0,0)-(500,500), with z 1 along y = 0 and z
            // 6 along y = 500.
            File.WriteAllLines(points, new[] { "0 0 1", "500 0 1", "0 500 6", "500 500 6" });
            using (new Dialogs(Dialogs.File(points)))
            {
                Click("LoadElevation");
            }
            Assert.Equal(4, sketch.ElevationFeatureSet.Features.Count);
            Select(merged.GridLayer);
            // With the merged grid layer selected, the elevation, export and draw tools are on and
            // Edit is off.
            Assert.True(Enabled("CalculateElevation") && Enabled("SetGridElevation") && Enabled("ExportGrid") && Enabled("DrawLine"));
            Assert.False(Enabled("Edit"));
            Click("CalculateElevation");
            Assert.True(merged.GridFeatureSet.IsElevationCalculated);
            using (new Dialogs())
            {
                Click("SetGridElevation");
            }
            Assert.True(merged.GridFeatureSet.HasElevationMinValue);

            // Export of the structured grid: corners.inp, the IWIND files, and an empty folder refused.
            Assert.Contains("请选择输出目录！", Export(null, Refused("tbxPath", "")));
            Export(null, Dialogs.Fill("tbxPath", folder));
            // The default export writes corners.inp, with one line for each of the 9 cells.
            Assert.Equal(9, File.ReadAllLines(Path.Combine(folder, "corners.inp")).Length);
            Export(Dialogs.Fill("rbIWIND", "True"), Dialogs.Fill("tbxPath", folder));
            // The IWIND files have line counts matching the 16 nodes and the 9 cells.
            Assert.Equal(16, File.ReadAllLines(Path.Combine(folder, "gridext.inp")).Length);
            Assert.Equal(9, File.ReadAllLines(Path.Combine(folder, "depdat.inp")).Length);

            // The exported grid imported again, cleared, and the clear undone.
            Import(Path.Combine(folder, "corners.inp"), true);
            var imported = sketch.ImportedGridLayer;
            Assert.Equal(9, imported.GridFeatureSet.Features.Count);
            Click("ClearImportedGrid");
            Assert.Empty(imported.GridFeatureSet.Features);
            Undo();
            Assert.Equal(9, imported.GridFeatureSet.Features.Count);

            // A node deleted with its four cells stays deleted when a later import is undone.
            SelectBox(imported.NodeLayer, 200, 200, 200, 200);
            ((IFeatureLayer)imported.NodeLayer).RemoveSelectedFeatures();
            Assert.Equal(5, imported.GridFeatureSet.Features.Count);
            Import(Path.Combine(folder, "corners.inp"), true);
            // Undoing the second import leaves the deletion made before it in place.
            Undo();
            Assert.Equal(5, imported.GridFeatureSet.Features.Count);

            // With a triangle block's grid beside the structured one, merging stays unstructured
            // after the imported grid's box is ticked and unticked.
            Block("设置为三角形区块", 90, 90, 410, 410);
            Partition(false, 1);
            Action<Form> toggle = form =>
            {
                Dialogs.Fill("chbxImportedGrid", "True", "chbxImportedGrid", "False")(form);
                CheckBox asStructureless = form.Controls.Find("chbxAsStructureless", true).OfType<CheckBox>().Single();
                // The structureless box is unticked only when the form has it enabled.
                if (asStructureless.Enabled) asStructureless.Checked = false;
            };
            using (new Dialogs(toggle))
            {
                Click("MergeGrid");
            }
            Assert.False(merged.GridFeatureSet.IsGridStructure);
            Assert.Contains(merged.G_N_Feature.Values, n => n.Count == 3);

            // A line fetched between two interpolated points of the first side, and undone.
            Select(sketch.InterpolateLayer);
            Assert.True(Enabled("FetchLine"));
            Click("FetchLine");
            // The taps land two units off interpolated points (200,100) and (400,100), and the
            // fetched line runs through (300,100) between them.
            Tap(200, 102);
            Tap(398, 100);
            var fetched = (SketchLineFeature)sketch.LineFeatureSet.Features.Last();
            Assert.Equal(new[] { 200.0, 100, 300, 100, 400, 100 }, XY(fetched));
            Assert.Equal(2, fetched.InterpolateValue);
            // Undo takes the fetched line away, leaving the four sides of the square.
            Undo();
            Assert.Equal(4, sketch.LineFeatureSet.Features.Count);
        }
        [Fact]
        public void BlocksWithHolesAndSingleBoundariesArePartitionedMergedUnstructuredAndExported()
        {
            Click("Sketch");
            // The second square is 400 units on each side, with count 4.
            Square(100, 100, 400, 400, 3);
            Square(500, 100, 900, 500, 4);
            // The hole: two lines, the second ending snapped onto the first one's start.
            Select(sketch.LineLayer);
            Draw(650, 250, 750, 250, 750, 350);
            // The last point (652,252) is within snapping distance of (650,250).
            Draw(750, 350, 650, 350, 652, 252);
            Click("Edit");
            // Each hole line is interpolated on its own vertices.
            Interpolate(700, 250, "rbUserPoints", "True");
            Interpolate(700, 350, "rbUserPoints", "True");

            // A box that covers only part of the second square's lines is refused; the full box
            // sets an unstructured quadrilateral block and then a triangle block on the same
            // lines.
            Assert.Equal(new[] { "请选择封闭的无结构四边形！" }, Block("设置为无结构四边形区块", 490, 90, 600, 510));
            Assert.Empty(Block("设置为无结构四边形区块", 490, 90, 910, 510));
            Assert.Empty(Block("设置为三角形区块", 490, 90, 910, 510));
            Assert.Empty(Block("设置为无结构四边形区块", 90, 90, 410, 410));
            Assert.Empty(Block("设置为三角形区块", 90, 90, 410, 410));
            var blocks = sketch.AreaFeatureSet.Features.Cast<SketchAreaFeature>().ToList();
            // Blocks come out in the order they were set, so the first two are the ones with the
            // hole.
            Assert.Equal(new[] { "Rectangle_Structureless", "Triangle", "Rectangle_Structureless", "Triangle" }, blocks.Select(b => b.BlockType.ToString()));
            Assert.Equal(1, ((NetTopologySuite.Geometries.Polygon)blocks[0].Geometry).NumInteriorRings);

            // Only a structured quadrilateral takes a boundary setting.
            SelectBox(sketch.AreaLayer, 750, 450, 750, 450);
            Click("Boundary");
            using (var dialogs = new Dialogs())
            {
                Menu<BoundaryFunction>("边界设置", 750, 450);
                Assert.Equal("只有有结构四边形才能设置边界！", dialogs.Seen.Single());
            }

            // Rows 0 and 1 are partitioned with optimisation, rows 2 and 3 without.
            Partition(true, 0, 1);
            Partition(false, 2, 3);
            // Distinct().Single() requires every cell of a block to have the same number of nodes.
            var cellSizes = blocks.Select(b => sketch.GridLayer.G_N_Feature[b].Values.Select(n => n.Count).Distinct().Single()).ToList();
            Assert.Equal(new[] { 4, 3, 4, 3 }, cellSizes);
            // No node of the first two blocks may lie strictly inside the hole, 650..750 by
            // 250..350.
            Assert.All(blocks.Take(2), b => Assert.DoesNotContain(sketch.GridLayer.N_G_Feature[b].Keys, n => n.Node.Point.X > 650 && n.Node.Point.X < 750 && n.Node.Point.Y > 250 && n.Node.Point.Y < 350));

            // The single-boundary partitions of the sketch group on the same blocks.
            sketch.GridPartition_Rectangle_Structureless(blocks[2], false);
            sketch.GridPartition_Triangle(blocks[3], false);
            Assert.All(sketch.GridLayer.G_N_Feature[blocks[2]].Values, n => Assert.Equal(4, n.Count));
            Assert.All(sketch.GridLayer.G_N_Feature[blocks[3]].Values, n => Assert.Equal(3, n.Count));

            using (new Dialogs())
            {
                Click("MergeGrid");
            }
            var merged = sketch.MergedGridLayer;
            Assert.False(merged.GridFeatureSet.IsGridStructure);
            Assert.Contains(merged.G_N_Feature.Values, n => n.Count == 3);

            Export(null, Dialogs.Fill("tbxPath", folder));
            // A structureless export to a folder writes one mesh file for rectangles and one for
            // triangles.
            Assert.True(File.Exists(Path.Combine(folder, "rectangle.mesh")) && File.Exists(Path.Combine(folder, "triangle.mesh")));
            string text = Path.Combine(folder, "grid.txt");
            Assert.Contains("请选择输出文件！", Export(Refused("rbFile", "True")));
            // The refusal without a file name comes first; with a file name given, the last
            // message seen is the success message.
            Assert.EndsWith("导出成功！", Export(Dialogs.Fill("rbFile", "True", "tbxFile", text)));
            Import(text, false);
            Assert.Equal(merged.GridFeatureSet.Features.Count, sketch.ImportedGridLayer.GridFeatureSet.Features.Count);
            // Imported unstructured, the grid keeps the merged grid's cell count.
            Assert.False(sketch.ImportedGridLayer.GridFeatureSet.IsGridStructure);
        }

        [Fact]
        public void MergedCellIsDrawnAndItsNodeDraggedAndToolsFollowTheLayerUntilTheHostCloses()
        {
            Click("Sketch");
            var merged = sketch.MergedGridLayer;
            Select(merged.GridLayer);
            // A closed ring repeats its first point, so NumPoints - 1 is the number of corners: 3
            // here.
            Assert.Equal(3, Draw(100, 100, 200, 100, 200, 200).Geometry.NumPoints - 1);
            // The second cell shares the edge (200,100)-(200,200), so there are 3 + 4 - 2 = 5
            // nodes.
            Draw(200, 100, 300, 100, 300, 200, 200, 200);
            Assert.Equal(2, merged.GridFeatureSet.Features.Count);
            Assert.Equal(5, merged.NodeFeatureSet.Features.Count);
            Assert.Equal(Operator.AddMergedGrid, UndoRedoManagement.Instance.UndoList.Peek().Operator);

            Select(merged.NodeLayer);
            Assert.True(Enabled("Edit") && Enabled("ExportGrid"));
            Assert.False(Enabled("DrawLine"));
            Click("Edit");
            // (200,200) belongs to both cells, so dragging it moves a corner of each.
            Drag(200, 200, 210, 250);
            Assert.All(merged.GridFeatureSet.Features, f => Assert.Contains(f.Geometry.Coordinates, c => c.X == 210 && c.Y == 250));
            // The first undo puts the node back, and the second removes the last drawn cell.
            Undo();
            Assert.All(merged.GridFeatureSet.Features, f => Assert.Contains(f.Geometry.Coordinates, c => c.X == 200 && c.Y == 200));
            Undo();
            Assert.Single(merged.GridFeatureSet.Features);

            var layers = new IMapLayer[] { sketch.LineLayer, sketch.AreaLayer, sketch.InterpolateLayer, sketch.OriginalLayer, sketch.ElevationLayer };
            var keys = new[] { "DrawLine", "Edit", "FetchLine", "Extraction", "Boundary", "GridPartition", "MergeGrid", "ExportGrid", "Undo" };
            // The query is lazy: Select runs while Assert.Equal enumerates it. Each string has one
            // character per key in order; "110100101" for the line layer means DrawLine, Edit,
            // Extraction, MergeGrid and Undo are enabled.
            var enabled = layers.Select(l => { Select(l); return string.Concat(keys.Select(k => Enabled(k) ? "1" : "0")); });
            Assert.Equal(new[] { "110100101", "000011101", "001000101", "000000101", "000000101" }, enabled);

            app.DeactivateExtensions();
            // Deactivating the host's extensions takes all the plug-in's items off the header.
            Assert.Empty(header.Items);
        }
    }
}
