/*
 * Checks how each model wrapper parses its program's output file without running the program. Each
 * test instance gets its own temp folder holding an empty program file, and Output writes the
 * output file a wrapper reads into that folder. Each test then calls the wrapper's reader and
 * asserts which blocks, nodes, cells or elevations it keeps. Dispose deletes the folder and
 * everything in it.
 */
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What each model wrapper makes of an output file: the test writes the file beside a
    /// placeholder program, so only the readers run.
    /// </summary>
    public class ModelResultTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so output files written by different tests never meet.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "model-results-" + Guid.NewGuid().ToString("N"));
        private readonly string exe;

        public ModelResultTests()
        {
            Directory.CreateDirectory(folder);
            // An empty file at the program path given to every wrapper; no test starts it.
            exe = Path.Combine(folder, "program.exe");
            File.WriteAllText(exe, "");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void Output(string name, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(folder, name), lines);
        }

        [Fact]
        public void InterpolationReadsEachBlockAndDropsABlockWhoseCountDiffers()
        {
            var model = new InterpolationModel(exe, "A3.txt", "A3-out.txt");
            // Two blocks, each a count and then that many points: the 3-point block is what
            // GetResult returns, the 5-point block what GetResult_IncreaseDensity returns.
            Output("A3-out.txt", "3", "0 0", "1 0", "2 0", "5", "0 0", "0.5 0", "1 0", "1.5 0", "2 0");
            Assert.Equal(new[] { 0.0, 1, 2 }, model.GetResult().Select(p => p.X));
            Assert.Equal(new[] { 0.0, 0.5, 1, 1.5, 2 }, model.GetResult_IncreaseDensity().Select(p => p.X));

            // The first block declares 3 points but one line does not parse, so the reader drops
            // that block. The second block still holds its 2 points.
            Output("A3-out.txt", "3", "0 0", "bad line", "2 0", "2", "0 0", "2 0");
            Assert.Empty(model.GetResult());
            Assert.Equal(2, model.GetResult_IncreaseDensity().Count);

            // With no output file, the reader yields an empty list instead of throwing.
            File.Delete(Path.Combine(folder, "A3-out.txt"));
            Assert.Empty(model.GetResult());
        }

        [Fact]
        public void RectangleResultDropsDegenerateCellsCellsWithMissingNodesAndOrphanNodes()
        {
            var model = new RectangleModel(exe, "AB1.txt", "G100.TXT");
            // Node lines are number, x, y; cell lines are a number and then node numbers. Nodes 5
            // and 6 belong to no kept cell, so only nodes 1 to 4 remain.
            Output("G100.TXT",
                "1 0 0", "2 1 0", "3 1 1", "4 0 1", "5 9 9", "6 8 8",
                "1 1 2 3 4",      // a quadrilateral
                "2 1 2 2 3 1",    // repeated and closing node: the triangle 1 2 3
                "3 1 2 2 1",      // fewer than three nodes
                "4 1 2 7 4",      // node 7 is missing
                "5 5 x 6 1");     // a bad node number
            List<GridNode> nodes;
            List<Grid> grids;
            model.GetResult(out nodes, out grids);

            Assert.Equal(new[] { 1, 2 }, grids.Select(g => g.NO));
            // Cell 2's repeated and closing nodes collapse to 1 2 3, so it is kept as a triangle.
            Assert.Equal(new[] { 1, 2, 3 }, grids[1].NodeNOs);
            Assert.Equal(new[] { 1, 2, 3, 4 }, nodes.Select(n => n.NO));
            Assert.Equal(new Coordinate(1, 1), nodes[2].Point);
        }

        [Fact]
        public void StructurelessResultKeepsTrianglesAndQuadsWithKnownNodes()
        {
            var model = new RectangleModel_Structureless_WithHole(exe, "APTA2.DAT", "febgrid.txt");
            // Cell 3 uses the unknown node 9 and cell 4 has only two distinct nodes, so only cells
            // 1 and 2 are kept.
            Output("febgrid.txt", "1 0 0", "2 1 0", "3 1 1", "4 0 1", "1 1 2 3", "2 1 3 4", "3 1 4 9", "4 2 2 3");
            List<GridNode> nodes;
            List<Grid> grids;
            model.GetResult(out nodes, out grids);

            Assert.Equal(new[] { 1, 2 }, grids.Select(g => g.NO));
            Assert.Equal(4, nodes.Count);
        }

        [Fact]
        public void MergeResultSharesCornersAndNeedsTheDeclaredCellCount()
        {
            var model = new MergeGridModel(exe, "mergegrid.txt", "allgrid.txt", new List<List<Coordinate>>());
            // A cell count, then lines of I, J and four corner x y pairs. In cell 2, corners (1,0)
            // and (1,1) reuse nodes 2 and 3, while (2,0) and (2,1) become new nodes 5 and 6. The
            // short trailing line adds nothing.
            Output("allgrid.txt", "2", "1 1 0 0 1 0 1 1 0 1", "2 1 1 0 2 0 2 1 1 1", "short 1 2");
            List<GridNode> nodes;
            List<Grid> grids;
            model.GetResult(out nodes, out grids);

            Assert.Equal(6, nodes.Count);
            Assert.Equal(new[] { 2, 5, 6, 3 }, grids[1].NodeNOs);
            Assert.Equal(2, grids[1].I);

            // Three cells are declared but only two are given, so the whole result comes back
            // empty.
            Output("allgrid.txt", "3", "1 1 0 0 1 0 1 1 0 1", "2 1 1 0 2 0 2 1 1 1");
            model.GetResult(out nodes, out grids);
            Assert.Empty(grids);
            Assert.Empty(nodes);

            // The second and third corners are both (1,0), so the cell keeps three nodes.
            Output("allgrid.txt", "1", "1 1 0 0 1 0 1 0 0 1");
            model.GetResult(out nodes, out grids);
            Assert.Equal(new[] { 1, 2, 3 }, grids.Single().NodeNOs);
        }

        [Fact]
        public void ElevationIsWrittenIntoThePointsInLineOrder()
        {
            var points = new List<Coordinate> { new CoordinateZ(0, 0, 0), new CoordinateZ(1, 0, 0), new CoordinateZ(2, 0, 0) };
            var model = new ElevationModel(exe, "AllPoint.txt", "AllPoint-out.txt", points);
            // No output file exists yet, so ReadResult reports false.
            Assert.False(model.ReadResult(out _));

            // The second line has no z, so the second point keeps its 0. The z values are written
            // into the caller's own list, which ReadResult hands back.
            Output("AllPoint-out.txt", "0 0 5", "1 0", "2 0 7");
            List<Coordinate> result;
            Assert.True(model.ReadResult(out result));
            Assert.Same(points, result);
            Assert.Equal(new[] { 5.0, 0, 7 }, points.Select(p => p.Z));
        }
    }
}
