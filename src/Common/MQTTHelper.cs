/*
 * Wraps an MQTTnet client that connects to a broker at a given IP and reports connection changes
 * and incoming message text through callbacks set by the caller. Each Connect call sets the Once
 * flag, which decides whether the connected handler subscribes to the sender topic and whether the
 * disconnected handler reconnects. ConnectOnce does neither. Client calls are started without
 * being awaited, so the callbacks fire later, outside the caller's call.
 */
using MQTTnet;
using MQTTnet.Formatter;
using System;
using System.Threading.Tasks;


namespace VisibilityWPF.Common
{
    class MQTTHelper
    {
        public Action ConnectSuccessAction { get; set; }
        public Action ConnectFailAction { get; set; }
        public Action<string> MessageReceiveAction { get; set; }
        public bool IsConnected => Client.IsConnected;
        private readonly IMqttClient Client;

        private string RemoteIP { get; set; }
        private static readonly int port = 1883;
        /// <summary>
        /// Set by each Connect call before it connects. True means no topic subscription and no
        /// automatic reconnect.
        /// </summary>
        private bool Once { get; set; } = true;
        private static readonly string client_topic = "/transfer/client_sender";

        public MQTTHelper(string ip)
        {
            var factory = new MqttClientFactory();
            Client = factory.CreateMqttClient();
            Client.ConnectedAsync += e =>
            {
                if (!Once)
                {
                    Subscribe(client_topic);
                }
                ConnectSuccessAction?.Invoke();
                return Task.CompletedTask;
            };
            Client.DisconnectedAsync += e =>
            {
                if (!Once)
                {
                    // ConnectFailAction still runs after the reconnect starts. If the reconnect
                    // succeeds, ConnectedAsync fires again and subscribes again.
                    Client.ReconnectAsync();
                }
                ConnectFailAction?.Invoke();
                return Task.CompletedTask;
            };
            Client.ApplicationMessageReceivedAsync += e =>
            {
                MessageReceiveAction?.Invoke(e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            RemoteIP = ip;

        }

        public void ConnectOnce()
        {
            Connect(true);
        }

        public void Connect(bool once = false)
        {
            Once = once;
            MqttClientOptions options = new MqttClientOptionsBuilder()
                 .WithTcpServer(RemoteIP, port)
                 .WithProtocolVersion(MqttProtocolVersion.V311)
                 .WithCredentials("YOUR_MQTT_USERNAME", "YOUR_MQTT_PASSWORD")
                 .WithTimeout(TimeSpan.FromSeconds(5))
                 .Build();
            Client.ConnectAsync(options);
        }
        private void Subscribe(string topic)
        {
            var topicFilter = new MqttTopicFilterBuilder().WithAtMostOnceQoS().WithTopic(topic).Build();
            Client.SubscribeAsync(topicFilter);
        }
        public void Disconnect()
        {
            // Disposal runs once the disconnect task ends, whether it succeeded or failed, so the
            // instance cannot be used afterwards.
            Client.DisconnectAsync().ContinueWith(t => Client.Dispose());
        }

    }
}
