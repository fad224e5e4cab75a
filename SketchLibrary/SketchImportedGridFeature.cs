/*
 * A polygon feature for an imported grid cell, carrying the model Grid alongside its geometry.
 */
using System;
using System.Collections.Generic;
using GridLibrary;
using GeoAPI.Geometries;
using DotSpatial.Data;

namespace SketchLibrary
{
    public class SketchImportedGridFeature : Feature
    {
        /// <summary>
        /// Stored in the feature's data row under "ID". An unset DBNull value reads as -1.
        /// </summary>
        public int ID
        {
            get
            {
                if (DataRow["ID"] is System.DBNull)
                    return -1;
                else
                    return Convert.ToInt32(DataRow["ID"]);
            }
            set
            {
                DataRow["ID"] = value;
            }
        }

        /// <summary>
        /// Held only on this object, not in the data row.
        /// </summary>
        public Grid Grid
        {
            get;
            set;
        }

        public SketchImportedGridFeature(IEnumerable<Coordinate> coordinates):
            base(FeatureType.Polygon, coordinates)
        { }

        public SketchImportedGridFeature(IGeometry geometry)
            : base(geometry)
        { }
    }
}
