/*
 * Polygon feature for one merged-grid cell, pairing its geometry with a Grid object and exposing
 * the attribute row's ID column as an int.
 */
using DotSpatial.Data;
using GeoAPI.Geometries;
using GridLibrary;
using System;
using System.Collections.Generic;
using System.Data;

namespace SketchLibrary
{
    public class SketchMergedGridFeature : Feature
    {
        public int ID
        {
            get
            {
                // A DBNull ID reads as -1; any other value goes through Convert.ToInt32.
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

        public Grid Grid { get; set; }

        public SketchMergedGridFeature(IEnumerable<Coordinate> coordinates)
            : base(FeatureType.Polygon, coordinates)
        { }

        public SketchMergedGridFeature(IGeometry geometry)
            : base(geometry)
        {

        }
    }
}
