/*
 * Runs a timed network device scan in an overlay and shows the result as searching, failure or a
 * success count. ShowMode(Searching) starts a broadcast and a one-shot timer. When the timer
 * fires, Timer_Elapsed closes the broadcast, marshals to the UI thread and merges the results into
 * Appsetting's device collections. Collapse hides the dialog and stops both the timer and the
 * broadcast, so a later ShowDialog starts a fresh scan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Windows.Controls;

using VisibilityWPF.DTO;
using System.Linq;
using System.Windows;

namespace VisibilityWPF.Common
{
    /// <summary>
    /// SearchingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SearchingDialog : UserControl
    {
        private readonly string url = "http://docs.example/visibility/110.html";
        private readonly string template = "已扫描到{0}台设备";

        /// <summary>
        /// Fires once, after BroadcastHelper.SearchingTimeout seconds, so each scan lasts one
        /// timeout window.
        /// </summary>
        private System.Timers.Timer Timer { get; set; }

        private BroadcastHelper broadcastHelper { get; set; }

        public SearchingDialog()
        {
            this.InitializeComponent();
            broadcastHelper = new BroadcastHelper();
            Timer = new System.Timers.Timer();
            // With AutoReset off, each Start gives exactly one Elapsed, which ends one scan.
            Timer.AutoReset = false;
            // The Interval is in milliseconds, so a timeout of 5 gives 5000.
            Timer.Interval = BroadcastHelper.SearchingTimeout * 1000;
            Timer.Elapsed += Timer_Elapsed;
            Timer.Enabled = false;
            // The rescan and continue buttons both re-enter Searching, which broadcasts again and
            // restarts the timer.
            this.RescanButton.Click += delegate (object s, RoutedEventArgs e)
            {
                this.ShowMode(VisibilityWPF.Common.ShowMode.Searching);
            };
            this.ContinueScanButton.Click += delegate (object s, RoutedEventArgs e)
            {
                this.ShowMode(VisibilityWPF.Common.ShowMode.Searching);
            };
        }

        public void ShowDialog()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            this.ShowMode(VisibilityWPF.Common.ShowMode.Searching);
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the UI and shared-collection work below goes
        /// through Dispatcher.Invoke.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Timer.Stop();
            // The broadcast is closed before Count and result are read, so the results cannot
            // change while they are merged.
            broadcastHelper.Close();
            if (broadcastHelper.Count < 1)
            {
                this.Dispatcher.Invoke(() => this.ShowMode(VisibilityWPF.Common.ShowMode.SearchingFail));
                return;
            }
            this.Dispatcher.Invoke(() => {
                bool changed = false;
                // This query is lazy, so every later use re-checks it against the current contents
                // of MyDevice.
                var newDevices = broadcastHelper.result.Where(x => !Appsetting.MyDevice.ContainsKey(x.Key));

                // A found device with a new key but the same device_sn as a saved device replaces
                // it; for example, saved key A with serial S1 and found key B with serial S1
                // leaves B in MyDevice. The MyDeviceALL entries for that serial are dropped.
                foreach (var item in Appsetting.MyDevice)
                {
                    foreach (var found in newDevices.Where(x => x.Value.device_sn == item.Value.device_sn))
                    {
                        BroadcastInfo removed;
                        if (Appsetting.MyDevice.TryRemove(item.Key, out removed))
                        {
                            changed = true;
                            Appsetting.MyDevice.TryAdd(found.Key, found.Value);
                        }
                        Appsetting.MyDeviceALL.RemoveAll(x => x._DeviceSN == item.Value.device_sn);
                    }
                }

                if (changed)
                {
                    Appsetting.appsetting.RefreshMyDevice.Invoke();
                }

                // Devices just moved into MyDevice, such as B above, and those already in
                // LocalDevice are left out, so they are not counted as new.
                newDevices = newDevices.Where(x => !Appsetting.MyDevice.ContainsKey(x.Key));
                newDevices = newDevices.Where(x => !Appsetting.LocalDevice.ContainsKey(x.Key));
                // The count is taken before LocalDevice is filled; otherwise the filter at 108
                // would exclude every device and give 0. For example, 3 found with 1 swapped and 1
                // already local gives a count of 1.
                var count = newDevices.Count();

                foreach (var newDevice in newDevices)
                {
                        Appsetting.LocalDevice.TryAdd(newDevice.Key, newDevice.Value);
                }

                this.ShowMode(VisibilityWPF.Common.ShowMode.SearchingSuccess,count);
                Appsetting.appsetting.RefreshLocalDevice?.Invoke();
            });
        }

        /// <summary>
        /// Puts the searching canvas back so the next open starts in the right view, and stops any
        /// scan still running.
        /// </summary>
        private void Collapse(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
            this.CanvasSearching.Visibility = Visibility.Visible;
            this.CanvasSearchingFail.Visibility = Visibility.Collapsed;
            this.CanvasSearchingSuccess.Visibility = Visibility.Collapsed;
            Timer.Stop();
            broadcastHelper.Close();
        }

        /// <summary>
        /// All three canvases are hidden first, so exactly one is visible afterwards. The count is
        /// used only by SearchingSuccess.
        /// </summary>
        private void ShowMode(ShowMode showMode,int count = 0)
        {
            this.CanvasSearching.Visibility = Visibility.Collapsed;
            this.CanvasSearchingFail.Visibility = Visibility.Collapsed;
            this.CanvasSearchingSuccess.Visibility = Visibility.Collapsed;
            switch (showMode)
            {
                case VisibilityWPF.Common.ShowMode.Searching:
                    this.CanvasSearching.Visibility = Visibility.Visible;
                    broadcastHelper.Broadcast();
                    Timer.Start();
                    break;
                case VisibilityWPF.Common.ShowMode.SearchingSuccess:
                    this.ScanResult.Text = string.Format(this.template, count);
                    this.CanvasSearchingSuccess.Visibility = Visibility.Visible;
                    break;
                case VisibilityWPF.Common.ShowMode.SearchingFail:
                    this.CanvasSearchingFail.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // UseShellExecute lets the system's default handler open the URL.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
