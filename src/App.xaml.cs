/*
 * Calls Appsetting's LoadALL ahead of base.OnStartup, so the window code that reads
 * userInfo.AutoLogin and IsLogOut sees the loaded values.
 */
using System.Windows;
using VisibilityWPF.DTO;

namespace VisibilityWPF
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 保存的设置在创建任何控件之前加载一次
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            Appsetting.appsetting.LoadALL();
            base.OnStartup(e);
        }
    }
}
