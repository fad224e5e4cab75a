/*
 * Pairs an integer number with a GeoAPI Coordinate point.
 */
using GeoAPI.Geometries;

namespace GridLibrary
{
    public  class GridNode
    {
        public int NO { get; set; }

        public Coordinate Point { get; set; }
    }
}
