namespace GridPartition
{
    /// <summary>
    /// Asks for the folder rectangle.mesh and triangle.mesh are written into.
    /// </summary>
    public class ExportMikeForm : ExportFolderForm
    {
        public ExportMikeForm()
            : base("导出网格（Mike21）")
        {
        }
    }
}
