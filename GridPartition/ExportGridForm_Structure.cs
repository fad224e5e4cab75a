namespace GridPartition
{
    /// <summary>
    /// Asks for the folder the structured grid's corners.inp is written into.
    /// </summary>
    public class ExportGridForm_Structure : ExportFolderForm
    {
        public ExportGridForm_Structure()
            : base("导出网格（corners.inp）")
        {
        }
    }
}
