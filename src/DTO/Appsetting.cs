/*
 * Holds the application's shared state and its encrypted settings files. The single instance
 * appsetting carries UI callbacks and the user and global settings; static dictionaries hold
 * discovered devices, saved devices and per-device settings. Each Load method reads a file,
 * decrypts it with AESHelper and deserializes the JSON, and each Save method does the reverse.
 * Every read and write swallows its errors, so a bad or missing file leaves defaults in place.
 * LoadALL runs the four loaders, and Reload empties the collections so a later load does not merge
 * with stale entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using VisibilityWPF.Common;

namespace VisibilityWPF.DTO
{
    internal class Appsetting
    {
        public bool IsLogOut;
        public bool FirstBoot => _firstBoot;
        private bool _firstBoot = false;
        /// <summary>
        /// Instance that other classes reach through Appsetting.appsetting; DeleteDialog, for
        /// example, invokes DeleteDevice on it.
        /// </summary>
        public static readonly Appsetting appsetting = new();
        public static ConcurrentDictionary<string, BroadcastInfo> LocalDevice = new();
        /// <summary>
        /// Saved devices. LoadDevice fills this dictionary and SaveDevice writes it.
        /// </summary>
        public static ConcurrentDictionary<string, BroadcastInfo> MyDevice = new();
        public static ConcurrentDictionary<string, DeviceSettingInfo> DeviceSetting { get; set; } = new();

        public static List<MyDevice> MyDeviceALL { get; set; } = new();
        public Action RefreshLocalDevice { get; set; }
        public Action RefreshMyDevice { get; set; }
        public Action<string> ShowManager { get; set; }
        public Action<MyDevice> ShowDeleteDeviceDialog { get; set; }
        /// <summary>
        /// DeleteDialog invokes this with the confirmed device, and skips the call when it is null.
        /// </summary>
        public Action<MyDevice> DeleteDevice { get; set; }
        public UserInfo userInfo { get; set; }
        public GlobalSettingInfo GlobalSettingInfo { get; set; }
        public Action<bool> QuitEvent { get; set; }
        private readonly static string AESSecret = "PLACEHOLDER_AES_KEY_32_CHARS_XXX";
        /// <summary>
        /// These relative file names resolve against the current working directory, not the
        /// executable's folder.
        /// </summary>
        private readonly static string userinfo = "userinfo.bin";
        private readonly static string device = "device.bin";
        private readonly static string deviceconfig = "device_config.bin";
        private readonly static string globalconfig = "global.bin";

        public static readonly int Opacity = 0;
        public void Reload()
        {
            LocalDevice.Clear();
            MyDevice.Clear();
            DeviceSetting.Clear();
            // Reload clears only the collections; userInfo and GlobalSettingInfo stay until the
            // next load replaces them.
            MyDeviceALL.Clear();
        }


        public void LoadALL()
        {
            LoadUserInfo();
            LoadGlobalConfig();
            LoadDevice();
            LoadDeviceConfig();
        }

        public void LoadUserInfo()
        {

            // FirstBoot is true only when the user file is absent. A file that exists but can't be
            // read still counts as not first boot and leaves the defaults below.
            _firstBoot = !File.Exists(userinfo);
            userInfo = new()
            {
                AutoLogin = false,
                Password = string.Empty,
                UserName = string.Empty,
            };
            if (!FirstBoot)
            {
                try
                {
                    var text = File.ReadAllText(userinfo);
                    text = AESHelper.AESDecrypt(text, AESSecret);
                    userInfo = JsonConvert.DeserializeObject<UserInfo>(text);
                }
                catch
                {

                }

            }


        }

        public void SaveUserInfo()
        {
            try
            {
                var text = JsonConvert.SerializeObject(userInfo);
                string encrypttext = AESHelper.AESEncrypt(text, AESSecret);
                File.WriteAllText(userinfo, encrypttext);
            }
            catch
            {

            }
        }


        public void LoadGlobalConfig()
        {
            GlobalSettingInfo = new();
            if (File.Exists(globalconfig))
            {

                try
                {
                    var text = File.ReadAllText(globalconfig);
                    text = AESHelper.AESDecrypt(text, AESSecret);
                    GlobalSettingInfo = JsonConvert.DeserializeObject<GlobalSettingInfo>(text);
                }
                catch
                {

                }
            }
            else
            {
                // A missing global file is created at once with default values, both audio flags
                // false.
                SaveGlobalConfig();
            }
        }


        public void SaveGlobalConfig()
        {
            try
            {
                var text = JsonConvert.SerializeObject(GlobalSettingInfo);
                string encrypttext = AESHelper.AESEncrypt(text, AESSecret);
                File.WriteAllText(globalconfig, encrypttext);
            }
            catch
            {

            }
        }


        public void LoadDevice()
        {
            if (File.Exists(device))
            {
                try
                {
                    var source = File.ReadAllText(device);
                    source = AESHelper.AESDecrypt(source, AESSecret);
                    // Entries are added with TryAdd, so keys already in MyDevice keep their
                    // current values; call Reload first to replace them.
                    var data = JsonConvert.DeserializeObject<ConcurrentDictionary<string, BroadcastInfo>>(source);
                    if (data != null)
                    {
                        foreach (var ip in data.Keys)
                        {
                            if (data.TryGetValue(ip, out var info))
                            {
                                MyDevice.TryAdd(ip, info);
                            }
                        }

                    }

                }
                catch
                {

                }
            }
        }
        public void SaveDevice()
        {
            try
            {
                // The whole dictionary is rewritten each time, so an entry removed from MyDevice
                // drops out of the file on the next save.
                var text = JsonConvert.SerializeObject(MyDevice);
                string encrypttext = AESHelper.AESEncrypt(text, AESSecret);
                File.WriteAllText(device, encrypttext);
            }
            catch
            {

            }
        }
        public void LoadDeviceConfig()
        {
            if (File.Exists(deviceconfig))
            {
                try
                {
                    var source = File.ReadAllText(deviceconfig);
                    source = AESHelper.AESDecrypt(source, AESSecret);
                    // Same merge rule as LoadDevice: existing DeviceSetting keys keep their
                    // current values.
                    var data = JsonConvert.DeserializeObject<ConcurrentDictionary<string, DeviceSettingInfo>>(source);
                    if (data != null)
                    {
                        foreach (var ip in data.Keys)
                        {
                            if (data.TryGetValue(ip, out var info))
                            {
                                DeviceSetting.TryAdd(ip, info);
                            }
                        }

                    }

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Writes DeviceSetting to the device config file; LoadDeviceConfig reads it back.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                var text = JsonConvert.SerializeObject(DeviceSetting);
                string encrypttext = AESHelper.AESEncrypt(text, AESSecret);
                File.WriteAllText(deviceconfig, encrypttext);
            }
            catch
            {

            }
        }
    }
}
