using DotSpatial.Controls;
using DotSpatial.Controls.Header;
using DotSpatial.Data;
using GridPartition;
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
    /// The sketch saved with the project and opened again, through the host's path: an AppManager
    /// with the plug-in activated, SaveProject, then a fresh AppManager, map and ID counters, and
    /// OpenProject.
    /// </summary>
    [Collection("ModelProgram")]
    public class ProjectTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N"));
        private ToolStrip header;

        public ProjectTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The host's start: the map, the header and the plug-in activated, as LoadExtensions does.
        /// </summary>
        private AppManager Start()
        {
            header = new ToolStrip();
            var app = new AppManager { Map = new Map(), HeaderControl = new ToolStripHeaderControl(header) };
            var plugin = new GridPartitionPlugin { App = app };
            app.Extensions.Add(plugin);
            plugin.Activate();
            return app;
        }

        /// <summary>
        /// A drawn line interpolated by count, as the edit tool hands it to the sketch.
        /// </summary>
        private static SketchLineFeature Line(SketchMapGroup sketch, params double[] xy)
        {
            var line = SketchLibraryTests.DrawLine(sketch, xy);
            var di = new UndoRedoDataItem_LineInterpolated { Item = line, Operator = Operator.Interpolate };
            line.InterpolateType = InterpolateType.InterpolateCountApplyEveryLine;
            line.InterpolateValue = 4;
            sketch.DealLineInterpolated(line, di);
            UndoRedoManagement.Instance.Add(di);
            return line;
        }

        /// <summary>
        /// Each layer of the tree with its data set's type, then each feature's type, normalized
        /// geometry (a shapefile keeps shells clockwise) and attribute row.
        /// </summary>
        private static IEnumerable<string> Dump(IEnumerable<IMapLayer> layers)
        {
            return layers.SelectMany(layer => new[] { layer.LegendText + " " + (layer as IFeatureLayer)?.DataSet.GetType().Name }.Concat(
                layer is MapGroup group ? Dump(group.Layers) : ((IFeatureLayer)layer).DataSet.Features.Select(f => f.GetType().Name + " " +
                    string.Join(" ", f.Geometry.Normalized().Coordinates.Select(c => c.X + "," + c.Y + "," + c.Z)) + " | " + string.Join(";", f.DataRow.ItemArray)))).ToList();
        }

        [Fact]
        public void SketchSavedWithTheProjectComesBackInAFreshStart()
        {
            var app = Start();
            header.Items["GridPartition_Sketch"].PerformClick();
            var sketch = app.Map.Layers.OfType<SketchMapGroup>().Single();
            var lines = new[] { Line(sketch, 0, 0, 4, 0), Line(sketch, 4, 0, 4, 2), Line(sketch, 4, 2, 0, 2), Line(sketch, 0, 2, 0, 0) };
            // The block as the extraction tool makes it, with its boundary set as BoundaryForm does.
            var area = new SketchAreaFeature(new[] { new Coordinate(0, 0), new Coordinate(4, 0), new Coordinate(4, 2), new Coordinate(0, 2), new Coordinate(0, 0) });
            sketch.AreaFeatureSet.Features.Add(area);
            area.BlockType = BlockType.Rectangle;
            area.DataRow["ID"] = ElementID.Instance.AreaID;
            area.DataRow["Name"] = "四边形1";
            area.DataRow["Lines"] = string.Join(",", lines.Select(l => l.DataRow["ID"]));
            int[] numbers = { 2, 2, 1, 1 };
            for (int i = 0; i < 4; i++)
            {
                area.Lines.Add(lines[i]);
                area.LineTypeNumbers[lines[i]] = numbers[i];
                lines[i].LineType = i % 2 == 0 ? "I" : "J";
            }
            area.DataRow["F4"] = string.Join(",", numbers);
            sketch.GridPartion_Rectangle(area, false);
            using (new Dialogs())
            {
                sketch.MergeGrid();
            }
            string points = Path.Combine(folder, "z.txt");
            File.WriteAllLines(points, Enumerable.Range(0, 15).Select(k => k % 5 + " " + k / 5 + " " + (k % 5 + 10 * (k / 5))));
            using (new Dialogs(Dialogs.File(points), Dialogs.Fill("tbxMin", "6", "tbxMax", "8")))
            {
                sketch.LoadElevation();
                sketch.MergedGridLayer.CalculateElevation();
                sketch.MergedGridLayer.SetGridElevation();
            }
            string inp = Path.Combine(folder, "grid.inp");
            File.WriteAllLines(inp, new[] { "I J corners", "1 1 5 0 6 0 6 1 5 1", "2 1 6 0 7 0 7 1 6 1" });
            using (new Dialogs(null, Dialogs.File(inp)))
            {
                sketch.ImportedGridLayer.ImportGrid();
            }
            string saved = Path.Combine(folder, "saved.txt"), project = Path.Combine(folder, "工程.gpproj");
            sketch.MergedGridLayer.ExportGrid(saved, true, true, true, true, false);
            var before = Dump(app.Map.Layers);
            using (var dialogs = new Dialogs())
            {
                app.SerializationManager.SaveProject(project);
                Assert.Equal("保存成功！", dialogs.Seen.Single());
            }

            typeof(ElementID).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            app = Start();
            app.SerializationManager.OpenProject(project);
            var back = app.Map.Layers.OfType<SketchMapGroup>().Single();
            Assert.Equal(before, Dump(app.Map.Layers));
            Assert.Empty(UndoRedoManagement.Instance.UndoList);
            Assert.Empty(UndoRedoManagement.Instance.RedoList);
            var backArea = (SketchAreaFeature)back.AreaFeatureSet.Features.Single();
            Assert.Equal(back.LineFeatureSet.Features, backArea.Lines);
            Assert.Equal(numbers, backArea.Lines.Select(l => backArea.LineTypeNumbers[l]));
            Assert.True(back.MergedGridLayer.GridFeatureSet.IsElevationCalculated);
            Assert.Equal(6.0, back.MergedGridLayer.GridFeatureSet.ElevationMinValue);

            string exported = Path.Combine(folder, "exported.txt");
            back.MergedGridLayer.ExportGrid(exported, true, true, true, true, false);
            Assert.Equal(File.ReadAllLines(saved), File.ReadAllLines(exported));
            back.GridPartion_Rectangle(backArea, false);
            using (new Dialogs(Dialogs.Fill("chbxImportedGrid", "True")))
            {
                back.MergeGrid();
            }
            Assert.Equal(18, back.MergedGridLayer.G_N_Feature.Count);
            Assert.Equal(17, back.MergedGridLayer.G_N_Feature.Keys.Min(g => g.ID));
            Assert.Equal(17, back.GridLayer.G_N_Feature[backArea].Keys.Min(g => g.ID));
            Assert.Equal(5, Convert.ToInt32(SketchLibraryTests.DrawLine(back, 10, 10, 12, 10).DataRow["ID"]));
        }
    }
}
