namespace VisibilityWPF.Common
{
    /// <summary>
    /// Empty class, solely so that Appsetting, which names the WPF MyDevice control, compiles here.
    /// </summary>
    public class MyDevice
    {
    }
}
