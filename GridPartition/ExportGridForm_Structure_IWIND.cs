/*
 * Adds a drop-down of corner numbers between the folder dialog's path row and its buttons.
 * BottomLeftPointOrder returns its selected index, which starts at 0.
 */
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Asks for the folder of the IWIND files and which corner of the grid is the bottom-left
    /// point (0 to 3).
    /// </summary>
    public class ExportGridForm_Structure_IWIND : ExportFolderForm
    {
        private Label label2;
        private ComboBox cbxBottomLeftPointOrder;

        public int BottomLeftPointOrder
        {
            // The items are added in order, so the index equals the shown number: choosing "2"
            // returns 2.
            get { return cbxBottomLeftPointOrder.SelectedIndex; }
        }

        public ExportGridForm_Structure_IWIND()
            : base("导出网格（IWIND）")
        {
            this.label2 = new Label { Name = "label2", Text = "左下角点：", Location = new System.Drawing.Point(12, 54), AutoSize = true };
            // DropDownList lets the user only pick one of the listed items, so the index stays
            // from 0 to 3 once set.
            this.cbxBottomLeftPointOrder = new ComboBox { Name = "cbxBottomLeftPointOrder", Location = new System.Drawing.Point(80, 50), Size = new System.Drawing.Size(120, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            this.cbxBottomLeftPointOrder.Items.AddRange(new object[] { "0", "1", "2", "3" });
            this.cbxBottomLeftPointOrder.SelectedIndex = 0;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbxBottomLeftPointOrder);
        }
    }
}
