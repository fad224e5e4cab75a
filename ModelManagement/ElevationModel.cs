/*
 * Sends a list of coordinates to an external program as a text input file and reads back a Z value
 * for each of them by line position. The AllPoint template built in the constructor both renders
 * the input text and holds the point list. Run clears old files, writes the input and waits for
 * the program to exit. ReadResult then writes the Z values into that template list in place.
 */
using GeoAPI.Geometries;
using ModelManagement.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ModelManagement
{
    public class ElevationModel : ModelBase
    {
        private AllPoint template;

        public ElevationModel(string exeFile, string inputFileName, string outputFileName, List<Coordinate> points) : base(exeFile, inputFileName, outputFileName)
        {
            this.template = new AllPoint(points);
        }

        /// <summary>
        /// Clearing first means a run that writes no output leaves no output file, so ReadResult
        /// returns false instead of reading an earlier result.
        /// </summary>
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
        /// <returns>True：成功；False：失败</returns>
        public bool ReadResult(out List<Coordinate> points)
        {
            // The out list is assigned before the file check, so the caller gets the template's
            // points even when false is returned.
            points = template.Points;

            // 读取
            string file = Path.Combine(exePath, base.outputFileName);
            if (!File.Exists(file))
                return false;

            using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fileStream))
            {
                // row counts every physical line, blank and short ones included, so line n of the
                // file (from 0) sets points[n]; e.g. with a blank second line, the third line sets
                // points[2].Z.
                int row = -1;

                string str = reader.ReadLine();
                while (str != null)
                {
                    row++;
                    str = str.Trim();
                    if (string.IsNullOrEmpty(str))
                    {
                        str = reader.ReadLine();
                        continue;
                    }

                    string[] tmpValues = str.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmpValues.Length < 3)
                    {
                        str = reader.ReadLine();
                        continue;
                    }

                    // Reading stops once the file has more lines than points, and a third field
                    // that will not parse leaves that point's Z unchanged.
                    if (points.Count <= row)
                        break;

                    try
                    {
                        points[row].Z = Convert.ToDouble(tmpValues[2], CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }

                    str = reader.ReadLine();
                }
            }

            return true;
        }
    }
}
