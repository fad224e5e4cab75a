/*
 * Lists the area features of a feature set as grid rows with two check columns, one to mark a
 * block for partitioning and one to mark it for optimisation. When the user confirms, the checks
 * become two parallel lists. Setting AreaFeatureSet fills the table. The grid's row index serves
 * as the feature index, both when a chosen row is selected on AreaLayer and when results are
 * collected, so sorting is turned off. Submit gives OK only when at least one block is checked.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Lists the blocks, one row each, to choose which are partitioned and which of those are
    /// optimised. Choosing a row selects its block on the map.
    /// </summary>
    public class PartitionForm : Form
    {
        private DataGridView dataGridView1;
        private Button btnSubmit;
        private Button btnCancel;
        /// <summary>
        /// Backing table of the grid: column 0 holds the name, column 1 the partition check and
        /// column 2 the optimisation check; btnSubmit_Click reads the cells by these positions.
        /// </summary>
        private DataTable data;
        private IFeatureSet areaFeatureSet;

        public IMapFeatureLayer AreaLayer { get; set; }

        public IMapFeatureLayer LineLayer { get; set; }

        /// <summary>
        /// Setting the blocks fills one row per feature, in feature order.
        /// </summary>
        public IFeatureSet AreaFeatureSet
        {
            get { return areaFeatureSet; }
            set
            {
                areaFeatureSet = value;
                // Clearing first keeps row i matched to feature i when the set is replaced; the
                // value must not be null, since its Features are read.
                this.data.Rows.Clear();
                for (int i = 0; i < areaFeatureSet.Features.Count; i++)
                {
                    // Values follow the column order set in the constructor, and both checks start
                    // unchecked.
                    this.data.Rows.Add(areaFeatureSet.Features[i].DataRow["Name"], false, false);
                }
            }
        }

        /// <summary>
        /// Indexes into AreaFeatureSet.Features of the chosen blocks.
        /// </summary>
        public List<int> SelectedAreaFeatureIndexes { get; private set; }

        /// <summary>
        /// Whether each chosen block is optimised, in step with SelectedAreaFeatureIndexes.
        /// </summary>
        public List<bool> SelectedAreaFeatureOptimizations { get; private set; }

        public PartitionForm()
        {
            InitializeComponent();

            this.SelectedAreaFeatureIndexes = new List<int>();
            this.SelectedAreaFeatureOptimizations = new List<bool>();

            this.data = new DataTable();
            this.data.Columns.Add(new DataColumn("区块", typeof(string)));
            this.data.Columns.Add(new DataColumn("划分", typeof(bool)));
            this.data.Columns.Add(new DataColumn("优化", typeof(bool)));
            // Binding the view creates the three grid columns, so Columns[0] exists on the next
            // line.
            this.dataGridView1.DataSource = this.data.DefaultView;
            this.dataGridView1.Columns[0].ReadOnly = true;
            // Rows stay in feature order, so a row's index is its block's index.
            foreach (DataGridViewColumn column in this.dataGridView1.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            // Does nothing until both the layer and the feature set have been assigned.
            if (this.AreaLayer == null || this.areaFeatureSet == null)
                return;

            this.AreaLayer.ClearSelection();
            if (this.dataGridView1.SelectedRows.Count == 0)
                return;
            // MultiSelect is off, so the first selected row is the only one; its index is the
            // feature index because rows cannot be sorted, added or deleted.
            this.AreaLayer.Select(this.areaFeatureSet.Features[this.dataGridView1.SelectedRows[0].Index]);
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Commits a check box still in edit, so a box ticked just before Submit is counted.
            this.dataGridView1.EndEdit();
            this.SelectedAreaFeatureIndexes.Clear();
            this.SelectedAreaFeatureOptimizations.Clear();
            for (int i = 0; i < this.dataGridView1.Rows.Count; i++)
            {
                DataGridViewRow row = this.dataGridView1.Rows[i];
                // Anything other than a boxed true counts as unchecked, so no cast can fail.
                if (true.Equals(row.Cells[1].Value))
                {
                    this.SelectedAreaFeatureIndexes.Add(i);
                    // The optimisation flag is only kept for rows chosen for partitioning; an
                    // optimisation tick on an unchosen row is ignored.
                    this.SelectedAreaFeatureOptimizations.Add(true.Equals(row.Cells[2].Value));
                }
            }
            // With nothing chosen the dialog stays open and both lists stay empty.
            if (this.SelectedAreaFeatureIndexes.Count == 0)
            {
                MessageBox.Show("请选择要划分的区块！");
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.dataGridView1 = new DataGridView
            {
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                Location = new System.Drawing.Point(12, 12),
                MultiSelect = false,
                Name = "dataGridView1",
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                Size = new System.Drawing.Size(381, 200)
            };
            this.dataGridView1.SelectionChanged += new EventHandler(this.dataGridView1_SelectionChanged);
            this.btnSubmit = new Button { Name = "btnSubmit", Text = "确定", Location = new System.Drawing.Point(124, 225), Size = new System.Drawing.Size(75, 23) };
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            this.btnCancel = new Button { Name = "btnCancel", Text = "取消", Location = new System.Drawing.Point(205, 225), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };

            this.AcceptButton = this.btnSubmit;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(405, 262);
            this.Controls.AddRange(new Control[] { this.dataGridView1, this.btnSubmit, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "PartitionForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "网格划分";
        }
    }
}
