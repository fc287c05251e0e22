/*
 * Runs the show step on the thread that RunOnOwnUiThread starts, so the UIP control, its form and
 * their handles all belong to that thread. Close can be called from any thread and reaches the
 * form only through BeginInvoke.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Fdi.Dtm.Ui;
using Fdi.Ui.DefaultUipManager;

namespace uFdi.UipHost
{
    /// <summary>
    /// Shows a UIP that is a Windows Forms control in a form of its own, on its own UI thread.
    /// </summary>
    internal class WinFormsUipHostWindow : IUipHostWindow
    {
        private readonly DefaultUipHost _UipHost;
        /// <summary>
        /// Set on the UI thread once the form exists and read by Close from other threads; it is
        /// null until then.
        /// </summary>
        private Form _Form;

        public WinFormsUipHostWindow(DefaultUipHost uipHost)
        {
            _UipHost = uipHost;
        }

        public void InitializeAndShow(Type uipType, string title, bool isModal, CultureInfo currentCulture, RegionInfo currentCountry, Action<Exception> continuation)
        {
            _UipHost.RunOnOwnUiThread(this, () =>
            {
                var uip = (Control)Activator.CreateInstance(uipType);
                ((IDtmUiFunction)uip).Initialize(new DeviceAccessBridge<IUipServiceContract>(_UipHost.UipService, _UipHost.OnlineAccessAvailable, _UipHost), currentCulture, currentCountry);
                uip.Dock = DockStyle.Fill;
                _Form = new Form { Text = title, ClientSize = uip.Size };
                _Form.Controls.Add(uip);
                _UipHost.Trace.Info(string.Format("Window \"{0}\" shown.", title));
                // Both branches block until the form closes, so the thread then ends and the host
                // counts the window as closed.
                if (isModal)
                {
                    _Form.ShowDialog();
                }
                else
                {
                    Application.Run(_Form);
                }
            }, continuation);
        }

        public void Close()
        {
            var form = _Form;
            // BeginInvoke needs the form's window handle, which exists only after the form has
            // been created and shown.
            if (form != null && form.IsHandleCreated)
            {
                form.BeginInvoke(new Action(form.Close));
            }
        }
    }
}
