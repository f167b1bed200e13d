/*
 * Shows the details of one connected device and edits its per-device settings, which are kept in
 * Appsetting.DeviceSetting under the device serial number. Init must run before the dialog is
 * shown: it fills the read-only fields from Appsetting.MyDevice, sets the web address used by
 * EditButton and the serial number used by SaveCurrentButton, and loads the stored settings into
 * the form. Get reads the form back into a new DeviceSettingInfo, which the save buttons store for
 * the current device or for every stored device before calling SaveConfig. The up/down buttons
 * move three integer fields together while keeping ThirdRight between -1 and 3.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Common;

/// <summary>
/// ManagerDeviceDialog.xaml 的交互逻辑
/// </summary>
public partial class ManagerDeviceDialog : UserControl
{
    /// <summary>
    /// Images swapped in to draw the two custom check boxes.
    /// </summary>
    static BitmapImage CheckedImage = new BitmapImage(new Uri("pack://application:,,,/image/square_checked.png"));
    static BitmapImage UncheckedImage = new BitmapImage(new Uri("pack://application:,,,/image/square_unchecked.png"));
    /// <summary>
    /// Foreground brushes marking the up/down buttons as usable or at their limit.
    /// </summary>
    static Brush Enable = new SolidColorBrush(Color.FromArgb(255, 46, 159, 245));
    static Brush Disable = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
    /// <summary>
    /// Tracks which canvas, settings or parameters, is showing, so a repeat click on the active tab
    /// does nothing.
    /// </summary>
    private ManagerState managerState;
    public ManagerDeviceDialog()
    {
        InitializeComponent();
        //初始化值
        ButtonTips.MouseEnter += (s, e) => { TipsMessage.Visibility = Visibility.Visible; };
        ButtonTips.MouseLeave += (s, e) => { TipsMessage.Visibility = Visibility.Hidden; };
        UpButton.Click += (s, e) =>
        {
            // ThirdRight is capped at 3; the three values move together, e.g. ThirdRight 2 becomes
            // 3 and the up button turns grey.
            if (int.Parse(ThirdRightText.Text) >= 3)
            {
                return;
            }
            ThirdLeftText.Text = (int.Parse(ThirdLeftText.Text) + 1).ToString();
            ThirdRightText.Text = (int.Parse(ThirdRightText.Text) + 1).ToString();
            FourthRightText.Text = (int.Parse(FourthRightText.Text) + 1).ToString();
            UsableButton();
        };
        DownButton.Click += (s, e) =>
        {
            // Lower limit is -1, mirroring the up button.
            if (int.Parse(ThirdRightText.Text) <= -1)
            {
                return;
            }
            ThirdLeftText.Text = (int.Parse(ThirdLeftText.Text) - 1).ToString();
            ThirdRightText.Text = (int.Parse(ThirdRightText.Text) - 1).ToString();
            FourthRightText.Text = (int.Parse(FourthRightText.Text) - 1).ToString();
            UsableButton();
        };
        SettingButton.Click += (s, e) =>
        {
            if (managerState != ManagerState.Setting)
            {
                managerState = ManagerState.Setting;
                SettingCanvas.Visibility = Visibility.Visible;
                ArgsCanvas.Visibility = Visibility.Hidden;
            }
        };
        ArgsButton.Click += (s, e) =>
        {
            if (managerState != ManagerState.Args)
            {
                managerState = ManagerState.Args;
                SettingCanvas.Visibility = Visibility.Hidden;
                ArgsCanvas.Visibility = Visibility.Visible;
            }
        };
        // Each check box only swaps its image; its state is read later by Get.
        ThirdCheckButton.Checked += (s, e) => { ClassA.ImageSource = CheckedImage; };
        ThirdCheckButton.Unchecked += (s, e) => { ClassA.ImageSource = UncheckedImage; };
        FourthCheckButton.Checked += (s, e) => { ClassB.ImageSource = CheckedImage; };
        FourthCheckButton.Unchecked += (s, e) => { ClassB.ImageSource = UncheckedImage; };
        SaveAllButton.Click += (s, e) =>
        {
            // Each serial number that already has an entry is overwritten with the current form
            // values; serial numbers without an entry are not added.
            foreach (string sn in Appsetting.DeviceSetting.Keys)
            {
                //移除旧配置
                Appsetting.DeviceSetting.TryRemove(sn, out var v);
                //添加新配置
                Appsetting.DeviceSetting.TryAdd(sn, Get());
                Appsetting.DeviceSetting.TryAdd(sn, Get());
            }
            //关闭对话框
            this.Visibility = Visibility.Hidden;
            Appsetting.appsetting.SaveConfig();
        };
        SaveCurrentButton.Click += (s, e) =>
        {
            // SNValue holds the serial number set by Init, so this saves only the device the
            // dialog was opened for.
            string sn = SNValue.Text;
            //移除旧配置
            Appsetting.DeviceSetting.TryRemove(sn, out var v);
            //添加新配置
            Appsetting.DeviceSetting.TryAdd(sn, Get());
            Appsetting.DeviceSetting.TryAdd(sn, Get());
            //隐藏对话框
            this.Visibility = Visibility.Hidden;
            Appsetting.appsetting.SaveConfig();
        };
        EditButton.Click += (s, e) =>
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        };
    }
    /// <summary>
    /// Empty until Init builds the device's own web address.
    /// </summary>
    private string url = string.Empty;
    /// <summary>
    /// 初始化对话框
    /// </summary>
    /// <param name="ip">设备IP</param>
    public void Init(string ip)
    {
        // Points at the root page served at the device IP.
        url = "http://" + ip + "/";
        managerState = ManagerState.Setting;
        SettingCanvas.Visibility = Visibility.Visible;
        ArgsCanvas.Visibility = Visibility.Hidden;
        // For an IP not in MyDevice only the tab is reset; the text and setting fields keep their
        // previous values.
        if (!Appsetting.MyDevice.TryGetValue(ip, out var broadcast))
        {
            return;
        }
        // A null or blank name is shown with a placeholder.
        string deviceName = broadcast.device_name?.Trim();
        if (string.IsNullOrEmpty(deviceName))
        {
            deviceName = "未命名设备";
        }
        this.DeviceNameText.Text = "设备名称：" + deviceName;
        this.WebVersionText.Text = "WEB版本：" + broadcast.web_version?.Trim();
        this.FirewareVersionText.Text = "固件版本：" + broadcast.firmware_version?.Trim();
        this.DeviceSNText.Text = "设备ID：" + broadcast.device_sn?.Trim();
        this.DeviceMacText.Text = "设备MAC：" + broadcast.mac?.Trim();
        // The hdcp flag picks the automatic or manual label, followed by the IP.
        this.DHCPText.Text = "IP分配：" + (broadcast.hdcp ? "自动（DHCP）" : "手动") + "      " + ip;
        this.PushUrlText.Text = broadcast.push_url?.Trim();
        this.NTPText.Text = broadcast.ntp_ip?.Trim();
        this.SNValue.Text = broadcast.device_sn;
        //设置用户的配置
        if (!Appsetting.DeviceSetting.TryGetValue(broadcast.device_sn, out var deviceset))
        {
            // A device with no saved settings shows the defaults, not the previous device's values.
            deviceset = new DeviceSettingInfo();
        }
        ThirdCheckButton.IsChecked = deviceset.IsThirdChecked;
        FourthCheckButton.IsChecked = deviceset.IsFourthChecked;
        ThirdLeftText.Text = deviceset.ThirdLeft.ToString();
        ThirdRightText.Text = deviceset.ThirdRight.ToString();
        FourthRightText.Text = deviceset.FourthRight.ToString();
        // Same limits as UsableButton, e.g. a stored ThirdRight of 3 greys the up button.
        int right = int.Parse(ThirdRightText.Text);
        UpButton.Foreground = right >= 3 ? Disable : Enable;
        DownButton.Foreground = right <= -1 ? Disable : Enable;

        // A missing threshold shows an empty box, which Get turns back into null.
        if (deviceset.HighTemperature != null)
        {
            TempText.Text = deviceset.HighTemperature.ToString();
        }
        else
        {
            TempText.Text = "";
        }
    }
    #region 按键
    /// <summary>
    /// Closes the dialog without saving.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        this.Visibility = Visibility.Hidden;
    }
    #endregion
    /// <summary>
    /// 页面UI配置
    /// </summary>
    /// <returns>配置信息</returns>
    private DeviceSettingInfo Get()
    {
        // Builds a new instance each call, so every device saved by SaveAllButton gets its own
        // object.
        DeviceSettingInfo deviceSet = new DeviceSettingInfo();
        // int.Parse requires these texts to stay integers, which holds while only Init and the
        // up/down buttons write them.
        deviceSet.ThirdLeft = int.Parse(ThirdLeftText.Text);
        deviceSet.ThirdRight = int.Parse(ThirdRightText.Text);
        // .Value needs each check box to be checked or unchecked, not indeterminate.
        deviceSet.IsThirdChecked = ThirdCheckButton.IsChecked.Value;
        deviceSet.FourthRight = int.Parse(FourthRightText.Text);
        deviceSet.IsFourthChecked = FourthCheckButton.IsChecked.Value;
        decimal temp;
        // Text that does not parse, including an empty box, clears the threshold, e.g. "38.5"
        // gives 38.5 and "" gives null.
        if (decimal.TryParse(TempText.Text, out temp))
        {
            deviceSet.HighTemperature = temp;
        }
        else
        {
            deviceSet.HighTemperature = null;
        }
        return deviceSet;
    }

    /// <summary>
    /// Lets through only digits, Backspace and at most one decimal point; every other key is marked
    /// handled and never reaches the box.
    /// </summary>
    private void TempText_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        TextBox t = (sender as TextBox);
        // Numpad digits, the numpad decimal key and Backspace are accepted, unless a second point
        // would be typed.
        if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal) || (e.Key == Key.Back))
        {
            if (t.Text.Contains(".") && e.Key == Key.Decimal)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
            return;
        }
        if ((e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.OemPeriod)
        {
            // With Shift held the top-row digit keys give symbols, so they are swallowed.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                if (t.Text.Contains(".") && e.Key == Key.OemPeriod)
                {
                    e.Handled = true;
                    return;
                }

                e.Handled = false;
                return;
            }
        }
        e.Handled = true;
    }

    /// <summary>
    /// Only recolours the buttons; the click handlers still enforce the -1 to 3 range themselves.
    /// </summary>
    void UsableButton()
    {
        int right = int.Parse(ThirdRightText.Text);
        UpButton.Foreground = right >= 3 ? Disable : Enable;
        DownButton.Foreground = right <= -1 ? Disable : Enable;
    }
}
