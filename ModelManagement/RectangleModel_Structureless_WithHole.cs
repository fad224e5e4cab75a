/*
 * Builds a mesh from one or more boundary point lists by running an external program, optionally
 * followed by optimize4.exe, and parses nodes and cells from the result. The lists live on the
 * APTA2_WithHole template but are written by this class's own binary GenerateInputFile. Run resets
 * the output name, clears leftovers, writes the input and runs the program. With Optimization set
 * it switches outputFileName to febgridnew.txt, so GetResult reads the second program's file.
 */
#region usings

using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

#endregion

namespace ModelManagement
{
    /// <summary>
    /// 空间无结构四边形网格生成类  带有空洞
    /// </summary>
    public class RectangleModel_Structureless_WithHole : ModelBase
    {
        private APTA2_WithHole template;

        /// <summary>
        /// 源数据边界点集 有几个边界 就有几个点集合
        /// </summary>
        public List<List<Coordinate>> Points
        {
            get { return template.Points; }
            set { template.Points = value; }
        }

        /// <summary>
        /// Only Run reads this.
        /// </summary>
        public bool Optimization { get; set; }

        public RectangleModel_Structureless_WithHole(string exeFile, string inputFileName, string outputFileName) : base(exeFile, inputFileName, outputFileName)
        {
            this.template = new APTA2_WithHole();
        }

        public override void Run()
        {
            // Restores the program's own output name, undoing an earlier optimized run's switch,
            // so the cleanup deletes that file and a plain run is read from it.
            outputFileName = programOutputFileName;
            // 清理
            this.ClearInputOutputFiles();

            // 清理
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "febgridnew.txt");
            // Removes any optimizer result from a previous run in ModelProgram; febgrid.txt is not
            // touched here.
            if (File.Exists(file))
                File.Delete(file);

            // 输入
            this.GenerateInputFile();

            // 运行
            base.Run();

            // 优化
            if (this.Optimization)
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "optimize4.exe");
                // Unlike the rectangle model, no file is moved before this call, and a missing
                // optimize4.exe is skipped with no error.
                RunExe(file);

                outputFileName = "febgridnew.txt";
            }
        }

        /// <summary>
        /// 获取EXE的输出结果
        /// </summary>
        public void GetResult(out List<GridNode> nodes, out List<Grid> grids)
        {
            // Uses the same format and cleanup as the rectangle model: three-token lines are
            // nodes, lines of four or more tokens are cells, and repeated or closing node numbers
            // are trimmed. Cells with fewer than three nodes or naming unknown nodes are then
            // dropped, and after them any unused nodes.
            nodes = new List<GridNode>();
            grids = new List<Grid>();

            string file = Path.Combine(exePath, outputFileName);
            if (!File.Exists(file))
                return;

            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fileStream))
            {
                string str = reader.ReadLine();
                while (str != null)
                {
                    str = str.Trim();
                    if (string.IsNullOrEmpty(str))
                    {
                        str = reader.ReadLine();
                        continue;
                    }

                    string[] tmpValues = str.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmpValues.Length == 3)
                    {
                        int no;
                        double x, y;
                        try
                        {
                            no = Convert.ToInt32(tmpValues[0]);
                            x = Convert.ToDouble(tmpValues[1], CultureInfo.InvariantCulture);
                            y = Convert.ToDouble(tmpValues[2], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            str = reader.ReadLine();
                            continue;
                        }

                        var point = new GridNode()
                        {
                            NO = no,
                            Point = new Coordinate(x, y)
                        };
                        nodes.Add(point);
                    }
                    else if (tmpValues.Length >= 4)
                    {
                        int no;
                        try
                        {
                            no = Convert.ToInt32(tmpValues[0]);

                            Grid grid = new Grid() { NO = no };

                            // Every token after the first must be an integer node number, or the
                            // whole cell line is skipped.
                            for (int i = 1; i < tmpValues.Length; i++)
                            {
                                grid.NodeNOs.Add(Convert.ToInt32(tmpValues[i]));
                            }

                            grids.Add(grid);
                        }
                        catch
                        {
                            str = reader.ReadLine();
                            continue;
                        }
                    }

                    str = reader.ReadLine();
                }
            }

            //去掉重复的结点号
            for (int i = 0; i < grids.Count; i++)
            {
                //去掉重复的点号
                for (int j = 1; j < grids[i].NodeNOs.Count; j++)
                {
                    if (grids[i].NodeNOs[j] == grids[i].NodeNOs[j - 1])
                    {
                        grids[i].NodeNOs.RemoveAt(j);
                        j--;
                        continue;
                    }
                }

                if (grids[i].NodeNOs.Count > 0)
                {
                    if (grids[i].NodeNOs[0] == grids[i].NodeNOs[grids[i].NodeNOs.Count - 1])
                    {
                        //去掉重复的头尾点号
                        grids[i].NodeNOs.RemoveAt(grids[i].NodeNOs.Count - 1);
                    }
                }

                // A cell given as 4,5,6,4 becomes 4,5,6 and is kept, while 4,5,5,4 ends as 4,5 and
                // is removed.
                if (grids[i].NodeNOs.Count < 3)
                {
                    //结点数小于 3 的网格移除
                    grids.RemoveAt(i);
                    i--;
                    continue;
                }

                //检查当前网格的所有结点号，是否在点集中有对应，如果存在网格说明的结点号在结点集不存在，那么需要移除掉该退化的不成立的网格
                bool gridHasNullNode = false;
                for (int j = 0; j < grids[i].NodeNOs.Count; j++)
                {
                    int nodeNO = grids[i].NodeNOs[j];
                    // A cell naming a node number with no node line is removed whole, e.g. a cell
                    // over 1,2,9 when no line defines node 9.
                    if (nodes.Count(item => item.NO == nodeNO) == 0)
                    {
                        gridHasNullNode = true;
                        break;
                    }
                }
                if (gridHasNullNode)
                {
                    grids.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            // Runs last so nodes used only by removed cells go too; the file's numbering is kept
            // as it is.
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
        /// 生成输入文件
        /// </summary>
        private void GenerateInputFile()
        {
            // Binary layout: five header values, the number of boundary lists as an int, the same
            // five values again, then for each list its point count as an int followed by X and Y
            // doubles per point.
            string file = Path.Combine(exePath, base.inputFileName);
            using (var writer = new BinaryWriter(File.Open(file, FileMode.Create)))
            {
                writer.Write(1500);        // MXSTO          Working Storage_mb
                writer.Write(0);           // KONTR          控制台消息代号
                writer.Write((float)0.7);  // PMULT          Constrain states from numerical noise
                writer.Write((float)1);    // RIGRESKF       No-Dimension rigidity
                writer.Write(1);           // KS             data file type

                // Points must be set before Run, as a null list throws here; each inner list
                // carries its own count, so lists of different lengths can be written.
                writer.Write(Points.Count);
                writer.Write(1500);
                writer.Write(0);
                writer.Write((float)0.7);
                writer.Write((float)1);
                writer.Write(1);

                for (int i = 0; i < Points.Count; i++)
                {
                    List<Coordinate> coordinates = Points[i];
                    writer.Write(coordinates.Count);
                    for (int j = 0; j < coordinates.Count; j++)
                    {
                        Coordinate point = coordinates[j];
                        writer.Write(point.X);
                        writer.Write(point.Y);
                    }
                }

                writer.Flush();
            }
        }
    }
}
