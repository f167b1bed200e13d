/*
 * Checks that user info, global settings, stations and thresholds come back through Appsetting's
 * own save and load calls. Every test runs in a new temporary working folder, and the file names
 * are relative, so they land there. Tests run one at a time because they change the process-wide
 * working folder and share the single Appsetting instance. Dispose returns to the earlier folder,
 * then deletes the temporary one.
 */
using System;
using System.IO;
using VisibilityWPF.Common;
using VisibilityWPF.DTO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisibilityWPF.Tests
{
    /// <summary>
    /// What the program keeps across starts, through Appsetting's own Save and Load in a
    /// temporary working folder.
    /// </summary>
    public class AppsettingTests : IDisposable
    {
        /// <summary>
        /// Saved here so that Dispose can switch back to it before deleting the temporary folder.
        /// </summary>
        private readonly string previous = Directory.GetCurrentDirectory();
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// This is the same singleton the program uses, so state can leak between tests unless
        /// Reload resets it.
        /// </summary>
        private readonly Appsetting appsetting = Appsetting.appsetting;

        public AppsettingTests()
        {
            Directory.SetCurrentDirectory(folder);
            // The folder change must come first, because relative names such as "global.bin"
            // resolve against the working folder.
            appsetting.Reload();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UserInfoEndsFirstBootAndComesBack()
        {
            // The new folder has no user file yet, so FirstBoot is expected to be true.
            appsetting.LoadUserInfo();
            Assert.True(appsetting.FirstBoot);
            appsetting.userInfo.UserName = "admin";
            appsetting.userInfo.Password = "123456";
            appsetting.userInfo.AutoLogin = true;
            appsetting.SaveUserInfo();

            // Loading the file that was just written ends first boot, the same step that the login
            // page relies on.
            appsetting.LoadUserInfo();

            Assert.False(appsetting.FirstBoot);
            Assert.Equal("admin", appsetting.userInfo.UserName);
            Assert.Equal("123456", appsetting.userInfo.Password);
            Assert.True(appsetting.userInfo.AutoLogin);
        }

        [Fact]
        public void MissingGlobalFileIsWrittenWithDefaultsThenSettingsComeBack()
        {
            // With no global file present, loading writes one holding the defaults, with both
            // audio flags false.
            appsetting.LoadGlobalConfig();
            Assert.True(File.Exists("global.bin"));
            Assert.False(appsetting.GlobalSettingInfo.IsEventAudio);
            Assert.False(appsetting.GlobalSettingInfo.IsErrorAudio);

            appsetting.GlobalSettingInfo.IsErrorAudio = true;
            appsetting.SaveGlobalConfig();
            appsetting.LoadGlobalConfig();

            Assert.False(appsetting.GlobalSettingInfo.IsEventAudio);
            Assert.True(appsetting.GlobalSettingInfo.IsErrorAudio);
        }

        [Fact]
        public void StationsAndThresholdsComeBack()
        {
            Appsetting.MyDevice.TryAdd("127.0.0.1", new BroadcastInfo { device_name = "站1", device_sn = "VS0001", push_url = "http://push.example" });
            // IsThirdChecked is left unset here, yet the test expects it to be true after the
            // round trip.
            Appsetting.DeviceSetting.TryAdd("VS0001", new DeviceSettingInfo { HighTemperature = 35.5m, ThirdLeft = -3, ThirdRight = 2, FourthRight = -3, IsFourthChecked = false });
            appsetting.SaveDevice();
            appsetting.SaveConfig();
            // Reload runs between saving and LoadALL, so the asserted values are expected to come
            // back from the files.
            appsetting.Reload();

            appsetting.LoadALL();

            var station = Appsetting.MyDevice["127.0.0.1"];
            Assert.Equal("站1", station.device_name);
            Assert.Equal("VS0001", station.device_sn);
            Assert.Equal("http://push.example", station.push_url);
            var setting = Appsetting.DeviceSetting["VS0001"];
            Assert.Equal(35.5m, setting.HighTemperature);
            Assert.Equal(-3, setting.ThirdLeft);
            Assert.Equal(2, setting.ThirdRight);
            Assert.Equal(-3, setting.FourthRight);
            Assert.True(setting.IsThirdChecked);
            Assert.False(setting.IsFourthChecked);
        }

        [Fact]
        public void LoadingStationsKeepsTheEntriesInMemory()
        {
            Appsetting.MyDevice.TryAdd("127.0.0.1", new BroadcastInfo { device_name = "旧名称" });
            appsetting.SaveDevice();
            // The file holds "旧名称" and memory holds "新名称". After LoadDevice, memory still reads
            // "新名称", so an existing key is not replaced from the file.
            Appsetting.MyDevice["127.0.0.1"] = new BroadcastInfo { device_name = "新名称" };

            appsetting.LoadDevice();

            Assert.Equal("新名称", Appsetting.MyDevice["127.0.0.1"].device_name);
        }

        [Fact]
        public void FilesThatDoNotDecryptLeaveTheDefaults()
        {
            foreach (var name in new[] { "userinfo.bin", "global.bin", "device.bin", "device_config.bin" })
            {
                // Each file holds text encrypted under a different key, so it exists but does not
                // decrypt with the program's key.
                File.WriteAllText(name, AESHelper.AESEncrypt("{\"UserName\":\"admin\"}", "ANOTHER_AES_KEY_OF_32_CHARACTERS"));
            }

            appsetting.LoadALL();

            // FirstBoot is false even though nothing could be read: the user file exists, and the
            // name and password stay empty strings.
            Assert.False(appsetting.FirstBoot);
            Assert.Equal(string.Empty, appsetting.userInfo.UserName);
            Assert.Equal(string.Empty, appsetting.userInfo.Password);
            Assert.False(appsetting.GlobalSettingInfo.IsErrorAudio);
            Assert.Empty(Appsetting.MyDevice);
            Assert.Empty(Appsetting.DeviceSetting);
        }
    }
}
