/*
 * Shows a fixed-size dialog with a path box, a browse button and OK and Cancel. OK closes the
 * dialog only when the trimmed text is not blank and names an existing directory, storing that
 * trimmed text in SelectedPath. Subclasses set the caption through the constructor and can add
 * their own controls.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Asks for the folder an export writes into; an empty or missing folder is refused.
    /// </summary>
    public class ExportFolderForm : Form
    {
        private Label label1;
        private TextBox tbxPath;
        private Button btnBrowse;
        protected Button btnSubmit;
        protected Button btnCancel;

        /// <summary>
        /// The chosen folder, set on OK.
        /// </summary>
        public string SelectedPath { get; private set; }

        public ExportFolderForm(string caption)
        {
            InitializeComponent();
            this.Text = caption;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The browser opens at whatever is typed in the box, and cancelling it leaves the box
            // as it was.
            FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = tbxPath.Text };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                tbxPath.Text = dialog.SelectedPath;
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Every check and the stored value use the trimmed text, so a path of only spaces
            // counts as empty.
            if (tbxPath.Text.Trim() == "")
            {
                MessageBox.Show("请选择输出目录！");
                return;
            }
            if (!Directory.Exists(tbxPath.Text.Trim()))
            {
                MessageBox.Show("输出目录不存在！");
                return;
            }
            this.SelectedPath = tbxPath.Text.Trim();
            // OK has no DialogResult of its own, so the dialog closes only here; after either
            // failed check it stays open.
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label { Name = "label1", Text = "输出目录：", Location = new System.Drawing.Point(12, 20), AutoSize = true };
            this.tbxPath = new TextBox { Name = "tbxPath", Location = new System.Drawing.Point(80, 16), Size = new System.Drawing.Size(250, 21) };
            this.btnBrowse = new Button { Name = "btnBrowse", Text = "浏览…", Location = new System.Drawing.Point(336, 15), Size = new System.Drawing.Size(60, 23) };
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            this.btnSubmit = new Button { Name = "btnSubmit", Text = "确定", Location = new System.Drawing.Point(124, 90), Size = new System.Drawing.Size(75, 23) };
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            this.btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new System.Drawing.Point(205, 90), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };

            this.AcceptButton = this.btnSubmit;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(410, 128);
            this.Controls.AddRange(new Control[] { this.label1, this.tbxPath, this.btnBrowse, this.btnSubmit, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }
    }
}
