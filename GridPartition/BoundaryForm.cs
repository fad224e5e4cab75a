using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace GridPartition
{
    public partial class BoundaryForm : Form
    {
        public BoundaryForm()
        {
            InitializeComponent();

            // The table has one row per side; LineIndex maps a grid row back to AreaFeature.Lines.
            this.data = new DataTable();
            this.data.Columns.Add(new DataColumn("LineIndex", typeof(int)));
            this.data.Columns.Add(new DataColumn("I1", typeof(bool)));
            this.data.Columns.Add(new DataColumn("J1", typeof(bool)));

            // Unticked cells default to false so that reading them gives false instead of DBNull.
            this.data.Columns[1].DefaultValue = false;
            this.data.Columns[2].DefaultValue = false;

            this.dataGridView1.DataSource = this.data.DefaultView;
            this.dataGridView1.Columns[0].ReadOnly = true;
        }

        private SketchAreaFeature areaFeature = null;
        public SketchAreaFeature AreaFeature
        {
            get { return areaFeature; }
            set
            {
                areaFeature = value;
                // Setting the feature rebuilds the grid at once, so assign it after the
                // constructor has built the table.
                this.Init();
            }
        }

        public IMapFeatureLayer AreaLayer { get; set; }
        public IMapFeatureLayer LineLayer { get; set; }

        private DataTable data = null;

        private void Init()
        {
            if (areaFeature == null)
                return;

            if (this.areaFeature.DataRow != null &&
                this.areaFeature.DataRow.Table.Columns.Contains("Name"))
            {
                this.Text = "边界设置 " + this.areaFeature.DataRow["Name"];
            }
            else
            {
                this.Text = "边界设置";
            }

            this.data.Rows.Clear();
            for (int i = 0; i < areaFeature.Lines.Count; i++)
            {
                DataRow row = this.data.NewRow();
                row["LineIndex"] = i;
                this.data.Rows.Add(row);
                // A stored type and number, e.g. "I" with 1, rebuild the "I1" tick; a side
                // numbered 2 shows no tick.
                string lineType = areaFeature.Lines[i].LineType.ToUpper();
                int lineTypeNumber = 0;
                areaFeature.LineTypeNumbers.TryGetValue(areaFeature.Lines[i], out lineTypeNumber);
                switch (lineType + lineTypeNumber)
                {
                    case "I1": row["I1"] = true; break;
                    case "J1": row["J1"] = true; break;
                }
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (this.LineLayer == null)
                return;

            // Map selection follows the grid's selected row so the user can see which side is
            // being edited.
            this.LineLayer.ClearSelection();
            if (this.dataGridView1.SelectedRows == null ||
                this.dataGridView1.SelectedRows.Count == 0 ||
                this.LineLayer.DataSet == null ||
                this.LineLayer.DataSet.Features == null)
                return;

            DataGridViewRow row = this.dataGridView1.SelectedRows[0];
            int index = Convert.ToInt32(row.Cells["LineIndex"].Value);
            SketchLineFeature line = this.AreaFeature.Lines[index];
            this.LineLayer.Select(line);
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 1 && e.ColumnIndex != 2)
                return;

            DataGridViewCell cell = this.dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
            bool value = false;
            // A new row's cell can still hold DBNull before its default shows through, so it is
            // read as unticked.
            if(!(cell.Value is DBNull))
            {
                value = Convert.ToBoolean(cell.Value);
            }
            bool newValue = !value;
            cell.Value = newValue;

            // Unticking needs no follow-up; only a new tick forces the other cells off.
            if (!newValue)
                return;

            cell = null;
            if (e.ColumnIndex == 1)
            {
                cell = this.dataGridView1.Rows[e.RowIndex].Cells[2];
            }
            else if (e.ColumnIndex == 2)
            {
                cell = this.dataGridView1.Rows[e.RowIndex].Cells[1];
            }
            if (cell != null)
                cell.Value = false;

            cell = null;
            if (e.ColumnIndex == 1)
            {
                switch (e.RowIndex)
                {
                    // Ticking I1 on one side clears J1 on its opposite side, because opposite
                    // sides share a direction and cannot be I1 and J1 at once.
                    case 0: cell = this.dataGridView1.Rows[2].Cells[2]; break;
                    case 1: cell = this.dataGridView1.Rows[3].Cells[2]; break;
                    case 2: cell = this.dataGridView1.Rows[0].Cells[2]; break;
                    case 3: cell = this.dataGridView1.Rows[1].Cells[2]; break;
                }
            }
            else if (e.ColumnIndex == 2)
            {
                switch (e.RowIndex)
                {
                    case 0: cell = this.dataGridView1.Rows[2].Cells[1]; break;
                    case 1: cell = this.dataGridView1.Rows[3].Cells[1]; break;
                    case 2: cell = this.dataGridView1.Rows[0].Cells[1]; break;
                    case 3: cell = this.dataGridView1.Rows[1].Cells[1]; break;
                }
            }
            if (cell != null)
            {
                cell.Value = false;
            }
            // Only one row may hold the tick in a column, so every other row in the clicked column
            // is cleared.
            for (int i = 0; i < this.dataGridView1.Rows.Count; ++i)
            {
                if (i == e.RowIndex) continue;
                this.dataGridView1.Rows[i].Cells[e.ColumnIndex].Value = false;
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            bool value1 = false, value2 = false;

            for (int i = 0; i < this.dataGridView1.Rows.Count; ++i)
            {
                DataGridViewRow row = this.dataGridView1.Rows[i];
                value1 = Convert.ToBoolean(row.Cells[1].Value);
                value2 = Convert.ToBoolean(row.Cells[2].Value);
                if (value1 && value2)
                {
                    MessageBox.Show("第 " + i + " 行的I1、J1的值不能相同！");
                    return;
                }
            }

            // The checks below assume exactly four rows and throw if the block has fewer sides.
            DataGridViewRow row0 = this.dataGridView1.Rows[0], row1 = this.dataGridView1.Rows[1],
                row2 = this.dataGridView1.Rows[2], row3 = this.dataGridView1.Rows[3];

            value1 = Convert.ToBoolean(row0.Cells[1].Value);
            value2 = Convert.ToBoolean(row2.Cells[1].Value);
            if (value1 && value2)
            {
                MessageBox.Show("第0、2行的I1的值不能相同！");
                return;
            }
            value1 = Convert.ToBoolean(row0.Cells[2].Value);
            value2 = Convert.ToBoolean(row2.Cells[2].Value);
            if (value1 && value2)
            {
                MessageBox.Show("第0、2行的J1的值不能相同！");
                return;
            }
            value1 = Convert.ToBoolean(row1.Cells[1].Value);
            value2 = Convert.ToBoolean(row3.Cells[1].Value);
            if (value1 && value2)
            {
                MessageBox.Show("第1、3行的I1的值不能相同！");
                return;
            }
            value1 = Convert.ToBoolean(row1.Cells[2].Value);
            value2 = Convert.ToBoolean(row3.Cells[2].Value);
            if (value1 && value2)
            {
                MessageBox.Show("第1、3行的J1的值不能相同！");
                return;
            }

            // Each of I1 and J1 must be ticked exactly once; zero or two ticks is rejected here.
            int iCount = 0, jCount = 0;
            for (int i = 0; i < this.dataGridView1.Rows.Count; ++i)
            {
                DataGridViewRow row = this.dataGridView1.Rows[i];
                bool value = false;
                value = Convert.ToBoolean(row.Cells[1].Value);
                if(value) { iCount++; }
                value = Convert.ToBoolean(row.Cells[2].Value);
                if(value) { jCount++; }
            }
            if (iCount != 1)
            {
                MessageBox.Show("第I1列最多只能选一个，且必须选择一个！");
                return;
            }
            if (jCount != 1)
            {
                MessageBox.Show("第J1列最多只能选一个，且必须选择一个！");
                return;
            }

            for (int i = 0; i < this.dataGridView1.Rows.Count; ++i)
            {
                DataGridViewRow row = this.dataGridView1.Rows[i];
                string lineType = string.Empty;
                bool value = false;
                value = Convert.ToBoolean(row.Cells[1].Value);
                if (value)
                    lineType = "I";
                else
                {
                    value = Convert.ToBoolean(row.Cells[2].Value);
                    if (value)
                        lineType = "J";
                    else
                    {
                        // Rows i and (i + 2) % 4 are opposite sides, so 0 pairs with 2 and 1 with
                        // 3; an unticked side takes the direction of the side across from it.
                        int index = (i + 2) % 4;
                        row = this.dataGridView1.Rows[index];
                        value = Convert.ToBoolean(row.Cells[1].Value);
                        if (value)
                            lineType = "I";
                        else
                        {
                            value = Convert.ToBoolean(row.Cells[2].Value);
                            if (value)
                                lineType = "J";
                        }
                    }
                }
                if (string.IsNullOrEmpty(lineType))
                {
                    MessageBox.Show("未识别出边类型(" + i + ")！");
                    return;
                }

                SketchLineFeature line = this.AreaFeature.Lines[Convert.ToInt32(this.dataGridView1.Rows[i].Cells["LineIndex"].Value)];
                if (!(line.LineType == "I" || line.LineType == "J"))
                    continue;
                if (lineType == line.LineType)
                    continue;
                foreach (SketchAreaFeature area in this.AreaLayer.DataSet.Features)
                {
                    if (area.BlockType != BlockType.Rectangle || !area.Lines.Contains(line))
                        continue;
                    // A shared side cannot change direction here while another grid block still
                    // uses its current direction.
                    if (area != this.AreaFeature)
                    {
                        MessageBox.Show("第" + i + "行的边已经在\"" + area.DataRow["Name"].ToString() + "\"中设置为" + line.LineType + "型！");
                        return;
                    }
                }
            }

            // The undo item is stored before anything changes, and the redo list is cleared
            // because a new edit cuts off older redo steps.
            UndoRedoDataItem_SetLineType item = new UndoRedoDataItem_SetLineType();
            item.Operator = UndoRedoManagementLibrary.Operator.SetLineType;
            item.Item = this.AreaFeature;
            // The before-images of the area row and of each line row are taken here, ahead of the
            // writes below.
            item.OriginalAreaDataRowItemArray = this.areaFeature.DataRow.ItemArray;
            UndoRedoManagement.Instance.Add(item);
            UndoRedoManagement.Instance.RedoList.Clear();
            foreach (SketchLineFeature line in this.AreaFeature.Lines)
            {
                item.OriginalLineDataRowItemArray.Add(line.DataRow.ItemArray);
            }
            for (int i = 0; i < this.dataGridView1.Rows.Count; ++i)
            {
                DataGridViewRow row = this.dataGridView1.Rows[i];
                SketchLineFeature line = this.AreaFeature.Lines[Convert.ToInt32(row.Cells["LineIndex"].Value)];
                bool value = false;
                value = Convert.ToBoolean(row.Cells[1].Value);
                if (value)
                {
                    line.LineType = "I";
                    this.AreaFeature.LineTypeNumbers[line] = 1;
                }
                else
                {
                    value = Convert.ToBoolean(row.Cells[2].Value);
                    if (value)
                    {
                        line.LineType = "J";
                        this.AreaFeature.LineTypeNumbers[line] = 1;
                    }
                    else
                    {
                        int index = (i + 2) % 4;
                        row = this.dataGridView1.Rows[index];
                        value = Convert.ToBoolean(row.Cells[1].Value);
                        if (value)
                            line.LineType = "I";
                        else
                        {
                            value = Convert.ToBoolean(row.Cells[2].Value);
                            if (value)
                                line.LineType = "J";
                        }
                        // A side that inherits its direction from the opposite side gets number 2,
                        // and a ticked side gets 1; this number is what Init reads back as "I1" or
                        // "J1".
                        this.AreaFeature.LineTypeNumbers[line] = 2;
                    }
                }

                // The label lists every grid block that uses this line as "Name:I1" style entries,
                // one per text line, so a shared side shows its number in each block. The list
                // always holds at least this form's own block.
                List<SketchAreaFeature> featureList = (from item0 in this.AreaLayer.DataSet.Features select new { item = item0, feature = item0 as SketchAreaFeature })
                        .Where(c => c.feature != null && c.feature.BlockType == BlockType.Rectangle && c.feature.Lines.Contains(line))
                        .Select(c => c.feature).ToList();
                string display = featureList[0].DataRow["Name"] + ":" + line.LineType + featureList[0].LineTypeNumbers[line];
                for(int j = 1; j < featureList.Count; ++j)
                {
                    display += "\r\n" + featureList[j].DataRow["Name"] + ":" + line.LineType + featureList[j].LineTypeNumbers[line];
                }
                line.DataRow["Display"] = display;
            }
            // F4 keeps the side numbers in side order, separated by commas, e.g. "1,2,2,1".
            SketchLineFeature side = this.AreaFeature.Lines[0];
            string sideNumbers = this.AreaFeature.LineTypeNumbers[side].ToString();
            for (int i = 1; i < this.AreaFeature.Lines.Count; ++i)
            {
                side = this.AreaFeature.Lines[i];
                sideNumbers += "," + this.AreaFeature.LineTypeNumbers[side];
            }
            this.AreaFeature.DataRow["F4"] = sideNumbers;

            // The after-images are captured only once every write is done, so redo can restore the
            // full final state.
            item.AreaDataRowItemArray = this.areaFeature.DataRow.ItemArray;
            foreach (SketchLineFeature line in this.AreaFeature.Lines)
            {
                item.LineDataRowItemArray.Add(line.DataRow.ItemArray);
            }
            // Setting DialogResult closes the modal dialog and tells the caller to restyle the
            // lines.
            this.DialogResult = DialogResult.OK;
        }
    }
}
