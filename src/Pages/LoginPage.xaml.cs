using System;
using System.Windows;
using System.Windows.Controls;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Pages
{
    /// <summary>
    /// LoginPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoginPage : UserControl
    {
        /// <summary>
        /// 登录成功，打开主页面
        /// </summary>
        public Action LoginSuccess { get; set; }

        public LoginPage()
        {
            InitializeComponent();
            AutoLoginCheck.IsChecked = Appsetting.appsetting.userInfo.AutoLogin;
        }

        /// <summary>
        /// On first boot the name and password entered become the account; later they must equal
        /// the saved ones.
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            var userInfo = Appsetting.appsetting.userInfo;
            var userName = UserNameText.Text;
            var password = PasswordText.Password;
            ErrorText.Visibility = Visibility.Visible;
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                ErrorText.Text = "请输入用户名和密码";
                return;
            }
            if (Appsetting.appsetting.FirstBoot)
            {
                // 与修改密码相同的规则
                if (password.Length > 20 || password.Length < 6)
                {
                    ErrorText.Text = "密码长度为6-20位";
                    return;
                }
                userInfo.UserName = userName;
                userInfo.Password = password;
            }
            else if (userName != userInfo.UserName || password != userInfo.Password)
            {
                ErrorText.Text = "用户名或密码错误";
                return;
            }
            ErrorText.Visibility = Visibility.Collapsed;
            userInfo.AutoLogin = AutoLoginCheck.IsChecked == true;
            Appsetting.appsetting.SaveUserInfo();
            // Reloading the file just written ends first boot, so the next login checks the account.
            if (Appsetting.appsetting.FirstBoot)
            {
                Appsetting.appsetting.LoadUserInfo();
            }
            LoginSuccess?.Invoke();
        }
    }
}
