/*
 * Modal dialog that shows the computed minimum and maximum elevation read-only and lets the user
 * choose the value range used for colouring. The caller should read MinValue and MaxValue only
 * after ShowDialog returns OK. On Cancel they keep whatever they already held.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SketchLibrary
{
    public class ElevationColorForm : Form
    {
        private GroupBox groupBox1;
        private TextBox tbxCalMin;
        private Label label2;
        private TextBox tbxCalMax;
        private Label label1;
        private GroupBox groupBox2;
        private TextBox tbxMin;
        private Label label3;
        private TextBox tbxMax;
        private Label label4;
        private Button btnCancel;
        private Button btnSubmit;

        public double MinValue
        {
            get;
            private set;
        }

        public double MaxValue
        {
            get;
            private set;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The first two arguments fill the disabled result boxes, and the last two prefill the
        /// editable range boxes.
        /// </summary>
        public ElevationColorForm(double minElevation, double maxElevation, double minValue, double maxValue)
        {
            InitializeComponent();

            tbxCalMin.Text = minElevation.ToString();
            tbxCalMax.Text = maxElevation.ToString();

            tbxMin.Text = minValue.ToString();
            tbxMax.Text = maxValue.ToString();
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            if (tbxMin.Text == "")
                MessageBox.Show("请输入关注值的最小值！");
            else if (tbxMax.Text == "")
                MessageBox.Show("请输入关注值的最大值！");
            else
            {
                try
                {
                    this.MinValue = Convert.ToDouble(tbxMin.Text);
                }
                catch
                {
                    MessageBox.Show("关注值的最小值格式错误！");
                    return;
                }
                try
                {
                    this.MaxValue = Convert.ToDouble(tbxMax.Text);
                }
                catch
                {
                    MessageBox.Show("关注值的最大值格式错误！");
                    return;
                }
                if (MaxValue <= MinValue)
                    MessageBox.Show("关注值的最大值不能小于等于最小值！");
                else
                    this.DialogResult = DialogResult.OK;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. btnCancel's DialogResult and the form's CancelButton let Escape or
        /// the Cancel button close the dialog without going through btnSubmit_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbxCalMin = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxCalMax = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbxMin = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbxMax = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbxCalMin);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tbxCalMax);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(35, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(433, 68);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "计算结果";
            // 
            // tbxCalMin
            // 
            this.tbxCalMin.Enabled = false;
            this.tbxCalMin.Location = new System.Drawing.Point(281, 24);
            this.tbxCalMin.Name = "tbxCalMin";
            this.tbxCalMin.Size = new System.Drawing.Size(130, 21);
            this.tbxCalMin.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(234, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "最小值";
            // 
            // tbxCalMax
            // 
            this.tbxCalMax.Enabled = false;
            this.tbxCalMax.Location = new System.Drawing.Point(54, 24);
            this.tbxCalMax.Name = "tbxCalMax";
            this.tbxCalMax.Size = new System.Drawing.Size(130, 21);
            this.tbxCalMax.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "最大值";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbxMin);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.tbxMax);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(35, 100);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(433, 68);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "关注范围";
            // 
            // tbxMin
            // 
            this.tbxMin.Location = new System.Drawing.Point(281, 24);
            this.tbxMin.Name = "tbxMin";
            this.tbxMin.Size = new System.Drawing.Size(130, 21);
            this.tbxMin.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(234, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 12);
            this.label3.TabIndex = 2;
            this.label3.Text = "最小值";
            // 
            // tbxMax
            // 
            this.tbxMax.Location = new System.Drawing.Point(54, 24);
            this.tbxMax.Name = "tbxMax";
            this.tbxMax.Size = new System.Drawing.Size(130, 21);
            this.tbxMax.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "最大值";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(254, 202);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(173, 202);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 23);
            this.btnSubmit.TabIndex = 6;
            this.btnSubmit.Text = "确定";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // ElevationColorForm
            // 
            this.AcceptButton = this.btnSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(503, 251);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ElevationColorForm";
            this.ShowIcon = false;
            this.Text = "网格高程设置";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

    }
}
