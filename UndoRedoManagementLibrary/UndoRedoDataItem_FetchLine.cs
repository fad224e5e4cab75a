/*
 * Bundles an add-line record with a line-interpolation record. Both properties start null and are
 * assigned by callers.
 */
namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_FetchLine : UndoRedoDataItemBase
    {
        public UndoRedoDataItem_AddLine DataItem_AddLine
        {
            get;
            set;
        }

        public UndoRedoDataItem_LineInterpolated DataItem_LineInterpolated
        {
            get;
            set;
        }
    }
}
