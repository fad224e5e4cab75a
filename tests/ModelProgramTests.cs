/*
 * Runs each external model program from the ModelProgram folder next to the test binaries through
 * its ModelManagement wrapper: a test sets inputs on the model object, calls Run, and reads nodes
 * and cells back with GetResult, or ReadResult for elevation. The same model object is often run
 * again after changing its settings, so each later run must replace the earlier result. The
 * helpers build coordinates from flat x,y lists, print them as "x y" text, and rebuild a cell
 * polygon from its node numbers so areas, holes and orientation can be checked.
 */
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each model program run through its ModelManagement wrapper on input the test makes; the
    /// programs share the ModelProgram folder, so the tests run one at a time.
    /// </summary>
    [Collection("ModelProgram")]
    public class ModelProgramTests
    {
        /// <summary>
        /// Based on the application's base directory, so the program paths do not depend on the
        /// current working directory.
        /// </summary>
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");

        private static string Exe(string name) => Path.Combine(Folder, name + ".exe");

        /// <summary>
        /// Pairs are read as x,y, and an odd trailing value is dropped by the integer division;
        /// Points(0, 0, 2, 0) gives (0,0) and (2,0).
        /// </summary>
        private static List<Coordinate> Points(params double[] xy) =>
            Enumerable.Range(0, xy.Length / 2).Select(i => new Coordinate(xy[2 * i], xy[2 * i + 1])).ToList();

        /// <summary>
        /// Numbers are formatted with the current culture, so "0.5" depends on a dot-decimal
        /// culture being current.
        /// </summary>
        private static string[] Text(IEnumerable<Coordinate> points) => points.Select(p => p.X + " " + p.Y).ToArray();

        private static Polygon Cell(List<GridNode> nodes, Grid grid)
        {
            // The first node number is appended to close the ring, which CreatePolygon needs;
            // Single throws if a number is missing from nodes or appears twice.
            var ring = grid.NodeNOs.Concat(new[] { grid.NodeNOs[0] }).Select(no => nodes.Single(n => n.NO == no).Point);
            return new GeometryFactory().CreatePolygon(ring.ToArray());
        }

        [Fact]
        public void InterpolationByCountAndByDistance()
        {
            var model = new InterpolationModel(Exe("interpolate"), "A3.txt", "A3-out.txt")
            {
                CalType = InterpolateType.InterpolateCountApplyEveryLine,
                ResultLineCounts = 4,
                SourcePoints = Points(0, 0, 2, 0, 2, 2),
            };
            model.Run();
            // Count 4 over the path of length 4 gives points one unit apart; the increased-density
            // result adds each midpoint, making nine.
            Assert.Equal(new[] { "0 0", "1 0", "2 0", "2 1", "2 2" }, Text(model.GetResult()));
            Assert.Equal(new[] { "0 0", "0.5 0", "1 0", "1.5 0", "2 0", "2 0.5", "2 1", "2 1.5", "2 2" }, Text(model.GetResult_IncreaseDensity()));

            model.CalType = InterpolateType.InterpolateDistance;
            model.ResultLineCounts = 1.5;
            model.Run();
            // Distance 1.5 places points at lengths 0, 1.5 and 3, the last being (2,1) after 2
            // along the bottom and 1 up, and then adds the end point (2,2).
            Assert.Equal(new[] { "0 0", "1.5 0", "2 1", "2 2" }, Text(model.GetResult()));

            // A zero value gives an empty result.
            model.ResultLineCounts = 0;
            model.Run();
            Assert.Empty(model.GetResult());
        }

        [Fact]
        public void RectangleGridFromSidesInAnyDirectionAndItsOptimization()
        {
            // 3 x 4 nodes on the rectangle (0,0)-(2,3); the top and one side run backwards and the
            // side called left is the right one.
            var model = new RectangleModel(Exe("rect"), "AB1.txt", "G100.TXT")
            {
                BottomPoints = Points(0, 0, 1, 0, 2, 0),
                TopPoints = Points(2, 3, 1, 3, 0, 3),
                LeftPoints = Points(2, 0, 2, 1, 2, 2, 2, 3),
                RightPoints = Points(0, 3, 0, 2, 0, 1, 0, 0),
            };
            model.Run();
            model.GetResult(out List<GridNode> nodes, out List<Grid> grids);
            Assert.Equal(12, nodes.Count);
            Assert.Equal(12, nodes.Select(n => n.Point).Distinct().Count());
            Assert.All(nodes, n => Assert.True(n.Point.X % 1 == 0 && n.Point.Y % 1 == 0));
            Assert.Equal(6, grids.Count);
            // Twelve distinct whole-number nodes and six cells of area 1 (to 9 decimals) show the
            // sides were matched despite their directions.
            Assert.All(grids, g => Assert.Equal(1, Cell(nodes, g).Area, 9));

            // Uneven sides: optimization moves the two inner nodes only.
            model.BottomPoints = Points(0, 0, 0.2, 0, 2, 0);
            model.TopPoints = Points(0, 3, 1.8, 3, 2, 3);
            model.Run();
            model.GetResult(out nodes, out _);
            model.Optimization = true;
            model.Run();
            model.GetResult(out List<GridNode> smoothNodes, out grids);
            Assert.Equal(6, grids.Count);
            var moved = nodes.Where(n => !smoothNodes.Single(s => s.NO == n.NO).Point.Equals2D(n.Point)).Select(n => n.Point).ToList();
            // Exactly two nodes move, and both lie strictly inside the rectangle; the boundary
            // nodes stay put.
            Assert.Equal(2, moved.Count);
            Assert.All(moved, p => Assert.True(p.X > 0 && p.X < 2 && p.Y > 0 && p.Y < 3));

            // Run again without optimization, under a culture with a decimal comma: the program's
            // own output is read, with its dot decimals.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                model.Optimization = false;
                model.Run();
                model.GetResult(out List<GridNode> again, out _);
                // The rerun without optimisation must give the same points as the first uneven
                // run.
                Assert.Equal(nodes.Select(n => n.Point), again.Select(n => n.Point));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StructurelessQuadrilateralsFillTheRegionAroundTheHole()
        {
            // A 4 × 4 square with four points per side; the hole is the square 1..3, so the meshed
            // area is 16 - 4 = 12.
            var outer = Points(0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 4, 1, 4, 2, 4, 3, 4, 4, 3, 4, 2, 4, 1, 4, 0, 4, 0, 3, 0, 2, 0, 1);
            var model = new RectangleModel_Structureless_WithHole(Exe("alltritofeb"), "APTA2.DAT", "febgrid.txt")
            {
                Points = new List<List<Coordinate>> { outer, Points(1, 1, 3, 1, 3, 3, 1, 3) },
            };
            model.Run();
            model.GetResult(out List<GridNode> nodes, out List<Grid> grids);
            Assert.All(grids, g => Assert.Equal(4, g.NodeNOs.Count));
            Assert.Equal(12, grids.Sum(g => Cell(nodes, g).Area), 9);
            // No cell centroid lies within 1 of (2,2), the centre of the hole.
            Assert.DoesNotContain(grids, g => Cell(nodes, g).Centroid.Coordinate.Distance(new Coordinate(2, 2)) < 1);
            Assert.All(outer, p => Assert.Contains(nodes, n => n.Point.Equals2D(p)));

            // One L-shaped boundary, optimized: still quadrilaterals over the whole area.
            var single = new RectangleModel_Structureless(Exe("alltritofeb"), "APTA2.DAT", "febgrid.txt")
            {
                Points = Points(0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2),
                Optimization = true,
            };
            single.Run();
            single.GetResult(out nodes, out grids);
            Assert.All(grids, g => Assert.Equal(4, g.NodeNOs.Count));
            // The L-shape is three unit squares, so the cells must sum to area 3.
            Assert.Equal(3, grids.Sum(g => Cell(nodes, g).Area), 9);
        }

        [Fact]
        public void TrianglesCoverTheRegionAndABadHoleGivesAnErrorFile()
        {
            var model = new TriangleModel(Exe("tri"), "APTA2.DAT", "tri.txt") { Points = Points(0, 0, 2, 0, 2, 1, 1, 1, 1, 2, 0, 2, 0, 1) };
            model.Run();
            model.GetResult(out List<GridNode> nodes, out List<Grid> grids);
            // Seven nodes means the triangles use only the seven boundary points.
            Assert.Equal(7, nodes.Count);
            Assert.All(grids, g => Assert.Equal(3, g.NodeNOs.Count));
            Assert.Equal(3, grids.Sum(g => Cell(nodes, g).Area), 9);

            var withHole = new TriangleModel_WithHole(Exe("tri"), "APTA2.DAT", "tri.txt")
            {
                Points = new List<List<Coordinate>> { Points(0, 0, 2, 0, 2, 2, 0, 2), Points(5, 5, 6, 5, 6, 6) },
                Optimization = true,
            };
            withHole.Run();
            string error = Path.Combine(Folder, "error.txt");
            Assert.Equal(new[] { "内边界不在外边界之内，无法生成网格！" }, File.ReadAllLines(error, Encoding.GetEncoding("gb2312")));
            withHole.GetResult(out nodes, out grids);
            Assert.Empty(grids);
        }

        [Fact]
        public void MergesJoinBlocksAtSharedCorners()
        {
            // Two blocks one above the other; the upper one's cells run clockwise from another
            // corner and its shared corners lie 5e-7 off.
            var blocks = new List<List<Coordinate>>
            {
                Points(0, 0, 1, 0, 1, 1, 0, 1), Points(1, 0, 2, 0, 2, 1, 1, 1),
                Points(1, 2, 1, 1.0000005, 0, 1, 0, 2), Points(2, 2, 2, 1, 1, 1.0000005, 1, 2),
            };
            var model = new MergeGridModel(Exe("merge_q"), "mergegrid.txt", "allgrid.txt", blocks);
            model.Run();
            model.GetResult(out List<GridNode> nodes, out List<Grid> grids);
            // A 3 × 3 node lattice: corners 5e-7 apart count as one node.
            Assert.Equal(9, nodes.Count);
            Assert.Equal(new[] { "1 1", "2 1", "1 2", "2 2" }, grids.Select(g => g.I + " " + g.J));
            Assert.All(grids, g => Assert.Equal(new[] { g.I - 1.0, g.J - 1 }, new[] { nodes[g.NodeNOs[0] - 1].Point.X, nodes[g.NodeNOs[0] - 1].Point.Y }));
            Assert.All(grids, g => Assert.True(Cell(nodes, g).Shell.IsCCW));

            var structureless = new MergeGridModel_Structureless(Exe("merge"), "mergegrid.txt", "mergeout.dat",
                new List<List<Coordinate>> { Points(0, 0, 1, 0, 1, 1, 0, 1) }, new List<List<Coordinate>> { Points(1, 1.0000005, 1, 0, 2, 0.5) });
            structureless.Run();
            structureless.GetResult(out nodes, out grids);
            Assert.Equal(5, nodes.Count);
            Assert.Equal(new[] { 4, 3 }, grids.Select(g => g.NodeNOs.Count));
        }

        [Fact]
        public void ElevationByInverseDistanceFromZFile()
        {
            string zFile = Path.Combine(Folder, "Z.txt");
            // Three known heights; (0,0) matches a sample exactly, so it gets 10.
            File.WriteAllLines(zFile, new[] { "0 0 10", "2 0 20", "0 2 30" });
            var points = new List<Coordinate> { new CoordinateZ(0, 0, 0), new CoordinateZ(1, 1, 0), new CoordinateZ(2, 2, 0) };
            var model = new ElevationModel(Exe("elevation"), "AllPoint.txt", "AllPoint-out.txt", points);
            model.Run();
            Assert.True(model.ReadResult(out _));
            // The values fit inverse-square-distance weighting: (1,1) is √2 from all three
            // samples, giving the mean 20; (2,2) has weights 1/8, 1/4 and 1/4, giving (10/8 + 20/4
            // + 30/4) / 0.625 = 22.
            Assert.Equal(new[] { 10.0, 20, 22 }, points.Select(p => Math.Round(p.Z, 9)));

            // Without the Z file the run gives no result and ReadResult returns false.
            File.Delete(zFile);
            model.Run();
            Assert.False(model.ReadResult(out _));
        }
    }
}
