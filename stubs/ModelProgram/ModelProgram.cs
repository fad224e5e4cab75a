// Stand-in for the external model programs that ModelManagement runs and that are not to be had
// (interpolate.exe, rect.exe, optimize4.exe, alltritofeb.exe, tri.exe, merge_q.exe, merge.exe,
// elevation.exe). The build copies this one program under each of those names; it picks its work
// from its own file name, reads the input ModelManagement writes into the working folder and writes
// the output ModelManagement's readers parse. Triangulation and geometry tests are NetTopologySuite's.

using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ModelProgram
{
    /// <summary>
    /// 模型程序：按本程序的文件名做对应的工作，输入输出文件都在工作目录
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 相距在此之内的点是同一点
        /// </summary>
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Dispatches on the lower-cased file name of the running executable, so one build copied
        /// under each model name behaves as that model. Each handler returns early without writing
        /// output when its input is missing or unusable, and Main still exits with 0 then; only an
        /// unrecognised name gives exit code 1.
        /// </summary>
        public static int Main()
        {
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLowerInvariant();
            switch (name)
            {
                case "interpolate": Interpolate(); break;
                case "rect": Rectangle(); break;
                case "optimize4": Optimize(); break;
                case "alltritofeb": Triangulate("febgrid.txt", true); break;
                case "tri": Triangulate("tri.txt", false); break;
                case "merge_q": MergeStructured(); break;
                case "merge": Merge(); break;
                case "elevation": Elevation(); break;
                default:
                    Console.Error.WriteLine("Unknown model program: " + name);
                    return 1;
            }
            return 0;
        }

        #region 插值 interpolate.exe

        /// <summary>
        /// A3.txt：按段数（CalType 1）或按间距（CalType 2）沿线等弧长取点；A3-out.txt 第一块是取的点，
        /// 第二块在每两点之间加上中点
        /// </summary>
        private static void Interpolate()
        {
            int calType;
            double value;
            List<Coordinate> source;
            using (var reader = new BinaryReader(File.OpenRead("A3.txt")))
            {
                SkipHeader(reader);
                calType = reader.ReadInt32();
                value = reader.ReadDouble();
                source = ReadPoints(reader, reader.ReadInt32());
            }
            // `!(value > 0)` also rejects NaN, and an unknown CalType or a line of fewer than two
            // points leaves no A3-out.txt.
            if (source.Count < 2 || !(value > 0) || (calType != 1 && calType != 2))
                return;

            // arc[i] is the cumulative length from source[0] to source[i], so arc has one entry
            // per input point and its last entry is the whole line length.
            var arc = new List<double> { 0 };
            for (int i = 1; i < source.Count; i++)
                arc.Add(arc[i - 1] + source[i - 1].Distance(source[i]));
            double length = arc[arc.Count - 1];

            var stations = new List<double>();
            // Stations are arc-length positions. For a length of 10, CalType 1 with value 4 gives
            // 0, 2.5, 5, 7.5, 10. CalType 2 with value 3 gives 0, 3, 6, 9, then the end at 10.
            if (calType == 1)
            {
                int count = (int)Math.Round(value);
                if (count < 1)
                    return;
                for (int k = 0; k <= count; k++)
                    stations.Add(length * k / count);
            }
            else
            {
                // The `k == 0` test guarantees the start station even when the spacing exceeds the
                // length. Stopping at length minus Tolerance keeps a station that lands on the end
                // from being written twice, since the end is added unconditionally.
                for (int k = 0; k == 0 || k * value < length - Tolerance; k++)
                    stations.Add(k * value);
                stations.Add(length);
            }

            var points = new List<Coordinate>();
            int segment = 0;
            foreach (double s in stations)
            {
                // Stations ascend, so the segment index only moves forward. The cap at Count - 2
                // keeps segment + 1 a valid index even for a station at or slightly past the end.
                while (segment < source.Count - 2 && arc[segment + 1] < s)
                    segment++;
                double span = arc[segment + 1] - arc[segment];
                // A zero-length segment from repeated input points gives span 0, so t is forced to
                // 0 instead of dividing by zero. The clamp keeps rounding from extrapolating past
                // the segment.
                double t = span > 0 ? Math.Min(1, Math.Max(0, (s - arc[segment]) / span)) : 0;
                Coordinate a = source[segment], b = source[segment + 1];
                points.Add(new Coordinate(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t));
            }
            // The first and last points are replaced by the exact input ends so rounding in the
            // arc sums cannot shift them.
            points[0] = source[0];
            points[points.Count - 1] = source[source.Count - 1];

            var text = new StringBuilder();
            text.AppendLine(points.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var point in points)
                text.AppendLine(XY(point));
            // With n points, the second block has n - 1 midpoints interleaved, so 2n - 1 lines.
            // Three points give p0, m01, p1, m12, p2.
            text.AppendLine((2 * points.Count - 1).ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                    text.AppendLine(XY(new Coordinate((points[i - 1].X + points[i].X) / 2, (points[i - 1].Y + points[i].Y) / 2)));
                text.AppendLine(XY(points[i]));
            }
            File.WriteAllText("A3-out.txt", text.ToString());
        }

        #endregion

        #region 结构网格 rect.exe

        /// <summary>
        /// AB1.txt 的四条边（底、顶各 nTop 点，左、右各 nRight 点）按超限插值生成 nTop x nRight 个结点的
        /// 结构网格，写到 G100.TXT；各边的方向和左右由它们共用的角点定出，不依赖输入的方向
        /// </summary>
        private static void Rectangle()
        {
            List<Coordinate> bottom, top, left, right;
            using (var reader = new BinaryReader(File.OpenRead("AB1.txt")))
            {
                SkipHeader(reader);
                // Bottom and top both hold nTop points, while left and right hold nRight points.
                // The four C values are read only to advance past them.
                int nTop = reader.ReadInt32(), nRight = reader.ReadInt32();
                for (int i = 0; i < 4; i++)
                    reader.ReadDouble(); // C1..C4
                bottom = ReadPoints(reader, nTop);
                top = ReadPoints(reader, nTop);
                left = ReadPoints(reader, nRight);
                right = ReadPoints(reader, nRight);
            }
            // The checks use the list counts after reading, so n and m are the node counts in the
            // u and v directions.
            int n = bottom.Count, m = left.Count;
            if (n < 2 || m < 2)
                return;

            // 左边是靠近底边起点的那条，右边靠近底边终点，顶边从左边的终点出发
            if (EndDistance(right, bottom[0]) < EndDistance(left, bottom[0]))
            {
                var side = left;
                left = right;
                right = side;
            }
            // After orientation, left and right run upward from the bottom's ends and top runs
            // from left's last point. The corner points c00..c11 are therefore shared by the sides
            // that meet there.
            left = Orient(left, bottom[0]);
            right = Orient(right, bottom[n - 1]);
            top = Orient(top, left[m - 1]);

            // Every side has at least two points here, so Parameters never divides by Count - 1 =
            // 0.
            double[] ub = Parameters(bottom), ut = Parameters(top), vl = Parameters(left), vr = Parameters(right);
            Coordinate c00 = bottom[0], c10 = bottom[n - 1], c01 = top[0], c11 = top[n - 1];
            var mesh = new Mesh();
            for (int j = 0; j < m; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    // 结点参数：底、顶边弧长参数按 v 混合，左、右边按 u 混合
                    double u = (ub[i] + vl[j] * (ut[i] - ub[i])) / (1 - (vr[j] - vl[j]) * (ut[i] - ub[i]));
                    double v = vl[j] + u * (vr[j] - vl[j]);
                    // This is the transfinite (Coons) blend: the sum of the bottom/top and
                    // left/right interpolations minus the bilinear corner term. Each coordinate is
                    // evaluated through the selector passed as c.
                    Func<Func<Coordinate, double>, double> blend = c =>
                        (1 - v) * c(bottom[i]) + v * c(top[i]) + (1 - u) * c(left[j]) + u * c(right[j])
                        - ((1 - u) * (1 - v) * c(c00) + u * (1 - v) * c(c10) + (1 - u) * v * c(c01) + u * v * c(c11));
                    // Add, not Node, is used so that every grid point gets its own number even
                    // when points coincide. Node numbers therefore follow row-major order, node =
                    // j*n + i + 1.
                    mesh.Add(new Coordinate(blend(p => p.X), blend(p => p.Y)));
                }
            }
            for (int j = 0; j < m - 1; j++)
            {
                for (int i = 0; i < n - 1; i++)
                {
                    // a is the 1-based number of the cell's lower-left node. With n = 3, the first
                    // cell is 1, 2, 5, 4, which is counter-clockwise in (i, j).
                    int a = j * n + i + 1;
                    mesh.Cells.Add(new[] { a, a + 1, a + n + 1, a + n });
                }
            }
            mesh.Write("G100.TXT");
        }

        private static double EndDistance(List<Coordinate> side, Coordinate point)
        {
            return Math.Min(side[0].Distance(point), side[side.Count - 1].Distance(point));
        }

        /// <summary>
        /// 边从靠近 start 的一端开始
        /// </summary>
        private static List<Coordinate> Orient(List<Coordinate> side, Coordinate start)
        {
            // Distances are compared to the start point, and the list is reversed only when its
            // last point is strictly closer. The input list is returned unchanged otherwise.
            if (side[side.Count - 1].Distance(start) < side[0].Distance(start))
                return Enumerable.Reverse(side).ToList();
            return side;
        }

        /// <summary>
        /// 边上各点归一化的弧长参数（0 到 1）
        /// </summary>
        private static double[] Parameters(List<Coordinate> side)
        {
            var result = new double[side.Count];
            // result[0] stays 0 from array initialisation, and each later entry adds one segment
            // length.
            for (int i = 1; i < side.Count; i++)
                result[i] = result[i - 1] + side[i - 1].Distance(side[i]);
            double length = result[side.Count - 1];
            for (int i = 0; i < side.Count; i++)
                result[i] = length > 0 ? result[i] / length : (double)i / (side.Count - 1);
            return result;
        }

        #endregion

        #region 优化 optimize4.exe

        /// <summary>
        /// febgrid.txt 的网格光顺几遍：内部结点移到相邻结点的平均位置，边界结点（只属一个网格的边上）
        /// 不动，网格不变；写到 febgridnew.txt
        /// </summary>
        private static void Optimize()
        {
            if (!File.Exists("febgrid.txt"))
                return;
            var numbers = new List<int>();
            var points = new Dictionary<int, Coordinate>();
            var cellLines = new List<string>();
            var neighbours = new Dictionary<int, HashSet<int>>();
            var edgeCells = new Dictionary<(int, int), int>();
            foreach (string line in File.ReadAllLines("febgrid.txt"))
            {
                double[] values = Numbers(line);
                if (values == null || values.Length < 3)
                    continue;
                // Lines with exactly three numbers are nodes "no x y". Longer lines are cells "no
                // n1 n2 ...". A repeated node number keeps its first position in the output order
                // but takes the last coordinates read.
                if (values.Length == 3)
                {
                    int no = (int)values[0];
                    if (!points.ContainsKey(no))
                        numbers.Add(no);
                    points[no] = new Coordinate(values[1], values[2]);
                    continue;
                }
                // Cell lines are kept verbatim (trimmed) and written back unchanged, so only node
                // coordinates change.
                cellLines.Add(line.Trim());
                for (int k = 1; k < values.Length; k++)
                {
                    // values[0] is the cell number, so corners run from index 1. The last corner
                    // pairs back with values[1] to close the ring.
                    int a = (int)values[k], b = (int)values[k + 1 < values.Length ? k + 1 : 1];
                    if (a == b)
                        continue;
                    var edge = (Math.Min(a, b), Math.Max(a, b));
                    // Each undirected edge counts the cells that use it. An edge used by exactly
                    // one cell is on the mesh border, and its two ends become boundary nodes.
                    edgeCells[edge] = edgeCells.TryGetValue(edge, out int count) ? count + 1 : 1;
                    foreach (var (from, to) in new[] { (a, b), (b, a) })
                    {
                        if (!neighbours.ContainsKey(from))
                            neighbours[from] = new HashSet<int>();
                        neighbours[from].Add(to);
                    }
                }
            }
            var boundary = new HashSet<int>(edgeCells.Where(pair => pair.Value == 1).SelectMany(pair => new[] { pair.Key.Item1, pair.Key.Item2 }));
            // A node is smoothed only if it has neighbours and every neighbour has coordinates, so
            // the averages below never look up a missing node.
            var inner = numbers.Where(no => !boundary.Contains(no) && neighbours.ContainsKey(no) && neighbours[no].All(points.ContainsKey)).ToList();
            for (int pass = 0; pass < 5; pass++)
            {
                // ToDictionary evaluates all new positions from the previous pass before any are
                // written. Each of the five passes is therefore a simultaneous update rather than
                // depending on the order of nodes.
                var moved = inner.ToDictionary(no => no, no => new Coordinate(neighbours[no].Average(other => points[other].X), neighbours[no].Average(other => points[other].Y)));
                foreach (var pair in moved)
                    points[pair.Key] = pair.Value;
            }
            File.WriteAllLines("febgridnew.txt", numbers.Select(no => no.ToString(CultureInfo.InvariantCulture) + " " + XY(points[no])).Concat(cellLines));
        }

        #endregion

        #region 无结构网格 alltritofeb.exe、tri.exe

        /// <summary>
        /// APTA2.DAT 的边界（第一个是外边界，其余是孔）以全部边界点为结点做约束三角剖分，留下外边界内、
        /// 孔外的三角形；quadrilaterals 时每个三角形经形心和各边中点分成三个四边形。边界不能构成区域时
        /// 只写 error.txt（一行中文，GB2312）
        /// </summary>
        private static void Triangulate(string outputFile, bool quadrilaterals)
        {
            var boundaries = new List<List<Coordinate>>();
            using (var reader = new BinaryReader(File.OpenRead("APTA2.DAT")))
            {
                // APTA2.DAT has a header, the boundary count, a second header, then for each
                // boundary its point count and the points.
                SkipHeader(reader);
                int count = reader.ReadInt32();
                SkipHeader(reader);
                for (int i = 0; i < count; i++)
                    boundaries.Add(ReadPoints(reader, reader.ReadInt32()));
            }
            foreach (var boundary in boundaries)
            {
                // A ring given closed, with the last point repeating the first within Tolerance,
                // is opened. Rings are closed again uniformly below.
                if (boundary.Count > 1 && boundary[0].Distance(boundary[boundary.Count - 1]) <= Tolerance)
                    boundary.RemoveAt(boundary.Count - 1);
            }

            var factory = new GeometryFactory();
            Polygon region = null;
            string error = null;
            if (boundaries.Count == 0 || boundaries.Any(boundary => boundary.Count < 3))
            {
                error = "边界点数少于3个，无法生成网格！";
            }
            else
            {
                var rings = boundaries.Select(boundary => factory.CreateLinearRing(boundary.Concat(new[] { boundary[0] }).ToArray())).ToList();
                // The shell without holes is used only to test that each hole lies inside the
                // outer boundary.
                var shell = factory.CreatePolygon(rings[0]);
                region = factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
                // The checks run in order, and only the first failing one sets the message: a
                // self-intersecting ring, then a hole outside the shell, then an invalid polygon.
                if (rings.Any(ring => !ring.IsSimple))
                    error = "边界线自相交，无法生成网格！";
                else if (rings.Skip(1).Any(hole => !shell.Contains(factory.CreatePolygon(hole))))
                    error = "内边界不在外边界之内，无法生成网格！";
                else if (!region.IsValid)
                    error = "边界不能构成有效的区域，无法生成网格！";
            }
            if (error != null)
            {
                File.WriteAllText("error.txt", error + Environment.NewLine, Encoding.GetEncoding("gb2312"));
                return;
            }

            var mesh = new Mesh();
            // Boundary points are numbered first, so nodes 1 to N are the input boundary points in
            // input order. Triangle corners that coincide with them within Tolerance reuse those
            // numbers.
            foreach (var point in boundaries.SelectMany(boundary => boundary))
                mesh.Node(point);
            Geometry triangles = ConstrainedDelaunayTriangulator.Triangulate(region);
            for (int k = 0; k < triangles.NumGeometries; k++)
            {
                Coordinate[] corners = triangles.GetGeometryN(k).Coordinates;
                int a = mesh.Node(corners[0]), b = mesh.Node(corners[1]), c = mesh.Node(corners[2]);
                // Corners are swapped as needed so every cell, and the quadrilaterals built from
                // it, lists its nodes counter-clockwise.
                if (Orientation.Index(corners[0], corners[1], corners[2]) == OrientationIndex.Clockwise)
                {
                    int swap = b;
                    b = c;
                    c = swap;
                }
                if (!quadrilaterals)
                {
                    mesh.Cells.Add(new[] { a, b, c });
                    continue;
                }
                // The centroid is always a new node through Add. Midpoints go through Node, so two
                // triangles that share an edge share its midpoint node.
                int g = mesh.Add(new Coordinate(corners.Take(3).Average(p => p.X), corners.Take(3).Average(p => p.Y)));
                int ab = mesh.Node(Middle(mesh, a, b)), bc = mesh.Node(Middle(mesh, b, c)), ca = mesh.Node(Middle(mesh, c, a));
                // Each corner's quadrilateral runs corner, following-edge midpoint, centroid,
                // preceding-edge midpoint, keeping the counter-clockwise order of a, b, c.
                mesh.Cells.Add(new[] { a, ab, g, ca });
                mesh.Cells.Add(new[] { b, bc, g, ab });
                mesh.Cells.Add(new[] { c, ca, g, bc });
            }
            mesh.Write(outputFile);
        }

        private static Coordinate Middle(Mesh mesh, int a, int b)
        {
            // Node numbers are 1-based, so the list index is one less.
            Coordinate p = mesh.Nodes[a - 1], q = mesh.Nodes[b - 1];
            return new Coordinate((p.X + q.X) / 2, (p.Y + q.Y) / 2);
        }

        #endregion

        #region 拼接 merge_q.exe、merge.exe

        /// <summary>
        /// mergegrid.txt 的各块结构网格拼成一个结构网格，写到 allgrid.txt：网格数，之后每行
        /// "I J x1 y1 x2 y2 x3 y3 x4 y4"，角点从 (I,J) 的左下角起按同一转向；共边的网格在一个号上差一
        /// </summary>
        private static void MergeStructured()
        {
            Mesh mesh = ReadMergeInput();
            if (mesh == null)
                return;
            var cells = mesh.Cells;
            // Only four-corner cells take part. The cell indices used below refer to this filtered
            // list.
            cells.RemoveAll(cell => cell.Length != 4);
            var edges = new Dictionary<(int, int), List<int>>();
            for (int c = 0; c < cells.Count; c++)
            {
                for (int k = 0; k < 4; k++)
                {
                    // Each undirected edge maps to every cell that contains it, including the cell
                    // being scanned.
                    var edge = (Math.Min(cells[c][k], cells[c][(k + 1) % 4]), Math.Max(cells[c][k], cells[c][(k + 1) % 4]));
                    if (!edges.ContainsKey(edge))
                        edges[edge] = new List<int>();
                    edges[edge].Add(c);
                }
            }

            // 每个网格的四个角点在整体网格上的格点坐标；从种子网格起，沿共边逐个推到相邻的网格
            var lattice = new (int I, int J)[cells.Count][];
            int nextI = 0;
            for (int seed = 0; seed < cells.Count; seed++)
            {
                if (lattice[seed] != null)
                    continue;
                // Each unvisited cell starts a new connected block. The block list doubles as a
                // breadth-first queue over neighbours that share an edge.
                lattice[seed] = SeedLattice(mesh, cells[seed]);
                var block = new List<int> { seed };
                for (int q = 0; q < block.Count; q++)
                {
                    int a = block[q];
                    for (int k = 0; k < 4; k++)
                    {
                        int u = cells[a][k], v = cells[a][(k + 1) % 4];
                        var pu = lattice[a][k];
                        var pv = lattice[a][(k + 1) % 4];
                        // pw is the corner before u, so (pu - pw) is the lattice step that crosses
                        // edge uv away from cell a. For corners (0,0), (1,0), (1,1), (0,1) with uv
                        // from (1,0) to (1,1), the step is (1,0), and the neighbour's far corners
                        // become (2,0) and (2,1).
                        var pw = lattice[a][(k + 3) % 4];
                        foreach (int b in edges[(Math.Min(u, v), Math.Max(u, v))])
                        {
                            int iu = Array.IndexOf(cells[b], u), iv = Array.IndexOf(cells[b], v);
                            // step 1 means b lists v right after u, and step 3 means right before.
                            // Any other value means u and v are not adjacent corners of b. Cell a
                            // itself is skipped because its lattice is already set.
                            int step = (iv - iu + 4) % 4;
                            if (lattice[b] != null || u == v || (step != 1 && step != 3))
                                continue;
                            // 相邻网格在共边的另一侧：共边的格点外移一格
                            int di = pu.I - pw.I, dj = pu.J - pw.J;
                            lattice[b] = new (int I, int J)[4];
                            lattice[b][iu] = pu;
                            lattice[b][iv] = pv;
                            // Going on from v in b's own direction reaches the corner next to v,
                            // and going back from u reaches the corner next to u. Each gets its
                            // shared corner shifted by the crossing step.
                            lattice[b][(iv + step) % 4] = (pv.I + di, pv.J + dj);
                            lattice[b][(iu + 4 - step) % 4] = (pu.I + di, pu.J + dj);
                            block.Add(b);
                        }
                    }
                }
                // 不相连的块排在已有块的右侧，隔开一格
                int shift = nextI - block.Min(c => lattice[c].Min(p => p.I));
                foreach (int c in block)
                    lattice[c] = lattice[c].Select(p => (p.I + shift, p.J)).ToArray();
                nextI = block.Max(c => lattice[c].Max(p => p.I)) + 1;
            }

            // J is rebased so the lowest corner row is written as 1. A zero-cell input skips the
            // Min, which would throw on an empty sequence.
            int minJ = cells.Count > 0 ? lattice.Min(corners => corners.Min(p => p.J)) : 0;
            var text = new StringBuilder();
            text.AppendLine(cells.Count.ToString(CultureInfo.InvariantCulture));
            for (int c = 0; c < cells.Count; c++)
            {
                // A cell's lattice position is its lower-left corner, (min I, min J).
                int i = lattice[c].Min(p => p.I), j = lattice[c].Min(p => p.J);
                int start = Array.IndexOf(lattice[c], (i, j));
                // The traversal direction is chosen so the corner after the lower-left one is
                // (i+1, j). Corners are then written lower-left, lower-right, upper-right,
                // upper-left.
                int step = lattice[c][(start + 1) % 4] == (i + 1, j) ? 1 : 3;
                text.Append((i + 1).ToString(CultureInfo.InvariantCulture) + " " + (j - minJ + 1).ToString(CultureInfo.InvariantCulture));
                for (int k = 0; k < 4; k++)
                    text.Append(" " + XY(mesh.Nodes[cells[c][(start + k * step) % 4] - 1]));
                text.AppendLine();
            }
            File.WriteAllText("allgrid.txt", text.ToString());
        }

        /// <summary>
        /// 种子网格的格点坐标：按逆时针，I 方向取最接近 +X 的那条边
        /// </summary>
        private static (int I, int J)[] SeedLattice(Mesh mesh, int[] cell)
        {
            Coordinate[] p = cell.Select(no => mesh.Nodes[no - 1]).ToArray();
            double area = 0;
            // This is the shoelace sum, twice the signed area. It is non-negative for
            // counter-clockwise corners, giving step 1; otherwise step 3 walks the array backwards
            // so traversal is still counter-clockwise.
            for (int k = 0; k < 4; k++)
                area += p[k].X * p[(k + 1) % 4].Y - p[(k + 1) % 4].X * p[k].Y;
            int step = area >= 0 ? 1 : 3, start = 0;
            double best = double.MinValue;
            for (int k = 0; k < 4; k++)
            {
                Coordinate from = p[k], to = p[(k + step) % 4];
                double along = (to.X - from.X) / Math.Max(from.Distance(to), double.Epsilon);
                if (along > best)
                {
                    best = along;
                    start = k;
                }
            }
            var result = new (int I, int J)[4];
            result[start] = (0, 0);
            result[(start + step) % 4] = (1, 0);
            result[(start + 2 * step) % 4] = (1, 1);
            result[(start + 3 * step) % 4] = (0, 1);
            return result;
        }

        /// <summary>
        /// mergegrid.txt 的网格（首行之后每行一个网格的角点）拼成结点和网格，写到 mergeout.dat
        /// </summary>
        private static void Merge()
        {
            // Without mergegrid.txt, ReadMergeInput gives null and no mergeout.dat is written.
            ReadMergeInput()?.Write("mergeout.dat");
        }

        /// <summary>
        /// 读 mergegrid.txt：跳过首行的个数，之后每行 "x1 y1 x2 y2 ..." 一个网格；相距 1e-6 之内的角点是同一结点
        /// </summary>
        private static Mesh ReadMergeInput()
        {
            if (!File.Exists("mergegrid.txt"))
                return null;
            var mesh = new Mesh();
            foreach (string line in File.ReadLines("mergegrid.txt").Skip(1))
            {
                double[] values = Numbers(line);
                // A cell line needs at least three x y pairs and an even count. Lines with any
                // non-numeric token come back null and are skipped.
                if (values == null || values.Length < 6 || values.Length % 2 != 0)
                    continue;
                // Corners go through Node, so corners of neighbouring cells within Tolerance of
                // each other become one node. That shared numbering is what the edge matching in
                // MergeStructured relies on.
                mesh.Cells.Add(Enumerable.Range(0, values.Length / 2).Select(k => mesh.Node(new Coordinate(values[2 * k], values[2 * k + 1]))).ToArray());
            }
            return mesh;
        }

        #endregion

        #region 高程 elevation.exe

        /// <summary>
        /// AllPoint.txt 各点的高程按 Z.txt 的点反距离平方加权，写到 AllPoint-out.txt（按输入顺序 "X Y Z"）；
        /// 与 Z.txt 的点重合的点取该点的高程；没有 Z.txt 时不输出
        /// </summary>
        private static void Elevation()
        {
            if (!File.Exists("Z.txt") || !File.Exists("AllPoint.txt"))
                return;
            // Every Z.txt line with at least three numbers is a known point "x y z", with no
            // header skipped. AllPoint.txt, by contrast, skips its first line.
            var known = File.ReadLines("Z.txt").Select(Numbers).Where(values => values != null && values.Length >= 3).ToList();
            if (known.Count == 0)
                return;
            var lines = new List<string>();
            foreach (string line in File.ReadLines("AllPoint.txt").Skip(1))
            {
                double[] point = Numbers(line);
                if (point == null || point.Length < 2)
                    continue;
                double sum = 0, weights = 0, z = double.NaN;
                foreach (double[] source in known)
                {
                    double squared = (source[0] - point[0]) * (source[0] - point[0]) + (source[1] - point[1]) * (source[1] - point[1]);
                    // A point within Tolerance of a known point takes its elevation exactly. This
                    // also keeps the weights below from dividing by a zero distance.
                    if (squared <= Tolerance * Tolerance)
                    {
                        z = source[2];
                        break;
                    }
                    // Weights are 1/d². Known z = 10 at distance 1 and z = 20 at distance 2 give
                    // (10 + 20/4) / (1 + 1/4) = 12.
                    sum += source[2] / squared;
                    weights += 1 / squared;
                }
                lines.Add(XY(new Coordinate(point[0], point[1])) + " " + Text(double.IsNaN(z) ? sum / weights : z));
            }
            File.WriteAllLines("AllPoint-out.txt", lines);
        }

        #endregion

        #region 读写

        /// <summary>
        /// 二进制输入开头的五个值：内存、消息代号、两个系数和文件类型
        /// </summary>
        private static void SkipHeader(BinaryReader reader)
        {
            // Two ints, two floats and an int are read, 20 bytes in all, consumed only to advance
            // the reader.
            reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadSingle();
            reader.ReadSingle();
            reader.ReadInt32();
        }

        private static List<Coordinate> ReadPoints(BinaryReader reader, int count)
        {
            var points = new List<Coordinate>();
            for (int i = 0; i < count; i++)
                points.Add(new Coordinate(reader.ReadDouble(), reader.ReadDouble()));
            return points;
        }

        /// <summary>
        /// 一行的数；有不是数的就返回 null
        /// </summary>
        private static double[] Numbers(string line)
        {
            // A blank line gives an empty array rather than null, so callers check the length as
            // well as null.
            string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var values = new double[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                if (!double.TryParse(tokens[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    return null;
            }
            return values;
        }

        private static string Text(double value)
        {
            // The "R" format with the invariant culture writes values that parse back to the same
            // double, with '.' as the decimal separator.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static string XY(Coordinate point)
        {
            return Text(point.X) + " " + Text(point.Y);
        }

        /// <summary>
        /// 结点（号从 1 起，相距 1e-6 之内的点是同一结点）和网格（结点号），写成 "NO X Y" 与 "NO n1 n2 ..." 行
        /// </summary>
        private sealed class Mesh
        {
            public readonly List<Coordinate> Nodes = new List<Coordinate>();
            public readonly List<int[]> Cells = new List<int[]>();
            /// <summary>
            /// Buckets are grid cells of side Tolerance, keyed by floored X and Y. Each bucket
            /// holds the 1-based numbers of the nodes whose positions fall in that cell.
            /// </summary>
            private readonly Dictionary<(long, long), List<int>> buckets = new Dictionary<(long, long), List<int>>();

            public int Add(Coordinate point)
            {
                // Add always appends, even next to an existing node, and returns the new 1-based
                // number, which equals Nodes.Count.
                Nodes.Add(point);
                var key = Key(point);
                if (!buckets.ContainsKey(key))
                    buckets[key] = new List<int>();
                buckets[key].Add(Nodes.Count);
                return Nodes.Count;
            }

            /// <summary>
            /// 已有的相距 1e-6 之内的结点号，没有就新加
            /// </summary>
            public int Node(Coordinate point)
            {
                var key = Key(point);
                // Two points within Tolerance can fall in adjacent buckets, for example X =
                // 0.9999999e-6 and 1.0000001e-6 have keys 0 and 1. The 3x3 neighbourhood around
                // the key is therefore searched, and the first node found within Tolerance is
                // returned.
                for (long i = key.Item1 - 1; i <= key.Item1 + 1; i++)
                {
                    for (long j = key.Item2 - 1; j <= key.Item2 + 1; j++)
                    {
                        if (buckets.TryGetValue((i, j), out var numbers))
                        {
                            foreach (int no in numbers.Where(no => Nodes[no - 1].Distance(point) <= Tolerance))
                                return no;
                        }
                    }
                }
                return Add(point);
            }

            private static (long, long) Key(Coordinate point)
            {
                return ((long)Math.Floor(point.X / Tolerance), (long)Math.Floor(point.Y / Tolerance));
            }

            public void Write(string file)
            {
                var text = new StringBuilder();
                for (int i = 0; i < Nodes.Count; i++)
                    text.AppendLine((i + 1).ToString(CultureInfo.InvariantCulture) + " " + XY(Nodes[i]));
                // Cells are numbered from 1 independently of the nodes, so a cell line is its
                // number followed by its 1-based node numbers.
                for (int i = 0; i < Cells.Count; i++)
                    text.AppendLine((i + 1).ToString(CultureInfo.InvariantCulture) + " " + string.Join(" ", Cells[i]));
                File.WriteAllText(file, text.ToString());
            }
        }

        #endregion
    }
}
