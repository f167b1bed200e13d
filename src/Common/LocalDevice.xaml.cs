/*
 * Shows one discovered device as a card with connect, connecting, success and failure states, and
 * drives a single MQTT connection attempt to its IP. ConnectHandle starts the attempt, and
 * MQTTHelper reports back through the two actions set in the constructor, which switch the visible
 * state on the UI thread. After a success the device moves from Appsetting.LocalDevice to
 * Appsetting.MyDevice, both lists are refreshed, the connection is dropped and a default
 * DeviceSettingInfo is stored for its serial number before the config is saved.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Common;

/// <summary>
/// LocalDevice.xaml 的交互逻辑
/// </summary>
public partial class LocalDevice : UserControl
{
	/// <summary>
	/// Created once per control for the given IP; its success and failure actions must be set
	/// before ConnectOnce runs.
	/// </summary>
	private MQTTHelper MQTTHelper { get; set; }
	/// <summary>
	/// 连接设备
	/// </summary>
	/// <param name="ip">设备IP地址</param>
	/// <param name="deviceName">设备名称</param>
	/// <param name="deviceSN">设备序列号</param>
	public LocalDevice(string ip, string deviceName, string deviceSN)
	{
		InitializeComponent();
		this.DeviceName.Text = deviceName;
		this.DeviceSN.Text = "设备ID:" + deviceSN;
		this.ConnectButton.Visibility = Visibility.Visible;
		this.ConnectText.Visibility = Visibility.Visible;

		//创建连接信息
		MQTTHelper = new MQTTHelper(ip);
		MQTTHelper.ConnectSuccessAction = () =>
		{
			// WPF controls may only be changed on the thread that owns them, so the result is
			// marshalled through the Dispatcher.
			this.Dispatcher.Invoke(() =>
			{
				ShowConnectResult(true);
				Task.Run(() =>
				{
					// Sleeping on a pool thread keeps the success state on screen for about a
					// second without blocking the UI thread.
					Thread.Sleep(1000);
					// After the delay the list and settings changes run back on the UI thread.
					this.Dispatcher?.Invoke(() =>
					{
						// The move happens only if the ip is still in LocalDevice. If the remove
						// fails, broadcast is left unset and its settings are not touched.
						if (Appsetting.LocalDevice.TryRemove(ip, out var broadcast))
						{
							Appsetting.MyDevice.TryAdd(ip, broadcast);
						}
						Appsetting.appsetting.RefreshMyDevice();
						Appsetting.appsetting.RefreshLocalDevice();
						// The MQTT link is only used to confirm the device is reachable, so it is
						// closed once the device has been moved.
						MQTTHelper.Disconnect();
						if (broadcast == null) return;
						//删除设备配置
						Appsetting.DeviceSetting.TryRemove(broadcast.device_sn, out var v);
						//在加入设备配置
						//如果不添加，无法修改成功
						Appsetting.DeviceSetting.TryAdd(broadcast.device_sn, new DeviceSettingInfo());
						Appsetting.DeviceSetting.TryAdd(broadcast.device_sn, new DeviceSettingInfo());
						Appsetting.appsetting.SaveConfig();
					});
				});
			});
		};
		MQTTHelper.ConnectFailAction = () =>
		{
			this.Dispatcher.Invoke(() =>
			{
				ShowConnectResult(false);
			});
		};
	}
	/// <summary>
	/// Help page opened in the default browser by Button_Click.
	/// </summary>
	private readonly string url = "http://www.vendor.example/docs/108.html";

	#region 按键
	/// <summary>
	/// 开始连接
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	void ConnectHandle(object sender, RoutedEventArgs e)
	{
		// Clears every status element first so only the connecting group is visible while the
		// attempt runs.
		HideAll();
		Connecting.Visibility = Visibility.Visible;
		ConnectingText.Visibility = Visibility.Visible;
		// The outcome arrives through ConnectSuccessAction or ConnectFailAction.
		MQTTHelper.ConnectOnce();
	}
	private void Button_Click(object sender, RoutedEventArgs e)
	{
		Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
	}
	#endregion

	/// <summary>
	/// 隐藏所有控件
	/// </summary>
	private void HideAll()
	{
		// Hidden keeps each element's layout space, so the card does not shift between states.
		ReconnectButton.Visibility = Visibility.Hidden;
		ConnectButton.Visibility = Visibility.Hidden;
		ConnectText.Visibility = Visibility.Hidden;
		Connecting.Visibility = Visibility.Hidden;
		ConnectingText.Visibility = Visibility.Hidden;
		this.ConnectFailText.Visibility = Visibility.Hidden;
		ConnectFailText1.Visibility = Visibility.Hidden;
		ConnectFailHelp.Visibility = Visibility.Hidden;
		ConnectSuccess.Visibility = Visibility.Hidden;
		ConnectSuccessText.Visibility = Visibility.Hidden;
	}

	/// <summary>
	/// 显示连接结果
	/// </summary>
	/// <param name="success">true=成功，false=失败</param>
	private void ShowConnectResult(bool success)
	{
		HideAll();
		if (success)
		{
			ConnectSuccess.Visibility = Visibility.Visible;
			ConnectSuccessText.Visibility = Visibility.Visible;
		}
		else
		{
			// On failure the reconnect button and help text replace the connect controls.
			ReconnectButton.Visibility = Visibility.Visible;
			ConnectFailText.Visibility = Visibility.Visible;
			ConnectFailText1.Visibility = Visibility.Visible;
			ConnectFailHelp.Visibility = Visibility.Visible;
		}
	}
}
