/*
 * Multipoint shapefile for user-entered points; the class only forwards an empty constructor and a
 * file-name constructor to its base.
 */
using DotSpatial.Data;

namespace SketchLibrary
{
    /// <summary>
    /// ユーザーが入力したポイント（始点・終点を除く）をもつシェープファイルへのアクセスクラス
    /// ブロックで始点終点を追加して終了した時のみ使用され、使用後に線に移される。
    /// </summary>
    public class SketchOriginalPointShapefile : MultiPointShapefile

    {
        public SketchOriginalPointShapefile()
            : base()
        {
        }

        public SketchOriginalPointShapefile(string fileName)
            : base(fileName)
        {
        }
    }
}
