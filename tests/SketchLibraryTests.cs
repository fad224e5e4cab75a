/*
 * Drives a SketchMapGroup on a fresh Map through line drawing, interpolation, grid import, merge,
 * export, elevation and cell edits, checking undo and redo after each step. Each test instance
 * gets its own temp folder and empties the shared undo and redo lists. The helpers build state the
 * way the plug-in's tools do: DrawLine adds a line and raises its handling, Block lays out a
 * two-cell block with its grid, and MergedRow merges two blocks into a row. Dialogs answers the
 * modal dialogs that these calls open. The xUnit collection attribute keeps these tests from
 * running in parallel with others in the same collection.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UndoRedoManagementLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SketchLibrary's jobs through a SketchMapGroup made on a map frame as the plug-in's new
    /// sketch makes it, with the model programs' stand-ins; dialogs are answered as a user would.
    /// </summary>
    [Collection("ModelProgram")]
    public class SketchLibraryTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance; Dispose removes it together with every file a test
        /// wrote there.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sketch-" + Guid.NewGuid().ToString("N"));
        private readonly Map map = new Map();
        private readonly SketchMapGroup sketch;

        public SketchLibraryTests()
        {
            Directory.CreateDirectory(folder);
            // UndoRedoManagement is a singleton shared by all tests, so it is emptied here;
            // otherwise Undo in one test could reach items left by another.
            UndoRedoManagement.Instance.UndoList.Clear();
            UndoRedoManagement.Instance.RedoList.Clear();
            // The group is built on the map frame's layer collection, so its layers live on this
            // map and are released when Dispose disposes the map.
            sketch = new SketchMapGroup(map.MapFrame.Layers, map.MapFrame, map.ProgressHandler) { LegendText = "草图" };
        }

        public void Dispose()
        {
            map.Dispose();
            Directory.Delete(folder, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// The plug-in's undo and redo buttons.
        /// </summary>
        private void Undo()
        {
            // The flag is raised only for the duration of the call and reset afterwards.
            sketch.IsUndoRedoing = true;
            sketch.Undo();
            sketch.IsUndoRedoing = false;
        }

        private void Redo()
        {
            sketch.IsUndoRedoing = true;
            sketch.Redo();
            sketch.IsUndoRedoing = false;
        }

        /// <summary>
        /// A line drawn on the line layer: the draw function adds it to the set and raises
        /// FeatureAdded, which the plug-in hands to DealFeatureAdded.
        /// </summary>
        private SketchLineFeature DrawLine(params double[] xy)
        {
            // Pairs of values become coordinates: 0,0,1,0,2,1 gives (0,0), (1,0) and (2,1). An odd
            // trailing value is dropped by the integer division.
            var line = new SketchLineFeature(new LineString(Enumerable.Range(0, xy.Length / 2).Select(k => new Coordinate(xy[2 * k], xy[2 * k + 1])).ToArray()));
            sketch.LineFeatureSet.Features.Add(line);
            sketch.DealFeatureAdded(line);
            return line;
        }

        /// <summary>
        /// A block two unit cells wide at x, as the block tools make it, with the grid its
        /// partition shows.
        /// </summary>
        private void Block(double x)
        {
            // A closed ring from (x,0) to (x+2,1), with the first coordinate repeated at the end.
            var area = new SketchAreaFeature(new[] { new Coordinate(x, 0), new Coordinate(x + 2, 0), new Coordinate(x + 2, 1), new Coordinate(x, 1), new Coordinate(x, 0) });
            sketch.AreaFeatureSet.Features.Add(area);
            // The ID comes from the ElementID counter, as the block tools assign it.
            area.DataRow["ID"] = ElementID.Instance.AreaID;
            area.DataRow["Name"] = "区块" + x;
            area.BlockType = BlockType.Rectangle;
            // k from 0 to 5 gives a 3 by 2 lattice: (x,0), (x+1,0), (x+2,0) on the bottom row and
            // (x,1), (x+1,1), (x+2,1) on the top, numbered 1 to 6.
            var nodes = Enumerable.Range(0, 6).Select(k => new GridNode { NO = k + 1, Point = new Coordinate(x + k % 3, k / 3) }).ToList();
            // The node arrays here only supply the count and the index that sets NO 1 and 2; the
            // node numbers are added on the next lines.
            var grids = new[] { new[] { 1, 2, 5, 4 }, new[] { 2, 3, 6, 5 } }.Select((n, k) => new Grid { NO = k + 1 }).ToList();
            // Cell 1 runs counter-clockwise through (x,0), (x+1,0), (x+1,1) and (x,1); cell 2 is
            // the same square shifted right by one.
            grids[0].NodeNOs.AddRange(new[] { 1, 2, 5, 4 });
            grids[1].NodeNOs.AddRange(new[] { 2, 3, 6, 5 });
            sketch.GridLayer.DisplayGrids(area, nodes, grids);
        }

        /// <summary>
        /// Two blocks side by side merged as a structured grid: four unit cells in a row.
        /// </summary>
        private SketchMergedGridMapGroup MergedRow()
        {
            // Blocks at 0 and 2 share the edge x = 2, so the merge gives 4 cells in a row over a 5
            // by 2 set of 10 nodes.
            Block(0);
            Block(2);
            // With no answers queued, each dialog the merge opens is simply accepted.
            using (new Dialogs())
            {
                sketch.MergeGrid();
            }
            return sketch.MergedGridLayer;
        }

        private static double[] XY(IEnumerable<IFeature> features)
        {
            // Flattens the features' coordinates into one x, y, x, y sequence, so two sets of
            // cells compare point by point.
            return features.SelectMany(f => f.Geometry.Coordinates).SelectMany(c => new[] { c.X, c.Y }).ToArray();
        }

        [Fact]
        public void DrawnLineGetsItsIdAndPointsAndUndoRedoTakesThemAwayAndBack()
        {
            var line = DrawLine(0, 0, 1, 0, 2, 1);
            int id = Convert.ToInt32(line.DataRow["ID"]);
            // Points are ordered by PointType so the start point (0) comes before the end point
            // (1). Only the line's two endpoints are expected, not its middle vertex.
            var points = sketch.OriginalPointFeatureSet.Features.Where(f => Convert.ToInt32(f.DataRow["LineID"]) == id).OrderBy(f => f.DataRow["PointType"]).ToList();
            Assert.Equal(new[] { 0.0, 0, 2, 1, 1, 0 }, XY(points));
            Assert.Equal(new object[] { 0, 1 }, points.Select(f => f.DataRow["PointType"]));

            Undo();
            Assert.Empty(sketch.LineFeatureSet.Features);
            Assert.Empty(sketch.OriginalPointFeatureSet.Features);

            Redo();
            var back = Assert.IsType<SketchLineFeature>(Assert.Single(sketch.LineFeatureSet.Features));
            // Redo brings the line back with the ID it had before the undo.
            Assert.Equal(id, Convert.ToInt32(back.DataRow["ID"]));
            Assert.Equal(new[] { 0.0, 0, 1, 0, 2, 1 }, XY(new[] { back }));
            Assert.Equal(2, sketch.OriginalPointFeatureSet.Features.Count);

            Undo();
            Assert.Empty(sketch.LineFeatureSet.Features);
        }

        [Fact]
        public void LineInterpolatedByTheProgramShowsItsPointsAndUndoRestoresTheLine()
        {
            var line = DrawLine(0, 0, 10, 0);
            // The undo item captures the interpolation type before it changes, here None; that is
            // why the later Undo can restore None.
            var di = new UndoRedoDataItem_LineInterpolated { Item = line, Operator = Operator.Interpolate, InterpolateType = (int)line.InterpolateType };
            line.InterpolateType = InterpolateType.InterpolateCountApplyEveryLine;
            line.InterpolateValue = 5;
            sketch.DealLineInterpolated(line, di);
            UndoRedoManagement.Instance.Add(di);

            // A count of 5 on a 10-long line gives 5 intervals: x = 0, 2, 4, 6, 8, 10.
            Assert.Equal(new[] { 0.0, 2, 4, 6, 8, 10 }, line.InterpolatedPoints.Select(c => c.X));
            Assert.Equal(11, line.InterpolatedPoints_IncreaseDensity.Count);
            var shown = sketch.InterpolatePointFeatureSet.Features.OrderBy(f => f.DataRow["PointType"]).ToList();
            // The density feature shows 5 points, the 11 density points less the 6 already shown.
            Assert.Equal(new[] { 6, 5 }, shown.Select(f => f.Geometry.NumPoints));
            Assert.Same(sketch.InterpolatedPointCategory_IncreaseDensity, sketch.InterpolateLayer.GetCategory(shown[1]));

            Undo();
            Assert.Null(line.InterpolatedPoints);
            Assert.Equal(InterpolateType.None, line.InterpolateType);
            Assert.Empty(sketch.InterpolatePointFeatureSet.Features);
            Redo();
            Assert.Equal(6, line.InterpolatedPoints.Count);
            Assert.Equal(2, sketch.InterpolatePointFeatureSet.Features.Count);
        }

        [Fact]
        public void StructuredAndUnstructuredGridsImportClearAndUndo()
        {
            var imported = sketch.ImportedGridLayer;
            // A header line, then I, J and four corner pairs per cell. The two cells share the
            // edge x = 1, so 6 distinct nodes result.
            string inp = Write("grid.inp", "I J corners", "1 1 0 0 1 0 1 1 0 1", "2 1 1 0 2 0 2 1 1 1");
            using (new Dialogs(null, Dialogs.File(inp)))
            {
                imported.ImportGrid();
            }
            Assert.True(imported.GridFeatureSet.IsGridStructure);
            Assert.Equal(new[] { 1, 2 }, imported.G_N_Feature.Keys.Select(g => g.Grid.I));
            Assert.Equal(6, imported.NodeFeatureSet.Features.Count);
            var shared = imported.N_G_Feature.First(kv => kv.Value.Count == 2).Key;
            // A node shared by both cells records their IDs, joined by commas, in its Grids
            // attribute.
            Assert.Equal(string.Join(",", imported.N_G_Feature[shared].Select(g => g.ID)), shared.DataRow["Grids"]);

            // Five node lines and two cell lines follow the header: the quad 1 2 3 4 and the
            // triangle 2 5 3, giving node counts of 4 and 3.
            string txt = Write("grid.txt", "5 2 1 1", "1 0 0", "2 1 0", "3 1 1", "4 0 1", "5 2 0.5", "1 1 2 3 4", "2 2 5 3");
            using (new Dialogs(Dialogs.Fill("rbtnStructureless", "True"), Dialogs.File(txt)))
            {
                imported.ImportGrid();
            }
            Assert.False(imported.GridFeatureSet.IsGridStructure);
            Assert.Equal(new[] { 4, 3 }, imported.G_N_Feature.Values.Select(n => n.Count));
            Assert.Equal(5, imported.NodeFeatureSet.Features.Count);

            // The plug-in's clear: the grid before it is recorded, then cleared.
            var clear = new UndoRedoDataItem_ImportGrid_Clear { Operator = Operator.ImportGrid_Clear };
            UndoRedoManagement.Instance.Add(clear);
            clear.OriginalNodes.AddRange(imported.N_G_Feature.Keys);
            clear.OriginalGrids.AddRange(imported.G_N_Feature.Keys);
            imported.ClearGrid();
            Assert.Empty(imported.GridFeatureSet.Features);

            // Three undos walk back through the clear, the unstructured import and the structured
            // import, one step each.
            Undo();
            Assert.Equal(2, imported.GridFeatureSet.Features.Count);
            Assert.Equal(5, imported.NodeFeatureSet.Features.Count);
            Undo();
            Assert.Equal(new[] { 1, 2 }, imported.G_N_Feature.Keys.Select(g => g.Grid.NO).OrderBy(n => n));
            Assert.Equal(6, imported.NodeFeatureSet.Features.Count);
            Undo();
            Assert.Empty(imported.GridFeatureSet.Features);
            Assert.Empty(imported.NodeFeatureSet.Features);
        }

        [Fact]
        public void AreaGridsMergeStructuredOrUnstructuredAndUndo()
        {
            var merged = MergedRow();
            Assert.True(merged.GridFeatureSet.IsGridStructure);
            Assert.Equal(10, merged.NodeFeatureSet.Features.Count);
            Assert.Equal(new[] { 1, 2, 3, 4 }, merged.G_N_Feature.Keys.Select(g => g.Grid.I).OrderBy(i => i));
            var first = merged.G_N_Feature.Keys.Single(g => g.Grid.I == 1);
            // The corners of the cell with I = 1 come back counter-clockwise from (0,0), as Block
            // laid them out.
            Assert.Equal(new[] { 0.0, 0, 1, 0, 1, 1, 0, 1 }, merged.G_N_Feature[first].SelectMany(n => new[] { n.Node.Point.X, n.Node.Point.Y }));

            using (new Dialogs(Dialogs.Fill("chbxAsStructureless", "True")))
            {
                sketch.MergeGrid();
            }
            Assert.False(merged.GridFeatureSet.IsGridStructure);
            Assert.Equal(4, merged.GridFeatureSet.Features.Count);
            Assert.Equal(10, merged.NodeFeatureSet.Features.Count);
            Assert.All(merged.G_N_Feature.Keys, g => Assert.Equal(-1, g.Grid.I));

            Undo();
            Assert.Equal(new[] { 1, 2, 3, 4 }, merged.G_N_Feature.Keys.Select(g => g.Grid.I).OrderBy(i => i));
            Undo();
            Assert.Empty(merged.GridFeatureSet.Features);
            Assert.Empty(merged.NodeFeatureSet.Features);
        }

        [Fact]
        public void MergedGridExportsInEachFormat()
        {
            var merged = MergedRow();

            string corners = Path.Combine(folder, "corners.inp");
            // The structured export is imported again, and its cells must match the merged ones
            // coordinate for coordinate when both are ordered by I.
            merged.ExportGrid_Structure(corners);
            using (new Dialogs(null, Dialogs.File(corners)))
            {
                sketch.ImportedGridLayer.ImportGrid();
            }
            var imported = sketch.ImportedGridLayer.G_N_Feature.Keys.OrderBy(g => g.Grid.I).ToList();
            Assert.Equal(new[] { 1, 2, 3, 4 }, imported.Select(g => g.Grid.I));
            Assert.Equal(XY(merged.G_N_Feature.Keys.OrderBy(g => g.Grid.I)), XY(imported));

            string text = Path.Combine(folder, "grid.txt");
            using (var dialogs = new Dialogs())
            {
                // The sketch-level export reports exactly one message.
                sketch.ExportGrid(text, true, true, false, false, false);
                Assert.Equal("导出成功！", dialogs.Seen.Single());
            }
            using (new Dialogs(Dialogs.Fill("rbtnStructureless", "True"), Dialogs.File(text)))
            {
                sketch.ImportedGridLayer.ImportGrid();
            }
            Assert.Equal(10, sketch.ImportedGridLayer.NodeFeatureSet.Features.Count);
            Assert.Equal(XY(merged.G_N_Feature.Keys.OrderBy(g => g.Grid.NO)), XY(sketch.ImportedGridLayer.G_N_Feature.Keys.OrderBy(g => g.Grid.NO)));
            merged.ExportGrid(text, false, true, true, true, true);
            // The first two lines written by this call of ExportGrid are compared exactly.
            Assert.Equal(new[] { "0 4 4 0", "1 1 2 3 4 1 1 0" }, File.ReadLines(text).Take(2));

            merged.ExportGrid_Structure_IWIND(0, folder);
            var gridext = File.ReadAllLines(Path.Combine(folder, "gridext.inp"));
            // gridext.inp holds one line per node, giving I, J, x and y; for example k = 6 gives
            // "2 2 1 1".
            Assert.Equal(Enumerable.Range(0, 10).Select(k => (k % 5 + 1) + " " + (k / 5 + 1) + " " + (k % 5) + " " + (k / 5)), gridext);
            Assert.Equal(new[] { "   3 00000000", "   2 09999990", "   1 09555590", "   0 09999990", "  -1 00000000" }, File.ReadAllLines(Path.Combine(folder, "cell.inp")));
            Assert.Equal("1 1 0", File.ReadLines(Path.Combine(folder, "depdat.inp")).First());

            merged.ExportGrid_Mike(folder);
            var mesh = File.ReadAllLines(Path.Combine(folder, "rectangle.mesh"));
            Assert.Equal("100079 1000 10 NON-UTM", mesh[0]);
            Assert.Equal("1 0 0 0 1", mesh[1]);
            Assert.Equal("4 4 25", mesh[11]);
            Assert.Equal("1 1 2 3 4", mesh[12]);
            Assert.Equal(new[] { "100079 1000 0 NON-UTM", "0 3 21" }, File.ReadAllLines(Path.Combine(folder, "triangle.mesh")));
        }

        [Fact]
        public void ElevationIsCalculatedFromTheLoadedPointsAndColoursTheCells()
        {
            // The model programs run from the ModelProgram folder in the output directory.
            // Deleting Z.txt there removes any elevation result left by an earlier run.
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            File.Delete(Path.Combine(program, "Z.txt"));
            using (var dialogs = new Dialogs())
            {
                sketch.MergedGridLayer.CalculateElevation();
                sketch.MergedGridLayer.SetGridElevation();
                // Before any merge, both calls only show a message, in this order.
                Assert.Equal(new[] { "没有合并的网格，请先合并网格！", "网格尚未计算高程，请先计算高程！" }, dialogs.Seen);
            }
            var grid = MergedRow();
            using (var dialogs = new Dialogs())
            {
                grid.CalculateElevation();
                Assert.Equal("没有得到高程计算结果，请先加载高程！", dialogs.Seen.Single());
            }

            // Ten points on the merged nodes with z = x + 10y; for example (3,1) has z = 13.
            string points = Write("z.txt", Enumerable.Range(0, 10).Select(k => (k % 5) + " " + (k / 5) + " " + (k % 5 + 10 * (k / 5))).ToArray());
            using (new Dialogs(Dialogs.File(points)))
            {
                sketch.LoadElevation();
            }
            Assert.Equal(10, sketch.ElevationFeatureSet.Features.Count);
            grid.CalculateElevation();
            Assert.True(grid.GridFeatureSet.IsElevationCalculated);
            Assert.All(grid.N_G_Feature.Keys, n => Assert.Equal(n.Node.Point.X + 10 * n.Node.Point.Y, (double)n.DataRow["Elevation"], 6));
            // Each cell's value is the mean of its corners. For I = 1 the corners are 0, 1, 11 and
            // 10, and 22 / 4 = 5.5; each cell to the right adds 1.
            Assert.Equal(new[] { 5.5, 6.5, 7.5, 8.5 }, grid.G_N_Feature.Keys.OrderBy(g => g.Grid.I).Select(g => Math.Round((double)g.DataRow["Elevation"], 6)));

            using (new Dialogs(Dialogs.Fill("tbxMin", "6", "tbxMax", "8")))
            {
                grid.SetGridElevation();
            }
            Assert.True(grid.GridFeatureSet.HasElevationMinValue && grid.GridFeatureSet.HasElevationMaxValue);
            Assert.Equal(new[] { 6.0, 8 }, new[] { grid.GridFeatureSet.ElevationMinValue, grid.GridFeatureSet.ElevationMaxValue });
            var colour = new ElevationColor { MinValue = 6, MaxValue = 8 };
            var fills = grid.G_N_Feature.Keys.OrderBy(g => g.Grid.I).Select(g => ((PolygonCategory)grid.GridLayer.GetCategory(g)).Symbolizer.Patterns[0].FillColor).ToList();
            // With the range 6 to 8, the values 5.5 and 8.5 are expected to take the colours of 6
            // and 8, while 6.5 and 7.5 keep their own.
            Assert.Equal(new[] { 6, 6.5, 7.5, 8 }.Select(colour.GetColor), fills);

            // A new merge puts a grid without elevation on the layer.
            using (var dialogs = new Dialogs())
            {
                // Merging again replaces the grid, so it has no elevation and SetGridElevation
                // shows the not-calculated message again.
                sketch.MergeGrid();
                grid.SetGridElevation();
                Assert.Equal("网格尚未计算高程，请先计算高程！", dialogs.Seen.Last());
            }
            Assert.False(grid.GridFeatureSet.IsElevationCalculated);
        }

        [Fact]
        public void MergedCellsDrawnMovedRemovedAndUndone()
        {
            var merged = MergedRow();
            // A triangle at the row's right end reuses the nodes (4,0) and (4,1) and adds only
            // (5,0), which makes 11 nodes.
            var cell = new SketchMergedGridFeature(new[] { new Coordinate(4, 0), new Coordinate(5, 0), new Coordinate(4, 1), new Coordinate(4, 0) });
            merged.GridFeatureSet.Features.Add(cell);
            sketch.DealFeatureAdded(cell);
            Assert.Equal(11, merged.NodeFeatureSet.Features.Count);
            Assert.Equal(5, cell.Grid.NO);
            var corner = merged.G_N_Feature[cell][0];
            Assert.Equal(2, merged.N_G_Feature[corner].Count);
            // The node and the cell share one Coordinate object, so changing the node's point
            // moves the cell's outline too.
            Assert.Same(corner.Node.Point, cell.Geometry.Coordinates[0]);

            Coordinate[] before = { new Coordinate(4, 0) };
            corner.Node.Point.X = 4.5;
            // The coordinates passed in are those before the move, so undo can put the node back
            // at x = 4.
            sketch.DealVertexMoved(corner, before);
            Assert.Equal(4.5, merged.N_G_Feature[corner].Single(g => g != cell).Geometry.Coordinates.Max(c => c.X));
            Undo();
            Assert.Equal(4, cell.Geometry.Coordinates[0].X);

            var last = merged.G_N_Feature.Keys.Single(g => g.Grid.I == 1);
            int id = last.ID;
            merged.GridLayer.Select(last);
            // The cell with I = 1 alone uses (0,0) and (0,1), so removing it leaves 9 nodes.
            merged.GridLayer.RemoveSelectedFeatures();
            Assert.Equal(9, merged.NodeFeatureSet.Features.Count);
            Assert.IsType<UndoRedoDataItem_RemoveMergedGrid>(UndoRedoManagement.Instance.UndoList.Peek());

            Undo();
            var back = merged.G_N_Feature.Keys.Single(g => g.ID == id);
            Assert.Equal(new[] { 1, 1 }, new[] { back.Grid.I, back.Grid.J });
            Assert.Equal(11, merged.NodeFeatureSet.Features.Count);
            Assert.Equal(2, merged.N_G_Feature[merged.G_N_Feature[back][1]].Count);
            Redo();
            Assert.Equal(4, merged.GridFeatureSet.Features.Count);
            // The first undo reverses the removal, and the second reverses the triangle's
            // addition, leaving the original 4 cells and 10 nodes.
            Undo();
            Undo();
            Assert.Equal(4, merged.GridFeatureSet.Features.Count);
            Assert.Equal(10, merged.NodeFeatureSet.Features.Count);
        }
    }

    /// <summary>
    /// Answers the modal dialogs opened while it lives, in order, as a user would: an answer fills
    /// the dialog's controls (null leaves them), then its accept button is clicked. The text of
    /// each dialog answered (a message box's message) is kept in Seen.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        /// <summary>
        /// One answer per dialog, used in the order the dialogs appear. Dialogs beyond the queue
        /// are accepted with their controls left as they are.
        /// </summary>
        private readonly Queue<Action<Form>> answers;
        /// <summary>
        /// Remembers forms already handled so the same dialog is not answered again while its click
        /// is still pending.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread and still fire while a modal
        /// dialog runs its own message loop.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 20 };

        public List<string> Seen { get; } = new List<string>();

        public Dialogs(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            timer.Tick += delegate
            {
                // Takes the last open form that is modal, visible and not yet handled, so a dialog
                // opened from another dialog is answered first.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
                if (form == null)
                {
                    return;
                }
                answered.Add(form);
                // Forms with a non-public msgbox_text field report that field's value; any other
                // form reports its Text.
                FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Seen.Add(message != null ? (string)message.GetValue(form) : form.Text);
                if (this.answers.Count > 0)
                {
                    this.answers.Dequeue()?.Invoke(form);
                }
                // Clicked after the tick, so a message the click opens is answered too; an answer
                // that confirms by itself clears AcceptButton.
                form.BeginInvoke(new Action(() => (form.AcceptButton as Button)?.PerformClick()));
            };
            timer.Start();
        }

        private static IEnumerable<Control> All(Control control)
        {
            // Lists every descendant control depth-first, so names and combo boxes are found
            // inside nested panels too.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// Sets controls by name: check boxes and radio buttons take "True" or "False", others the
        /// text.
        /// </summary>
        public static Action<Form> Fill(params string[] nameValues)
        {
            return form =>
            {
                // Takes the arguments as name and value pairs.
                for (int i = 0; i < nameValues.Length; i += 2)
                {
                    // First throws when no control has the name, which fails the test at once.
                    Control control = All(form).First(c => c.Name == nameValues[i]);
                    if (control is CheckBox)
                        ((CheckBox)control).Checked = bool.Parse(nameValues[i + 1]);
                    else if (control is RadioButton)
                        ((RadioButton)control).Checked = bool.Parse(nameValues[i + 1]);
                    else
                        control.Text = nameValues[i + 1];
                }
            };
        }

        /// <summary>
        /// Types the path into a file dialog's file name box.
        /// </summary>
        public static Action<Form> File(string path)
        {
            // Writes the path into the first combo box whose style is DropDown, which is the
            // editable file name box in the dialog.
            return form => All(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        }

        public void Dispose()
        {
            // Disposing the timer stops its ticks, so dialogs opened later are no longer answered.
            timer.Dispose();
        }
    }
}
