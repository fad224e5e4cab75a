namespace SketchLibrary
{
    /// <summary>
    /// エッジの交点のタイプ
    /// </summary>
    public enum SketchNodeType
    {
        /// <summary>
        /// 終端
        /// </summary>
        Terminal,
        /// <summary>
        /// グリッド
        /// </summary>
        Grid,
        /// <summary>
        /// ユーザーが入力したポイント
        /// </summary>
        Original,
        /// <summary>
        /// 補間ポイント
        /// </summary>
        Interpolate
    }
}
