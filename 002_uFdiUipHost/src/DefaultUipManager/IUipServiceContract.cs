/*
 * Defines a WCF duplex service: the host calls the operations of IUipServiceContract on the
 * server, and the server calls ShowUip and OnDataChange back on the host's channel. WCF treats
 * each Begin/End pair marked AsyncPattern as one operation named without the prefix, and its End
 * method takes the IAsyncResult that its Begin returned. One-way operations return as soon as the
 * message is sent, with no reply, result or fault. Read, write and browse carry a transactionId,
 * so a later one-way Cancel call can name the request it stops.
 */
using System;
using System.ServiceModel;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;

namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// The FDI server's contract with a UIP host: registration, the host's report of a UIP it
    /// could not show, and the device access of the UIPs, in the asynchronous pattern.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IUipServiceCallbackContract))]
    public interface IUipServiceContract
    {
        /// <summary>
        /// Request-reply with no result: the caller blocks until the server answers, and a server
        /// fault reaches it as an exception.
        /// </summary>
        [OperationContract]
        void RegisterUipHost();

        /// <summary>
        /// One-way, so the host does not wait; UipHostBase.ShowUip calls it from its failure
        /// continuation with the UIP's type name and the exception's message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReportShowUipFailure(string uipTypeName, string message);

        /// <summary>
        /// The End method has no OperationContract of its own; WCF pairs it with this Begin by
        /// name.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState);
        void EndInitLock(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState);
        void EndExitLock(IAsyncResult asyncResult);

        /// <summary>
        /// CancelBrowse takes this same transactionId to name the browse it stops.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginBrowse(ulong transactionId, NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState);
        uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult);

        [OperationContract(IsOneWay = true)]
        void CancelBrowse(ulong transactionId);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginRead(ulong transactionId, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);
        uDTMList<ReadResult> EndRead(IAsyncResult asyncResult);

        [OperationContract(IsOneWay = true)]
        void CancelRead(ulong transactionId);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginWrite(ulong transactionId, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);
        uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult);

        [OperationContract(IsOneWay = true)]
        void CancelWrite(ulong transactionId);

        /// <summary>
        /// EndCreateSubscription yields the id that Subscribe, Unsubscribe, DeleteSubscription and
        /// the OnDataChange callback all use.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, AsyncCallback callback, object asyncState);
        SubscriptionId EndCreateSubscription(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState);
        void EndDeleteSubscription(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);
        uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);
        uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState);
        void EndInitDirectAccess(IAsyncResult asyncResult);

        /// <summary>
        /// sendData goes out as a string, and EndTransfer returns the reply as a string.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState);
        string EndTransfer(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState);
        void EndExitDirectAccess(IAsyncResult asyncResult);
    }

    /// <summary>
    /// What the FDI server calls on a registered UIP host.
    /// </summary>
    public interface IUipServiceCallbackContract
    {
        /// <summary>
        /// One-way: the server does not wait for the window to open, and UipHostBase sends any
        /// failure back through ReportShowUipFailure.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ShowUip(string assemblyPath, string typeName, string title, bool isModal, string cultureName, string countryName);

        /// <summary>
        /// UipHostBase looks up the UIP's own id and callback for this server id and drops any
        /// notification it has no entry for.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnDataChange(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> changeNotificationData);
    }
}
