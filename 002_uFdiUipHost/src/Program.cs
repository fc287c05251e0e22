using System;
using System.ServiceModel;
using uFDI.Infrastructure.Frame;

namespace uFdi.UipHost
{
    internal static class Program
    {
        /// <summary>
        /// Arguments: onlineAccessAvailable, the UIP service's URI, the application user model id.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: uFdi.UipHost.exe onlineAccessAvailable uipServiceUri applicationUserModelId");
                return 2;
            }
            // The channel stays open while the windows are idle.
            var binding = new NetTcpBinding(SecurityMode.None) { ReceiveTimeout = TimeSpan.MaxValue };
            new DefaultUipHost(bool.Parse(args[0]), args[1], args[2], binding, new ConsoleTrace()).Run();
            return 0;
        }
    }

    /// <summary>
    /// Writes the host's trace to the console.
    /// </summary>
    internal class ConsoleTrace : ITrace
    {
        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
