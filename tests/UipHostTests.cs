/*
 * Runs the host executable under mono against an in-process UipServer, then checks the server log
 * and the host's standard output. Each test serves one UIP assembly and type name, starts the host
 * with the server's URI, and waits for an expected request before asserting. One test expects the
 * sample control to be shown with its device values read and subscribed. The other serves an
 * abstract control, which cannot be created, and expects a reported failure and a normal exit.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Fdi.DeviceAccess;
using Fdi.Dtm.Ui;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The UIP host program started against the stand-in server, as a user starts it.
    /// </summary>
    public class UipHostTests
    {
        private static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void TheHostShowsTheSampleUipWithItsDeviceAccess()
        {
            using (var server = new UipServer(Path.Combine(OutputFolder, "SampleUip.dll"), "SampleUip.SampleUipControl"))
            using (var host = StartHost(server.Uri))
            {
                server.WaitFor("Subscribe Device/Process/Temperature.Value, Device/Setup/Setpoint.Value");
                // ReadToEnd returns only once the redirected stream closes, so the host is ended
                // first.
                host.Kill();
                Assert.Contains("Read 1 Device.Value", server.Log);
                Assert.Contains("Window \"SampleUipControl\" shown.", host.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void AUipThatCannotBeCreatedReachesTheServerAsAFailureAndTheHostEnds()
        {
            using (var server = new UipServer(typeof(UncreatableUip).Assembly.Location, typeof(UncreatableUip).FullName))
            using (var host = StartHost(server.Uri))
            {
                server.WaitFor("ReportShowUipFailure " + typeof(UncreatableUip).FullName);
                // Waits at most 30 seconds; exit code 0 means the host ended normally after
                // reporting the failure.
                Assert.True(host.WaitForExit(30000));
                Assert.Equal(0, host.ExitCode);
            }
        }

        private static Process StartHost(string uri)
        {
            // The executable path is quoted so spaces in the output folder survive argument
            // splitting.
            var arguments = string.Format("\"{0}\" true {1} uFdi.Tests", Path.Combine(OutputFolder, "uFdi.UipHost.exe"), uri);
            return Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }
    }

    /// <summary>
    /// Being abstract, it makes any attempt to instantiate it fail, while the empty Initialize
    /// satisfies the interface.
    /// </summary>
    public abstract class UncreatableUip : UserControl, IDtmUiFunction
    {
        public void Initialize(IDeviceAccess deviceAccess, CultureInfo currentCulture, RegionInfo currentCountry)
        {
        }
    }
}
