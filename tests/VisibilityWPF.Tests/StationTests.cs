using DeviceStub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VisibilityWPF.Common;
using VisibilityWPF.DTO;
using Xunit;

namespace VisibilityWPF.Tests
{
    /// <summary>
    /// Search, add and watch through BroadcastHelper and MQTTHelper, with the stand-in playing the
    /// station in this process.
    /// </summary>
    public class StationTests
    {
        /// <summary>
        /// Lets the caller edit the parsed config before the Station is built, and awaits
        /// StartAsync so the station is running on return.
        /// </summary>
        private static async Task<Station> StartStation(Action<JObject> change = null)
        {
            var config = JObject.Parse(File.ReadAllText("station.json"));
            change?.Invoke(config);
            var station = new Station(config, TimeSpan.FromMilliseconds(200));
            await station.StartAsync();
            return station;
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            // Makes at most 50 checks 100 ms apart, about 5 seconds. A timeout returns silently,
            // so it only shows up in the later assertions.
            for (var i = 0; i < 50 && !condition(); i++)
            {
                await Task.Delay(100);
            }
        }

        [Theory]
        [InlineData("能见度检测站1", "能见度检测站1")]
        [InlineData("", "未命名设备")]
        public async Task SearchFindsTheStationByItsAddress(string name, string listedName)
        {
            // This is set for the whole process before StartStation and Broadcast run, and it is
            // never reset.
            Environment.SetEnvironmentVariable("VISIBILITY_SEARCH_ADDRESS", "127.0.0.1");
            // An empty device_name must come back as the second InlineData value, not as an empty
            // string.
            using var station = await StartStation(config => config["info"]["device_name"] = name);
            var helper = new BroadcastHelper();

            helper.Broadcast();
            await WaitUntil(() => helper.Count > 0);
            helper.Close();

            // Fails unless exactly one reply was collected, keyed by its address string.
            var info = Assert.Single(helper.result);
            Assert.Equal("127.0.0.1", info.Key);
            Assert.Equal(listedName, info.Value.device_name);
            Assert.Equal("VS0001", info.Value.device_sn);
            Assert.Equal("ntp.example", info.Value.ntp_ip);
        }

        [Fact]
        public async Task ConnectOnceReachesTheStationAndReceivesNoMessage()
        {
            using var station = await StartStation();
            var helper = new MQTTHelper("127.0.0.1");
            var successes = 0;
            var messages = 0;
            helper.ConnectSuccessAction = () => Interlocked.Increment(ref successes);
            helper.MessageReceiveAction = _ => Interlocked.Increment(ref messages);

            helper.ConnectOnce();
            await WaitUntil(() => successes > 0);
            // The extra second catches any late duplicate success or message, so the counts of 1
            // and 0 hold over that window.
            await Task.Delay(1000);

            Assert.Equal(1, successes);
            Assert.True(helper.IsConnected);
            Assert.Equal(0, messages);
            helper.Disconnect();
        }

        [Fact]
        public async Task ConnectOnceWithNoStationFailsOnce()
        {
            var helper = new MQTTHelper("127.0.0.1");
            var fails = 0;
            helper.ConnectFailAction = () => Interlocked.Increment(ref fails);

            helper.ConnectOnce();
            // No station is running, and the two-second wait would reveal a second failure
            // callback.
            await Task.Delay(2000);

            Assert.Equal(1, fails);
        }

        [Fact]
        public async Task ConnectHandsOnThePublishedMessages()
        {
            using var station = await StartStation();
            var helper = new MQTTHelper("127.0.0.1");
            string received = null;
            // ??= keeps only the first message.
            helper.MessageReceiveAction = message => received ??= message;

            helper.Connect();
            await WaitUntil(() => received != null);
            helper.Disconnect();

            // The data field of MqttMessage is itself JSON, so it is parsed a second time.
            var message = JsonConvert.DeserializeObject<MqttMessage>(received);
            Assert.Equal("VS0001", message.device_sn);
            var data = JsonConvert.DeserializeObject<DataResult>(message.data);
            Assert.Equal(1, data.id);
            Assert.Equal("3", data.detectResult);
            Assert.Equal("00", data.status);
            // With now at 1000 Unix seconds, the timestamp must fall between 990 and 1000.
            Assert.InRange(data.timestamp, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 10, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }
    }
}
