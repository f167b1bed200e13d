/*
 * Per-device alarm settings. The initializer defaults apply to new objects and to JSON that omits
 * a property.
 */
namespace VisibilityWPF.DTO
{
    internal class DeviceSettingInfo
    {
        public decimal? HighTemperature { get; set; }
        public int ThirdLeft { get; set; } = -4;
        public int ThirdRight { get; set; } = 1;
        public bool IsThirdChecked { get; set; } = true;
        public int FourthRight { get; set; } = -4;
        public bool IsFourthChecked { get; set; } = true;
    }
}
