using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Options;
using MQTTnet.Formatter;
using System;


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
        private bool Once { get; set; } = true;
        private static readonly string client_tpoic = "/transfer/client_sender";

        public MQTTHelper(string ip)
        {
            var factory = new MqttFactory();
            Client = factory.CreateMqttClient();
            Client.UseConnectedHandler(e =>
            {
                if (!Once)
                {
                    Subscribe(client_tpoic);
                }
                ConnectSuccessAction?.Invoke();
            });
            Client.UseDisconnectedHandler(e =>
            {
                if (!Once)
                {
                    Client.ReconnectAsync();
                }
                ConnectFailAction?.Invoke();
            });
            Client.UseApplicationMessageReceivedHandler(e => MessageReceiveAction?.Invoke(e.ApplicationMessage.ConvertPayloadToString()));
            RemoteIP = ip;

        }

        public void ConnectOnce()
        {
            Once = true;
            Connect();
        }

        public void Connect()
        {
            Once = false;
            IMqttClientOptions options = new MqttClientOptionsBuilder()
                 .WithTcpServer(RemoteIP, port)
                 .WithProtocolVersion(MqttProtocolVersion.V311)
                 .WithCredentials("YOUR_MQTT_USERNAME", "YOUR_MQTT_PASSWORD")
                 .WithCommunicationTimeout(TimeSpan.FromSeconds(5))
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
            Client.DisconnectAsync();
            Client.Dispose();
        }

    }
}
