/*
 * Records a grid import as four feature lists: Original and unprefixed lists for nodes and for
 * grids.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_ImportGrid : UndoRedoDataItemBase
    {
        public List<IFeature> OriginalNodes
        {
            get;
            private set;
        }

        public List<IFeature> Nodes 
        {
            get;
            private set;
        }

        public List<IFeature> OriginalGrids
        {
            get;
            private set;
        }

        public List<IFeature> Grids
        {
            get;
            private set;
        }

        /// <summary>
        /// Each list starts empty and has a private setter, so callers populate these exact
        /// instances. A record with nothing imported still holds four empty lists rather than
        /// nulls.
        /// </summary>
        public UndoRedoDataItem_ImportGrid()
        {
            OriginalNodes = new List<IFeature>();
            Nodes = new List<IFeature>();
            OriginalGrids = new List<IFeature>();
            Grids = new List<IFeature>();
        }
    }
}
