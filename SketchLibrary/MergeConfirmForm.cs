/*
 * A dialog that is given four flags describing the grids to merge, shows what exists in two labels
 * and sets the two checkboxes from those flags, then turns the ticks into two integer results. The
 * constructor builds the controls, stores the flags and applies them, in that order.
 * CheckIsNeedConfirmed reports whether there is any choice to offer and, when there is none, fills
 * in the results directly. Otherwise Submit writes both results and closes with OK. The flags are
 * the shared state read by the setup code, the checkbox handler and CheckIsNeedConfirmed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SketchLibrary
{
    /// <summary>
    /// Asks whether imported grids are merged and whether structured grids are merged as
    /// unstructured ones.
    /// </summary>
    public class MergeConfirmForm : Form
    {
        /// <summary>
        /// These four flags are assigned only in the constructor, so every later reader sees the
        /// values it was given.
        /// </summary>
        private bool includeStructure;
        private bool includeStructureless;
        private bool includeImportedGrids;
        private bool importedGridsStructure;

        private CheckBox chbxImportedGrid;
        private CheckBox chbxAsStructureless;
        private Button btnCancel;
        private Button btnSubmit;
        private Label label1;
        private Label label2;

        /// <summary>
        /// 导入的网格设置结果
        /// </summary>
        public int ImportedGridConfigResult
        {
            get;
            private set;
        }

        /// <summary>
        /// 结构化网格设置结果
        /// </summary>
        public int StructureConfigResult
        {
            get;
            private set;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first because it creates the controls. The flags must be
        /// stored before SetLabelAndCheckbox because it reads them.
        /// </summary>
        public MergeConfirmForm(bool includeImportedGrids, bool importedGridsStructure, bool includeStructure, bool includeStructureless)
        {
            InitializeComponent();

            this.includeStructure = includeStructure;
            this.includeStructureless = includeStructureless;
            this.includeImportedGrids = includeImportedGrids;
            this.importedGridsStructure = importedGridsStructure;

            SetLabelAndCheckbox();
        }

        /// <summary>
        /// With no imported grids, the import checkbox is disabled. When there are no structured
        /// grids, or both kinds exist, the as-unstructured box is forced checked and locked.
        /// </summary>
        private void SetLabelAndCheckbox()
        {
            // importedGridsStructure only changes label1 when imported grids exist; without them
            // the label ignores it.
            if (includeImportedGrids)
            {
                label1.Text = "有导入的网格，";
                if (importedGridsStructure)
                {
                    label1.Text += "是有结构的网格";
                }
                else
                {
                    label1.Text += "是无结构的网格";
                }
            }
            else
            {
                label1.Text = "没有导入的网格";
                // Nothing else in the code checks this box, so while it is disabled it stays
                // unchecked and Submit gives ImportedGridConfigResult 2.
                chbxImportedGrid.Enabled = false;
            }

            // With structured grids only (true, false), the as-unstructured box stays enabled and
            // unchecked, so Submit gives StructureConfigResult 1 unless the user ticks it.
            if (includeStructure)
            {
                if (includeStructureless)
                {
                    label2.Text = "划分好的网格既有有结构的，也有无结构的";
                    chbxAsStructureless.Checked = true;
                    chbxAsStructureless.Enabled = false;
                }
                else
                {
                    label2.Text = "划分好的网格只有有结构的";
                }
            }
            else
            {
                if (includeStructureless)
                {
                    label2.Text = "划分好的网格只有无结构的";
                }
                else
                {
                    label2.Text = "没有划分好的网格";
                }

                // This lock applies both when only unstructured grids exist and when there are
                // none, so Submit then always gives StructureConfigResult 2.
                chbxAsStructureless.Checked = true;
                chbxAsStructureless.Enabled = false;
            }
        }

        /// <summary>
        /// 检查是否需要确认
        /// </summary>
        /// <returns></returns>
        public bool CheckIsNeedConfirmed()
        {
            // The results set here match what Submit would give. Without imported grids the import
            // box is disabled and unchecked, giving 2. Without structured grids the
            // as-unstructured box is locked checked, giving 2.
            if (includeImportedGrids)
            {
                return true;
            }
            else if (includeStructure)
            {
                return true;
            }
            else
            {
                this.ImportedGridConfigResult = 2;
                this.StructureConfigResult = 2;
                return false;
            }
        }

        /// <summary>
        /// Re-evaluates the as-unstructured lock. It stays unlocked only while every grid to merge
        /// is structured; otherwise it is forced checked, as SetLabelAndCheckbox does for mixed
        /// grids.
        /// </summary>
        private void chbxImportedGrid_CheckedChanged(object sender, EventArgs e)
        {
            // For example, with structured imported grids and no unstructured ones, ticking the
            // import box unlocks the other box even if includeStructure is false. Unticking it
            // then locks and checks it again. Any earlier untick by the user is lost.
            if (chbxImportedGrid.Checked)
            {
                if (importedGridsStructure && !includeStructureless)
                {
                    chbxAsStructureless.Enabled = true;
                }
                else
                {
                    chbxAsStructureless.Checked = true;
                    chbxAsStructureless.Enabled = false;
                }
            }
            else
            {
                if (includeStructure && !includeStructureless)
                {
                    chbxAsStructureless.Enabled = true;
                }
                else
                {
                    chbxAsStructureless.Checked = true;
                    chbxAsStructureless.Enabled = false;
                }
            }
        }

        /// <summary>
        /// ImportedGridConfigResult is 1 to merge imported grids and 2 otherwise.
        /// StructureConfigResult is 2 when merging as unstructured and 1 otherwise. Cancel leaves
        /// both at 0 unless CheckIsNeedConfirmed set them.
        /// </summary>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            if (chbxImportedGrid.Checked)
            {
                this.ImportedGridConfigResult = 1;
            }
            else
            {
                this.ImportedGridConfigResult = 2;
            }

            if (chbxAsStructureless.Checked)
            {
                this.StructureConfigResult = 2;
            }
            else
            {
                this.StructureConfigResult = 1;
            }

            // Assigning DialogResult closes a modal form. Cancel needs no handler because its
            // DialogResult is set in InitializeComponent.
            this.DialogResult = DialogResult.OK;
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
        /// AcceptButton and CancelButton make Enter act as Submit and Esc as Cancel. The "label1"
        /// texts set here are replaced by SetLabelAndCheckbox.
        /// </summary>
        private void InitializeComponent()
        {
            this.chbxImportedGrid = new System.Windows.Forms.CheckBox();
            this.chbxAsStructureless = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // chbxImportedGrid
            // 
            this.chbxImportedGrid.AutoSize = true;
            this.chbxImportedGrid.Location = new System.Drawing.Point(39, 80);
            this.chbxImportedGrid.Name = "chbxImportedGrid";
            this.chbxImportedGrid.Size = new System.Drawing.Size(108, 16);
            this.chbxImportedGrid.TabIndex = 0;
            this.chbxImportedGrid.Text = "合并导入的网格";
            this.chbxImportedGrid.UseVisualStyleBackColor = true;
            this.chbxImportedGrid.CheckedChanged += new System.EventHandler(this.chbxImportedGrid_CheckedChanged);
            // 
            // chbxAsStructureless
            // 
            this.chbxAsStructureless.AutoSize = true;
            this.chbxAsStructureless.Location = new System.Drawing.Point(171, 80);
            this.chbxAsStructureless.Name = "chbxAsStructureless";
            this.chbxAsStructureless.Size = new System.Drawing.Size(216, 16);
            this.chbxAsStructureless.TabIndex = 0;
            this.chbxAsStructureless.Text = "有结构网格作为无结构网格进行合并";
            this.chbxAsStructureless.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(216, 129);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(135, 129);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 23);
            this.btnSubmit.TabIndex = 3;
            this.btnSubmit.Text = "确定";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(39, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "label1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(39, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "label1";
            // 
            // MergeConfirmForm
            // 
            this.AcceptButton = this.btnSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(426, 175);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.chbxAsStructureless);
            this.Controls.Add(this.chbxImportedGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "MergeConfirmForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "合并确认";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
