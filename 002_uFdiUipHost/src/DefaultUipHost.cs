/*
 * Specializes the generic UIP host base for IUipServiceContract by supplying its two window
 * factories, one building a WPF host window and the other a WinForms one. Each factory passes this
 * host to the new window, then initializes and shows it with the caller's type, title, modality,
 * culture, region and continuation before returning it.
 */
using System;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Fdi.Ui.DefaultUipManager;
using uFDI.Infrastructure.Frame;

namespace uFdi.UipHost
{
    /// <summary>
    /// Callbacks may run at the same time on any thread, without being marshalled to a UI
    /// synchronization context.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class DefaultUipHost
        : UipHostBase<IUipServiceContract>
    {
        public DefaultUipHost(bool onlineAccessAvailable, string uipServiceUri, string uipHostApplicationUserModelId, Binding uipServiceBinding, ITrace trace)
            : base(onlineAccessAvailable, uipServiceUri, uipHostApplicationUserModelId, uipServiceBinding, trace)
        {
            Trace = trace;
        }

        protected override IUipHostWindow CreateAndShowWpfWindow(Type uipType, string title, bool isModal, CultureInfo currentCulture, RegionInfo currentCountry, Action<Exception> continuation)
        {
            var window = new WpfUipHostWindow(this);
            window.InitializeAndShow(uipType, title, isModal, currentCulture, currentCountry, continuation);
            return window;
        }

        protected override IUipHostWindow CreateAndShowWinFormsWindow(Type uipType, string title, bool isModal, CultureInfo currentCulture, RegionInfo currentCountry, Action<Exception> continuation)
        {
            var window = new WinFormsUipHostWindow(this);
            window.InitializeAndShow(uipType, title, isModal, currentCulture, currentCountry, continuation);
            return window;
        }

        /// <summary>
        /// Set only in the constructor, so it stays the same for the host's lifetime.
        /// </summary>
        internal ITrace Trace { get; }
    }
}
