// Stand-in for the FDI UIP interface assemblies: the device-access interfaces that a UIP is given.
using System;

namespace Fdi.DeviceAccess
{
    /// <summary>
    /// Receives the data changes of the items of one subscription.
    /// </summary>
    public delegate void DataChangeCallback(SubscriptionId subscriptionId, FdiList<ChangeNotificationData> changeNotificationData);

    /// <summary>
    /// The device access that a UIP is initialised with.
    /// </summary>
    public interface IDeviceAccess
    {
        IAccessControl AccessControl { get; }
        IDeviceModel DeviceModel { get; }
        IDirectAccess DirectAccess { get; }
        bool OnlineAccessAvailable { get; }
        Version Version { get; }
    }

    public interface IAccessControl
    {
        IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState);
        void EndInitLock(IAsyncResult asyncResult);
        IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState);
        void EndExitLock(IAsyncResult asyncResult);
    }

    public interface IDeviceModel
    {
        IAsyncResult BeginBrowse(NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState);
        void CancelBrowse(IAsyncResult asyncResult);
        FdiList<BrowseResult> EndBrowse(IAsyncResult asyncResult);
        IAsyncResult BeginRead(FdiList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);
        void CancelRead(IAsyncResult asyncResult);
        FdiList<ReadResult> EndRead(IAsyncResult asyncResult);
        IAsyncResult BeginWrite(FdiList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);
        void CancelWrite(IAsyncResult asyncResult);
        FdiList<WriteResult> EndWrite(IAsyncResult asyncResult);
        IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, DataChangeCallback dataChangeCallback, AsyncCallback callback, object asyncState);
        SubscriptionId EndCreateSubscription(IAsyncResult asyncResult);
        IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState);
        void EndDeleteSubscription(IAsyncResult asyncResult);
        IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, FdiList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);
        FdiList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);
        IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, FdiList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);
        FdiList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);
    }

    public interface IDirectAccess
    {
        IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState);
        void EndInitDirectAccess(IAsyncResult asyncResult);
        IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState);
        string EndTransfer(IAsyncResult asyncResult);
        IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState);
        void EndExitDirectAccess(IAsyncResult asyncResult);
    }
}
