/*
 * Lists the device pages that can be shown: local devices or my devices.
 */
namespace VisibilityWPF
{
    public enum PageState
    {
        LocalDevice,
        MyDevice,
    }
}
