/*
 * Point feature whose ID is read from and written to its attribute row, plus a GridNode reference
 * held only on the object.
 */
using DotSpatial.Data;
using GeoAPI.Geometries;
using GridLibrary;
using System;

namespace SketchLibrary
{
    public class SketchImportedGridNodeFeature : Feature
    {
        public int ID
        {
            // A DBNull ID cell reads as -1 and is not converted.
            get { return DataRow["ID"] is DBNull ? -1 : Convert.ToInt32(DataRow["ID"]); }
            set { DataRow["ID"] = value; }
        }
        public GridNode Node { get; set; }
        public SketchImportedGridNodeFeature(Coordinate coordinate) : base(coordinate)
        {
        }
        public SketchImportedGridNodeFeature(IGeometry geometry) : base(geometry)
        {
        }
    }
}
