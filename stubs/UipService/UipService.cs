// Stand-in FDI server: hosts the UIP service contract, asks each host that registers to show a
// UIP, and answers the UIPs' device access from a simulated device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Fdi.Ui.DefaultUipManager;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;

namespace UipService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UipService : IUipServiceContract
    {
        public const uint Good = 0;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadWriteNotSupported = 0x80730000;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadMonitoredItemIdInvalid = 0x80420000;

        /// <summary>
        /// How long the simulated device takes to answer a browse, read or write.
        /// </summary>
        private static readonly TimeSpan DeviceLatency = TimeSpan.FromMilliseconds(50);

        private readonly SimulatedDevice _Device;
        private readonly string _UipAssemblyPath;
        private readonly string _UipTypeName;
        private readonly TextWriter _Log;
        private readonly Dictionary<string, HostSession> _Sessions = new Dictionary<string, HostSession>();

        public UipService(SimulatedDevice device, string uipAssemblyPath, string uipTypeName, TextWriter log)
        {
            _Device = device;
            _UipAssemblyPath = uipAssemblyPath;
            _UipTypeName = uipTypeName;
            _Log = TextWriter.Synchronized(log);
            _Device.ValueChanged += NotifyDataChange;
        }

        public void RegisterUipHost()
        {
            var session = CurrentSession("RegisterUipHost");
            var channel = OperationContext.Current.Channel;
            EventHandler ended = (sender, e) => EndSession(session);
            channel.Closed += ended;
            channel.Faulted += ended;
            Task.Run(() => session.Callback.ShowUip(_UipAssemblyPath, _UipTypeName, _UipTypeName.Substring(_UipTypeName.LastIndexOf('.') + 1), false, "en-US", "US"));
        }

        public void ReportShowUipFailure(string uipTypeName, string message)
        {
            CurrentSession("ReportShowUipFailure " + uipTypeName + ": " + message);
        }

        public IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("InitLock " + node.NodePath + " (" + context + ")");
            return Run(() => { _Device.Lock(node.NodePath, session.Id); return true; }, callback, asyncState);
        }

        public void EndInitLock(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("ExitLock " + node.NodePath);
            return Run(() => { _Device.Unlock(node.NodePath, session.Id); return true; }, callback, asyncState);
        }

        public void EndExitLock(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginBrowse(ulong transactionId, NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("Browse " + transactionId + " " + nodeToBrowse.NodePath);
            return RunOnDevice(session, transactionId, () =>
            {
                var results = new uDTMList<BrowseResult>();
                results.AddRange(_Device.Browse(nodeToBrowse.NodePath).Select(n => new BrowseResult(n[0], n[1], n[2])));
                return results;
            }, callback, asyncState);
        }

        public uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult)
        {
            return End<uDTMList<BrowseResult>>(asyncResult);
        }

        public void CancelBrowse(ulong transactionId)
        {
            Cancel("CancelBrowse", transactionId);
        }

        /// <summary>
        /// maxAge is never used: each read waits the fixed simulated latency and returns the
        /// device's current value. An OPC UA style server can instead answer from its cache when
        /// the cached value is younger than maxAge.
        /// </summary>
        public IAsyncResult BeginRead(ulong transactionId, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("Read " + transactionId + " " + string.Join(", ", attributesToRead.Select(a => a.Node?.NodePath + "." + a.Attribute)));
            return RunOnDevice(session, transactionId, () =>
            {
                var results = new uDTMList<ReadResult>();
                foreach (var readSpecifier in attributesToRead)
                {
                    try
                    {
                        results.Add(new ReadResult(_Device.Read(readSpecifier.Node?.NodePath, readSpecifier.Attribute), Good, DateTime.UtcNow, DateTime.UtcNow, null));
                    }
                    catch (KeyNotFoundException ex)
                    {
                        results.Add(new ReadResult(null, BadNodeIdUnknown, DateTime.UtcNow, DateTime.UtcNow, ErrorInfo(returnInnerErrorInfo, "BadNodeIdUnknown", ex)));
                    }
                }
                return results;
            }, callback, asyncState);
        }

        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            return End<uDTMList<ReadResult>>(asyncResult);
        }

        public void CancelRead(ulong transactionId)
        {
            Cancel("CancelRead", transactionId);
        }

        public IAsyncResult BeginWrite(ulong transactionId, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("Write " + transactionId + " " + string.Join(", ", variablesToWrite.Select(w => w.Node?.NodePath + "=" + w.Value?.Value)));
            return RunOnDevice(session, transactionId, () =>
            {
                var results = new uDTMList<WriteResult>();
                foreach (var writeSpecifier in variablesToWrite)
                {
                    try
                    {
                        _Device.Write(writeSpecifier.Node?.NodePath, writeSpecifier.Value, session.Id);
                        results.Add(new WriteResult(Good, null));
                    }
                    catch (KeyNotFoundException ex)
                    {
                        results.Add(new WriteResult(BadNodeIdUnknown, ErrorInfo(returnInnerErrorInfo, "BadNodeIdUnknown", ex)));
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        results.Add(new WriteResult(BadUserAccessDenied, ErrorInfo(returnInnerErrorInfo, "BadUserAccessDenied", ex)));
                    }
                    catch (ArgumentException ex)
                    {
                        results.Add(new WriteResult(BadWriteNotSupported, ErrorInfo(returnInnerErrorInfo, "BadWriteNotSupported", ex)));
                    }
                }
                return results;
            }, callback, asyncState);
        }

        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            return End<uDTMList<WriteResult>>(asyncResult);
        }

        public void CancelWrite(ulong transactionId)
        {
            Cancel("CancelWrite", transactionId);
        }

        public IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("CreateSubscription " + requestedUpdateRate);
            return Run(() =>
            {
                var subscriptionId = new SubscriptionId(Math.Max(requestedUpdateRate, 500));
                lock (session.Subscriptions)
                {
                    session.Subscriptions.Add(subscriptionId, new Dictionary<MonitoredItemId, MonitoredItemSpecifier>());
                }
                return subscriptionId;
            }, callback, asyncState);
        }

        public SubscriptionId EndCreateSubscription(IAsyncResult asyncResult)
        {
            return End<SubscriptionId>(asyncResult);
        }

        public IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("DeleteSubscription " + subscriptionId?.Id);
            return Run(() =>
            {
                lock (session.Subscriptions)
                {
                    Items(session, subscriptionId);
                    return session.Subscriptions.Remove(subscriptionId);
                }
            }, callback, asyncState);
        }

        public void EndDeleteSubscription(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("Subscribe " + string.Join(", ", monitoredItemsToAdd.Select(m => m.Node.NodePath + "." + m.Attribute)));
            return Run(() =>
            {
                var results = new uDTMList<SubscribeResult>();
                lock (session.Subscriptions)
                {
                    var items = Items(session, subscriptionId);
                    foreach (var item in monitoredItemsToAdd)
                    {
                        try
                        {
                            _Device.Read(item.Node.NodePath, item.Attribute);
                            var monitoredItemId = new MonitoredItemId();
                            items.Add(monitoredItemId, item);
                            results.Add(new SubscribeResult(Good, monitoredItemId, Math.Max(item.SamplingInterval, subscriptionId.RevisedUpdateRate)));
                        }
                        catch (KeyNotFoundException)
                        {
                            results.Add(new SubscribeResult(BadNodeIdUnknown, null, 0));
                        }
                    }
                }
                return results;
            }, callback, asyncState);
        }

        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult)
        {
            return End<uDTMList<SubscribeResult>>(asyncResult);
        }

        public IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("Unsubscribe " + monitoredItemIds.Count + " item(s)");
            return Run(() =>
            {
                var results = new uDTMList<UnsubscribeResult>();
                lock (session.Subscriptions)
                {
                    var items = Items(session, subscriptionId);
                    results.AddRange(monitoredItemIds.Select(m => new UnsubscribeResult(m != null && items.Remove(m) ? Good : BadMonitoredItemIdInvalid)));
                }
                return results;
            }, callback, asyncState);
        }

        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult)
        {
            return End<uDTMList<UnsubscribeResult>>(asyncResult);
        }

        public IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("InitDirectAccess (" + context + ")");
            return Run(() => session.InDirectAccess = true, callback, asyncState);
        }

        public void EndInitDirectAccess(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        /// <summary>
        /// The frame goes to the simulated device, which reads it as a node path and answers
        /// "path=value", or "path=?" for an unknown path. A real device's direct access carries raw
        /// protocol frames instead.
        /// </summary>
        public IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("Transfer " + sendData);
            return Run(() =>
            {
                if (!session.InDirectAccess)
                {
                    throw new InvalidOperationException("Direct access is not entered.");
                }
                return _Device.Transfer(sendData);
            }, callback, asyncState);
        }

        public string EndTransfer(IAsyncResult asyncResult)
        {
            return End<string>(asyncResult);
        }

        /// <summary>
        /// invalidateCache is only logged. This stub keeps no cache of device values, so there is
        /// nothing for it to discard when the host asks for invalidation on leaving direct access.
        /// </summary>
        public IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState)
        {
            var session = CurrentSession("ExitDirectAccess " + invalidateCache);
            return Run(() => session.InDirectAccess = false, callback, asyncState);
        }

        public void EndExitDirectAccess(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        /// <summary>
        /// Prints the request and returns the session of the host that sent it.
        /// </summary>
        private HostSession CurrentSession(string request)
        {
            var context = OperationContext.Current;
            HostSession session;
            lock (_Sessions)
            {
                if (!_Sessions.TryGetValue(context.SessionId, out session))
                {
                    session = new HostSession(context.SessionId, context.GetCallbackChannel<IUipServiceCallbackContract>());
                    _Sessions.Add(session.Id, session);
                }
            }
            _Log.WriteLine("[{0}] {1}", session.Id, request);
            return session;
        }

        private void EndSession(HostSession session)
        {
            lock (_Sessions)
            {
                if (!_Sessions.Remove(session.Id))
                {
                    return;
                }
            }
            _Device.UnlockAll(session.Id);
            _Log.WriteLine("[{0}] Disconnected", session.Id);
        }

        private void Cancel(string request, ulong transactionId)
        {
            var session = CurrentSession(request + " " + transactionId);
            CancellationTokenSource cancellation;
            lock (session.Transactions)
            {
                if (session.Transactions.TryGetValue(transactionId, out cancellation))
                {
                    cancellation.Cancel();
                }
            }
        }

        /// <summary>
        /// Sends each changed value to the subscriptions whose items watch it.
        /// </summary>
        private void NotifyDataChange(string nodePath, DataValue value)
        {
            List<HostSession> sessions;
            lock (_Sessions)
            {
                sessions = _Sessions.Values.ToList();
            }
            foreach (var session in sessions)
            {
                List<KeyValuePair<SubscriptionId, uDTMList<ChangeNotificationData>>> changes;
                lock (session.Subscriptions)
                {
                    changes = session.Subscriptions.Select(s =>
                    {
                        var notifications = new uDTMList<ChangeNotificationData>();
                        notifications.AddRange(s.Value.Values.Where(i => i.Node.NodePath == nodePath && i.Attribute == "Value")
                            .Select(i => new ChangeNotificationData(value, Good, DateTime.UtcNow, DateTime.UtcNow, i.ClientHandle, null)));
                        return new KeyValuePair<SubscriptionId, uDTMList<ChangeNotificationData>>(s.Key, notifications);
                    }).Where(c => c.Value.Count > 0).ToList();
                }
                foreach (var change in changes)
                {
                    try
                    {
                        session.Callback.OnDataChange(change.Key, change.Value);
                    }
                    catch (Exception ex)
                    {
                        // A host that can no longer be reached has gone.
                        _Log.WriteLine("[{0}] Data change not sent: {1}", session.Id, ex.Message);
                        EndSession(session);
                        break;
                    }
                }
            }
        }

        private static Dictionary<MonitoredItemId, MonitoredItemSpecifier> Items(HostSession session, SubscriptionId subscriptionId)
        {
            Dictionary<MonitoredItemId, MonitoredItemSpecifier> items;
            if (subscriptionId == null || !session.Subscriptions.TryGetValue(subscriptionId, out items))
            {
                throw new FaultException("Unknown subscription.");
            }
            return items;
        }

        private static InnerErrorInfo ErrorInfo(bool returnInnerErrorInfo, string symbolicId, Exception ex)
        {
            return returnInnerErrorInfo ? new InnerErrorInfo(symbolicId, new LocalizedText(ex.Message, "en")) : null;
        }

        /// <summary>
        /// Browse, read and write take the device's time; a transaction cancelled meanwhile fails.
        /// </summary>
        private IAsyncResult RunOnDevice<T>(HostSession session, ulong transactionId, Func<T> work, AsyncCallback callback, object asyncState)
        {
            var cancellation = new CancellationTokenSource();
            lock (session.Transactions)
            {
                session.Transactions[transactionId] = cancellation;
            }
            return Run(() =>
            {
                try
                {
                    cancellation.Token.WaitHandle.WaitOne(DeviceLatency);
                    cancellation.Token.ThrowIfCancellationRequested();
                    return work();
                }
                finally
                {
                    lock (session.Transactions)
                    {
                        session.Transactions.Remove(transactionId);
                    }
                }
            }, callback, asyncState);
        }

        /// <summary>
        /// Runs the work off the request's thread; a failure reaches the host as a fault.
        /// </summary>
        private static IAsyncResult Run<T>(Func<T> work, AsyncCallback callback, object asyncState)
        {
            var task = Task.Factory.StartNew(state =>
            {
                try
                {
                    return work();
                }
                catch (Exception ex) when (!(ex is FaultException))
                {
                    throw new FaultException(ex.Message);
                }
            }, asyncState);
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }

        private static T End<T>(IAsyncResult asyncResult)
        {
            return ((Task<T>)asyncResult).GetAwaiter().GetResult();
        }

        private class HostSession
        {
            public HostSession(string id, IUipServiceCallbackContract callback)
            {
                Id = id;
                Callback = callback;
            }

            public string Id { get; }
            public IUipServiceCallbackContract Callback { get; }
            public Dictionary<SubscriptionId, Dictionary<MonitoredItemId, MonitoredItemSpecifier>> Subscriptions { get; } = new Dictionary<SubscriptionId, Dictionary<MonitoredItemId, MonitoredItemSpecifier>>();
            public Dictionary<ulong, CancellationTokenSource> Transactions { get; } = new Dictionary<ulong, CancellationTokenSource>();
            public bool InDirectAccess { get; set; }
        }
    }
}
