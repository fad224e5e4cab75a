/*
 * Records an area removal by nesting one record per removed grid and one per removed node.
 */
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_RemoveArea : UndoRedoDataItemBase
    {
        public List<UndoRedoDataItem_RemoveAreaGrid> RemovedGrids
        {
            get;
            private set;
        }

        public List<UndoRedoDataItem_RemoveAreaNode> RemovedNodes
        {
            get;
            private set;
        }

        /// <summary>
        /// Both lists start empty with private setters, so callers append child records in place.
        /// </summary>
        public UndoRedoDataItem_RemoveArea()
        {
            RemovedGrids = new List<UndoRedoDataItem_RemoveAreaGrid>();
            RemovedNodes = new List<UndoRedoDataItem_RemoveAreaNode>();
        }
    }
}
