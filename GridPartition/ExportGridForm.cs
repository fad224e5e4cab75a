/*
 * Collects export choices for an unstructured grid: the Mike21 radio, checked at start, or the
 * file radio with a path, plus five check boxes. The IsSelected properties and ExportMike read the
 * controls at call time, while ExportFile is set only when OK passes its check and closes the
 * dialog.
 */
using System;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Asks how an unstructured grid is exported: as Mike21 meshes (a folder is asked next), or
    /// into one file with the chosen parts. An empty file path is refused.
    /// </summary>
    public class ExportGridForm : Form
    {
        private RadioButton rbMike;
        private RadioButton rbFile;
        private TextBox tbxFile;
        private Button btnBrowse;
        /// <summary>
        /// Node and Unit start checked; the other three start cleared.
        /// </summary>
        private CheckBox chbxNode;
        private CheckBox chbxUnit;
        private CheckBox chbxUnit_I;
        private CheckBox chbxUnit_J;
        private CheckBox chbxUnit_Eve;
        private Button btnSubmit;
        private Button btnCancel;

        public bool ExportMike { get { return rbMike.Checked; } }

        /// <summary>
        /// Holds the trimmed box text even when Mike21 is chosen, so it may then be empty.
        /// </summary>
        public string ExportFile { get; private set; }

        public bool IsSelectedNode { get { return chbxNode.Checked; } }

        public bool IsSelectedUnit { get { return chbxUnit.Checked; } }

        public bool IsSelectedUnit_I { get { return chbxUnit_I.Checked; } }

        public bool IsSelectedUnit_J { get { return chbxUnit_J.Checked; } }

        public bool IsSelectedUnit_Eve { get { return chbxUnit_Eve.Checked; } }

        public ExportGridForm()
        {
            InitializeComponent();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // A chosen file also checks the file radio, so a browsed path is used without a second
            // click.
            SaveFileDialog dialog = new SaveFileDialog { Filter = "文本文件|*.txt|所有文件|*.*" };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                tbxFile.Text = dialog.FileName;
                rbFile.Checked = true;
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // The path is required only for the file radio; with Mike21 checked an empty box
            // passes.
            if (rbFile.Checked && tbxFile.Text.Trim() == "")
            {
                MessageBox.Show("请选择输出文件！");
                return;
            }
            this.ExportFile = tbxFile.Text.Trim();
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.rbMike = new RadioButton { Name = "rbMike", Text = "Mike21 格式（rectangle.mesh、triangle.mesh）", Location = new System.Drawing.Point(24, 16), AutoSize = true, Checked = true };
            this.rbFile = new RadioButton { Name = "rbFile", Text = "输出到文件：", Location = new System.Drawing.Point(24, 46), AutoSize = true };
            this.tbxFile = new TextBox { Name = "tbxFile", Location = new System.Drawing.Point(120, 44), Size = new System.Drawing.Size(210, 21) };
            this.btnBrowse = new Button { Name = "btnBrowse", Text = "浏览…", Location = new System.Drawing.Point(336, 43), Size = new System.Drawing.Size(60, 23) };
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            this.chbxNode = new CheckBox { Name = "chbxNode", Text = "节点", Location = new System.Drawing.Point(44, 78), AutoSize = true, Checked = true };
            this.chbxUnit = new CheckBox { Name = "chbxUnit", Text = "单元", Location = new System.Drawing.Point(104, 78), AutoSize = true, Checked = true };
            this.chbxUnit_I = new CheckBox { Name = "chbxUnit_I", Text = "单元I", Location = new System.Drawing.Point(164, 78), AutoSize = true };
            this.chbxUnit_J = new CheckBox { Name = "chbxUnit_J", Text = "单元J", Location = new System.Drawing.Point(224, 78), AutoSize = true };
            this.chbxUnit_Eve = new CheckBox { Name = "chbxUnit_Eve", Text = "单元高程", Location = new System.Drawing.Point(284, 78), AutoSize = true };
            this.btnSubmit = new Button { Name = "btnSubmit", Text = "确定", Location = new System.Drawing.Point(124, 116), Size = new System.Drawing.Size(75, 23) };
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            this.btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new System.Drawing.Point(205, 116), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };

            this.AcceptButton = this.btnSubmit;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(410, 154);
            this.Controls.AddRange(new Control[] { this.rbMike, this.rbFile, this.tbxFile, this.btnBrowse, this.chbxNode, this.chbxUnit, this.chbxUnit_I, this.chbxUnit_J, this.chbxUnit_Eve, this.btnSubmit, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ExportGridForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "导出网格";
        }
    }
}
