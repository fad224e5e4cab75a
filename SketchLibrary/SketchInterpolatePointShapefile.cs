/*
 * Multipoint shapefile for interpolation points, adding nothing beyond an empty constructor and
 * one that opens the named file.
 */
using DotSpatial.Data;

using NetTopologySuite.Algorithm;

namespace SketchLibrary
{
    /// <summary>
    /// 補間シェープファイルへのアクセスクラス
    /// </summary>
    public class SketchInterpolatePointShapefile : MultiPointShapefile

    {
        public SketchInterpolatePointShapefile()
            : base()
        {
        }

        public SketchInterpolatePointShapefile(string fileName)
            : base(fileName)
        {
        }
    }
}
