/*
 * Lists the editing actions an undo record can be tagged with. Values start at 1, so an Operator
 * property left at its default of 0 matches no member.
 */
namespace UndoRedoManagementLibrary
{
    public enum Operator
    {
        AddLine = 1,
        AddPoint = 2,
        AddArea = 3,
        AddMergedGrid = 4,
        MovePoint_Line = 5,
        MovePoint_MergedGridNode = 6,
        SetTerminalPoint = 7,
        SetLineType = 8,
        Interpolate = 9,
        FetchLine = 10,
        RemoveLine = 11,
        RemovePoint = 12,
        RemoveArea = 13,
        RemoveAreaNode = 14,
        RemoveAreaGrid = 15,
        RemoveMergedGrid = 16,
        GridPartition = 17,
        MergeGrid = 18,
        ImportGrid = 19,
        ImportGrid_Clear = 20
    }
}
