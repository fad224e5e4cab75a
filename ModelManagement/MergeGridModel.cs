/*
 * Runs an external program on a set of rectangles and rebuilds a mesh of shared nodes and cells
 * from its text output. The MergeGrid template renders the input text from the rectangles passed
 * to the constructor, and Run clears old files, writes that text and waits for the program.
 * GetResult reads a cell count and one four-corner line per cell, numbering cells and distinct
 * corner points in reading order. It discards everything if the count disagrees, then strips
 * repeated corners, cells with fewer than three corners, and nodes no cell uses.
 */
using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ModelManagement
{
    /// <summary>
    /// 长方形拼接生成类
    /// </summary>
    public class MergeGridModel : ModelBase
    {
        private MergeGrid template;

        public MergeGridModel(string exeFile, string inputFileName, string outputFileName, List<List<Coordinate>> rectanglePoints) : base(exeFile, inputFileName, outputFileName)
        {
            this.template = new MergeGrid(rectanglePoints);
        }

        public override void Run()
        {
            // 清理
            this.ClearInputOutputFiles();

            // 输入
            this.GenerateInputFile(template.TransformText());

            // 运行
            base.Run();
        }

        /// <summary>
        /// 获取EXE的输出结果
        /// </summary>
        public void GetResult(out List<GridNode> nodes, out List<Grid> grids)
        {
            // Both lists stay empty when the file is missing, its first line is empty or its count
            // cannot be read.
            nodes = new List<GridNode>();
            grids = new List<Grid>();

            string file = Path.Combine(exePath, outputFileName);
            if (!File.Exists(file))
                return;

            int gridCount = 0;
            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fileStream))
            {
                string str = null;

                // 读取网格的数量

                str = reader.ReadLine();
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }

                str = str.Trim();
                string[] tmpValues = str.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                // A first line of only whitespace gives no tokens and leaves gridCount at 0, so
                // any cells read later fail the count check.
                if (tmpValues.Length >= 1)
                {
                    try
                    {
                        gridCount = Convert.ToInt32(tmpValues[0]);
                    }
                    catch
                    {
                        return;
                    }
                }

                // 读取网格

                str = reader.ReadLine();
                while (str != null)
                {
                    str = str.Trim();
                    if (string.IsNullOrEmpty(str))
                    {
                        str = reader.ReadLine();
                        continue;
                    }

                    tmpValues = str.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    // Cell lines carry i, j and four X Y corner pairs; shorter lines add no cell
                    // and so make the count check below fail.
                    if (tmpValues.Length < 10)
                    {
                        str = reader.ReadLine();
                        continue;
                    }

                    // All ten fields are converted before anything is added, so a line with a bad
                    // field adds neither a cell nor any node.
                    try
                    {
                        int i = Convert.ToInt32(tmpValues[0]);
                        int j = Convert.ToInt32(tmpValues[1]);
                        double x1 = Convert.ToDouble(tmpValues[2], CultureInfo.InvariantCulture);
                        double y1 = Convert.ToDouble(tmpValues[3], CultureInfo.InvariantCulture);
                        double x2 = Convert.ToDouble(tmpValues[4], CultureInfo.InvariantCulture);
                        double y2 = Convert.ToDouble(tmpValues[5], CultureInfo.InvariantCulture);
                        double x3 = Convert.ToDouble(tmpValues[6], CultureInfo.InvariantCulture);
                        double y3 = Convert.ToDouble(tmpValues[7], CultureInfo.InvariantCulture);
                        double x4 = Convert.ToDouble(tmpValues[8], CultureInfo.InvariantCulture);
                        double y4 = Convert.ToDouble(tmpValues[9], CultureInfo.InvariantCulture);

                        // Cells are numbered 1, 2, 3 in reading order, and the file's i and j are
                        // kept alongside.
                        Grid grid = new Grid() { I = i, J = j, NO = grids.Count + 1 };
                        grids.Add(grid);

                        // Corners with identical coordinates resolve to the same node, which is
                        // how neighbouring rectangles come to share nodes.
                        var node = GetGridNode(x1, y1, nodes);
                        grid.NodeNOs.Add(node.NO);

                        node = GetGridNode(x2, y2, nodes);
                        grid.NodeNOs.Add(node.NO);

                        node = GetGridNode(x3, y3, nodes);
                        grid.NodeNOs.Add(node.NO);

                        node = GetGridNode(x4, y4, nodes);
                        grid.NodeNOs.Add(node.NO);
                    }
                    catch
                    {
                    }

                    str = reader.ReadLine();
                }
            }

            // This check runs before degenerate cells are removed, so the removals below never
            // cause a mismatch.
            if (grids.Count != gridCount)
            {
                //数量不一致 舍去数据
                nodes.Clear();
                grids.Clear();
                return;
            }

            // Only adjacent repeats are dropped, then a last node equal to the first: corners
            // 1,2,2,3 become 1,2,3 and 1,2,3,1 becomes 1,2,3, while 1,2,1,3 stays as it is.
            for (int index = 0; index < grids.Count; index++)
            {
                for (int j = 1; j < grids[index].NodeNOs.Count; j++)
                {
                    //去掉重复的节点
                    if (grids[index].NodeNOs[j] == grids[index].NodeNOs[j - 1])
                    {
                        grids[index].NodeNOs.RemoveAt(j);
                        j--;
                        continue;
                    }
                }

                if ((grids[index].NodeNOs.Count > 0)
                    && (grids[index].NodeNOs[0] == grids[index].NodeNOs[grids[index].NodeNOs.Count - 1]))
                {
                    //去掉重复的头尾节点
                    grids[index].NodeNOs.RemoveAt(grids[index].NodeNOs.Count - 1);
                }

                if (grids[index].NodeNOs.Count < 3)
                {
                    //结点数小于 3 的网格移除
                    grids.RemoveAt(index);
                    index--;
                    continue;
                }
            }

            // Runs after cell removal so nodes used only by dropped cells go too; surviving nodes
            // keep their numbers, which leaves gaps but keeps every cell reference valid.
            for (int i = 0; i < nodes.Count; i++)
            {
                int nodeNO = nodes[i].NO;
                if (grids.Count(item => item.NodeNOs.Contains(nodeNO)) == 0)
                {
                    //在网格集合里没有出现，列入退化的结点，需要从节点单删除
                    nodes.RemoveAt(i);
                    i--;
                    continue;
                }
            }
        }

        /// <summary>
        /// Finds a node by exact X and Y equality with a linear search, or else appends one
        /// numbered nodes.Count + 1, so numbers start at 1 and have no gaps until the cleanup in
        /// GetResult.
        /// </summary>
        private GridNode GetGridNode(double x, double y, List<GridNode> nodes)
        {
            Coordinate point = new Coordinate(x, y);
            var node = nodes.FirstOrDefault(item => item.Point.Equals2D(point));

            if (node == null)
            {
                node = new GridNode() { NO = nodes.Count + 1, Point = point };
                nodes.Add(node);
            }

            return node;
        }
    }
}
