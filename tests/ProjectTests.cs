using DotSpatial.Controls;
using DotSpatial.Controls.Header;
using DotSpatial.Data;
using GridPartition;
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
    /// The sketch saved with the project and opened again in a fresh start (a new AppManager, map
    /// and plug-in, and new ID counters), as the host's File menu does it.
    /// </summary>
    public partial class GridPartitionPluginTests
    {
        /// <summary>
        /// Each layer of the tree with its data set's type, then each feature's type, normalized
        /// geometry (a shapefile keeps shells clockwise) and attribute row; the line vertices are
        /// made anew from the lines when a sketch is opened, so their IDs are left out.
        /// </summary>
        private static List<string> Dump(IEnumerable<IMapLayer> layers)
        {
            return layers.SelectMany(layer => new[] { layer.LegendText + " " + (layer as IFeatureLayer)?.DataSet.GetType().Name }.Concat(
                layer is MapGroup group ? Dump(group.Layers) : ((IFeatureLayer)layer).DataSet.Features.Select(f => f.GetType().Name + " " +
                    string.Join(" ", f.Geometry.Normalized().Coordinates.Select(c => c.X + "," + c.Y + "," + c.Z)) + " | " +
                    string.Join(";", f.DataRow.ItemArray.Skip(f.ParentFeatureSet is SketchOriginalPointShapefile ? 1 : 0))))).ToList();
        }

        [Fact]
        public void SketchSavedWithTheProjectComesBackInAFreshStart()
        {
            Click("Sketch");
            Square(100, 100, 400, 400, 3);
            Block("设置为四边形区块", 90, 90, 410, 410);
            SelectBox(sketch.AreaLayer, 250, 250, 250, 250);
            Click("Boundary");
            using (new Dialogs(Cells(0, 1, 1, 2)))
            {
                Menu<BoundaryFunction>("边界设置", 250, 250);
            }
            Partition(false, 0);
            string points = Path.Combine(folder, "z.txt"), inp = Path.Combine(folder, "grid.inp");
            File.WriteAllLines(points, new[] { "0 0 1", "500 0 1", "0 500 6", "500 500 6" });
            File.WriteAllLines(inp, new[] { "I J corners", "1 1 500 100 600 100 600 200 500 200", "2 1 600 100 700 100 700 200 600 200" });
            using (new Dialogs(null, Dialogs.File(points)))
            {
                Click("MergeGrid");
                Click("LoadElevation");
            }
            Select(sketch.MergedGridLayer.GridLayer);
            Click("CalculateElevation");
            using (new Dialogs(Dialogs.Fill("tbxMin", "2", "tbxMax", "5")))
            {
                Click("SetGridElevation");
            }
            Import(inp, true);
            string saved = Path.Combine(folder, "saved.txt"), project = Path.Combine(folder, "工程.gpproj");
            sketch.MergedGridLayer.ExportGrid(saved, true, true, true, true, false);
            var before = Dump(map.Layers);
            var sets = new IFeatureSet[] { sketch.GridLayer.GridFeatureSet, sketch.MergedGridLayer.GridFeatureSet, sketch.LineFeatureSet };
            var next = sets.Select(set => set.Features.Max(f => (int)f.DataRow["ID"]) + 1).ToList();
            using (var dialogs = new Dialogs())
            {
                app.SerializationManager.SaveProject(project);
                Assert.Equal("保存成功！", dialogs.Seen.Single());
            }

            // A fresh start: new ID counters, a new map and the plug-in activated on a new AppManager.
            typeof(ElementID).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using (Map fresh = new Map())
            {
                var start = new AppManager { Map = fresh, HeaderControl = new ToolStripHeaderControl(new ToolStrip()) };
                new GridPartitionPlugin { App = start }.Activate();
                start.SerializationManager.OpenProject(project);
                Assert.Equal(before, Dump(fresh.Layers));
                Assert.Empty(UndoRedoManagement.Instance.UndoList);
                Assert.Empty(UndoRedoManagement.Instance.RedoList);

                var back = (SketchMapGroup)fresh.Layers.Single();
                var block = (SketchAreaFeature)back.AreaFeatureSet.Features.Single();
                Assert.Equal(back.LineFeatureSet.Features, block.Lines);
                Assert.Equal(new[] { 1, 1, 2, 2 }, block.Lines.Select(l => block.LineTypeNumbers[l]));
                Assert.Equal(2.0, back.MergedGridLayer.GridFeatureSet.ElevationMinValue);
                string exported = Path.Combine(folder, "exported.txt");
                back.MergedGridLayer.ExportGrid(exported, true, true, true, true, false);
                Assert.Equal(File.ReadAllLines(saved), File.ReadAllLines(exported));

                // The block partitioned and merged again with the imported grid: new IDs follow the saved ones.
                back.GridPartition_Rectangle(block, false);
                using (new Dialogs(Dialogs.Fill("chbxImportedGrid", "True")))
                {
                    back.MergeGrid();
                }
                var line = new SketchLineFeature(new LineString(new[] { new Coordinate(0, 0), new Coordinate(50, 0) }));
                back.LineFeatureSet.Features.Add(line);
                back.DealFeatureAdded(line);
                Assert.Equal(11, back.MergedGridLayer.G_N_Feature.Count);
                Assert.Equal(next, new[] { back.GridLayer.G_N_Feature[block].Keys.Min(g => g.ID), back.MergedGridLayer.G_N_Feature.Keys.Min(g => g.ID), (int)line.DataRow["ID"] });
            }
        }
    }
}
