namespace SketchLibrary
{
    /// <summary>
    /// ブロックエリアの図形タイプ
    /// </summary>
    public enum BlockType
    {
        /// <summary>
        /// 長方形
        /// </summary>
        Rectangle,
        /// <summary>
        /// 長方形（境界の無い形状）
        /// </summary>
        Rectangle_Structureless,
        /// <summary>
        /// 三角
        /// </summary>
        Triangle,   
    }
}
