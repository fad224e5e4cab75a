/*
 * Point feature for one merged-grid node, pairing its geometry with a GridNode and exposing the
 * attribute row's ID column as an int.
 */
using DotSpatial.Data;
using GeoAPI.Geometries;
using GridLibrary;
using System;
using System.Data;

namespace SketchLibrary
{
    public class SketchMergedGridNodeFeature : Feature
    {
        public int ID
        {
            get
            {
                // An unset (DBNull) ID reads as -1 instead of being converted.
                if (DataRow["ID"] is DBNull)
                {
                    return -1;
                }
                else
                {
                    return Convert.ToInt32(DataRow["ID"]);
                }
            }
            set
            {
                DataRow["ID"] = value;
            }
        }

        public GridNode Node { get; set; }

        public SketchMergedGridNodeFeature(Coordinate coordinate)
            : base(coordinate)
        { }

        public SketchMergedGridNodeFeature(IGeometry geometry)
            : base(geometry)
        { }
    }
}
