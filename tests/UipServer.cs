/*
 * Hosts the UipService over WCF in the test process, on a loopback port chosen at construction,
 * and collects every line the service writes into a locked string log. Tests pass Uri to the host,
 * then poll the log through WaitFor or Count. Dispose aborts the service host and disposes the
 * simulated device. Test parallelization is disabled for the whole assembly, so only one server
 * and host run at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Fdi.Ui.DefaultUipManager;
using UipService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The stand-in FDI server in this process, on a free localhost port, with its printed
    /// requests kept for the tests.
    /// </summary>
    internal sealed class UipServer : IDisposable
    {
        private readonly ServiceHost _ServiceHost;
        private readonly LogWriter _Log = new LogWriter();

        public UipServer(string uipAssemblyPath, string uipTypeName)
        {
            // Port 0 lets the system pick a free port; its number is read and the listener stopped
            // so the service host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Uri = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/UipService";
            listener.Stop();
            // Device already exists here, because property initializers run before the constructor
            // body; the service shares it and the log.
            _ServiceHost = new ServiceHost(new UipService.UipService(Device, uipAssemblyPath, uipTypeName, _Log));
            _ServiceHost.AddServiceEndpoint(typeof(IUipServiceContract), new NetTcpBinding(SecurityMode.None), Uri);
            _ServiceHost.Open();
        }

        public string Uri { get; }

        public SimulatedDevice Device { get; } = new SimulatedDevice();

        public string Log
        {
            get { return _Log.ToString(); }
        }

        public int Count(string request)
        {
            // Counts lines, not occurrences: a request appearing twice on one line counts once.
            return Log.Split('\n').Count(line => line.Contains(request));
        }

        public void WaitFor(string request)
        {
            // Polls for up to 30 seconds; on timeout the failure message carries the whole log.
            Assert.True(SpinWait.SpinUntil(() => Log.Contains(request), 30000), "No request " + request + " in:\n" + Log);
        }

        public void Dispose()
        {
            // Abort tears the service down without waiting for open sessions to close.
            _ServiceHost.Abort();
            Device.Dispose();
        }

        private sealed class LogWriter : StringWriter
        {
            public override void WriteLine(string value)
            {
                // Service calls may write from other threads while a test reads, so writes and
                // reads share this lock.
                lock (this)
                {
                    base.WriteLine(value);
                }
            }

            public override string ToString()
            {
                lock (this)
                {
                    return base.ToString();
                }
            }
        }
    }
}
