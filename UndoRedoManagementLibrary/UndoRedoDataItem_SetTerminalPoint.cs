/*
 * Record for terminal points; it stores only the inherited Operator and Item.
 */
namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_SetTerminalPoint : UndoRedoDataItemBase
    {

    }
}
