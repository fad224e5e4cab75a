namespace SketchLibrary
{
    /// <summary>
    /// 插值点要素的类型（插值点图层 PointType 列的值）
    /// </summary>
    public enum EInterpolatePointType
    {
        /// <summary>
        /// 插值点
        /// </summary>
        Default = 0,
        /// <summary>
        /// 加密点
        /// </summary>
        IncreaseDensity = 1
    }
}
