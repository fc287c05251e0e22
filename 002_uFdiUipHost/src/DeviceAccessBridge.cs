using Fdi;
using Fdi.DeviceAccess;
using Fdi.Ui.Common.Exceptions;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DefaultUipManager;
using System;
using System.Collections.Generic;
using System.Linq;
using uFDI.Infrastructure.Datatypes;
using DtmUiFunction = Fdi.Dtm.Ui.IDtmUiFunction;

namespace uFdi.UipHost
{
    /// <summary>
    /// This class acts as a translator for all messages. Fdi server does not need to have knowledge about all Uip versions
    /// This class stands between and translates the message to respective Uip version. 
    /// It also act as bridge for client side for data change
    /// </summary>
    /// <typeparam name="TUipService"></typeparam>
    public class DeviceAccessBridge<TUipService> : IDeviceAccess, IAccessControl, IDeviceModel, IDirectAccess
        where TUipService : IUipServiceContract
    {
        #region Variables 

        private readonly IUipServiceContract _UipServiceProxy;
        private readonly bool _OnlineAccessAvailable;
        private readonly UipHostBase<TUipService> _UipHost;
        private ulong _NextTransactionId;
        private readonly object _sync = new object();
        private object _SubcriptionLock = new object();
        private Dictionary<uFDI.Infrastructure.DeviceAccess.SubscriptionId, Fdi.DeviceAccess.SubscriptionId> _SubcriptionIDMap;
        private Dictionary<uFDI.Infrastructure.DeviceAccess.MonitoredItemId, Fdi.DeviceAccess.MonitoredItemId> _MoniterItemIdMap;
        private Dictionary<Fdi.DeviceAccess.SubscriptionId, DataChangeCallback> _DataChangeCallbacks;
        #endregion Variables

        /// <summary>
        /// Constructor for creating bridge overriding the setting from client.
        /// </summary>
        /// <param name="uipServiceProxy">Proxy of server</param>
        /// <param name="onlineAccessAvailable">To check for online service</param>
        /// <param name="uipHost">Host Object reference</param>
        public DeviceAccessBridge(IUipServiceContract uipServiceProxy, bool onlineAccessAvailable, UipHostBase<TUipService> uipHost)
        {
            // The proxy receives every request, so it is rejected at construction time rather than
            // on the first call.
            if (uipServiceProxy == null)
            {
                throw new ArgumentNullException(nameof(uipServiceProxy));
            }

            _UipServiceProxy = uipServiceProxy;
            _OnlineAccessAvailable = onlineAccessAvailable;
            _UipHost = uipHost;
            _SubcriptionIDMap = new Dictionary<uFDI.Infrastructure.DeviceAccess.SubscriptionId, Fdi.DeviceAccess.SubscriptionId>();
            _MoniterItemIdMap = new Dictionary<uFDI.Infrastructure.DeviceAccess.MonitoredItemId, Fdi.DeviceAccess.MonitoredItemId>();
            _DataChangeCallbacks = new Dictionary<Fdi.DeviceAccess.SubscriptionId, DataChangeCallback>();

            var uipVersion = typeof(DtmUiFunction).Assembly.GetName().Version;
            Version = new Version(uipVersion.Major, uipVersion.Minor, uipVersion.Build);
        }

        #region Properties  
        /// <summary>
        /// Reference of IAccessControl Interface
        /// </summary>
        public IAccessControl AccessControl
        {
            // The bridge implements this interface itself, so the property returns the same
            // instance. The same applies to DeviceModel and DirectAccess.
            get { return this; }
        }
        /// <summary>
        /// Reference of IDeviceModel Interface
        /// </summary>
        public IDeviceModel DeviceModel
        {
            get { return this; }
        }
        /// <summary>
        /// Reference of IDirectAccess Interface
        /// </summary>
        public IDirectAccess DirectAccess
        {
            get { return this; }
        }
        /// <summary>
        /// Availability of Online service
        /// </summary>
        public bool OnlineAccessAvailable
        {
            get { return _OnlineAccessAvailable; }
        }
        /// <summary>
        /// Version of the bridge
        /// </summary>
        public Version Version { get; }
        #endregion


        /// <summary>
        /// Initiates an asynchronous request to lock a portion of a device DTM’s functionality.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="context"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginInitLock(Fdi.DeviceAccess.NodeSpecifier node, string context, AsyncCallback callback
            , object asyncState)
        {
            // Lock requests are passed straight through. The node is converted to the service
            // type, and the IAsyncResult comes from the service.
            return _UipServiceProxy.BeginInitLock(node.ToUFdiNodeSpecifier(), context, callback, asyncState);
        }

