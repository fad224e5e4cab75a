/*
 * Runs an external grid-merging program on quadrilateral and triangular cells given as corner
 * lists. Run calls ClearInputOutputFiles, writes the input text and then runs the program through
 * ModelBase. GetResult reads the output the same way the unstructured quadrilateral model does, by
 * handing the same exe and file names to a RectangleModel_Structureless_WithHole.
 */
using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement.Templates;
using System.Collections.Generic;
using System.Text;

namespace ModelManagement
{
    /// <summary>
    /// 非结构网格拼接类：四边形和三角形网格拼成一个网格
    /// </summary>
    public class MergeGridModel_Structureless : ModelBase
    {
        private List<List<Coordinate>> rectangles;
        private List<List<Coordinate>> triangles;

        public MergeGridModel_Structureless(string exeFile, string inputFileName, string outputFileName, List<List<Coordinate>> rectangles, List<List<Coordinate>> triangles) : base(exeFile, inputFileName, outputFileName)
        {
            this.rectangles = rectangles;
            this.triangles = triangles;
        }

        public override void Run()
        {
            // 清理
            this.ClearInputOutputFiles();

            // 输入：第一行 "四边形数 三角形数"，之后每行一个网格的角点
            var text = new StringBuilder();
            // Example: two quadrilaterals and one triangle give the first line "2 1", then three
            // corner lines with the quadrilaterals first.
            text.AppendLine(rectangles.Count + " " + triangles.Count);
            foreach (var grid in rectangles)
                text.AppendLine(MergeGrid.PointsText(grid));
            foreach (var grid in triangles)
                text.AppendLine(MergeGrid.PointsText(grid));
            this.GenerateInputFile(text.ToString());

            // 运行
            base.Run();
        }

        /// <summary>
        /// 获取EXE的输出结果（结点行 "NO X Y"，网格行 "NO n1 n2 n3 [n4]"）
        /// </summary>
        public void GetResult(out List<GridNode> nodes, out List<Grid> grids)
        {
            new RectangleModel_Structureless_WithHole(exeFile, inputFileName, outputFileName).GetResult(out nodes, out grids);
        }
    }
}
