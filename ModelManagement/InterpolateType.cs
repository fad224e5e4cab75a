namespace ModelManagement
{
    /// <summary>
    /// 插值方式
    /// </summary>
    public enum InterpolateType
    {
        /// <summary>
        /// 不插值
        /// </summary>
        None = 0,

        /// <summary>
        /// 按点数插值（每条线相同）
        /// </summary>
        InterpolateCountApplyEveryLine = 1,

        /// <summary>
        /// 按间距插值
        /// </summary>
        InterpolateDistance = 2
    }
}
