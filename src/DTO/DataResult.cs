namespace VisibilityWPF.DTO
{
    /// <summary>
    /// One detection result from a camera; field meanings follow the member notes below.
    /// </summary>
    internal class DataResult
    {
        /// <summary>
        /// 摄像头设备编号
        /// </summary>
        public int id { set; get; }
        /// <summary>
        /// 图片url地址
        /// </summary>
        public string picture { set; get; }
        /// <summary>
        /// 视距检测结果false 表示警告
        /// </summary>
        public string detectResult { set; get; }
        /// <summary>
        /// 当前程序版本
        /// </summary>
        public string currentVersion { set; get; }
        /// <summary>
        /// 当前温度
        /// </summary>
        public decimal? currentTemperature { set; get; }
        /// <summary>
        /// 当前湿度
        /// </summary>
        public decimal? currentHumidity { set; get; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long timestamp { set; get; }
        /// <summary>
        /// 程序状态 0正常 1故障
        /// </summary>
        public string status { set; get; }
        /// <summary>
        /// 备注信息
        /// </summary>
        public string remark { set; get; }
    }
}