        /// <summary>
        /// Returns results of lock request for a portion of a device DTM’s functionality.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndInitLock(IAsyncResult asyncResult)
        {
            // The asyncResult must be the one the service returned from BeginInitLock.
            _UipServiceProxy.EndInitLock(asyncResult);
        }

        /// <summary>
        /// Initiates an asynchronous request to unlock the device DTM’s functionality.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginExitLock(Fdi.DeviceAccess.NodeSpecifier node, AsyncCallback callback, object asyncState)
        {
            // Unlocking is passed straight through in the same way, so EndExitLock needs the
            // service's own IAsyncResult.
            return _UipServiceProxy.BeginExitLock(node.ToUFdiNodeSpecifier(), callback, asyncState);
        }

        /// <summary>
        /// Returns results of unlock request of the device DTM’s functionality.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndExitLock(IAsyncResult asyncResult)
        {
            _UipServiceProxy.EndExitLock(asyncResult);
        }

        /// <summary>
        /// Initiates an asynchronous request to retrieve the sub nodes of a given node or,
        /// information about the node itself from within the device support.
        /// </summary>
        /// <param name="nodeToBrowse"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginBrowse(Fdi.DeviceAccess.NodeSpecifier nodeToBrowse, AsyncCallback callback
            , object asyncState)
        {
            // The id is taken before the call starts so that CancelBrowse can name this exact
            // request.
            var transactionID = GetNextTransactionId();
            var op = new CancellableAsyncOperation<FdiList<BrowseResult>>(transactionID, callback, asyncState);

            try
            {
                // The proxy gets a null state because the caller's asyncState is already carried
                // by op. The wrapping callback converts the results before op completes.
                _UipServiceProxy.BeginBrowse(transactionID, nodeToBrowse.ToUFdiNodeSpecifier()
                    , ar =>
                    {
                        try
                        {
                            var uipResults = _UipServiceProxy.EndBrowse(ar);
                            op.ReportCompletion(uipResults.ToFdiBrowseResults());
                        }
                        catch (Exception ex)
                        {
                            op.ReportFailure(ex);
                        }
                    }, null);
            }
            catch (Exception ex)
            {
                // A failure while starting the call is stored in op instead of being thrown, so
                // the caller still receives an IAsyncResult and EndBrowse returns once the handle
                // is set.
                op.ReportFailure(ex);
            }

            return op;
        }

        /// <summary>
        /// Informs the device that a previously issued Browse operation should be cancelled.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void CancelBrowse(IAsyncResult asyncResult)
        {
            // Cancelling a Browse that has already completed does nothing. The transaction id
            // tells the service which pending call to stop.
            CancelTransaction<FdiList<BrowseResult>>(asyncResult, _UipServiceProxy.CancelBrowse);
        }

        /// <summary>
        /// Returns the results of a previous Browse request for sub nodes.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public FdiList<BrowseResult> EndBrowse(IAsyncResult asyncResult)
        {
            // The cast only succeeds for the object BeginBrowse returned; any other IAsyncResult
            // throws InvalidCastException here. WaitOne blocks until the proxy callback has
            // reported completion or failure.
            var iar = (CancellableAsyncOperation<FdiList<BrowseResult>>)asyncResult;
            iar.AsyncWaitHandle.WaitOne();
            return iar.Result;
        }

        /// <summary>
        /// Initiates an asynchronous request for registration of a call-back interface for event notification 
        /// about changed variable values.
        /// </summary>
        /// <param name="requestedUpdateRate"></param>
        /// <param name="dataChangeCallback"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginCreateSubscription(uint requestedUpdateRate
            , DataChangeCallback dataChangeCallback
            , AsyncCallback callback, object asyncState)
        {
            var manualAsyncResult = new ManualAsyncResult
                <Fdi.DeviceAccess.SubscriptionId>
                (callback, asyncState);
            try
            {
                // The proxy completion is always wrapped, so the caller sees the Fdi id and never
                // the service's id.
                _UipServiceProxy.BeginCreateSubscription(requestedUpdateRate, result =>
                {
                    try
                    {
                        var uipSubscriptionId = _UipServiceProxy.EndCreateSubscription(result);
                        // The id seen by the caller is created from the update rate the service
                        // revised, not from the rate that was requested.
                        var fdiId = new Fdi.DeviceAccess.SubscriptionId(uipSubscriptionId.RevisedUpdateRate);

                        // Both mappings and the data change callback are registered before
                        // completion is reported. As a result, a caller that moves on to
                        // BeginSubscribe as soon as EndCreateSubscription returns finds the id
                        // already mapped.
                        RegisterSubscriptionId(uipSubscriptionId, fdiId);
                        _UipHost.RegisterSubscriptionId(uipSubscriptionId, fdiId);
                        _UipHost.AddDataChangeCallback(uipSubscriptionId, dataChangeCallback);// Register Subscription ID and its callback

                        manualAsyncResult.ReportCompletion(fdiId);
                    }
                    catch (Exception ex)
                    {
                        manualAsyncResult.ReportFailure(ex);
                    }

                }, asyncState);
            }
            catch (Exception ex)
            {
                manualAsyncResult.ReportFailure(ex);
            }
            return manualAsyncResult;
        }

        /// <summary>
        /// Returns result of an asynchronous request for registration of a call-back interface for event notification about changed variable values.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public Fdi.DeviceAccess.SubscriptionId EndCreateSubscription(IAsyncResult asyncResult)
        {
            // This blocks until the subscription has been registered or has failed. Passing a
            // result from any other Begin call throws InvalidCastException.
            var iar = (ManualAsyncResult<Fdi.DeviceAccess.SubscriptionId>)asyncResult;
            iar.AsyncWaitHandle.WaitOne();
            return iar.Result;
        }

        /// <summary>
        /// Initiates an asynchronous request to destroy a previously created Subscription.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginDeleteSubscription(Fdi.DeviceAccess.SubscriptionId subscriptionId,
            AsyncCallback callback, object asyncState)
        {
            // The mappings are removed before the service is asked to delete the subscription, so
            // they are gone even if the delete later fails.
            var uipSubscriptionId = GetUipSubscriptionId(subscriptionId);
            UnregisterSubscriptionId(uipSubscriptionId);
            _UipHost.UnregisterSubscriptionId(uipSubscriptionId);
            // The IAsyncResult returned here comes from the service, so EndDeleteSubscription
            // passes it straight back to the proxy.
            return _UipServiceProxy.BeginDeleteSubscription(uipSubscriptionId, callback, asyncState);
        }

        /// <summary>
        /// Returns result of a request to destroy a previously created Subscription.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndDeleteSubscription(IAsyncResult asyncResult)
        {
            _UipServiceProxy.EndDeleteSubscription(asyncResult);
        }

        /// <summary>
        /// Initiates an asynchronous request to read the deviceDTM attribute values
        /// </summary>
        /// <param name="attributesToRead"></param>
        /// <param name="returnInnerErrorInfo"></param>
        /// <param name="maxAge"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginRead(FdiList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo
            , uint maxAge, AsyncCallback callback, object asyncState)
        {
            var transactionID = GetNextTransactionId();
            var op = new CancellableAsyncOperation<FdiList<ReadResult>>(transactionID, callback, asyncState);

            try
            {
                // This follows the same pattern as BeginBrowse. Start failures are stored in op,
                // and the cancel id comes from the transaction id.
                _UipServiceProxy.BeginRead(transactionID, attributesToRead.ToUFdiReadSpecifiers(), returnInnerErrorInfo, maxAge,
                 ar =>
                 {
                     try
                     {
                         var uipResults = _UipServiceProxy.EndRead(ar);
                         op.ReportCompletion(uipResults.ToFdiReadResults());
                     }
                     catch (Exception ex)
                     {
                         op.ReportFailure(ex);
                     }
                 }, null);
            }
            catch (Exception ex)
            {
                op.ReportFailure(ex);
            }

            return op;
        }

        /// <summary>
        /// Informs the device that a previously issued Read operation should be cancelled
        /// </summary>
        /// <param name="asyncResult"></param>
        public void CancelRead(IAsyncResult asyncResult)
        {
            // Cancelling a Read that has already completed does nothing.
            CancelTransaction<FdiList<ReadResult>>(asyncResult, _UipServiceProxy.CancelRead);
        }

        /// <summary>
        /// Returns the results of the device DTM’s attribute reading
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public FdiList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            // The cast requires the object that BeginRead returned. WaitOne blocks until the proxy
            // callback has finished.
            var iar = (CancellableAsyncOperation<FdiList<ReadResult>>)asyncResult;
            iar.AsyncWaitHandle.WaitOne();
            return iar.Result;
        }

        /// <summary>
        /// Initiates an asynchronous request for configuring items to be monitored and how events are generated for subscription.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="monitoredItemsToAdd"></param>
        /// <param name="returnInnerErrorInfo"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginSubscribe(Fdi.DeviceAccess.SubscriptionId subscriptionId
            , FdiList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            // The Fdi id is translated back to the service id that was recorded when the
            // subscription was created.
            var uipSubscriptionId = GetUipSubscriptionId(subscriptionId);
            return _UipServiceProxy.BeginSubscribe(uipSubscriptionId, monitoredItemsToAdd.ToUFdiMoniterItemSpecifiers(), returnInnerErrorInfo, callback, asyncState);
        }

        /// <summary>
        /// Returns result of request for configuring items to be monitored and how events are generated for subscription.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public FdiList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult)
        {
            // The service result must be present, because the monitored item mappings are built
            // from it before it is converted.
            var uFdiSubscriptionResult = _UipServiceProxy.EndSubscribe(asyncResult);
            if (uFdiSubscriptionResult == null)
            {
                throw new ArgumentNullException(nameof(uFdiSubscriptionResult));
            }
            // Registration must come before the conversion, because ToFdiSubscribeResult looks up
            // each service item id in the map.
            RegisterMoniterItemId(uFdiSubscriptionResult);
            return ToFdiSubscribeResult(uFdiSubscriptionResult);
        }

        /// <summary>
        /// Initiates an asynchronous request to terminate one or more specified monitored items.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="monitoredItemIds"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginUnsubscribe(Fdi.DeviceAccess.SubscriptionId subscriptionId
            , FdiList<Fdi.DeviceAccess.MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState)
        {
            var uipSubscriptionId = GetUipSubscriptionId(subscriptionId);
            // Both the subscription id and the item ids are translated through the maps filled by
            // the create and subscribe calls; the items are then removed from the map.
            var uipMonitoredItemIds = ToUFdiMonitoredItemIds(monitoredItemIds);
            UnregisterMoniterItemId(monitoredItemIds);
            return _UipServiceProxy.BeginUnsubscribe(uipSubscriptionId, uipMonitoredItemIds, callback, asyncState);
        }

        /// <summary>
        /// Returns the result of request to terminate one or more specified monitored items.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public FdiList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult)
        {
            // A missing service result is reported as an ArgumentNullException and is not treated
            // as an empty list.
            var uFdiUnsubscribeResult = _UipServiceProxy.EndUnsubscribe(asyncResult);
            if(uFdiUnsubscribeResult == null)
            {
                throw new ArgumentNullException(nameof(uFdiUnsubscribeResult));
            }
            return ToFdiUnsubscribeResult(uFdiUnsubscribeResult);
        }

        /// <summary>
        /// Initiates an asynchronous request to write the deviceDTm attribute values
        /// </summary>
        /// <param name="variablesToWrite"></param>
        /// <param name="returnInnerErrorInfo"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginWrite(FdiList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo
            , AsyncCallback callback, object asyncState)
        {
            var transactionID = GetNextTransactionId();
            var op = new CancellableAsyncOperation<FdiList<Fdi.DeviceAccess.WriteResult>>(transactionID, callback, asyncState);

            try
            {
                // This follows the same pattern as BeginBrowse. Start failures are stored in op,
                // and CancelWrite uses the transaction id.
                _UipServiceProxy.BeginWrite(transactionID, variablesToWrite.ToUFdiWriteSpecifier(), returnInnerErrorInfo,
                    ar =>
                    {
                        try
                        {
                            var uipResults = _UipServiceProxy.EndWrite(ar);
                            op.ReportCompletion(uipResults.ToFdiWriteResult());
                        }
                        catch (Exception ex)
                        {
                            op.ReportFailure(ex);
                        }
                    }, null);
            }
            catch (Exception ex)
            {
                op.ReportFailure(ex);
            }

            return op;
        }

        /// <summary>
        /// Informs the device that a previously issued Write operation should be cancelled
        /// </summary>
        /// <param name="asyncResult"></param>
        public void CancelWrite(IAsyncResult asyncResult)
        {
            // Cancelling a Write that has already completed does nothing.
            CancelTransaction<FdiList<Fdi.DeviceAccess.WriteResult>>(asyncResult, _UipServiceProxy.CancelWrite);
        }

        /// <summary>
        /// Returns the results of writing the device DTM attribute values
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public FdiList<Fdi.DeviceAccess.WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            // The cast requires the object that BeginWrite returned. WaitOne blocks until the
            // proxy callback has finished.
            var iar = (CancellableAsyncOperation<FdiList<Fdi.DeviceAccess.WriteResult>>)asyncResult;
            iar.AsyncWaitHandle.WaitOne();
            return iar.Result;
        }

        /// <summary>
        /// Initiates an asynchronous request to exit the device DTM’s DirectAccess mode.
        /// </summary>
        /// <param name="invalidateCache"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState)
        {
            // The DirectAccess calls are passed straight through unchanged. Each End call needs
            // the IAsyncResult that its Begin call returned.
            return _UipServiceProxy.BeginExitDirectAccess(invalidateCache, callback, asyncState);
        }

        /// <summary>
        /// Initiates an asynchronous request for the device DTM to enter DirectAccess mode.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState)
        {
            return _UipServiceProxy.BeginInitDirectAccess(context, callback, asyncState);
        }

        /// <summary>
        /// Initiates an asynchronous transfer of the client data to the device DTM through the DirectAccess interface.
        /// </summary>
        /// <param name="sendData"></param>
        /// <param name="callback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        public IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState)
        {
            return _UipServiceProxy.BeginTransfer(sendData, callback, asyncState);
        }

        /// <summary>
        /// Returns result of request to exit the device DTM’s DirectAccess mode.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndExitDirectAccess(IAsyncResult asyncResult)
        {
            _UipServiceProxy.EndExitDirectAccess(asyncResult);
        }

        /// <summary>
        /// Returns result of request for the device DTM to enter DirectAccess mode.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndInitDirectAccess(IAsyncResult asyncResult)
        {
            _UipServiceProxy.EndInitDirectAccess(asyncResult);
        }

        /// <summary>
        /// Returns the data transferred through the DirectAccess interface.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public string EndTransfer(IAsyncResult asyncResult)
        {
            return _UipServiceProxy.EndTransfer(asyncResult);
        }

        // ------ private/utility methods ---------------------------------------------------

        //Gets the unique TransactionID
        private ulong GetNextTransactionId()
        {
            // Begin calls can run on different threads, so the increment is locked to stop two
            // requests from sharing an id.
            lock (_sync)
            {
                // The current value is returned and then incremented, so the first transaction
                // gets 0 and each later one gets the next number. For example, after ids 0 and 1
                // have been issued, the next call returns 2.
                return _NextTransactionId++;
            }
        }

        //It Cancel a transaction for TUipService on Async service call. Raise an unexpected error exception 
        //if UipResult is not of cancellable operation type
        private void CancelTransaction<TResult>(IAsyncResult asyncResult, Action<ulong> cancelAction)
        {
            // Only results created by BeginBrowse, BeginRead or BeginWrite carry a transaction id.
            // Any other IAsyncResult, including null, is rejected.
            var op = asyncResult as CancellableAsyncOperation<TResult>;
            if (op == null)
            {
                throw new FdiUnexpectedErrorException("AsyncResult is unknown");
            }

            // An operation that has already finished is not cancelled, so the service never
            // receives a cancel request for a transaction that has ended.
            if (op.IsCompleted)
            {
                return;
            }

            cancelAction(op.TransactionId);

        }

        // Registers the uipSubscriptionId and fdiSubscriptionId into the dictionary if does not exist or update
        // the entry before.
        private void RegisterSubscriptionId(uFDI.Infrastructure.DeviceAccess.SubscriptionId uipSubscriptionId,
                Fdi.DeviceAccess.SubscriptionId subscriptionId)
        {
            // The entry is added if it is missing and overwritten if it exists, so a service id
            // that repeats maps to the newest Fdi id. The maps are locked, because completions run
            // on worker threads while the UIP calls in.
            lock (_SubcriptionLock)
            {
                if (!_SubcriptionIDMap.ContainsKey(uipSubscriptionId))
                    _SubcriptionIDMap.Add(uipSubscriptionId, subscriptionId);
                else
                    _SubcriptionIDMap[uipSubscriptionId] = subscriptionId;
            }
        }

        // Unregisters the uipSubscriptionId into the dictionary if exist before.
        private void UnregisterSubscriptionId(uFDI.Infrastructure.DeviceAccess.SubscriptionId uipSubscriptionId)
        {
            // Removing an id that is not present does nothing.
            lock (_SubcriptionLock)
            {
                if (_SubcriptionIDMap.ContainsKey(uipSubscriptionId))
                {
                    _SubcriptionIDMap.Remove(uipSubscriptionId);
                }
            }
        }

        //Retrieves the UipSubscriptionId corresponding to FdiSubscriptionId
        private uFDI.Infrastructure.DeviceAccess.SubscriptionId GetUipSubscriptionId(Fdi.DeviceAccess.SubscriptionId subscriptionId)
        {
            // A null id is reported as an invalid subscription id, with the ArgumentNullException
            // attached as the inner exception.
            if (subscriptionId == null)
            {
                throw new FdiInvalidSubscriptionIdException("SubscriptionId is invalid or Null", new ArgumentNullException(nameof(subscriptionId)));
            }
            // This is a reverse lookup by value that scans every entry. An id that was never
            // registered yields the Key of a default KeyValuePair rather than throwing.
            lock (_SubcriptionLock)
            {
                return _SubcriptionIDMap?.FirstOrDefault(s => s.Value.Equals(subscriptionId)).Key;
            }

        }

        // Registers the fdiMonitoredItemId and uipMonitoredItemId into the dictionary if does not exist or update
        // the entry before.
        private void RegisterMoniterItemId(uDTMList<uFDI.Infrastructure.DeviceAccess.SubscribeResult> uipSubscriptionResult)
        {
            if (uipSubscriptionResult == null)
            {
                throw new ArgumentNullException(nameof(uipSubscriptionResult));
            }

            lock (_SubcriptionLock)
            {
                uipSubscriptionResult.ForEach(sr =>
                {
                    // Null results and results without an item id are skipped. ToFdiSubscribeResult
                    // skips the same entries, so every converted entry has a mapping.
                    if (sr != null && sr.MonitoredItemId != null)
                    {
                        // Each service item id gets a new Fdi id. If an entry already exists it is
                        // replaced, so an Fdi id handed out earlier for that item no longer maps back
                        // to it.
                        if (!_MoniterItemIdMap.ContainsKey(sr.MonitoredItemId))
                        {
                            _MoniterItemIdMap.Add(sr.MonitoredItemId, new Fdi.DeviceAccess.MonitoredItemId());
                        }
                        else
                        {
                            _MoniterItemIdMap[sr.MonitoredItemId] = new Fdi.DeviceAccess.MonitoredItemId();
                        }
                    }
                });
            }
        }
        // Unregisters the fdiMonitoredItemId  into the dictionary if exist before.
        private void UnregisterMoniterItemId(FdiList<Fdi.DeviceAccess.MonitoredItemId> fdiMoniterItemId)
        {
            if (fdiMoniterItemId == null)
            {
                throw new ArgumentNullException(nameof(fdiMoniterItemId));
            }

            lock (_SubcriptionLock)
            {
                // Working from a snapshot lets entries be removed from the live map while this list is
                // searched.
                List<KeyValuePair<uFDI.Infrastructure.DeviceAccess.MonitoredItemId, Fdi.DeviceAccess.MonitoredItemId>> lstMoniterItem = _MoniterItemIdMap.ToList();

                fdiMoniterItemId.ForEach(m =>
                {
                    if (m != null)
                    {
                        // The match is by value. An id that is not found gives a null key and is left
                        // alone.
                        var key = lstMoniterItem.FirstOrDefault(s => s.Value.Equals(m)).Key;
                        if (key != null)
                        {
                            _MoniterItemIdMap.Remove(key);
                        }
                    }
                });
            }
        }

        // Converts Fdi MonitoredItemIds to the corresponding Uip MonitoredItemIds.
        private uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.MonitoredItemId> ToUFdiMonitoredItemIds(Fdi.FdiList<Fdi.DeviceAccess.MonitoredItemId> monitoredItemIds)
        {
            if (monitoredItemIds == null)
            {
                throw new ArgumentNullException(nameof(monitoredItemIds));
            }
            var uipMoniterItemIds = new uDTMList<uFDI.Infrastructure.DeviceAccess.MonitoredItemId>();
            lock (_SubcriptionLock)
            {
                monitoredItemIds.ForEach(m =>
                {
                    if (m != null)
                    {
                        // An Fdi id with no mapping adds the default key instead of being dropped.
                        // Null ids are skipped, so the output can have fewer entries than the input.
                        var uipMoniterItemId = _MoniterItemIdMap.FirstOrDefault(mId => mId.Value.Equals(m)).Key;
                        uipMoniterItemIds.Add(uipMoniterItemId);
                    }
                });
            }
            return uipMoniterItemIds;
        }

        /// <summary>
        /// Converts Uip SubscribeResult datatype to Fdi SubscribeResult datatype
        /// </summary>
        /// <param name="uipHostSubscribeResult"></param>
        private FdiList<Fdi.DeviceAccess.SubscribeResult> ToFdiSubscribeResult(uDTMList<uFDI.Infrastructure.DeviceAccess.SubscribeResult> uipHostSubscribeResult)
        {
            if (uipHostSubscribeResult == null)
            {
                throw new ArgumentNullException(nameof(uipHostSubscribeResult));
            }
            var fdiSubscribeResults = new FdiList<Fdi.DeviceAccess.SubscribeResult>();
            // The returned list can be shorter than the service list, because null entries and
            // entries without an item id are dropped.
            lock (_SubcriptionLock)
            {
                uipHostSubscribeResult.ForEach(sr =>
                {
                    if (sr != null && sr.MonitoredItemId != null)
                    {
                        // The indexer throws KeyNotFoundException for an item id that
                        // RegisterMoniterItemId did not add.
                        var fdiMonitoredItemId = _MoniterItemIdMap?[sr.MonitoredItemId];
                        var subscribeResult = new Fdi.DeviceAccess.SubscribeResult(sr.ResultCode, fdiMonitoredItemId, sr.RevisedSamplingInterval);
                        fdiSubscribeResults.Add(subscribeResult);
                    }
                });
            }
            return fdiSubscribeResults;
        }

        /// <summary>
        /// Converts Uip UnsubscribeResult datatype to Fdi UnsubscribeResult datatype
        /// </summary>
        /// <param name="uipHostUnsubscribeResult"></param>
        /// <returns></returns>
        private FdiList<Fdi.DeviceAccess.UnsubscribeResult> ToFdiUnsubscribeResult(uDTMList<uFDI.Infrastructure.DeviceAccess.UnsubscribeResult> uipHostUnsubscribeResult)
        {
            if (uipHostUnsubscribeResult == null)
            {
                throw new ArgumentNullException(nameof(uipHostUnsubscribeResult));
            }

            var fdiSubscribeResults = new FdiList<Fdi.DeviceAccess.UnsubscribeResult>();
            // Null entries are dropped, so the result count can be smaller than the number of
            // items requested.
            uipHostUnsubscribeResult.ForEach(usr =>
            {
                if (usr != null)
                {
                    var unSubscribeResult = new Fdi.DeviceAccess.UnsubscribeResult(usr.ResultCode);
                    fdiSubscribeResults.Add(unSubscribeResult);
                }
            });
            return fdiSubscribeResults;
        }


        //Async result of a cancellable operation, carrying its transaction id
        private class CancellableAsyncOperation<T>
                    : ManualAsyncResult<T>
        {
            /// <summary>
            /// This adds the transaction id to ManualAsyncResult so that a pending call can be
            /// cancelled at the service.
            /// </summary>
            public CancellableAsyncOperation(ulong transactionId,
                                             AsyncCallback asyncCallback,
                                             object asyncState) :
                base(asyncCallback, asyncState)
            {
                TransactionId = transactionId;
            }

            public ulong TransactionId { get; }

        }

    }
}
