using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Fdi.DeviceAccess;
using uFDI.Infrastructure.Frame;
using uFdi.UipHost;

namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// Connects to the FDI server over a duplex channel, with itself as the callback object, and
    /// shows each UIP the server asks for. Run blocks until the last window closes or the server
    /// drops the connection.
    /// </summary>
    public abstract class UipHostBase<TUipService> : IUipServiceCallbackContract
        where TUipService : IUipServiceContract
    {
        private readonly ITrace _Trace;
        private readonly ManualResetEvent _Stopped = new ManualResetEvent(false);
        private readonly List<IUipHostWindow> _Windows = new List<IUipHostWindow>();
        private readonly Dictionary<uFDI.Infrastructure.DeviceAccess.SubscriptionId, SubscriptionId> _SubscriptionIds =
            new Dictionary<uFDI.Infrastructure.DeviceAccess.SubscriptionId, SubscriptionId>();
        private readonly Dictionary<uFDI.Infrastructure.DeviceAccess.SubscriptionId, DataChangeCallback> _DataChangeCallbacks =
            new Dictionary<uFDI.Infrastructure.DeviceAccess.SubscriptionId, DataChangeCallback>();
        private int _OpenWindowCount;

        protected UipHostBase(bool onlineAccessAvailable, string uipServiceUri, string uipHostApplicationUserModelId, Binding uipServiceBinding, ITrace trace)
        {
            OnlineAccessAvailable = onlineAccessAvailable;
            _Trace = trace;
            // The taskbar identity exists only on Windows.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && !string.IsNullOrEmpty(uipHostApplicationUserModelId))
            {
                NativeMethods.SetCurrentProcessExplicitAppUserModelID(uipHostApplicationUserModelId);
            }
            var channelFactory = new DuplexChannelFactory<TUipService>(new InstanceContext(this), uipServiceBinding, new EndpointAddress(uipServiceUri));
            UipService = channelFactory.CreateChannel();
            var channel = (ICommunicationObject)UipService;
            channel.Faulted += (sender, e) => _Stopped.Set();
            channel.Closed += (sender, e) => _Stopped.Set();
        }

        /// <summary>
        /// The channel to the server, over which each UIP's device access runs.
        /// </summary>
        public TUipService UipService { get; }

        public bool OnlineAccessAvailable { get; }

        /// <summary>
        /// Registers with the server, then waits until the last window has closed or the server
        /// has dropped the connection; the windows still open are closed.
        /// </summary>
        public void Run()
        {
            UipService.RegisterUipHost();
            _Trace.Info("Registered with the UIP service.");
            _Stopped.WaitOne();
            lock (_Windows)
            {
                _Windows.ForEach(window => window.Close());
            }
            ((ICommunicationObject)UipService).Abort();
        }

        /// <summary>
        /// The server's request to show a UIP. A UIP that is a Windows Forms control gets a
        /// Windows Forms window, any other a WPF window; a failure is reported to the server.
        /// </summary>
        public void ShowUip(string assemblyPath, string typeName, string title, bool isModal, string cultureName, string countryName)
        {
            _Trace.Info(string.Format("Showing UIP {0} from {1}.", typeName, assemblyPath));
            Action<Exception> continuation = ex =>
            {
                _Trace.Error(string.Format("UIP {0} could not be shown: {1}", typeName, ex));
                UipService.ReportShowUipFailure(typeName, ex.Message);
            };
            Interlocked.Increment(ref _OpenWindowCount);
            try
            {
                var uipType = Assembly.LoadFrom(assemblyPath).GetType(typeName, true);
                var culture = new CultureInfo(cultureName);
                var country = new RegionInfo(countryName);
                var window = typeof(System.Windows.Forms.Control).IsAssignableFrom(uipType)
                    ? CreateAndShowWinFormsWindow(uipType, title, isModal, culture, country, continuation)
                    : CreateAndShowWpfWindow(uipType, title, isModal, culture, country, continuation);
                lock (_Windows)
                {
                    _Windows.Add(window);
                }
            }
            catch (Exception ex)
            {
                continuation(ex);
                OnWindowClosed(null);
            }
        }

        /// <summary>
        /// A data change from the server goes to the UIP that created the subscription, with the
        /// UIP's own subscription id.
        /// </summary>
        public void OnDataChange(uFDI.Infrastructure.DeviceAccess.SubscriptionId subscriptionId,
            uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.ChangeNotificationData> changeNotificationData)
        {
            SubscriptionId fdiSubscriptionId;
            DataChangeCallback dataChangeCallback;
            lock (_SubscriptionIds)
            {
                if (!_SubscriptionIds.TryGetValue(subscriptionId, out fdiSubscriptionId)
                    || !_DataChangeCallbacks.TryGetValue(subscriptionId, out dataChangeCallback))
                {
                    return;
                }
            }
            dataChangeCallback?.Invoke(fdiSubscriptionId, changeNotificationData.ToFdiChangeNotificationData());
        }

        public void RegisterSubscriptionId(uFDI.Infrastructure.DeviceAccess.SubscriptionId uipSubscriptionId, SubscriptionId subscriptionId)
        {
            lock (_SubscriptionIds)
            {
                _SubscriptionIds[uipSubscriptionId] = subscriptionId;
            }
        }

        public void UnregisterSubscriptionId(uFDI.Infrastructure.DeviceAccess.SubscriptionId uipSubscriptionId)
        {
            lock (_SubscriptionIds)
            {
                _SubscriptionIds.Remove(uipSubscriptionId);
                _DataChangeCallbacks.Remove(uipSubscriptionId);
            }
        }

        public void AddDataChangeCallback(uFDI.Infrastructure.DeviceAccess.SubscriptionId uipSubscriptionId, DataChangeCallback dataChangeCallback)
        {
            lock (_SubscriptionIds)
            {
                _DataChangeCallbacks[uipSubscriptionId] = dataChangeCallback;
            }
        }

        /// <summary>
        /// Runs a window on a UI thread of its own: show blocks until the window is closed. An
        /// exception goes to the continuation; when the thread ends the window counts as closed.
        /// </summary>
        internal void RunOnOwnUiThread(IUipHostWindow window, Action show, Action<Exception> continuation)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    show();
                }
                catch (Exception ex)
                {
                    continuation(ex);
                }
                finally
                {
                    OnWindowClosed(window);
                }
            });
            // The process ends when Run returns, whatever windows are still open.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void OnWindowClosed(IUipHostWindow window)
        {
            lock (_Windows)
            {
                _Windows.Remove(window);
            }
            if (Interlocked.Decrement(ref _OpenWindowCount) == 0)
            {
                _Stopped.Set();
            }
        }

        protected abstract IUipHostWindow CreateAndShowWpfWindow(Type uipType, string title, bool isModal, CultureInfo currentCulture, RegionInfo currentCountry, Action<Exception> continuation);

        protected abstract IUipHostWindow CreateAndShowWinFormsWindow(Type uipType, string title, bool isModal, CultureInfo currentCulture, RegionInfo currentCountry, Action<Exception> continuation);
    }

    internal static class NativeMethods
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SetCurrentProcessExplicitAppUserModelID(string appID);
    }
}
