/*
 * Records added points as a list of coordinate lists. Points has a public setter and starts null
 * until a caller assigns it.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_AddPoint : UndoRedoDataItemBase
    {
        public List<List<Coordinate>> Points
        {
            get;
            set;
        }
    }
}
