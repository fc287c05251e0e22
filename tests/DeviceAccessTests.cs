/*
 * Drives the device access object that a UIP host in this process hands to a UI function, checking
 * locking, browsing, reading, writing, subscriptions and direct access against a UipServer.
 * HostedUip starts the server, runs the host on a pool task and waits for CapturingUip.Initialize
 * to publish the IDeviceAccess through a static TaskCompletionSource. xUnit builds that fixture
 * once and shares it with every test in DeviceAccessTests. Most checks pair a Begin call with its
 * End call synchronously. The cancel checks read the server's log to find the transaction id that
 * the cancel must name.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fdi;
using Fdi.DataTypes;
using Fdi.DeviceAccess;
using Fdi.Dtm.Ui;
using Fdi.Ui.Common.Exceptions;
using uFdi.UipHost;
using UipService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The real host in this process, shown a UIP by the stand-in server; the tests use the
    /// device access the host gave that UIP.
    /// </summary>
    public sealed class HostedUip : IDisposable
    {
        /// <summary>
        /// Order matters here: the server must exist before the host connects to its Uri, and
        /// DeviceAccess can be read only after Given has completed.
        /// </summary>
        public HostedUip()
        {
            // Passes the assembly path and full type name of CapturingUip, which the host is
            // expected to instantiate; if it does not, Given never completes and the assert below
            // fails.
            Server = new UipServer(typeof(CapturingUip).Assembly.Location, typeof(CapturingUip).FullName);
            // The binding turns off transport and message security, so the host reaches the
            // server's URI over plain net.tcp.
            var host = new DefaultUipHost(true, Server.Uri, "uFdi.Tests", new NetTcpBinding(SecurityMode.None), new ConsoleTrace());
            // Run is started on a pool task and not awaited, so the constructor can go on to wait
            // for the UIP's initialization.
            Task.Run(() => host.Run());
            // Waits up to 30000 ms (30 s) for Initialize to hand over the device access; a timeout
            // fails fixture construction, and with it every test in the class.
            Assert.True(CapturingUip.Given.Task.Wait(30000));
            DeviceAccess = CapturingUip.Given.Task.Result;
        }

        /// <summary>
        /// Internal so the tests can reach the server's device, request counts and log directly.
        /// </summary>
        internal UipServer Server { get; }

        public IDeviceAccess DeviceAccess { get; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Minimal UIP: a WinForms control implementing IDtmUiFunction whose only job is to capture the
    /// IDeviceAccess passed to Initialize.
    /// </summary>
    public class CapturingUip : UserControl, IDtmUiFunction
    {
        /// <summary>
        /// Static so the value can be reached without a reference to the instance, which the tests
        /// never create themselves; it is process-wide and completes at most once.
        /// </summary>
        public static readonly TaskCompletionSource<IDeviceAccess> Given = new TaskCompletionSource<IDeviceAccess>();

        public void Initialize(IDeviceAccess deviceAccess, CultureInfo currentCulture, RegionInfo currentCountry)
        {
            // TrySetResult rather than SetResult, so a repeated Initialize is ignored instead of
            // throwing.
            Given.TrySetResult(deviceAccess);
        }
    }

    /// <summary>
    /// IClassFixture gives every test in the class the same HostedUip, so the tests share one
    /// server, host and device state; a lock or a written value left by one test is seen by the
    /// next.
    /// </summary>
    public class DeviceAccessTests : IClassFixture<HostedUip>
    {
        private readonly HostedUip _Uip;
        private readonly IDeviceModel _Model;

        public DeviceAccessTests(HostedUip uip)
        {
            _Uip = uip;
            _Model = uip.DeviceAccess.DeviceModel;
        }

        [Fact]
        public void LockAndUnlockANode()
        {
            var accessControl = _Uip.DeviceAccess.AccessControl;
            // The second argument is the UseOnline flag, as the conversions in ExtensionTests
            // show.
            var node = new NodeSpecifier("Device/Setup/Mode", true);
            accessControl.EndInitLock(accessControl.BeginInitLock(node, "test", null, null));
            // A second lock on a node the session already holds is expected to fail with a
            // FaultException.
            Assert.Throws<FaultException>(() => accessControl.EndInitLock(accessControl.BeginInitLock(node, "test", null, null)));
            accessControl.EndExitLock(accessControl.BeginExitLock(node, null, null));
            // Likewise, unlocking a node that is no longer locked is expected to fault.
            Assert.Throws<FaultException>(() => accessControl.EndExitLock(accessControl.BeginExitLock(node, null, null)));
        }

        [Fact]
        public void BrowseAndCancelABrowse()
        {
            var children = _Model.EndBrowse(_Model.BeginBrowse(new NodeSpecifier("Device/Setup", true), null, null));
            // Children must come back in the server's order, Setpoint before Mode, because
            // Assert.Equal on sequences compares element by element.
            Assert.Equal(new[] { "Device/Setup/Setpoint", "Device/Setup/Mode" }, children.Select(c => c.NodePath));
            Assert.Equal(new[] { "Setpoint", "Mode" }, children.Select(c => c.Label));

            // Begins a browse of the root without ending it, so a transaction is still open when
            // the cancel is sent.
            var pending = _Model.BeginBrowse(new NodeSpecifier("Device", true), null, null);
            AssertTheCancelReachesTheServer("Browse", () => _Model.CancelBrowse(pending), () => _Model.EndBrowse(pending));
        }

        [Fact]
        public void ReadValuesAndCancelARead()
        {
            // Reads eight attributes in one request; results follow request order, so results[7]
            // belongs to the unknown node.
            var results = Read(
                Specifier(SimulatedDevice.TemperaturePath, "Value"), Specifier(SimulatedDevice.TemperaturePath, "EUInfo"),
                Specifier(SimulatedDevice.SetpointPath, "Range"), Specifier("Device/Setup/Mode", "Value"),
                Specifier("Device/Setup/Mode", "Range"), Specifier("Device/Identification/Tag", "Label"),
                Specifier("Device/Identification/Tag", "Value"), Specifier("Device/NoSuchNode", "Value"));
            Assert.IsType<FloatValue>(results[0].Value);
            Assert.Equal("°C", ((EUInfoValue)results[1].Value).Value.DisplayName.Text);
            Assert.Equal(100.0, ((RangeValue<double>)results[2].Value).Value.MaxValue.Value);
            Assert.Equal("Manual", ((EnumValue)results[3].Value).Value.Label.Text);
            // The Range of the Mode enum has EnumEntry bounds, so MaxValue is cast to EnumValue to
            // reach its label.
            Assert.Equal("Auto", ((EnumValue)((RangeValue<EnumEntry>)results[4].Value).Value.MaxValue).Value.Label.Text);
            Assert.Equal("Tag", ((LocalizedTextValue)results[5].Value).Value.Text);
            Assert.Equal("TT-101", results[6].Value.Value);
            // An unknown node does not fail the whole read: it gets its own status code, plus
            // inner error info whose symbolic id names that code.
            Assert.Equal(UipService.UipService.BadNodeIdUnknown, results[7].StatusCode);
            Assert.Equal("BadNodeIdUnknown", results[7].InnerErrorInfo.SymbolicId);

            // Left open rather than ended, so the cancel below has a pending transaction to name.
            var pending = _Model.BeginRead(new FdiList<ReadSpecifier> { Specifier("Device/Setup/Mode", "Value") }, false, 0, null, null);
            AssertTheCancelReachesTheServer("Read", () => _Model.CancelRead(pending), () => _Model.EndRead(pending));
        }

        [Fact]
        public void WriteValuesAndCancelAWrite()
        {
            var node = new NodeSpecifier(SimulatedDevice.SetpointPath, true);
            // Two writes to Setpoint in one call: the double is accepted and the string is
            // rejected with BadWriteNotSupported, and the read below confirms that the first still
            // took effect.
            var results = Write(new WriteSpecifier(node, new DoubleValue(42.5), null), new WriteSpecifier(node, new StringValue("hot"), null));
            Assert.Equal(new[] { UipService.UipService.Good, UipService.UipService.BadWriteNotSupported }, results.Select(r => r.ResultCode));
            Assert.Equal(42.5, Read(Specifier(SimulatedDevice.SetpointPath, "Value"))[0].Value.Value);

            // Locks the node directly on the server's device under another owner name, so the
            // host's session sees it held elsewhere; it is unlocked right after because later
            // tests share this device.
            _Uip.Server.Device.Lock(SimulatedDevice.SetpointPath, "another host");
            // The denial is expected in the write's result code, not as a thrown fault.
            Assert.Equal(UipService.UipService.BadUserAccessDenied, Write(new WriteSpecifier(node, new DoubleValue(50), null))[0].ResultCode);
            _Uip.Server.Device.Unlock(SimulatedDevice.SetpointPath, "another host");

            var pending = _Model.BeginWrite(new FdiList<WriteSpecifier> { new WriteSpecifier(node, new DoubleValue(60), null) }, false, null, null);
            AssertTheCancelReachesTheServer("Write", () => _Model.CancelWrite(pending), () => _Model.EndWrite(pending));
        }

        [Fact]
        public void SubscribeReceiveDataChangesUnsubscribeAndDelete()
        {
            // Notifications arrive on another thread, so they are queued in a BlockingCollection
            // that the test can wait on with a timeout.
            var changes = new BlockingCollection<ChangeNotificationData>();
            SubscriptionId notifiedId = null;
            // The callback records the id it is given, so the test can check that it is the same
            // object EndCreateSubscription returned.
            var subscriptionId = _Model.EndCreateSubscription(_Model.BeginCreateSubscription(100, (id, data) =>
            {
                notifiedId = id;
                data.ForEach(changes.Add);
            }, null, null));
            // Client handle 7 is chosen by the test and must come back unchanged on each
            // notification; 100 takes the sampling interval position, as the ExtensionTests
            // mapping shows.
            var items = new FdiList<MonitoredItemSpecifier> { new MonitoredItemSpecifier(new NodeSpecifier(SimulatedDevice.TemperaturePath, true), "Value", null, 7, 100) };
            var subscribed = _Model.EndSubscribe(_Model.BeginSubscribe(subscriptionId, items, false, null, null)).Single();

            ChangeNotificationData change;
            // Waits up to 10 s for the first change.
            Assert.True(changes.TryTake(out change, 10000));
            Assert.Equal(7u, change.ClientHandle);
            Assert.IsType<FloatValue>(change.Value);
            Assert.Same(subscriptionId, notifiedId);

            var unsubscribed = _Model.EndUnsubscribe(_Model.BeginUnsubscribe(subscriptionId, new FdiList<MonitoredItemId> { subscribed.MonitoredItemId }, null, null));
            Assert.Equal(UipService.UipService.Good, unsubscribed.Single().ResultCode);
            // Waits 500 ms and then drains the queue, so notifications already in flight when the
            // unsubscribe returned are discarded before silence is checked.
            Thread.Sleep(500);
            while (changes.TryTake(out change))
            {
            }
            // No further change may arrive within 1.5 s once the item is unsubscribed.
            Assert.False(changes.TryTake(out change, 1500));
            // The subscription itself is deleted last, after its only item is gone.
            _Model.EndDeleteSubscription(_Model.BeginDeleteSubscription(subscriptionId, null, null));
        }

        [Fact]
        public void EnterDirectAccessTransferAndLeave()
        {
            var directAccess = _Uip.DeviceAccess.DirectAccess;
            // Direct access must be entered before Transfer; the answer here is the server's text
            // in the form path=value.
            directAccess.EndInitDirectAccess(directAccess.BeginInitDirectAccess("test", null, null));
            Assert.Equal("Device/Setup/Mode=Manual", directAccess.EndTransfer(directAccess.BeginTransfer("Device/Setup/Mode", null, null)));
            directAccess.EndExitDirectAccess(directAccess.BeginExitDirectAccess(true, null, null));
            // After leaving direct access, a transfer is expected to fault.
            Assert.Throws<FaultException>(() => directAccess.EndTransfer(directAccess.BeginTransfer("Device/Setup/Mode", null, null)));
        }

        [Fact]
        public void TheBridgeRejectsForeignResultsAndNullIdsAndReportsStartFailuresAtEnd()
        {
            var browse = _Model.BeginBrowse(new NodeSpecifier("Device", true), null, null);
            // A browse result handed to EndRead is rejected with InvalidCastException, and the
            // browse can still be ended normally afterwards.
            Assert.Throws<InvalidCastException>(() => _Model.EndRead(browse));
            _Model.EndBrowse(browse);
            // Cancelling a browse that has already ended must send nothing: the server's
            // CancelBrowse count is taken first and, after a 200 ms wait for any stray request,
            // must be unchanged.
            var cancels = _Uip.Server.Count("CancelBrowse");
            _Model.CancelBrowse(browse);
            Thread.Sleep(200);
            Assert.Equal(cancels, _Uip.Server.Count("CancelBrowse"));

            // A cancel with the wrong kind of result, or with null, raises
            // FdiUnexpectedErrorException at once, and a null subscription id is refused in the
            // Begin call itself.
            Assert.Throws<FdiUnexpectedErrorException>(() => _Model.CancelRead(browse));
            Assert.Throws<FdiUnexpectedErrorException>(() => _Model.CancelWrite(null));
            Assert.Throws<FdiInvalidSubscriptionIdException>(() => _Model.BeginSubscribe(null, new FdiList<MonitoredItemSpecifier>(), false, null, null));
            Assert.Throws<FdiInvalidSubscriptionIdException>(() => _Model.BeginDeleteSubscription(null, null, null));
            // A null specifier list does not throw from BeginRead; the ArgumentNullException
            // surfaces from EndRead instead.
            var failedRead = _Model.BeginRead(null, false, 0, null, null);
            Assert.Throws<ArgumentNullException>(() => _Model.EndRead(failedRead));
        }

        /// <summary>
        /// The cancel names the pending transaction. Under Mono the server takes a session's
        /// requests one at a time, so it arrives once the transaction has ended.
        /// </summary>
        private void AssertTheCancelReachesTheServer(string request, Action cancel, Action end)
        {
            // The cancel goes out before End, and End may fault, since a cancelled transaction can
            // end with a FaultException.
            cancel();
            try
            {
                end();
            }
            catch (FaultException)
            {
            }
            // Takes the last log line containing "] <request> " and uses its third space-separated
            // field as the transaction id; for a line such as "[x] Read 5 ..." the fields are
            // "[x]", "Read" and "5", giving 5.
            var transactionId = _Uip.Server.Log.Split('\n').Last(line => line.Contains("] " + request + " ")).Split(' ')[2];
            // Then waits until the server has logged the matching cancel with that same id, such
            // as "CancelRead 5".
            _Uip.Server.WaitFor("Cancel" + request + " " + transactionId);
        }

        private static ReadSpecifier Specifier(string nodePath, string attribute)
        {
            // Every read built here is online and has no array index range.
            return new ReadSpecifier(new NodeSpecifier(nodePath, true), attribute, null);
        }

        private FdiList<ReadResult> Read(params ReadSpecifier[] specifiers)
        {
            var list = new FdiList<ReadSpecifier>();
            list.AddRange(specifiers);
            // Ends the request at once, so the caller gets one result per specifier, in order.
            return _Model.EndRead(_Model.BeginRead(list, true, 0, null, null));
        }

        private FdiList<WriteResult> Write(params WriteSpecifier[] specifiers)
        {
            var list = new FdiList<WriteSpecifier>();
            list.AddRange(specifiers);
            return _Model.EndWrite(_Model.BeginWrite(list, true, null, null));
        }
    }
}
