/*
 * Shows two station lists, local devices and saved stations, and switches between them. The
 * constructor registers this page's methods as callbacks on the shared Appsetting singleton, so
 * dialogs and tiles elsewhere can ask it to refresh lists, open the manager or delete a station.
 * Local tiles are rebuilt on every refresh. Saved-station tiles are made once for each key of
 * Appsetting.MyDevice, kept in MyDeviceALL, and redrawn through the current filter. Page and
 * filter buttons carry their target value in Tag.
 */
using Microsoft.Win32;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VisibilityWPF.Common;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Pages
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Blue marks the button of the page being shown and dark grey marks the other one;
        /// ShowPage picks between them.
        /// </summary>
        private static Brush SelectedBrush = new SolidColorBrush(Color.FromArgb(255, 46, 159, 245));
        private static Brush UnselectedBrush = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));

        /// <summary>
        /// 当前的设备筛选
        /// </summary>
        private FilterDeviceEnum filter = FilterDeviceEnum.ALL;

        public MainPage()
        {
            InitializeComponent();
            // Each new MainPage overwrites these singleton callbacks, so only the latest page
            // answers them.
            Appsetting.appsetting.RefreshLocalDevice = RefreshLocalDevice;
            Appsetting.appsetting.RefreshMyDevice = RefreshMyDevice;
            Appsetting.appsetting.ShowManager = (ip) =>
            {
                // Init runs before the dialog is made visible, so it opens already filled for the
                // station at that IP.
                ManagerDeviceDialog.Init(ip);
                ManagerDeviceDialog.Visibility = Visibility.Visible;
            };
            Appsetting.appsetting.ShowDeleteDeviceDialog = (device) => DeleteDialog.ShowDialog(device);
            Appsetting.appsetting.DeleteDevice = DeleteDevice;
            // 显示之前保存的设备
            RefreshMyDevice();
            // Starts on the local list: LocalDevicePanel is shown and LocalDeviceButton is blue,
            // while the saved-station panel is collapsed.
            ShowPage(PageState.LocalDevice);
        }

        private void ShowPage(PageState pageState)
        {
            // For example, with PageState.MyDevice, MyDevicePanel is visible and its button blue,
            // and the local panel is collapsed with a grey button.
            LocalDevicePanel.Visibility = pageState == PageState.LocalDevice ? Visibility.Visible : Visibility.Collapsed;
            MyDevicePanel.Visibility = pageState == PageState.MyDevice ? Visibility.Visible : Visibility.Collapsed;
            LocalDeviceButton.Foreground = pageState == PageState.LocalDevice ? SelectedBrush : UnselectedBrush;
            MyDeviceButton.Foreground = pageState == PageState.MyDevice ? SelectedBrush : UnselectedBrush;
        }

        /// <summary>
        /// 刷新本地设备
        /// </summary>
        private void RefreshLocalDevice()
        {
            // The local tiles are thrown away and rebuilt from the map each time, one for each
            // key.
            LocalDeviceList.Children.Clear();
            foreach (var item in Appsetting.LocalDevice)
            {
                LocalDeviceList.Children.Add(new LocalDevice(item.Key, item.Value.device_name, item.Value.device_sn));
            }
        }

        /// <summary>
        /// Makes a tile once for each station that has none; a tile keeps its connection, so it is
        /// never made again.
        /// </summary>
        private void RefreshMyDevice()
        {
            foreach (var item in Appsetting.MyDevice)
            {
                // With three keys in the map and tiles for two of them, only one new tile is made.
                // Tiles whose key has left the map are not removed here.
                if (Appsetting.MyDeviceALL.Any(x => x._ip == item.Key))
                {
                    continue;
                }
                var device = new MyDevice(item.Key, item.Value.device_name, item.Value.device_sn);
                // Both warning and error changes redraw the list, so a tile that has just turned
                // warning or error shows up under that filter.
                device.RefreshWarning = ShowMyDevice;
                device.RefreshError = ShowMyDevice;
                Appsetting.MyDeviceALL.Add(device);
            }
            // Saves the map on every call, even when no tile was added.
            Appsetting.appsetting.SaveDevice();
            ShowMyDevice();
        }

        /// <summary>
        /// 按当前筛选显示我的设备
        /// </summary>
        private void ShowMyDevice()
        {
            // The same tile objects are added again on each redraw, and a WPF element can have
            // only one parent, so the panel is emptied first.
            MyDeviceList.Children.Clear();
            foreach (var device in Appsetting.MyDeviceALL)
            {
                // A tile that is both warning and error shows under both filters; ALL shows every
                // tile.
                if (filter == FilterDeviceEnum.ALL || (filter == FilterDeviceEnum.Warning && device.IsWarning) || (filter == FilterDeviceEnum.Error && device.IsError))
                {
                    MyDeviceList.Children.Add(device);
                }
            }
        }

        private void DeleteDevice(MyDevice device)
        {
            // Removing only from the list would not be enough, because RefreshMyDevice would build
            // a new tile for the key still left in the map.
            Appsetting.MyDevice.TryRemove(device._ip, out _);
            Appsetting.MyDeviceALL.Remove(device);
            // RefreshMyDevice saves the map.
            RefreshMyDevice();
        }

        #region 按键
        private void PageButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold a PageState, or the cast throws.
            ShowPage((PageState)((Button)sender).Tag);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchingDialog.ShowDialog();
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a FilterDeviceEnum; the list is redrawn at once with the new
            // filter.
            filter = (FilterDeviceEnum)((Button)sender).Tag;
            ShowMyDevice();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "Excel文件|*.xls", FileName = "我的设备.xls" };
            // Exports only when the dialog returns true; cancelling does nothing.
            if (dialog.ShowDialog() == true)
            {
                ExcelExportHelper.ExportDevices(Appsetting.MyDeviceALL, dialog.FileName);
            }
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu picks up the current Appsetting.Opacity every time it opens.
            MenuDialog.BgOpacity = Appsetting.Opacity;
            MenuDialog.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
