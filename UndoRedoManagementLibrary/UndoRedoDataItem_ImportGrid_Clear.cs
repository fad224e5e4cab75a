/*
 * Records a clearing import as two lists, for nodes and grids, under Original names.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_ImportGrid_Clear : UndoRedoDataItemBase
    {
        public List<IFeature> OriginalNodes
        {
            get;
            private set;
        }

        public List<IFeature> OriginalGrids
        {
            get;
            private set;
        }

        /// <summary>
        /// Both lists start empty with private setters, so callers add to them in place.
        /// </summary>
        public UndoRedoDataItem_ImportGrid_Clear()
        {
            OriginalNodes = new List<IFeature>();
            OriginalGrids = new List<IFeature>();
        }
    }
}
