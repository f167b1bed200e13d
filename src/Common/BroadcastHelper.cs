/*
 * Finds devices on the local network over UDP. Broadcast sends a fixed password datagram to port
 * 10024, then starts a background loop that stores each JSON reply in result, keyed by the
 * sender's IP address. The loop and Close share the socket and flag: Close sets the flag and
 * closes the socket, which makes a pending receive throw and ends the loop. The receive loop
 * outlasts the public SearchingTimeout by two seconds. GetBroadcastAddress derives a subnet
 * broadcast address from a local interface.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Common
{
    //设备广播帮助类
    internal class BroadcastHelper
    {
        /// <summary>
        /// 搜索的端口
        /// </summary>
        private static readonly int Port = 10024;
        /// <summary>
        /// 搜索的密码
        /// </summary>
        private static readonly string Password = "DEVICE_SEARCH_PASSWORD";
        /// <summary>
        /// 搜索的时间 秒
        /// </summary>
        public static readonly int SearchingTimeout = 5;
        /// <summary>
        /// Stop signal shared with the receive loop. Close or a receive failure sets it, and each
        /// new loop resets it.
        /// </summary>
        private bool flag = false;
        /// <summary>
        /// 广播使用的socket
        /// </summary>
        private Socket Socket { get; set; }

        /// <summary>
        /// 广播结果
        /// </summary>
        public ConcurrentDictionary<string, BroadcastInfo> result = new();

        /// <summary>
        /// 广播，自身会接收到广播
        /// </summary>
        public void Broadcast()
        {
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            var sendBytes = Encoding.UTF8.GetBytes(Password);
            // VISIBILITY_SEARCH_ADDRESS points the search at one address, such as 127.0.0.1;
            // unset, it goes to the broadcast address.
            var address = Environment.GetEnvironmentVariable("VISIBILITY_SEARCH_ADDRESS");
            var point = new IPEndPoint(string.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address), Port);
            // Broadcast permission must be on before SendTo, or sending to the broadcast address
            // fails.
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            Socket.SendTo(sendBytes, 0, sendBytes.Length, SocketFlags.None, point);
            // The datagram is sent before this task starts, so replies that arrive before the
            // first ReceiveFrom wait in the socket's receive buffer.
            Task.Run(() =>
            {
                flag = false;
                // result is cleared inside the task, so just after Broadcast returns it may still
                // hold entries from the previous search.
                result.Clear();//清空上次的结果
                var buffer = new byte[65535];
                // With SearchingTimeout = 5 this is 7000 ms. Seven seconds without any datagram
                // make ReceiveFrom throw, and the outer catch ends the loop.
                Socket.ReceiveTimeout = (SearchingTimeout + 2) * 1000;
                while (true)
                {
                    try
                    {
                        EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                        Socket.ReceiveFrom(buffer, ref endPoint);
                        var jsonString = Encoding.UTF8.GetString(buffer);
                        // A datagram that arrives after Close has set the flag is discarded
                        // without being parsed.
                        if (flag)
                        {
                            break;
                        }
                        try
                        {
                            // A reply that isn't valid BroadcastInfo JSON, including the socket's
                            // own broadcast of the password text, throws and is dropped by the
                            // empty catch. A null result throws at device_name and is dropped the
                            // same way.
                            var broadcastInfo = JsonConvert.DeserializeObject<BroadcastInfo>(jsonString);
                            if (string.IsNullOrEmpty(broadcastInfo.device_name))
                            {
                                broadcastInfo.device_name = "未命名设备";
                            }
                            // TryAdd keeps the first reply per address, so a device that answers
                            // twice is stored once.
                            result.TryAdd((endPoint as IPEndPoint)?.Address.ToString()?.Trim(), broadcastInfo);
                        }
                        catch
                        {

                        }
                        // The whole buffer is decoded each time, so zeroing it stops a shorter
                        // datagram from being read together with the tail of a longer earlier one.
                        Array.Clear(buffer, 0, buffer.Length);
                    }
                    catch
                    {
                        // Reached on timeout, or when Close has closed the socket under a blocked
                        // ReceiveFrom.
                        flag = true;
                        break;
                    }
                }
            });
        }
        public int Count => result.Count;
        public void Close()
        {
            // The flag is set before closing so the loop also stops when a datagram is already
            // being handled.
            flag = true;
            try
            {
                Socket?.Close();
                Socket?.Dispose();
                Socket = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// 广播地址，自查失败
        /// </summary>
        /// <returns></returns>
        private static string GetBroadcastAddress()
        {
            var ipaddress = string.Empty;
            var mask = string.Empty;
            // Candidates are non-loopback, multicast-capable interfaces that are up and have both
            // an IPv4 unicast address and a DNS-eligible address.
            var networkinterfaces = from x in NetworkInterface.GetAllNetworkInterfaces()
                                    where x.SupportsMulticast && x.OperationalStatus == OperationalStatus.Up
                                    where x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                    where x.GetIPProperties().GetIPv4Properties() != null
                                    where x.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork) &&
                                    x.GetIPProperties().UnicastAddresses.Any(a => a.IsDnsEligible)
                                    select x;
            // The first Ethernet interface wins and stops the search. A wireless interface is only
            // held provisionally, and a later wireless or Ethernet interface replaces it.
            foreach (var networkinterface in networkinterfaces)
            {
                if (networkinterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {

                    var ip = networkinterface.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                    ipaddress = ip.Address.ToString();
                    mask = ip.IPv4Mask.ToString();
                    break;
                }
                else if (networkinterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    var ip = networkinterface.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                    ipaddress = ip.Address.ToString();
                    mask = ip.IPv4Mask.ToString();
                }
            }
            // When no interface matches, ipaddress stays empty and Parse throws.
            var IP = IPAddress.Parse(ipaddress).GetAddressBytes();
            var Mask = IPAddress.Parse(mask).GetAddressBytes();
            for (var i = 0; i < IP.Length; i++)
            {
                IP[i] = (byte)(~Mask[i] | IP[i]);
            }
            return new IPAddress(IP).ToString();
        }

    }
}
