/*
 * Records a merged grid through the inherited Item plus a list of node features.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_AddMergedGrid : UndoRedoDataItemBase
    {
        public List<IFeature> GridNodes
        {
            get;
            private set;
        }

        public UndoRedoDataItem_AddMergedGrid()
        {
            // The list is created empty here and its setter is private, so callers add to it in
            // place.
            GridNodes = new List<IFeature>();
        }
    }
}
