/*
 * Records a grid partition as a list of area features plus four maps, each keyed by a feature and
 * holding a feature list. Nodes and grids each get an Original map and an unprefixed map.
 */
using DotSpatial.Data;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_GridPartition : UndoRedoDataItemBase
    {
        public List<IFeature> AreaFeatures
        {
            get;
            private set;
        }

        /// <summary>
        /// Each key's list belongs to that key alone, so adding a key twice with Add would throw.
        /// </summary>
        public Dictionary<IFeature, List<IFeature>> OriginalNodeFeatures
        {
            get;
            private set;
        }

        public Dictionary<IFeature, List<IFeature>> NodeFeatures
        {
            get;
            private set;
        }

        public Dictionary<IFeature, List<IFeature>> OriginalGridFeatures
        {
            get;
            private set;
        }

        public Dictionary<IFeature, List<IFeature>> GridFeatures
        {
            get;
            private set;
        }

        /// <summary>
        /// All five collections are allocated here with private setters. Readers never meet null,
        /// and callers must fill these instances rather than swap them out.
        /// </summary>
        public UndoRedoDataItem_GridPartition()
        {
            AreaFeatures = new List<IFeature>();

            OriginalNodeFeatures = new Dictionary<IFeature, List<IFeature>>();
            NodeFeatures = new Dictionary<IFeature, List<IFeature>>();

            OriginalGridFeatures = new Dictionary<IFeature, List<IFeature>>();
            GridFeatures = new Dictionary<IFeature, List<IFeature>>();
        }
    }
}
