/*
 * Stores object arrays in pairs, Original and unprefixed, for one area and for a list of lines.
 */
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_SetLineType : UndoRedoDataItemBase
    {
        /// <summary>
        /// The two area arrays have public setters and start null.
        /// </summary>
        public object[] OriginalAreaDataRowItemArray
        {
            get;
            set;
        }

        public object[] AreaDataRowItemArray
        {
            get;
            set;
        }

        public List<object[]> OriginalLineDataRowItemArray
        {
            get;
            private set;
        }

        public List<object[]> LineDataRowItemArray
        {
            get;
            private set;
        }        

        /// <summary>
        /// The two line lists start empty here, so callers add one object array per line.
        /// </summary>
        public UndoRedoDataItem_SetLineType()
        {
            OriginalLineDataRowItemArray = new List<object[]>();
            LineDataRowItemArray = new List<object[]>();
        }
    }
}
