/*
 * Polygon feature for one grid cell, exposing an integer ID kept in the attribute row's ID column
 * and an associated Grid object.
 */
using System.Collections.Generic;

using DotSpatial.Data;

using GeoAPI.Geometries;
using GridLibrary;

namespace SketchLibrary
{
    public class SketchGridFeature : Feature
    {
        /// <summary>
        /// IDは SketchGridLayer のインデックスの左上から 0, 1, -1 と割り振り、
        /// 右下から -2, -3 を割り当てる
        /// </summary>
        public int ID {
            get
            {
                // An empty ID cell reads as -1; the setter writes the value unchanged.
                if (DataRow["ID"] is System.DBNull)
                {
                    return -1;
                }
                return System.Convert.ToInt32(DataRow["ID"]);
            }
            set
            {
                DataRow["ID"] = value;
            }
        }
        
        /// <summary>
        /// Neither constructor nor SketchGridShapefile.GetFeature sets this, so it stays null until
        /// assigned.
        /// </summary>
        public Grid Grid { get; set; }

        /// <summary>
        /// フィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="coordinates">座標一覧</param>
        public SketchGridFeature(IEnumerable<Coordinate> coordinates)
            : base(FeatureType.Polygon, coordinates)
        {
        }

        /// <summary>
        /// フィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="geometry">処理範囲のジオメトリ</param>
        public SketchGridFeature(IGeometry geometry)
            : base(geometry)
        {
        }
    }
}
