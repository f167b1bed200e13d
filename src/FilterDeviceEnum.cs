/*
 * Lists the choices for filtering the device list: all, warning or error.
 */
namespace VisibilityWPF
{
    public enum FilterDeviceEnum
    {
        ALL,
        Warning,
        Error
    }
}
