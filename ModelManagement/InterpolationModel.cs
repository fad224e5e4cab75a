/*
 * Runs an external interpolation program on a set of source points and parses blocks of
 * coordinates from its text output. The A3 template only stores the settings and points exposed by
 * the properties. The input file is binary and is written by this class's own GenerateInputFile
 * rather than from template text. Run must come before either public GetResult call; both parse
 * the same output file and differ only in which block they take.
 */
using GeoAPI.Geometries;
using ModelManagement.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ModelManagement
{
    public class InterpolationModel : ModelBase
    {
        /// <summary>
        /// Backing store for CalType, ResultLineCounts and SourcePoints; the constructor creates it
        /// with no arguments.
        /// </summary>
        private A3 template;

        /// <summary>
        /// 计算选项
        /// 0：按照控制点切值插值
        /// 1：按照控制点最近的两点切值插值
        /// 2：按照备用线段切值插值
        /// </summary>
        public InterpolateType CalType
        {
            get { return template.CalType; }
            set { template.CalType = value; }
        }

        /// <summary>
        /// 内插结果线的数量
        /// </summary>
        public double ResultLineCounts
        {
            get { return template.ResultLineCounts; }
            set { template.ResultLineCounts = value; }
        }

        /// <summary>
        /// 内插备用点集
        /// </summary>
        public List<Coordinate> SourcePoints
        {
            get { return template.SourcePoints; }
            set { template.SourcePoints = value; }
        }

        public InterpolationModel(string exeFile, string inputFileName, string outputFileName) : base(exeFile, inputFileName, outputFileName)
        {
            this.template = new A3();
        }

        public override void Run()
        {
            // 清理
            this.ClearInputOutputFiles();

            // 输入
            this.GenerateInputFile();

            // 运行
            base.Run();
        }

        /// <summary>
        /// 获取内插结果
        /// </summary>
        /// <returns></returns>
        public List<Coordinate> GetResult()
        {
            // Takes block 1 of the output; an empty list means the file is missing, the block is
            // missing or its point count did not match.
            List<Coordinate> result;
            GetResult(1, out result);
            return result;
        }

        /// <summary>
        /// 获取内插加密的结果
        /// </summary>
        /// <returns></returns>
        public List<Coordinate> GetResult_IncreaseDensity()
        {
            // Takes block 2 of the same output file, with the same empty-list cases.
            List<Coordinate> result;
            GetResult(2, out result);
            return result;
        }

        /// <summary>
        /// 获取EXE的输出结果
        /// </summary>
        private void GetResult(int dataBlockNum, out List<Coordinate> result)
        {
            // The output is a series of blocks, each opened by a one-token line giving its point
            // count and followed by lines whose first two tokens are X and Y. E.g. '3', three XY
            // lines, '5', five XY lines: with dataBlockNum 2 the first header only raises
            // blockIndex to 1 and its XY lines are skipped, '5' sets row to 5 and five points are
            // read; with dataBlockNum 1 the '5' line makes blockIndex 2 and ends the loop.
            result = new List<Coordinate>();

            string file = Path.Combine(exePath, outputFileName);
            if (!File.Exists(file))
                return;

            int blockIndex = 0;
            int row = 0;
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
                    if (tmpValues.Length == 1)
                    {
                        blockIndex++;
                        if (blockIndex == dataBlockNum)
                        {
                            try
                            {
                                row = Convert.ToInt32(tmpValues[0]);
                            }
                            catch
                            {
                                // A count that will not parse ends parsing with row at 0 and no
                                // points read for this block, so an empty list comes back.
                                break;
                            }
                        }
                        else if (blockIndex > dataBlockNum)
                        {
                            break;
                        }
                        str = reader.ReadLine();
                        continue;
                    }
                    else if (tmpValues.Length >= 2)
                    {
                        if (blockIndex != dataBlockNum)
                        {
                            str = reader.ReadLine();
                            continue;
                        }

                        double x, y;
                        try
                        {
                            x = Convert.ToDouble(tmpValues[0], CultureInfo.InvariantCulture);
                            y = Convert.ToDouble(tmpValues[1], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // A line with an unreadable X or Y is skipped, which makes the count
                            // check below fail and empties the whole block.
                            str = reader.ReadLine();
                            continue;
                        }

                        var point = new Coordinate()
                        {
                            X = x,
                            Y = y
                        };
                        result.Add(point);
                    }

                    str = reader.ReadLine();
                }
            }

            if (row != result.Count)
                // 行数和实际结果不统一，那么结果可能是错的
                result.Clear();
        }

        /// <summary>
        /// 生成输入文件
        /// </summary>
        private void GenerateInputFile()
        {
            // Binary layout, little-endian as BinaryWriter writes it: five header values, CalType
            // as a 4-byte int, ResultLineCounts as an 8-byte double, the point count as an int,
            // then X and Y as doubles for each point. FileMode.Create replaces any earlier file.
            string file = Path.Combine(exePath, base.inputFileName);
            using (var writer = new BinaryWriter(File.Open(file, FileMode.Create)))
            {
                writer.Write(1500);        // 任务会占用的最大内存 1500 MB 
                writer.Write(0);           // 控制台允许打印的相关误差和迭代步骤信息，它的取值范围是[3,0] 
                writer.Write((float)0.7);  // 满足解的正定性需求的增补量与总增补量的比值   
                writer.Write((float)1);    // 无量纲刚度参数，针对Biharmonic Spline函数其取值为[0.4,1.0] 
                writer.Write(1);           // 输入文件类型，0表示中文格式正式版本，1表示英文格式测试版本，2表示中文格式测试版本。 
                writer.Write((int)CalType);
                writer.Write(ResultLineCounts);

                // SourcePoints must be set before Run; if it is null this line throws.
                writer.Write(SourcePoints.Count);
                foreach (var point in SourcePoints)
                {
                    writer.Write(point.X);
                    writer.Write(point.Y);
                }

                writer.Flush();
            }
        }
    }
}
