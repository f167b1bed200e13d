/*
 * Drives an overlay menu with three sub-panels (settings, password change, version) plus a quit
 * action, all sharing the flag and button states set by PreMenuClick and reset by ClearMenuClick.
 * Opening a panel runs PreMenuClick first, which locks the menu buttons, blocks background-click
 * dismissal and dims the background. Collapse always calls ClearMenuClick before hiding the
 * control, so the next opening starts from a clean state. The two audio toggles write straight
 * into the shared global settings and persist them on every change. A successful password save, or
 * quit, hides the menu and raises the shared quit callback with true or false respectively.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static VisibilityWPF.DTO.Appsetting;

namespace VisibilityWPF.Common
{
    /// <summary>
    /// MenuDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MenuDialog : UserControl
    {
        /// <summary>
        /// Passes straight through to the background element's opacity; PreMenuClick also sets it
        /// to 0.25 directly.
        /// </summary>
        public double BgOpacity
        {
            set { Bg.Opacity = value; }
            get { return Bg.Opacity; }
        }
        public MenuDialog()
        {
            InitializeComponent();

            // These handlers fire whenever IsChecked changes, including when MenuClick loads the
            // stored values, so opening settings can itself trigger a save if the stored value
            // differs from the toggle's current state.
            EventAudioButton.Checked += (s, e) =>
            {
                EventAudioButtonBg.ImageSource = CheckedImage;
                appsetting.GlobalSettingInfo.IsEventAudio = true;
                appsetting.SaveGlobalConfig();
            };
            EventAudioButton.Unchecked += (s, e) =>
            {
                EventAudioButtonBg.ImageSource = UncheckedImage;
                appsetting.GlobalSettingInfo.IsEventAudio = false;
                appsetting.SaveGlobalConfig();
            };
            ErrorAudioButton.Checked += (s, e) =>
            {
                ErrorAudioButtonBg.ImageSource = CheckedImage;
                appsetting.GlobalSettingInfo.IsErrorAudio = true;
                appsetting.SaveGlobalConfig();
            };
            ErrorAudioButton.Unchecked += (s, e) =>
            {
                ErrorAudioButtonBg.ImageSource = UncheckedImage;
                appsetting.GlobalSettingInfo.IsErrorAudio = false;
                appsetting.SaveGlobalConfig();
            };
        }

       

       


        /// <summary>
        /// Guards background-click dismissal: false while a sub-panel is open, true again after
        /// ClearMenuClick.
        /// </summary>
        private bool CanCollapsed = true;
        private static Brush SelectedBrush = new SolidColorBrush(Color.FromArgb(255, 46, 159, 245));
        private static Brush UnselectedBrush = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        private static Brush ErrorBrush = new SolidColorBrush(Color.FromArgb(255, 251, 135, 135));
        private static Brush NormalBrush = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
        private static System.Windows.Media.Imaging.BitmapImage CheckedImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/image/radio_enable.png", UriKind.Absolute));
        private static System.Windows.Media.Imaging.BitmapImage UncheckedImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/image/radio_disable.png", UriKind.Absolute));
        #region 菜单响应事件
        /// <summary>
        /// Clicking the background hides the menu only when no sub-panel is open; it does not call
        /// ClearMenuClick, since nothing was locked.
        /// </summary>
        private void Bg_Click(object sender, RoutedEventArgs e)
        {
            if (CanCollapsed)
            {
                Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Routes by the clicked button's Name; any other name does nothing, but PreMenuClick has
        /// already locked the buttons by then.
        /// </summary>
        private void MenuClick(object sender, RoutedEventArgs e)
        {
            PreMenuClick();
            var name = ((Button)sender).Name;
            switch (name)
            {
                case "ButtonSetting":
                    {
                        // Loads the stored audio flags into the toggles each time the panel opens,
                        // so they match the saved settings.
                        EventAudioButton.IsChecked = (appsetting.GlobalSettingInfo.IsEventAudio);
                        ErrorAudioButton.IsChecked = (appsetting.GlobalSettingInfo.IsErrorAudio);
                        ButtonSetting.Foreground = SelectedBrush;
                        CanvasSetting.Visibility = Visibility.Visible;
                    }
                    break;
                case "ButtonPassword":
                    {
                        ButtonPassword.Foreground = SelectedBrush;
                        CanvasPassword.Visibility = Visibility.Visible;
                    }
                    break;
                case "ButtonVersion":
                    {
                        ButtonVersion.Foreground = SelectedBrush;
                        CanvasVersion.Visibility = Visibility.Visible;
                    }
                    break;
                case "ButtonQuit":
                    {
                        // Collapse undoes the lock from PreMenuClick before the callback runs;
                        // false tells the listener this was a plain quit.
                        Collapse(sender, e);
                        appsetting.QuitEvent?.Invoke(false);
                    }
                    break;
                default:
                    break;
            }
        }


        private void Collapse(object sender, RoutedEventArgs e)
        {
            ClearMenuClick();
            Visibility = Visibility.Collapsed;
        }
        private readonly string url = "http://www.vendor.example/nengjiandujiancexitongxiangguanwendang.html";
        private void TextBlock_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute set to true lets the OS open the URL with its default handler
            // instead of trying to run it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        #endregion

        #region 界面修改
        /// <summary>
        /// Disabling all four menu buttons means only one sub-panel can be open at a time until
        /// ClearMenuClick runs.
        /// </summary>
        private void PreMenuClick()
        {
            CanCollapsed = false;
            ButtonSetting.IsEnabled = false;
            ButtonPassword.IsEnabled = false;
            ButtonVersion.IsEnabled = false;
            ButtonQuit.IsEnabled = false;
            Bg.Opacity = 0.25;
        }
        private void ClearMenuClick()
        {
            CanCollapsed = true;
            ButtonSetting.IsEnabled = true;
            ButtonPassword.IsEnabled = true;
            ButtonVersion.IsEnabled = true;
            ButtonQuit.IsEnabled = true;

            // Hides every panel and resets every highlight rather than just the open one, so the
            // caller need not know which panel was active.
            CanvasSetting.Visibility = Visibility.Collapsed;
            CanvasPassword.Visibility = Visibility.Collapsed;
            CanvasVersion.Visibility = Visibility.Collapsed;
            ButtonSetting.Foreground = UnselectedBrush;
            ButtonPassword.Foreground = UnselectedBrush;
            ButtonVersion.Foreground = UnselectedBrush;
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears earlier error marks so that only the current failure is shown.
            ClearErrorTips();
            // Checks run in order and stop at the first failure, so at most one error tip is
            // visible at once.
            if (OriginalPasswd.Password != appsetting.userInfo.Password)
            {
                // The error colour is applied only when the box sits directly inside a Border;
                // otherwise just the tip text appears.
                if (OriginalPasswd.Parent is Border originalBorder) originalBorder.BorderBrush = ErrorBrush;
                OriginalPasswdText.Visibility = Visibility.Visible;
                return;
            }
            // Length must be 6 to 20 inclusive: "abcde" (5) is rejected, and a 20-character
            // password passes while 21 characters is rejected.
            if (string.IsNullOrEmpty(NewPasswd.Password) || NewPasswd.Password.Length > 20 || NewPasswd.Password.Length < 6)
            {
                if (NewPasswd.Parent is Border newBorder) newBorder.BorderBrush = ErrorBrush;
                NewPasswdText.Visibility = Visibility.Visible;
                return;
            }
            if (NewConfirmPasswd.Password != NewPasswd.Password)
            {
                if (NewConfirmPasswd.Parent is Border confirmBorder) confirmBorder.BorderBrush = ErrorBrush;
                NewPasswdConfirmText.Visibility = Visibility.Visible;
                return;
            }

            // The new password is written to the shared user info and persisted before the fields
            // are wiped.
            appsetting.userInfo.Password = NewPasswd.Password;
            appsetting.SaveUserInfo();
            OriginalPasswd.Password = "";
            NewPasswd.Password = "";
            NewConfirmPasswd.Password = "";
            ClearErrorTips();
            Collapse(sender, e);
            // true tells the listener the quit followed a successful password change.
            appsetting.QuitEvent?.Invoke(true);
        }
        /// <summary>
        /// Resets all three tips and borders together, which covers whichever field was flagged
        /// last.
        /// </summary>
        private void ClearErrorTips()
        {
            OriginalPasswdText.Visibility = Visibility.Collapsed;
            NewPasswdConfirmText.Visibility = Visibility.Collapsed;
            NewPasswdText.Visibility = Visibility.Collapsed;
            if (OriginalPasswd.Parent is Border originalBorder) originalBorder.BorderBrush = NormalBrush;
            if (NewPasswd.Parent is Border newBorder) newBorder.BorderBrush = NormalBrush;
            if (NewConfirmPasswd.Parent is Border confirmBorder) confirmBorder.BorderBrush = NormalBrush;
        }

        #endregion



    }
}
