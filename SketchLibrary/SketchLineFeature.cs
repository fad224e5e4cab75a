/*
 * Line feature for base lines, lines and block boundaries. Its interpolation settings live in the
 * attribute row columns F3 to F7 and LineType, and each is read with a default when the cell is
 * DBNull. Two in-memory coordinate lists hold interpolated points, and IncreaseDensityPoints
 * derives from them the points kept only for density increase. These lists are not stored in the
 * row and start null.
 */
using System.Collections.Generic;
using System.Linq;

using GeoAPI.Geometries;

using DotSpatial.Data;
using ModelManagement;

namespace SketchLibrary
{
    /// <summary>
    /// 基準線、線、ブロックの境界線用の独自フィーチャクラス
    /// </summary>
    public class SketchLineFeature : Feature
    {
        /// <summary>
        /// 補間ポイント以外で、ユーザーが入力したポイントを補間に使用するかどうか。
        /// ユーザーが入力したポイントしか補間対象のポイントで無い場合、補間が行われない為。
        /// </summary>
        public bool IsInterpolateUserOriginalPoints
        {
            get
            {
                // DBNull reads as false; other values go through Convert.ToBoolean, so a stored 1
                // reads as true.
                if (DataRow["F3"] is System.DBNull)
                {
                    return false;
                }
                return System.Convert.ToBoolean(DataRow["F3"]);
            }
            set
            {
                DataRow["F3"] = value;
            }
        }

        /// <summary>
        /// ブロックの変更により線が再生成されたかどうか
        /// </summary>
        public bool IsRegenerated
        {
            get
            {
                // An empty F4 cell reads as false.
                if (DataRow["F4"] is System.DBNull)
                {
                    return false;
                }
                return System.Convert.ToBoolean(DataRow["F4"]);
            }
            set
            {
                DataRow["F4"] = value;
            }
        }

        /// <summary>
        /// 補間タイプ
        /// </summary>
        public InterpolateType InterpolateType
        {
            get
            {
                if (DataRow["F5"] is System.DBNull)
                {
                    // An empty F5 cell reads as InterpolateType.None; values are stored as the
                    // enum's integer.
                    return InterpolateType.None;
                }
                return (InterpolateType)System.Convert.ToInt32(DataRow["F5"]);
            }
            set
            {
                DataRow["F5"] = (int)value;
            }
        }

        /// <summary>
        /// 補間値
        /// </summary>
        public double InterpolateValue
        {
            get
            {
                if (DataRow["F6"] is System.DBNull)
                {
                    // An empty F6 cell reads as 0.0.
                    return 0.0;
                }
                return System.Convert.ToDouble(DataRow["F6"]);
            }
            set
            {
                DataRow["F6"] = value;
            }
        }

        /// <summary>
        /// 基準線の場合は基準線タイプ
        /// </summary>
        public string LineType
        {
            get
            {
                if (DataRow["LineType"] is System.DBNull)
                {
                    return string.Empty;
                }
                // The getter upper-cases the stored text but the setter stores it as given, so
                // compare against upper-case values; DBNull reads as an empty string.
                return DataRow["LineType"].ToString().ToUpper();
            }
            set
            {
                DataRow["LineType"] = value;
            }
        }

        /// <summary>
        /// 密度間引き時に間引かないかどうか
        /// </summary>
        public bool IsIncreaseDensity
        {
            get
            {
                if (DataRow["F7"] is System.DBNull)
                {
                    return false;
                }
                return System.Convert.ToBoolean(DataRow["F7"]);
            }
            set
            {
                DataRow["F7"] = value;
            }
        }

        /// <summary>
        /// 補間点のリスト
        /// </summary>
        public List<Coordinate> InterpolatedPoints { get; set; }

        /// <summary>
        /// 密度間引き時に間引きを行わない為、オリジナルに加えて残す独自補間点
        /// </summary>
        public List<Coordinate> InterpolatedPoints_IncreaseDensity { get; set; }

        /// <summary>
        /// 密度間引き時に間引かれる補間点のリスト
        /// </summary>
        public List<Coordinate> IncreaseDensityPoints
        {
            get
            {
                // Returns null, not an empty list, when either list has not been assigned.
                if (InterpolatedPoints == null || InterpolatedPoints_IncreaseDensity == null)
                {
                    return null;
                }

                // Keeps each density point with no X,Y match in InterpolatedPoints, ignoring Z;
                // for example [(0,0),(1,1),(2,2)] minus [(1,1)] gives [(0,0),(2,2)]. Each item
                // scans all of InterpolatedPoints, and a new list is built on every read.
                return InterpolatedPoints_IncreaseDensity.Where(item => InterpolatedPoints.Count(point => point.Equals2D(item) == true) == 0).ToList();
            }
        }


        /// <summary>
        /// 独自フィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="shape">Shape</param>
        public SketchLineFeature(Shape shape)
            : base(shape)
        {
        }
        
        /// <summary>
        /// 独自フィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="geometry">処理範囲のジオメトリ</param>
        public SketchLineFeature(IGeometry geometry)
            : base(geometry)
        {
        }
    }
}
