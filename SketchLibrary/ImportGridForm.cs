/*
 * Asks whether the grid file to import is structured or unstructured. The structured option starts
 * checked. Submit, or Enter, copies its state into Grid_Structure and returns OK. Cancel, or
 * Escape, returns Cancel and leaves Grid_Structure at its default of false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SketchLibrary
{
    /// <summary>
    /// Asks which kind of grid file is imported: a structured grid (*.inp) or an unstructured
    /// grid (*.txt).
    /// </summary>
    public class ImportGridForm : Form
    {
        private RadioButton rbtnStructure;
        private RadioButton rbtnStructureless;
        private Button btnCancel;
        private Button btnSubmit;

        /// <summary>
        /// 是否为结构网格：true 为结构网格(*.inp)，false 为非结构网格(*.txt)
        /// </summary>
        public bool Grid_Structure
        {
            get;
            private set;
        }

        private System.ComponentModel.IContainer components = null;

        public ImportGridForm()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Both radio buttons sit directly on the form, so exactly one is checked and the other
            // need not be read.
            this.Grid_Structure = rbtnStructure.Checked;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// components is never assigned here, so only base disposal takes effect.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rbtnStructure = new System.Windows.Forms.RadioButton();
            this.rbtnStructureless = new System.Windows.Forms.RadioButton();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rbtnStructure
            // 
            this.rbtnStructure.AutoSize = true;
            this.rbtnStructure.Checked = true;
            this.rbtnStructure.Location = new System.Drawing.Point(39, 24);
            this.rbtnStructure.Name = "rbtnStructure";
            this.rbtnStructure.Size = new System.Drawing.Size(125, 16);
            this.rbtnStructure.TabIndex = 0;
            this.rbtnStructure.TabStop = true;
            this.rbtnStructure.Text = "结构网格(*.inp)";
            this.rbtnStructure.UseVisualStyleBackColor = true;
            // 
            // rbtnStructureless
            // 
            this.rbtnStructureless.AutoSize = true;
            this.rbtnStructureless.Location = new System.Drawing.Point(39, 52);
            this.rbtnStructureless.Name = "rbtnStructureless";
            this.rbtnStructureless.Size = new System.Drawing.Size(137, 16);
            this.rbtnStructureless.TabIndex = 1;
            this.rbtnStructureless.Text = "非结构网格(*.txt)";
            this.rbtnStructureless.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(140, 90);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(59, 90);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 23);
            this.btnSubmit.TabIndex = 2;
            this.btnSubmit.Text = "确定";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // ImportGridForm
            // 
            this.AcceptButton = this.btnSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 135);
            this.Controls.Add(this.rbtnStructure);
            this.Controls.Add(this.rbtnStructureless);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSubmit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ImportGridForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "导入网格";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
