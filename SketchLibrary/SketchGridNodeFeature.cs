/*
 * Map feature for a grid node that carries its GridNode and reads or writes the ID column of its
 * data row.
 */
using System;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;

namespace SketchLibrary
{
    public class SketchGridNodeFeature : Feature
    {
        public int ID
        {
            get
            {
                // An unset ID (DBNull) reads as -1 instead of failing the conversion.
                if (DataRow["ID"] is System.DBNull) return -1;
                return Convert.ToInt32(DataRow["ID"]);
            }
            set
            {
                DataRow["ID"] = value;
            }
        }
        public GridNode Node { get; set; }


        public SketchGridNodeFeature(Coordinate coordinate) : base(coordinate)
        {

        }

        public SketchGridNodeFeature(IGeometry geometry) : base(geometry)
        {

        }
    }
}
