using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStub
{
    /// <summary>
    /// Runs the station stand-in from the JSON file named on the command line until it is stopped.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DeviceStub <station.json>");
                Environment.Exit(2);
            }
            using var station = Station.Load(args[0]);
            await station.StartAsync();
            Console.WriteLine("station stand-in: search on UDP 10024, MQTT on 1883; Ctrl+C stops it");
            await Task.Delay(Timeout.Infinite);
        }
    }
}
