// Stand-in FDI server: the console program.
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Fdi.Ui.DefaultUipManager;

namespace UipService
{
    internal static class Program
    {
        /// <summary>
        /// Arguments, all optional: the net.tcp URI to listen on, the UIP's assembly path and
        /// type name (the sample UIP beside this program by default).
        /// </summary>
        private static void Main(string[] args)
        {
            var uri = args.Length > 0 ? args[0] : "net.tcp://localhost:8733/UipService";
            var uipAssemblyPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleUip.dll");
            var uipTypeName = args.Length > 2 ? args[2] : "SampleUip.SampleUipControl";
            using (var device = new SimulatedDevice())
            {
                var serviceHost = new ServiceHost(new UipService(device, uipAssemblyPath, uipTypeName, Console.Out));
                serviceHost.AddServiceEndpoint(typeof(IUipServiceContract), new NetTcpBinding(SecurityMode.None) { ReceiveTimeout = TimeSpan.MaxValue }, uri);
                serviceHost.Open();
                Console.WriteLine("UIP service listening on {0}; it asks each host to show {1}. Ctrl+C stops it.", uri, uipTypeName);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
