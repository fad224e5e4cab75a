/*
 * Wraps a polygon feature for a block area. It adds a list of boundary line features, a number for
 * each of those lines, and a block shape type that is read from and written to the attribute row's
 * BlockType column. The shapefile reader attaches the row only after construction, and the
 * constructors leave Lines and LineTypeNumbers empty, so the caller must fill them.
 */
using System.Collections.Generic;

using DotSpatial.Data;

using GeoAPI.Geometries;

namespace SketchLibrary
{
    /// <summary>
    /// ブロックエリア用の独自フィーチャクラス
    /// </summary>
    public class SketchAreaFeature : Feature
    {
        /// <summary>
        /// エリアポリゴンを構成する線
        /// </summary>
        public List<SketchLineFeature> Lines { get; private set; }

        /// <summary>
        /// 複数ブロック時の境界線の番号
        /// </summary>
        public Dictionary<SketchLineFeature, int> LineTypeNumbers { get; private set; }
        
        /// <summary>
        /// ブロックタイプ
        /// </summary>
        public BlockType BlockType {
            get
            {
                // An empty BlockType cell reads as Rectangle, the first enum member; the getter
                // needs DataRow to be set and to contain this column.
                if (DataRow["BlockType"] is System.DBNull)
                {
                    return BlockType.Rectangle;
                }
                return (BlockType)System.Convert.ToInt32(DataRow["BlockType"]);
            }
            set
            {
                // The type is stored as its integer value, so Triangle is written as 2 and
                // converted back by the getter.
                DataRow["BlockType"] = (int)value;
            }
        }

        /// <summary>
        /// エリアのフィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="coordinates">座標の一覧</param>
        public SketchAreaFeature(IEnumerable<Coordinate> coordinates)
            : base(FeatureType.Polygon, coordinates)
        {
            // Every constructor creates these two collections empty; nothing is taken from the
            // geometry.
            Lines = new List<SketchLineFeature>();
            LineTypeNumbers = new Dictionary<SketchLineFeature, int>();
        }
        
        /// <summary>
        /// エリアのフィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="geometry">処理範囲のジオメトリ</param>
        public SketchAreaFeature(IGeometry geometry)
            : base(geometry)
        {
            Lines = new List<SketchLineFeature>();
            LineTypeNumbers = new Dictionary<SketchLineFeature, int>();
        }

        /// <summary>
        /// エリアのフィーチャオブジェクトを作成する
        /// </summary>
        /// <param name="shape">Shape</param>
        public SketchAreaFeature(Shape shape)
            : base(shape)
        {
            Lines = new List<SketchLineFeature>();
            LineTypeNumbers = new Dictionary<SketchLineFeature, int>();
        }
    }
}
