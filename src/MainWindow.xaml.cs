using System.ComponentModel;
using System.Windows;
using VisibilityWPF.DTO;
using VisibilityWPF.Pages;

namespace VisibilityWPF
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Made once and kept across logins, because its station tiles hold live connections.
        /// </summary>
        private MainPage mainPage;

        public MainWindow()
        {
            InitializeComponent();
            // 退出登录 passes false, a saved new password passes true; both go back to the login page.
            Appsetting.appsetting.QuitEvent = (passwordChanged) =>
            {
                Appsetting.appsetting.IsLogOut = true;
                ShowLoginPage();
            };
            if (Appsetting.appsetting.userInfo.AutoLogin && !Appsetting.appsetting.IsLogOut)
            {
                ShowMainPage();
            }
            else
            {
                ShowLoginPage();
            }
        }

        private void ShowLoginPage()
        {
            PageHost.Content = new LoginPage { LoginSuccess = ShowMainPage };
        }

        private void ShowMainPage()
        {
            mainPage ??= new MainPage();
            PageHost.Content = mainPage;
        }

        /// <summary>
        /// 关闭窗口前先确认，TipsDialog 的确定按钮结束程序
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            TipsDialog.Visibility = Visibility.Visible;
        }
    }
}
