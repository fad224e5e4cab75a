/*
 * Records a grid removal within an area as a list of node features. The list is created empty in
 * the constructor.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_RemoveAreaGrid : UndoRedoDataItemBase
    {
        public List<IFeature> RemovedNodes
        {
            get;
            private set;
        }

        public UndoRedoDataItem_RemoveAreaGrid()
        {
            RemovedNodes = new List<IFeature>();
        }
    }
}
