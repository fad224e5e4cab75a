/*
 * Holds two single coordinates for a merged-grid node, Original and unprefixed. Both start null
 * until set.
 */
using GeoAPI.Geometries;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_MovePoint_MergedGridNode : UndoRedoDataItemBase
    {
        public Coordinate OriginalCoordinate
        {
            get;
            set;
        }

        public Coordinate Coordinate
        {
            get;
            set;
        }
    }
}
