namespace VisibilityWPF.Common
{
    /// <summary>
    /// Which management panel is active.
    /// </summary>
    public enum ManagerState
    {
        /// <summary>
        /// 设置
        /// </summary>
        Setting,

        /// <summary>
        /// 参数
        /// </summary>
        Args
    }

    /// <summary>
    /// SearchingDialog views; only one is shown at a time.
    /// </summary>
    public enum ShowMode
    {
        Searching,
        SearchingFail,
        SearchingSuccess
    }
}
