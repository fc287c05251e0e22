/*
 * Puts the UIP object in a window as its content, on a thread started by RunOnOwnUiThread, and
 * keeps that thread's dispatcher loop running while the window is open. Close queues the window's
 * Close on that dispatcher, because a WPF window can only be touched from the thread that created
 * it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Fdi.Dtm.Ui;
using Fdi.Ui.DefaultUipManager;

namespace uFdi.UipHost
{
    /// <summary>
    /// Shows a UIP that is not a Windows Forms control as the content of a WPF window, with a
    /// dispatcher of its own.
    /// </summary>
    internal class WpfUipHostWindow : IUipHostWindow
    {
        private readonly DefaultUipHost _UipHost;
        private Window _Window;

        public WpfUipHostWindow(DefaultUipHost uipHost)
        {
            _UipHost = uipHost;
        }

        public void InitializeAndShow(Type uipType, string title, bool isModal, CultureInfo currentCulture, RegionInfo currentCountry, Action<Exception> continuation)
        {
            _UipHost.RunOnOwnUiThread(this, () =>
            {
                var uip = Activator.CreateInstance(uipType);
                ((IDtmUiFunction)uip).Initialize(new DeviceAccessBridge<IUipServiceContract>(_UipHost.UipService, _UipHost.OnlineAccessAvailable, _UipHost), currentCulture, currentCountry);
                _Window = new Window { Title = title, Content = uip, SizeToContent = SizeToContent.WidthAndHeight };
                _UipHost.Trace.Info(string.Format("Window \"{0}\" shown.", title));
                if (isModal)
                {
                    _Window.ShowDialog();
                }
                else
                {
                    // Show returns at once, so Dispatcher.Run keeps the loop going. Shutting the
                    // dispatcher down when the window closes lets Run return and the thread end.
                    _Window.Closed += (sender, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
                    _Window.Show();
                    Dispatcher.Run();
                }
            }, continuation);
        }

        public void Close()
        {
            var window = _Window;
            // Does nothing while the window has not been created yet.
            window?.Dispatcher.BeginInvoke(new Action(window.Close));
        }
    }
}
