/*
 * Data shapes for device replies and pushed messages, with property names that match the JSON
 * fields Newtonsoft maps by name.
 */
namespace VisibilityWPF.DTO
{
    /// <summary>
    /// 设备基本信息
    /// </summary>
    public class BroadcastInfo
    {
        /// <summary>
        /// BroadcastHelper replaces an empty name with a default label after deserializing.
        /// </summary>
        public string device_name { get; set; }
        public string web_version { get; set; }
        public string firmware_version { get; set; }
        public string device_sn { get; set; }
        public string mac { get; set; }
        public bool hdcp { get; set; }
        public StaticIPInfo static_ip { get; set; }
        public string push_url { get; set; }
        public string ntp_ip { get; set; }
    }

    /// <summary>
    /// 静态ip地址信息
    /// </summary>
    public class StaticIPInfo
    {
        public string IP { get; set; }

        public string Mask { get; set; }

        public string Gateway { get; set; }

        public string DNS { get; set; }

        public string DNSBak { get; set; }
    }
    /// <summary>
    /// 设备基本信息和推送的消息基本信息一致
    /// </summary>
    public class MqttMessage : BroadcastInfo
    {
        /// <summary>
        /// Extra payload carried by a pushed message on top of the basic device fields.
        /// </summary>
        public string data { get; set; }
    }
}
