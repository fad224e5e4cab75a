/*
 * Record for adding a line; it stores only the inherited Operator and Item.
 */
namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_AddLine : UndoRedoDataItemBase
    {

    }
}
