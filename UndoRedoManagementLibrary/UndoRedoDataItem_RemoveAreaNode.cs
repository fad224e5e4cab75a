/*
 * Record for an area node; it stores only the inherited Operator and Item.
 */
namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_RemoveAreaNode : UndoRedoDataItemBase
    {

    }
}
