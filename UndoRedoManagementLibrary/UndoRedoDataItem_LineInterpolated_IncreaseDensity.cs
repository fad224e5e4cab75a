/*
 * Record holding a single density flag beside the inherited Operator and Item.
 */
namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_LineInterpolated_IncreaseDensity : UndoRedoDataItemBase
    {
        public bool IsIncreaseDensity
        {
            get;
            set;
        }
    }
}
