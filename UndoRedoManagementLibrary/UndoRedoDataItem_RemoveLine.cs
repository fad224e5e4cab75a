/*
 * Records a line removal by nesting one area-removal record per area. The result is a tree: line,
 * then areas, then grids and nodes, then features.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_RemoveLine : UndoRedoDataItemBase
    {
        public List<UndoRedoDataItem_RemoveArea> RemovedAreas
        {
            get;
            private set;
        }

        public UndoRedoDataItem_RemoveLine()
        {
            RemovedAreas = new List<UndoRedoDataItem_RemoveArea>();
        }
    }
}
