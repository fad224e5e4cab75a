/*
 * Runs the unstructured mesher inherited from the quadrilateral model with holes, then, when
 * Optimization is set, hands its output to a separate optimisation program. The base run sees
 * Optimization as false. When optimising, outputFileName is then switched to the optimiser's
 * output file, so later result reads use it.
 */
using System;
using System.IO;

namespace ModelManagement
{
    /// <summary>
    /// 空间无结构三角形网格生成类  带有空洞
    /// </summary>
    public class TriangleModel_WithHole : RectangleModel_Structureless_WithHole
    {
        public TriangleModel_WithHole(string exeFile, string inputFileName, string outputFileName) : base(exeFile, inputFileName, outputFileName)
        {
        }

        public override void Run()
        {
            bool optimization = Optimization;
            // Hidden only for the duration of base.Run and restored right after, so callers see
            // their own setting.
            Optimization = false;
            base.Run();
            Optimization = optimization;

            // 优化：三角形网格结果以 febgrid.txt 的名字交给优化程序（边界出错时没有结果，不优化）
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", outputFileName);
            if (this.Optimization && File.Exists(file))
            {
                string destFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "febgrid.txt");
                // The old copy is deleted first because File.Move fails when the destination
                // exists.
                if (File.Exists(destFile))
                    File.Delete(destFile);
                File.Move(file, destFile);

                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "optimize4.exe");
                RunExe(file);

                // The name stays changed on this object after Run returns.
                outputFileName = "febgridnew.txt";
            }
        }
    }
}
