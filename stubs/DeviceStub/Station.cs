// Stand-in for one visibility detection station (a device, which is not rebuilt). It answers the
// program's UDP search, runs the station's MQTT broker and publishes readings, all taken from a
// JSON file.
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStub
{
    /// <summary>
    /// One station: the search answer on UDP 10024, the broker on 1883 and the readings on
    /// /transfer/client_sender.
    /// </summary>
    public class Station : IDisposable
    {
        private static readonly int SearchPort = 10024;
        private static readonly int MqttPort = 1883;
        private static readonly string Topic = "/transfer/client_sender";
        private readonly JObject info;
        private readonly JArray readings;
        private readonly string searchPassword;
        private readonly string mqttUser;
        private readonly string mqttPassword;
        private readonly TimeSpan interval;
        private readonly CancellationTokenSource stop = new();
        private UdpClient udp;
        private MqttServer broker;

        /// <summary>
        /// config holds info, search_password, mqtt_user, mqtt_password and readings.
        /// </summary>
        public Station(JObject config, TimeSpan interval)
        {
            info = (JObject)config["info"];
            readings = (JArray)config["readings"];
            searchPassword = (string)config["search_password"];
            mqttUser = (string)config["mqtt_user"];
            mqttPassword = (string)config["mqtt_password"];
            this.interval = interval;
        }

        public static Station Load(string path)
        {
            return new Station(JObject.Parse(File.ReadAllText(path)), TimeSpan.FromSeconds(3));
        }

        public async Task StartAsync()
        {
            udp = new UdpClient(SearchPort);
            _ = Task.Run(AnswerSearch);
            var options = new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(MqttPort).Build();
            broker = new MqttServerFactory().CreateMqttServer(options);
            broker.ValidatingConnectionAsync += e =>
            {
                if (e.UserName != mqttUser || e.Password != mqttPassword)
                {
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                }
                return Task.CompletedTask;
            };
            await broker.StartAsync();
            _ = Task.Run(Publish);
        }

        /// <summary>
        /// Answers a datagram that equals the search password with the info, to its sender.
        /// </summary>
        private async Task AnswerSearch()
        {
            var answer = Encoding.UTF8.GetBytes(info.ToString(Formatting.None));
            while (true)
            {
                UdpReceiveResult request;
                try
                {
                    request = await udp.ReceiveAsync(stop.Token);
                }
                catch
                {
                    return;
                }
                if (Encoding.UTF8.GetString(request.Buffer) == searchPassword)
                {
                    await udp.SendAsync(answer, request.RemoteEndPoint);
                }
            }
        }

        /// <summary>
        /// Publishes the readings in turn: the info fields plus "data", the reading as JSON text.
        /// </summary>
        private async Task Publish()
        {
            for (var i = 0; ; i = (i + 1) % readings.Count)
            {
                try
                {
                    await Task.Delay(interval, stop.Token);
                }
                catch
                {
                    return;
                }
                var reading = (JObject)readings[i].DeepClone();
                if (reading["timestamp"] == null)
                {
                    reading["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
                var message = (JObject)info.DeepClone();
                message["data"] = reading.ToString(Formatting.None);
                var applicationMessage = new MqttApplicationMessageBuilder().WithTopic(Topic).WithPayload(message.ToString(Formatting.None)).Build();
                await broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(applicationMessage) { SenderClientId = "station" });
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            udp?.Dispose();
            broker?.StopAsync().GetAwaiter().GetResult();
            broker?.Dispose();
        }
    }
}
