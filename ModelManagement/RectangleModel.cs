/*
 * Builds a mesh from four boundary point lists by running an external program, optionally followed
 * by a second program, and parses nodes and cells from the result. The boundary lists and C1 to C4
 * live on the AB1 template but are written by this class's own binary GenerateInputFile. Run
 * resets the output file name, clears leftovers, writes the input and runs the program. With
 * Optimization set, it moves the program's G100.TXT to febgrid.txt, runs optimize4.exe and points
 * outputFileName at febgridnew.txt, so GetResult reads whichever file the last Run chose.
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
    /// 长方形网格生成类
    /// </summary>
    public class RectangleModel : ModelBase
    {
        private AB1 template;

        public List<Coordinate> TopPoints
        {
            get { return template.TopPoints; }
            set { template.TopPoints = value; }
        }

        public List<Coordinate> RightPoints
        {
            get { return template.RightPoints; }
            set { template.RightPoints = value; }
        }

        public List<Coordinate> BottomPoints
        {
            get { return template.BottomPoints; }
            set { template.BottomPoints = value; }
        }

        public List<Coordinate> LeftPoints
        {
            get { return template.LeftPoints; }
            set { template.LeftPoints = value; }
        }

        public double C1
        {
            get { return template.C1; }
            set { template.C1 = value; }
        }

        public double C2
        {
            get { return template.C2; }
            set { template.C2 = value; }
        }

        public double C3
        {
            get { return template.C3; }
            set { template.C3 = value; }
        }

        public double C4
        {
            get { return template.C4; }
            set { template.C4 = value; }
        }

        /// <summary>
        /// Only Run reads this, so changing it after Run does not change which file GetResult
        /// reads.
        /// </summary>
        public bool Optimization { get; set; }

        public RectangleModel(string exeFile, string inputFileName, string outputFileName) : base(exeFile, inputFileName, outputFileName)
        {
            this.template = new AB1();
        }

        public override void Run()
        {
            // Restoring the program's own output name undoes the switch made by an earlier
            // optimized run, so the cleanup below deletes the right file and a plain run is read
            // from it.
            outputFileName = programOutputFileName;
            // 清理
            this.ClearInputOutputFiles();

            // 清理
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "febgrid.txt");
            // febgrid.txt has to be gone before G100.TXT is moved onto it later, since File.Move
            // throws when the destination exists.
            if (File.Exists(file))
                File.Delete(file);
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "febgridnew.txt");
            if (File.Exists(file))
                File.Delete(file);

            // 输入
            this.GenerateInputFile();

            // 运行
            base.Run();

            // 优化
            if (this.Optimization)
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "G100.TXT");
                string destFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "febgrid.txt");
                // Throws if the program produced no G100.TXT, so Run does not return normally in
                // that case.
                File.Move(file, destFile);

                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "optimize4.exe");
                // If optimize4.exe is absent RunExe does nothing and no error is raised, yet
                // GetResult will still look for febgridnew.txt.
                RunExe(file);

                // GetResult reads the optimizer's output until the next Run.
                outputFileName = "febgridnew.txt";
            }
        }

        /// <summary>
        /// 获取EXE的输出结果
        /// </summary>
        public void GetResult(out List<GridNode> nodes, out List<Grid> grids)
        {
            // A line is classed by its token count alone: exactly three tokens make a node
            // (number, X, Y), four or more make a cell (number, then node numbers). E.g. '7 10.5
            // 2.0' adds node 7 and '3 1 2 5 4' adds cell 3 over nodes 1, 2, 5, 4; lines with one
            // or two tokens, or with any unreadable number, are skipped.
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

                            // The cell is added only after all its node numbers convert, so one
                            // bad token drops the whole line.
                            Grid grid = new Grid() { NO = no };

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
                    // Only adjacent repeats are removed: 1,2,2,5 becomes 1,2,5.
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

                // This is checked after both trims: nodes 1,2,2,1 shrink to 1,2,1 and then to 1,2,
                // so that cell is removed.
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
                    // Only existence is tested, so a node number defined on two lines still counts
                    // as present.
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

            // Runs last so nodes used only by cells removed above are dropped too; node and cell
            // numbers are the file's own and are not renumbered, so references stay valid.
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
            // Binary layout: five header values, the top and right counts as ints, C1 to C4 as
            // doubles, then X and Y doubles for the bottom, top, left and right lists in that
            // order. The bottom and left lists are written with no count of their own.
            string file = Path.Combine(exePath, base.inputFileName);
            using (var writer = new BinaryWriter(File.Open(file, FileMode.Create)))
            {
                writer.Write(1500);        // 任务会占用的最大内存 1500 MB 
                writer.Write(0);           // 控制台允许打印的相关误差和迭代步骤信息，它的取值范围是[3,0] 
                writer.Write((float)0.7);  // 满足解的正定性需求的增补量与总增补量的比值   
                writer.Write((float)1);    // 无量纲刚度参数，针对Biharmonic Spline函数其取值为[0.4,1.0] 
                writer.Write(1);           // 输入文件类型，0表示中文格式正式版本，1表示英文格式测试版本，2表示中文格式测试版本。     

                writer.Write(TopPoints.Count);
                writer.Write(RightPoints.Count);
                writer.Write(C1);
                writer.Write(C2);
                writer.Write(C3);
                writer.Write(C4);

                foreach (var point in BottomPoints)
                {
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }
                foreach (var point in TopPoints)
                {
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }
                foreach (var point in LeftPoints)
                {
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }
                foreach (var point in RightPoints)
                {
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }
            }
        }
    }
}
