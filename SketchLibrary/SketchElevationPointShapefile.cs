/*
 * Point shapefile subclass with no behaviour of its own; both constructors defer to
 * PointShapefile, one with a file name.
 */
using DotSpatial.Data;
using GeoAPI.Geometries;

namespace SketchLibrary
{
    public class SketchElevationPointShapefile : PointShapefile
    {
        public SketchElevationPointShapefile()
        {
        }

        public SketchElevationPointShapefile(string fileName)
            : base(fileName)
        {
        }
    }
}
