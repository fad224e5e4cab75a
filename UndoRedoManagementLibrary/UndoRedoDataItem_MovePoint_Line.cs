/*
 * Holds two coordinate arrays for a line, Original and unprefixed. Both start null and are
 * assigned by callers.
 */
using GeoAPI.Geometries;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_MovePoint_Line : UndoRedoDataItemBase
    {
        public Coordinate[] OriginalCoordinates
        {
            get;
            set;
        }

        public Coordinate[] Coordinates
        {
            get;
            set;
        }
    }
}
