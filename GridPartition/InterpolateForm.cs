/*
 * The constructor fills three exclusive radio buttons, a value box and a density check box from a
 * line's current settings. OK validates the value, copies the choices into the four properties and
 * closes the dialog; Cancel leaves the properties at their defaults.
 */
using ModelManagement;
using System;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Asks how a line is interpolated: on its own vertices, by a count of segments or by a
    /// distance, and whether it is increased in density. Read the results only after OK.
    /// </summary>
    public class InterpolateForm : Form
    {
        private RadioButton rbUserPoints;
        private RadioButton rbCount;
        private RadioButton rbDistance;
        private Label label1;
        private TextBox tbxValue;
        private CheckBox chbxIncreaseDensity;
        private Button btnSubmit;
        private Button btnCancel;

        public bool IsInterpolateUserOriginalPoints { get; private set; }

        public InterpolateType InterpolateType { get; private set; }

        public double InterpolateValue { get; private set; }

        public bool IsIncreaseDensity { get; private set; }

        /// <summary>
        /// The dialog opens with the line's current settings.
        /// </summary>
        public InterpolateForm(bool isInterpolateUserOriginalPoints, InterpolateType interpolateType, double interpolateValue, bool isIncreaseDensity)
        {
            InitializeComponent();

            rbUserPoints.Checked = isInterpolateUserOriginalPoints;
            // Distance is chosen only for InterpolateDistance; any other type falls back to the
            // count radio, so exactly one radio ends up checked.
            rbDistance.Checked = !isInterpolateUserOriginalPoints && interpolateType == InterpolateType.InterpolateDistance;
            rbCount.Checked = !rbUserPoints.Checked && !rbDistance.Checked;
            // A value of 0 or below opens as an empty box.
            tbxValue.Text = interpolateValue > 0 ? interpolateValue.ToString() : "";
            chbxIncreaseDensity.Checked = isIncreaseDensity;
        }

        /// <summary>
        /// The value must be a number above 0, except when the line's own vertices are used.
        /// </summary>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // With the original-points radio the box is never parsed, so InterpolateValue is
            // stored as 0.
            double value = 0;
            // For example "abc", "0" and "-5" are refused, while "12.5" is accepted; parsing
            // follows the current culture.
            if (!rbUserPoints.Checked && (!double.TryParse(tbxValue.Text, out value) || value <= 0))
            {
                MessageBox.Show("请输入大于0的插值数值！");
                return;
            }
            this.IsInterpolateUserOriginalPoints = rbUserPoints.Checked;
            // This maps the radios back to types the constructor reads, so a line opened as
            // distance 5 returns as distance 5 when OK is pressed unchanged.
            this.InterpolateType = rbUserPoints.Checked ? InterpolateType.None : rbCount.Checked ? InterpolateType.InterpolateCountApplyEveryLine : InterpolateType.InterpolateDistance;
            this.InterpolateValue = value;
            this.IsIncreaseDensity = chbxIncreaseDensity.Checked;
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.rbUserPoints = new RadioButton { Name = "rbUserPoints", Text = "使用折线原有节点", Location = new System.Drawing.Point(24, 16), AutoSize = true };
            this.rbCount = new RadioButton { Name = "rbCount", Text = "按段数插值", Location = new System.Drawing.Point(24, 42), AutoSize = true };
            this.rbDistance = new RadioButton { Name = "rbDistance", Text = "按间距插值", Location = new System.Drawing.Point(24, 68), AutoSize = true };
            this.label1 = new Label { Name = "label1", Text = "段数/间距：", Location = new System.Drawing.Point(24, 100), AutoSize = true };
            this.tbxValue = new TextBox { Name = "tbxValue", Location = new System.Drawing.Point(110, 96), Size = new System.Drawing.Size(120, 21) };
            this.chbxIncreaseDensity = new CheckBox { Name = "chbxIncreaseDensity", Text = "加密", Location = new System.Drawing.Point(24, 128), AutoSize = true };
            this.btnSubmit = new Button { Name = "btnSubmit", Text = "确定", Location = new System.Drawing.Point(74, 160), Size = new System.Drawing.Size(75, 23) };
            this.btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new System.Drawing.Point(155, 160), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);

            this.AcceptButton = this.btnSubmit;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(260, 200);
            this.Controls.AddRange(new Control[] { this.rbUserPoints, this.rbCount, this.rbDistance, this.label1, this.tbxValue, this.chbxIncreaseDensity, this.btnSubmit, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "InterpolateForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "插值设置";
        }
    }
}
