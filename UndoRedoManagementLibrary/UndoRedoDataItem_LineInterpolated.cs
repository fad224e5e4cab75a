/*
 * Records the settings and resulting coordinates of a line interpolation. The type and value are
 * stored as a plain int and double, and there are flags and two coordinate lists.
 */
using GeoAPI.Geometries;
using System.Collections.Generic;

namespace UndoRedoManagementLibrary
{
    public class UndoRedoDataItem_LineInterpolated : UndoRedoDataItemBase
    {
        public bool IsRegenerated
        {
            get;
            set;
        }

        public bool IsInterpolateUserOriginalPoints
        {
            get;
            set;
        }

        public int InterpolateType
        {
            get;
            set;
        }

        public double InterpolateValue
        {
            get;
            set;
        }

        public bool IsIncreaseDensity
        {
            get;
            set;
        }

        /// <summary>
        /// The two coordinate lists have public setters and start null until a caller assigns them.
        /// </summary>
        public List<Coordinate> InterpolatedPoints
        {
            get;
            set;
        }

        public List<Coordinate> InterpolatedPoints_IncreaseDensity
        {
            get;
            set;
        }

        /// <summary>
        /// Nests further records of this same type. One entry can carry several lines'
        /// interpolations, each of which may nest more records.
        /// </summary>
        public List<UndoRedoDataItem_LineInterpolated> OtherLineInterpolated
        {
            get;
            private set;
        }

        public UndoRedoDataItem_LineInterpolated()
        {
            // Only the nested list is created here; every other property keeps its default.
            OtherLineInterpolated = new List<UndoRedoDataItem_LineInterpolated>();
        }
    }
}
