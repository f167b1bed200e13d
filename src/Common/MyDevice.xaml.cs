/*
 * A WPF user control that shows one device's live state: two camera panels and a
 * temperature/humidity readout. The constructor builds an MQTTHelper for the device's IP and wires
 * its callbacks so that connect failure, connect success and incoming messages all run on the UI
 * thread through the Dispatcher. Each message goes from ReceiveMessage to RenderView, which
 * updates the error flags, picks ShowError and ShowStatus by status code, then calls RefreshFilter
 * to raise RefreshError or RefreshWarning when the overall state flips. Visibility readings are
 * also sampled per camera, and a five-minute timer replaces the shown value with the most frequent
 * sample. The warning setters play a sound when a new non-None level arrives.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VisibilityWPF.Common;
using VisibilityWPF.DTO;
using VisibilityWPF.Pages;

namespace VisibilityWPF.Common
{
    /// <summary>
    /// MyDevice.xaml 的交互逻辑
    /// </summary>
    public partial class MyDevice : UserControl
    {
        /// <summary>
        /// Time the last message for camera 1 arrived, starting at construction. RenderView clears
        /// camera 1's panel when a message from another camera arrives and this time is more than
        /// two minutes old.
        /// </summary>
        public DateTime LastDatetime1 { get; set; } = DateTime.Now;

        public DateTime LastDatetime2 { get; set; } = DateTime.Now;

        /// <summary>
        /// Readings in the range -30 to 60 inclusive, added by ShowStatus since the last timer
        /// tick. Timer_Elapsed reduces them to their mode and empties the list.
        /// </summary>
        private List<decimal> camera1List = new List<decimal>();

        private List<decimal> camera2List = new List<decimal>();

        /// <summary>
        /// Mode of camera 1's readings from the previous interval. It is null before the first tick
        /// and after a tick with no samples, and then ShowStatusFlag gets the raw reading instead.
        /// </summary>
        private decimal? camera1Detect;

        private decimal? camera2Detect;

        /// <summary>
        /// Set up in the constructor and started only on a successful connect, so modes are
        /// computed only while the device is online.
        /// </summary>
        private Timer timer = new Timer();

        /// <summary>
        /// 灰色背景
        /// </summary>
        ImageSource MyDeviceDisconnected = new BitmapImage(new Uri("pack://application:,,,/image/mydevice_dialog_disconnect.png"));

        /// <summary>
        /// 白色背景
        /// </summary>
        ImageSource MyDeviceConnected = new BitmapImage(new Uri("pack://application:,,,/image/mydevice_dialog.png"));

        /// <summary>
        /// Camera panel backgrounds, swapped by connection and fault state. Normal, Warning and
        /// Error below are the status icons set by ShowError, ShowTH and ShowStatusFlag.
        /// </summary>
        ImageSource CameraDisconnected = new BitmapImage(new Uri("pack://application:,,,/image/nocamera_bg.png"));

        ImageSource CameraConnected = new BitmapImage(new Uri("pack://application:,,,/image/camera_bg.png"));

        ImageSource Normal = new BitmapImage(new Uri("pack://application:,,,/image/normal_status.png"));

        ImageSource Warning = new BitmapImage(new Uri("pack://application:,,,/image/warning_status.png"));

        ImageSource Error = new BitmapImage(new Uri("pack://application:,,,/image/error_status.png"));

        /// <summary>
        /// All handlers are attached before Connect is called on the last line, and Init runs
        /// first, so the panels show their empty state until the first message arrives.
        /// </summary>
        public MyDevice(string ip,string deviceName,string deviceSN)
        {
            InitializeComponent();
            // ReceiveMessage later overwrites this with the name carried in each message.
            this.DeviceName.Text = deviceName;
            this.DeviceSN.Text = "设备ID:" + deviceSN;
            this._DeviceName = deviceName;
            this._ip = ip;
            this._DeviceSN=deviceSN;
            // 300000 ms is five minutes, and AutoReset makes the tick repeat.
            timer.Interval = 300000;
            timer.AutoReset = true;
            timer.Elapsed += Timer_Elapsed;
            MQTTHelper = new MQTTHelper(ip);
            // Each callback goes through Dispatcher.Invoke so the controls are touched on the UI
            // thread. On failure the panel takes its offline look and the timer stops, so no mode
            // is computed while disconnected.
            MQTTHelper.ConnectFailAction = () =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.DisableAll();
                    timer.Stop();
                });
            };
            MQTTHelper.ConnectSuccessAction = () =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Only a stopped timer is started. After a failure, which stops it, the next
                    // success starts it again.
                    if (!timer.Enabled)
                    {
                        timer.Start();
                    }                   
                    // Restores the plain name, dropping the offline suffix that DisableAll added.
                    this.DeviceName.Text = _DeviceName;
                    this.MyDeviceBG.Source = MyDeviceConnected;
                });
            };
            MQTTHelper.MessageReceiveAction = (s) =>
            {
                this.Dispatcher.Invoke(() => ReceiveMessage(s));
            };
            this.ButtonSetting.Click += (s, e) =>
            {
                this.SettingMenu.Visibility = Visibility.Visible;
            };
            this.SettingMenuOther.Click += (s, e) =>
            {
                this.SettingMenu.Visibility = Visibility.Collapsed;
            };
            this.ButtonManager.Click += (s, e) =>
            {
                this.SettingMenu.Visibility = Visibility.Collapsed;
                // Passes the device IP to the host's manager callback. A null callback is skipped.
                Appsetting.appsetting.ShowManager?.Invoke(ip);
            };
            this.ButtonDelete.Click += (s, e) =>
            {
                this.SettingMenu.Visibility = Visibility.Collapsed;
                // Passes this control itself to the host's delete dialog callback.
                Appsetting.appsetting.ShowDeleteDeviceDialog?.Invoke(this);
            };
            // Seeds the push URL and NTP address from the broadcast entry stored under this IP.
            // With no entry, both stay null.
            if (Appsetting.MyDevice.TryGetValue(ip, out BroadcastInfo broadcastInfo))
            {
                this.PushUrl = broadcastInfo.push_url;
                this.NTPIP = broadcastInfo.ntp_ip;
            }
            this.Init();
            this.MQTTHelper.Connect();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Replaces each camera's shown reading with the most frequent value collected over the
            // last interval. Example: samples {12, 12, 30} give 12. On a tie, the first value seen
            // wins. An empty list gives null, and ShowStatus then falls back to the raw reading.
            // This fires on a timer thread, so the work goes through the Dispatcher, where
            // ReceiveMessage adds to the lists.
            this.Dispatcher.Invoke(() =>
            {
                // GroupBy keeps first-seen order and OrderByDescending is a stable sort, which is
                // why a tie goes to the first value seen.
                var data1 = camera1List.GroupBy(x => x).OrderByDescending(q => q.Count()).FirstOrDefault();
                this.camera1Detect = data1?.Key;
                this.camera1List.Clear();
                var data2 = camera2List.GroupBy(x => x).OrderByDescending(q => q.Count()).FirstOrDefault();
                this.camera2Detect = data2?.Key;
                this.camera2List.Clear();
            });
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public Action RefreshWarning { get; set; }

        public Action RefreshError { get; set; }

        private MQTTHelper MQTTHelper { get; set; }

        public string TTString { get; set; }

        public string _DeviceName { get; set; }

        public string _ip { get; set; }

        public string _DeviceSN { get; set; }

        /// <summary>
        /// Read straight from MQTTHelper on every access.
        /// </summary>
        public bool IsConnected { get { return MQTTHelper.IsConnected; } }

        public string PushUrl { get; set; }

        public string NTPIP { get; set; }

        /// <summary>
        /// The raw timestamp of the last rendered data, before GetDateTime converts it.
        /// </summary>
        public long LastTimestamp { get; set; }

        /// <summary>
        /// The setter plays the sound only when event audio is on and the level changes to
        /// something other than None. Example: Normal to First sounds, First to First stays silent,
        /// and First to None stays silent.
        /// </summary>
        public WarningEnum VisibilityWarning1
        {
            get { return _VisibilityWarning1; }
            set
            {
                if (value != WarningEnum.None && value != _VisibilityWarning1)
                {
                    if (Appsetting.appsetting.GlobalSettingInfo.IsEventAudio)
                    {
                        SoundHelper.PlaySound();
                    }
                }
                _VisibilityWarning1 = value;
            }
        }

        /// <summary>
        /// Same sound rule as VisibilityWarning1, for camera 2.
        /// </summary>
        public WarningEnum VisibilityWarning2
        {
            get { return _VisibilityWarning2; }
            set
            {
                if (value != WarningEnum.None && value != _VisibilityWarning2)
                {
                    if (Appsetting.appsetting.GlobalSettingInfo.IsEventAudio)
                    {
                        SoundHelper.PlaySound();
                    }
                }
                _VisibilityWarning2 = value;
            }
        }

        /// <summary>
        /// 两个摄像机中较高的报警
        /// </summary>
        public WarningEnum VisibilityWarning
        {
            // On a tie, camera 2's value is returned, and it equals camera 1's.
            get
            {
                if (VisibilityWarning1 > VisibilityWarning2)
                {
                    return VisibilityWarning1;
                }
                else
                {
                    return VisibilityWarning2;
                }
            }
        }

        /// <summary>
        /// Neither None nor Normal is a warning; every warning level is above Normal.
        /// </summary>
        public bool IsWarning { get { return VisibilityWarning1 > WarningEnum.Normal || VisibilityWarning2 > WarningEnum.Normal || TempWarning > WarningEnum.Normal; } }

        /// <summary>
        /// True when any of the three fault flags is set.
        /// </summary>
        public bool IsError { get { return IsError1 || IsError2 || ThError; } }

        /// <summary>
        /// 摄像机1是否故障
        /// </summary>
        public bool IsError1 { get; set; } = false;

        /// <summary>
        /// 摄像机2是否故障
        /// </summary>
        public bool IsError2 { get; set; } = false;

        /// <summary>
        /// 温湿度故障
        /// </summary>
        public bool ThError { get; set; } = false;


        /// <summary>
        /// The backing fields start at None, so the first non-None level set after construction
        /// plays the sound.
        /// </summary>
        private WarningEnum _VisibilityWarning1 = WarningEnum.None;

        private WarningEnum _VisibilityWarning2 = WarningEnum.None;

        private WarningEnum _TempWarning = WarningEnum.None;


        /// <summary>
        /// Private, and set only by ShowTH and the status 44 path. It follows the same sound rule
        /// as the camera warnings.
        /// </summary>
        private WarningEnum TempWarning
        {
            get { return _TempWarning; }
            set
            {
                if (value != WarningEnum.None && value != _TempWarning)
                {
                    if (Appsetting.appsetting.GlobalSettingInfo.IsEventAudio)
                    {
                        SoundHelper.PlaySound();
                    }
                }
                _TempWarning = value;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Used at construction and by DisableAll. It resets the camera panels and hides the
            // temperature status, but leaves the error flags and warning levels untouched.
            this.ClearCamera();
            this.TempText.Text = "温湿度：无";
            this.TempStatusImage.Visibility = Visibility.Collapsed;
            this.TempStatusText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 清除camera
        /// </summary>
        private void ClearCamera()
        {
            this.ClearCamera1();
            this.ClearCamera2();
        }

        /// <summary>
        /// 清除摄像机1
        /// </summary>
        private void ClearCamera1()
        {
            // Puts camera 1 into its empty look: disconnected background, no picture, and no
            // status or error text.
            this.Camera1.Source = CameraDisconnected;
            this.Camera1Picture.Visibility = Visibility.Collapsed;
            this.Camera1ResultText.Text = "无";
            this.Camera1StatusImage.Visibility = Visibility.Collapsed;
            this.Camera1StatusText.Visibility = Visibility.Collapsed;
            this.Camera1ErrorText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 清除摄像机2
        /// </summary>
        private void ClearCamera2()
        {
            this.Camera2.Source = CameraDisconnected;
            this.Camera2Picture.Visibility = Visibility.Collapsed;
            this.Camera2ResultText.Text = "无";
            this.Camera2StatusImage.Visibility = Visibility.Collapsed;
            this.Camera2StatusText.Visibility = Visibility.Collapsed;
            this.Camera2ErrorText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 禁用所有
        /// </summary>
        private void DisableAll()
        {
            // The error flags and warning levels are not reset here, so IsError and IsWarning keep
            // their last values while the device is offline.
            this.MyDeviceBG.Source = MyDeviceDisconnected;
            this.Init();
            this.DeviceName.Text = _DeviceName + "(设备离线)";
            this.TransformTime.Text = "传输时间：";
        }

        /// <summary>
        /// 收到mqtt消息
        /// </summary>
        /// <param name="message"></param>
        private void ReceiveMessage(string message)
        {
            // Empty payloads are ignored before any parsing.
            if (string.IsNullOrEmpty(message)) return;
            try
            {
                // The envelope carries the device name and a data field that holds another JSON
                // string, which RenderView parses.
                var msg = JsonConvert.DeserializeObject<MqttMessage>(message);
                if (msg == null)
                {
                    return;
                }
                // The stored entry for this IP is replaced by the latest message only if one was
                // already there. An IP with no entry gets none added.
                if (Appsetting.MyDevice.TryRemove(_ip, out BroadcastInfo broadcastInfo))
                {
                    Appsetting.MyDevice.TryAdd(_ip, msg);
                }
                // The trimmed name from each message replaces the shown name. A blank or missing
                // name shows a placeholder.
                this.DeviceName.Text = msg.device_name?.Trim();
                if (string.IsNullOrEmpty(DeviceName.Text))
                {
                    DeviceName.Text = "未命名设备";
                }
                // The name is updated even when the message carries no data.
                if (string.IsNullOrEmpty(msg.data)) return;
                RenderView(msg.data);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 收到数据渲染页面
        /// </summary>
        /// <param name="msg"></param>
        private void RenderView(string msg)
        {
            // Parses the inner payload. A null result leaves the whole view unchanged.
            var result = JsonConvert.DeserializeObject<DataResult>(msg);
            if (result == null) return;
            this.LastTimestamp = result.timestamp;
            // The timestamp is read as seconds since the Unix epoch and shown in local time.
            var datetime = GetDateTime(result.timestamp);
            this.TransformTime.Text = "传输时间：" + datetime.ToString("yyyy/MM/dd HH:mm:ss");
            // These capture the error and warning state before this message is applied, for
            // RefreshFilter.
            var tempIsError = this.IsError;
            var tempIsWarning = this.IsWarning;
            // The error sound plays for any status other than "00", but only while no fault flag
            // was set before this message, so an ongoing fault does not replay it.
            if (result.status != "00" && !this.IsError)
            {
                if (Appsetting.appsetting.GlobalSettingInfo.IsErrorAudio)
                {
                    SoundHelper.PlaySound();
                }
            }
            // An id of 0 sets only IsError1, yet ShowError treats id 0 as affecting both camera
            // panels.
            if (result.id == 0)
            {
                IsError1 = true;
            }
            if (result.id == 1)
            {
                LastDatetime1 = DateTime.Now;
                this.Camera1ErrorText.Visibility = Visibility.Collapsed;
                // Camera 1's flag follows its own status: "00" and "02" clear it and any other
                // code sets it. Example: "01" sets it, and a later "02" clears it.
                this.IsError1 = result.status != "02" && result.status != "00";
            }
            if (result.id == 2)
            {
                LastDatetime2 = DateTime.Now;
                this.Camera2ErrorText.Visibility = Visibility.Collapsed;
                this.IsError2 = result.status != "02" && result.status != "00";
            }
            // A message from one camera resets the other camera's panel when the other has been
            // silent for over two minutes. Example: camera 1 last reported at time t and camera 2
            // reports at t plus 2.5 minutes, so camera 1 is cleared and IsError1 drops. The
            // sender's own time was just set, so the sender is never cleared here.
            if (result.id != 0 && DateTime.Now > LastDatetime1.AddMinutes(2))
            {
                this.ClearCamera1();
                this.IsError1 = false;
            }
            if (result.id != 0 && DateTime.Now > LastDatetime2.AddMinutes(2))
            {
                this.ClearCamera2();
                this.IsError2 = false;
            }
            // "00" is the all-good status. It skips fault display.
            if (result.status == "00")
            {
                this.ThError = false;
                this.ShowStatus(result);
                RefreshFilter(tempIsError, tempIsWarning);
                return;
            }
            // Codes 01 and 03 clear the sensor flag. Other codes leave it as earlier messages set
            // it, or as ShowError sets it below.
            if (result.status == "01" || result.status == "03")
            {
                this.ThError = false;
            }
            //设备故障（摄像机1和摄像机2都下位机断电或网线拔了）
            if (result.status == "44")
            {
                // Status 44 overrides both camera panels and the sensor, and sets all three
                // warning levels to None, which never plays a sound. IsError1 and IsError2 stay as
                // set above.
                this.ThError = true;
                this.TempText.Text = $"温湿度：故障码：44 设备故障";
                this.TempText.Visibility = Visibility.Visible;
                this.TempStatusImage.Source = Error;
                this.TempStatusImage.Visibility = Visibility.Visible;
                this.TempStatusText.Text = "故障";
                this.TempStatusText.Visibility = Visibility.Visible;

                this.Camera1.Source = CameraDisconnected;
                this.Camera1Picture.Visibility = Visibility.Collapsed;

                this.Camera2.Source = CameraDisconnected;
                this.Camera2Picture.Visibility = Visibility.Collapsed;

                this.Camera1StatusImage.Source = Error;
                this.Camera1StatusImage.Visibility = Visibility.Visible;
                this.Camera2StatusImage.Source = Error;
                this.Camera2StatusImage.Visibility = Visibility.Visible;

                this.Camera1StatusText.Text = "故障";
                this.Camera1StatusText.Visibility = Visibility.Visible;
                this.Camera2StatusText.Text = "故障";
                this.Camera2StatusText.Visibility = Visibility.Visible;

                this.Camera1ErrorText.Text = "故障码：44 设备故障";
                this.Camera1ErrorText.Visibility = Visibility.Visible;
                this.Camera2ErrorText.Text = "故障码：44 设备故障";
                this.Camera2ErrorText.Visibility = Visibility.Visible;

                this.VisibilityWarning1 = WarningEnum.None;
                this.VisibilityWarning2 = WarningEnum.None;
                this.TempWarning = WarningEnum.None;
                RefreshFilter(tempIsError, tempIsWarning);
                return;
            }
            // Status 04 is shown as both 02 and 03, and 05 as both 01 and 02. The two ShowError
            // calls add up, each touching its own parts of the panel.
            if (result.status == "04")
            {
                ShowError(result.id, "02");
                ShowError(result.id, "03");
            }
            else if (result.status == "05")
            {
                ShowError(result.id, "01");
                ShowError(result.id, "02");
            }
            else
            {
                ShowError(result.id, result.status);
            }
            // ShowStatus also runs for fault codes and itself decides which parts to redraw.
            ShowStatus(result);
            RefreshFilter(tempIsError, tempIsWarning);
        }

        /// <summary>
        /// The refresh callbacks fire only when the overall state flipped.
        /// </summary>
        private void RefreshFilter(bool tempIsError, bool tempIsWarning)
        {
            // Example: IsError was false before the message and the message set IsError1, so
            // RefreshError fires once. The next message with the same flag fires nothing.
            if (tempIsError != this.IsError)
                RefreshError?.Invoke();
            if (tempIsWarning != this.IsWarning)
                RefreshWarning?.Invoke();
        }

        /// <summary>
        /// Changes only the display and ThError. The camera fault flags are set in RenderView.
        /// </summary>
        private void ShowError(int id, string errorCode)
        {
            //摄像机未配置，设置摄像机1和摄像机2为故障
            if (id == 0 || errorCode == "03")
            {
                // Either an id of 0 or code 03 shows the 03 text on both cameras, so id 0 with
                // code 01 also lands here. The code 01 block below then does nothing, because it
                // acts only on ids 1 and 2.
                this.Camera1.Source = CameraDisconnected;
                this.Camera1Picture.Visibility = Visibility.Collapsed;
                this.Camera1ResultText.Text = "摄像机1：无";
                this.Camera2.Source = CameraDisconnected;
                this.Camera2Picture.Visibility = Visibility.Collapsed;
                this.Camera2ResultText.Text = "摄像机2：无";

                this.Camera1StatusImage.Visibility = Visibility.Visible;
                this.Camera1StatusImage.Source = Error;
                this.Camera2StatusImage.Visibility = Visibility.Visible;
                this.Camera2StatusImage.Source = Error;
                this.Camera1StatusText.Visibility = Visibility.Visible;
                this.Camera1StatusText.Text = "故障";
                this.Camera2StatusText.Visibility = Visibility.Visible;
                this.Camera2StatusText.Text = "故障";

                this.Camera1ErrorText.Visibility = Visibility.Visible;
                this.Camera1ErrorText.Text = "故障码：03 摄像机未配置";
                this.Camera2ErrorText.Visibility = Visibility.Visible;
                this.Camera2ErrorText.Text = "故障码：03 摄像机未配置";
            }
            //摄像机故障
            if (errorCode == "01")
            {
                // Code 01 blanks only the camera named by the id.
                if (id == 1)
                {
                    this.Camera1.Source = CameraDisconnected;
                    this.Camera1Picture.Visibility = Visibility.Collapsed;
                    this.Camera1ResultText.Text = "摄像机1：无";
                    this.Camera1StatusImage.Visibility = Visibility.Visible;
                    this.Camera1StatusImage.Source = Error;
                    this.Camera1StatusText.Visibility = Visibility.Visible;
                    this.Camera1StatusText.Text = "故障";
                    this.Camera1ErrorText.Visibility = Visibility.Visible;
                    this.Camera1ErrorText.Text = "故障码：01 摄像机故障";

                }
                if (id == 2)
                {
                    this.Camera2.Source = CameraDisconnected;
                    this.Camera2Picture.Visibility = Visibility.Collapsed;
                    this.Camera2ResultText.Text = "摄像机2：无";
                    this.Camera2StatusImage.Visibility = Visibility.Visible;
                    this.Camera2StatusImage.Source = Error;
                    this.Camera2StatusText.Visibility = Visibility.Visible;
                    this.Camera2StatusText.Text = "故障";
                    this.Camera2ErrorText.Visibility = Visibility.Visible;
                    this.Camera2ErrorText.Text = "故障码：01 摄像机故障";
                }
            }
            //温湿度故障
            if (errorCode == "02")
            {
                // Code 02 sets ThError and shows the sensor fault, whatever the id.
                this.ThError = true;
                this.TempText.Text = $"温湿度：故障码：02 温湿度传感器异常";
                this.TempText.Visibility = Visibility.Visible;
                this.TempStatusImage.Visibility = Visibility.Visible;
                this.TempStatusImage.Source = Error;
                this.TempStatusText.Visibility = Visibility.Visible;
                this.TempStatusText.Text = "故障";
            }
        }

        private void ShowStatus(DataResult result)
        {
            // Camera panels are refreshed for every status except 01, 03, 04 and 05, the codes
            // whose ShowError path blanks a camera. Status 02, a sensor fault alone, still shows
            // the picture.
            if (result.status != "01" && result.status != "03" && result.status != "04" && result.status != "05")
            {
                if (result.id == 1)
                {
                    this.Camera1.Source = CameraConnected;
                    // The same picture is decoded twice: once as a WPF source for display, and
                    // once as a System.Drawing bitmap kept in CameraImage1.
                    this.Camera1Picture.Source = ConvertImageSource(result.picture);
                    ConvertImage(1, result.picture);
                    this.Camera1Picture.Visibility = Visibility.Visible;
                    // Readings that fail to parse or fall outside -30 to 60 are still shown but
                    // not sampled. Example: "45.5" is added, while "75" is not.
                    if (decimal.TryParse(result.detectResult, out decimal outResult))
                    {
                        if (outResult <= 60 && outResult >= -30)
                        {
                            camera1List.Add(outResult);
                        }                      
                    }
                    // Once a tick has produced a mode, the mode is shown instead of this message's
                    // reading until the next tick. Example: with mode 12, a raw reading of 30
                    // still shows the status for 12.
                    if(camera1Detect!=null)
                    {
                        this.ShowStatusFlag(1, camera1Detect.ToString());
                    }
                    else
                    {
                        this.ShowStatusFlag(1, result.detectResult);
                    }
                }
                if (result.id == 2)
                {
                    this.Camera2.Source = CameraConnected;
                    this.Camera2Picture.Source = ConvertImageSource(result.picture);
                    ConvertImage(2, result.picture);
                    this.Camera2Picture.Visibility = Visibility.Visible;
                    if (decimal.TryParse(result.detectResult, out decimal outResult))
                    {
                        if (outResult <= 60 && outResult >= -30)
                        {
                            camera2List.Add(outResult);
                        }                       
                    }
                    if (camera2Detect != null)
                    {
                        this.ShowStatusFlag(2, camera2Detect.ToString());
                    }
                    else
                    {
                        this.ShowStatusFlag(2, result.detectResult);
                    }
                }
            }
            // Temperature and humidity are drawn unless the status includes a sensor fault (02, 04
            // or 05), in which case TTString is emptied.
            if(result.status != "02" && result.status != "04" && result.status != "05")
            {
                this.ShowTH(result);
            }
            else
            {
                TTString = "";
            }              
        }

        private void ShowTH(DataResult result)
        {
            // Example: 21.5 and 60 give the temperature part, four spaces, then the humidity part.
            // Humidity alone gets no leading spaces.
            var str = "";
            if (result.currentTemperature != null)
            {
                str = $"温度：{result.currentTemperature}℃";
            }
            if (result.currentHumidity != null)
            {
                str = str + $"{(string.IsNullOrEmpty(str) ? "" : "    ")}湿度：{result.currentHumidity}%RH";
            }
            this.TempText.Text = str;
            // Built even when a value is null, leaving that part empty before its unit.
            TTString = $"{result.currentTemperature}℃,{result.currentHumidity}%RH";
            // Without a setting entry for this serial number, the status icon and TempWarning keep
            // their previous values.
            if (Appsetting.DeviceSetting.TryGetValue(this._DeviceSN, out DeviceSettingInfo deviceSettingInfo))
            {
                this.TempStatusImage.Source = Normal;
                this.TempStatusImage.Visibility = Visibility.Visible;
                this.TempStatusText.Text = "正常";
                this.TempStatusText.Visibility = Visibility.Visible;
                // With both a limit and a reading, a temperature at or above the limit gives
                // HighTemp and one below it gives Normal. Any missing value also gives Normal.
                // Example: limit 40 and reading 40 give HighTemp.
                if (deviceSettingInfo.HighTemperature != null)
                {
                    if (result.currentTemperature != null)
                    {
                        if (result.currentTemperature.Value >= deviceSettingInfo.HighTemperature.Value)
                        {
                            this.TempStatusImage.Source = Warning;
                            this.TempStatusText.Text = "高温";
                            TempWarning = WarningEnum.HighTemp;
                            return;
                        }
                        TempWarning = WarningEnum.Normal;
                        return;
                    }
                }
                TempWarning = WarningEnum.Normal;
            }
        }

        /// <summary>
        /// Maps a reading to a label, icon and warning level using the device's band thresholds.
        /// Nothing changes without a setting entry or a parseable number.
        /// </summary>
        private void ShowStatusFlag(int id, string detectResult)
        {
            var statusImage = id == 1 ? Camera1StatusImage : Camera2StatusImage;
            var statusText = id == 1 ? Camera1StatusText : Camera2StatusText;
            if (Appsetting.DeviceSetting.TryGetValue(this._DeviceSN, out DeviceSettingInfo deviceSettingInfo))
            {
                if (decimal.TryParse(detectResult, out decimal outResult))
                {
                    // The three checks are separate ifs. If the settings make the bands overlap,
                    // the later match overwrites the text, icon and level. A value matching no
                    // band leaves the previous display. Example: ThirdLeft 50, ThirdRight 100 and
                    // FourthRight 40 give: 120 normal, 75 the third band, 30 the fourth band, and
                    // 45 no change.
                    if (outResult > deviceSettingInfo.ThirdRight)
                    {
                        if (id == 1)
                        {
                            this.Camera1ResultText.Text = "能见度大于100m";
                        }
                        else
                        {
                            this.Camera2ResultText.Text = "能见度大于100m";
                        }
                        statusImage.Source = Normal;
                        statusImage.Visibility = Visibility.Visible;
                        statusText.Visibility = Visibility.Visible;
                        statusText.Text = "正常";
                        if (id == 1)
                        {
                            this.VisibilityWarning1 = WarningEnum.Normal;
                        }
                        else
                        {
                            this.VisibilityWarning2 = WarningEnum.Normal;
                        }
                    }

                    if (outResult <= deviceSettingInfo.ThirdRight && outResult >= deviceSettingInfo.ThirdLeft)

                    {
                        if (id == 1)
                        {
                            this.Camera1ResultText.Text = "能见度范围50-100m";
                        }
                        else
                        {
                            this.Camera2ResultText.Text = "能见度范围50-100m";
                        }
                        // An unchecked band shows the normal icon and the Normal level instead of
                        // a warning.
                        if (deviceSettingInfo.IsThirdChecked)
                        {
                            statusImage.Visibility = Visibility.Visible;
                            statusImage.Source = Warning;
                            statusText.Visibility = Visibility.Visible;
                            statusText.Text = "三级";
                            if (id == 1)
                            {
                                this.VisibilityWarning1 = WarningEnum.First;
                            }
                            else
                            {
                                this.VisibilityWarning2 = WarningEnum.First;
                            }
                        }
                        else
                        {
                            statusImage.Visibility = Visibility.Visible;
                            statusImage.Source = Normal;
                            statusText.Visibility = Visibility.Visible;
                            statusText.Text = "正常";
                            if (id == 1)
                            {
                                this.VisibilityWarning1 = WarningEnum.Normal;
                            }
                            else
                            {
                                this.VisibilityWarning2 = WarningEnum.Normal;
                            }
                        }
                    }

                    // The bound is strict. Example: with FourthRight 50, a reading of 50 does not
                    // match here.
                    if (outResult < deviceSettingInfo.FourthRight)
                    {
                        if (id == 1)
                        {
                            this.Camera1ResultText.Text = "能见度小于50m";
                        }
                        else
                        {
                            this.Camera2ResultText.Text = "能见度小于50m";
                        }
                        if (deviceSettingInfo.IsFourthChecked)
                        {
                            statusImage.Visibility = Visibility.Visible;
                            statusImage.Source = Warning;
                            statusText.Visibility = Visibility.Visible;
                            statusText.Text = "四级";
                            if (id == 1)
                            {
                                this.VisibilityWarning1 = WarningEnum.Second;
                            }
                            else
                            {
                                this.VisibilityWarning2 = WarningEnum.Second;
                            }
                        }
                        else
                        {
                            statusImage.Visibility = Visibility.Visible;
                            statusImage.Source = Normal;
                            statusText.Visibility = Visibility.Visible;
                            statusText.Text = "正常";
                            if (id == 1)
                            {
                                this.VisibilityWarning1 = WarningEnum.Normal;
                            }
                            else
                            {
                                this.VisibilityWarning2 = WarningEnum.Normal;
                            }
                        }
                    }
                }
            }
        }

        private ImageSource ConvertImageSource(string base64)
        {
            // An empty string gives null, so the picture control shows nothing.
            if (string.IsNullOrEmpty(base64)) return null;
            // A malformed string throws here. Because RenderView runs inside ReceiveMessage's try,
            // the rest of that message's rendering is then skipped.
            var stream = new MemoryStream(Convert.FromBase64String(base64));
            ImageSourceConverter converter = new ImageSourceConverter();
            return (ImageSource)converter.ConvertFrom(stream);
        }

        public System.Drawing.Image CameraImage1 { get; set; }

        public System.Drawing.Image CameraImage2 { get; set; }

        /// <summary>
        /// Disposes the previous bitmap for the id before replacing it. An empty string leaves the
        /// property null.
        /// </summary>
        private void ConvertImage(int id, string base64)
        {
            if (id == 1)
            {
                if (this.CameraImage1 != null)
                {
                    this.CameraImage1.Dispose();
                    this.CameraImage1 = null;
                }
            }
            if (id == 2)
            {
                if (this.CameraImage2 != null)
                {
                    this.CameraImage2.Dispose();
                    this.CameraImage2 = null;
                }
            }
            if (string.IsNullOrEmpty(base64)) return;
            var stream = new MemoryStream(Convert.FromBase64String(base64));
            // System.Drawing.Bitmap reads from its source stream over its lifetime, so the stream
            // is not closed here.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
            // Any id other than 1 is stored as camera 2. ShowStatus calls this only with 1 or 2.
            if (id == 1)
            {
                this.CameraImage1 = bitmap;
            }
            else
            {
                this.CameraImage2 = bitmap;
            }
        }

        private static DateTime GetDateTime(long timeStamp)
        {
            // The seconds are added to the epoch converted to local time. Example: 3600 gives one
            // hour after the epoch, in local time.
            DateTime dateTimeStart = TimeZoneInfo.ConvertTime(DateTime.UnixEpoch, TimeZoneInfo.Local);
            long lTime = timeStamp * TimeSpan.TicksPerSecond;
            TimeSpan toNow = new TimeSpan(lTime);
            return dateTimeStart.Add(toNow);
        }
    }

}
