namespace VisibilityWPF.DTO
{
    /// <summary>
    /// 全局设置信息
    /// </summary>
    internal class GlobalSettingInfo
    {
        /// <summary>
        /// 事件语音播报
        /// </summary>
        public bool IsEventAudio { get; set; }

        /// <summary>
        /// 报障语音播报
        /// </summary>
        public bool IsErrorAudio { get; set; }
    }
}
