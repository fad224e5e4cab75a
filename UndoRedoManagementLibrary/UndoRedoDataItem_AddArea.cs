/*
 * Record for adding an area; it stores only the inherited Operator and Item.
 */
namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_AddArea : UndoRedoDataItemBase
    {

    }
}
