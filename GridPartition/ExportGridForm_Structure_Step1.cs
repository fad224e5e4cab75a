/*
 * Two radio buttons choose the format, with corners.inp checked at start. Both buttons carry a
 * DialogResult, so either one closes the dialog without a click handler.
 */
using System;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Asks which format a structured grid is exported in: 0 for corners.inp, 1 for IWIND.
    /// </summary>
    public class ExportGridForm_Structure_Step1 : Form
    {
        private RadioButton rbCorners;
        private RadioButton rbIWIND;
        private Button btnSubmit;
        private Button btnCancel;

        public int SelectFormat
        {
            get { return rbCorners.Checked ? 0 : 1; }
        }

        public ExportGridForm_Structure_Step1()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.rbCorners = new RadioButton { Name = "rbCorners", Text = "Mike21 格式（corners.inp）", Location = new System.Drawing.Point(24, 16), AutoSize = true, Checked = true };
            this.rbIWIND = new RadioButton { Name = "rbIWIND", Text = "IWIND 格式（gridext.inp、cell.inp、depdat.inp）", Location = new System.Drawing.Point(24, 44), AutoSize = true };
            this.btnSubmit = new Button { Name = "btnSubmit", Text = "确定", Location = new System.Drawing.Point(124, 84), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.OK };
            this.btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new System.Drawing.Point(205, 84), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };

            this.AcceptButton = this.btnSubmit;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(410, 122);
            this.Controls.AddRange(new Control[] { this.rbCorners, this.rbIWIND, this.btnSubmit, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ExportGridForm_Structure_Step1";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "导出网格";
        }
    }
}
