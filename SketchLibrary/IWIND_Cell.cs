using System.Collections.Generic;
using GridLibrary;
using ModelManagement;
using DotSpatial.Data;
using System.Windows.Forms;

namespace SketchLibrary
{
    public class IWIND_Cell 
    {
        public int MinI
        {
            get;
            private set;
        }

        public int MaxI
        {
            get;
            private set;
        }

        public int MinJ
        {
            get;
            private set;
        }

        public int MaxJ
        {
            get;
            private set;
        }

        public int Rows
        {
            get;
            private set;
        }

        public int Columns
        {
            get;
            private set;
        }

        public IWIND_Cell(int minI, int maxI, int minJ, int maxJ)
        {
            this.MinI = minI;
            this.MaxI = maxI;
            this.MinJ = minJ;
            this.MaxJ = maxJ;
            this.Rows = maxJ - minJ + 1 + 4;
            this.Columns = maxI - minI + 1 + 4;
        }

        /// <summary>
        /// 计算单元细胞数据
        /// </summary>
        /// <param name="grids"></param>
        /// <returns></returns>
        public int[,] GetCellData(IEnumerable<SketchMergedGridFeature> grids)
        {
            int[,] cell = new int[Rows, Columns]; 

            foreach (SketchMergedGridFeature sgf in grids)
            {
                int i = GetIndexFromI(sgf.Grid.I);
                int j = GetIndexFromJ(sgf.Grid.J);

                if (j == -1 || i == -1)
                    continue;

                // Rows are indexed by j and columns by i. 5 marks an occupied cell, and grids
                // outside the range were skipped above.
                cell[j, i] = 5;
            }

            for (int j = 1; j < Rows - 1; j++)
            {
                for (int i = 1; i < Columns - 1; i++)
                {
                    if (cell[j, i] != 0)
                        continue;

                    // True when any of the eight neighbours is 5, so every empty cell touching an
                    // occupied one becomes 9. Cells set to 9 are not 5, so the ring does not
                    // spread further. The margin keeps the ring inside the scanned interior and
                    // leaves the outermost border at 0.
                    if (!(cell[j - 1, i - 1] != 5 && cell[j - 1, i] != 5 && cell[j - 1, i + 1] != 5 && 
                        cell[j, i + 1] != 5 && cell[j + 1, i + 1] != 5 && cell[j + 1, i] != 5 && cell[j + 1, i - 1] != 5) ||
                        cell[j, i - 1] == 5)
                        cell[j, i] = 9;
                }
            }

            return cell;
        }

        private int GetIndexFromI(int i)
        {
            if (i < MinI || i > MaxI)
                return -1;

            return i - MinI + 2;
        }

        private int GetIndexFromJ(int j)
        {
            if (j < MinJ || j > MaxJ)
                return -1;

            // With MinJ 0 and MaxJ 4, J 4 maps to row 2 and J 0 maps to row 6.
            return MaxJ - j + 2;
        }
    }
}
