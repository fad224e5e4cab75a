/*
 * Records a merged-grid removal as a list of node features. The list starts empty and is filled in
 * place.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_RemoveMergedGrid : UndoRedoDataItemBase
    {
        public List<IFeature> RemovedNodes
        {
            get;
            private set;
        }

        public UndoRedoDataItem_RemoveMergedGrid()
        {
            RemovedNodes = new List<IFeature>();
        }
    }
}
