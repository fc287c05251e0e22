// Stand-in for a device maker's UIP: a Windows Forms control that the UIP host shows and that
// uses each job of its device access.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fdi;
using Fdi.DataTypes;
using Fdi.DeviceAccess;
using Fdi.Dtm.Ui;

namespace SampleUip
{
    /// <summary>
    /// Lists the device's nodes with their read values, shows the temperature and setpoint live,
    /// writes the setpoint under a lock, and sends a direct-access frame.
    /// </summary>
    public class SampleUipControl : UserControl, IDtmUiFunction
    {
        private const string TemperaturePath = "Device/Process/Temperature";
        private const string SetpointPath = "Device/Setup/Setpoint";

        private readonly ListView _Nodes = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
        private readonly Label _Live = new Label { Dock = DockStyle.Top, Height = 24, Text = "Live: waiting for data changes" };
        private readonly TextBox _Setpoint = new TextBox { Text = "25", Width = 80 };
        private readonly TextBox _Frame = new TextBox { Text = TemperaturePath, Width = 220 };
        private readonly Label _Status = new Label { Dock = DockStyle.Bottom, Height = 24 };
        private IDeviceAccess _DeviceAccess;

        public SampleUipControl()
        {
            Size = new Size(520, 360);
            _Nodes.Columns.Add("Node", 220);
            _Nodes.Columns.Add("Label", 110);
            _Nodes.Columns.Add("Value", 150);
            var write = new Button { Text = "Write setpoint", AutoSize = true };
            write.Click += (sender, e) => { var setpoint = _Setpoint.Text; Use(() => WriteSetpoint(setpoint)); };
            var transfer = new Button { Text = "Transfer", AutoSize = true };
            transfer.Click += (sender, e) => { var frame = _Frame.Text; Use(() => Transfer(frame)); };
            var actions = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            actions.Controls.AddRange(new Control[] { _Setpoint, write, _Frame, transfer });
            Controls.AddRange(new Control[] { _Nodes, _Live, actions, _Status });
        }

        public void Initialize(IDeviceAccess deviceAccess, CultureInfo currentCulture, RegionInfo currentCountry)
        {
            _DeviceAccess = deviceAccess;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Use(() =>
            {
                ShowNodes(string.Empty);
                Subscribe();
                return "Browsed, read and subscribed.";
            });
        }

        /// <summary>
        /// Runs a device-access job off the UI thread and shows how it ended.
        /// </summary>
        private void Use(Func<string> job)
        {
            Task.Run(job).ContinueWith(t => OnUi(() => _Status.Text = t.IsFaulted ? "Failed: " + t.Exception.GetBaseException().Message : t.Result));
        }

        private void ShowNodes(string nodePath)
        {
            var model = _DeviceAccess.DeviceModel;
            var children = model.EndBrowse(model.BeginBrowse(new NodeSpecifier(nodePath, true), null, null));
            foreach (var child in children)
            {
                var read = new FdiList<ReadSpecifier> { new ReadSpecifier(new NodeSpecifier(child.NodePath, true), "Value", null) };
                var value = model.EndRead(model.BeginRead(read, true, 0, null, null)).Single();
                var text = value.StatusCode == 0 ? Format(value.Value) : string.Empty;
                OnUi(() => _Nodes.Items.Add(new ListViewItem(new[] { child.NodePath, child.Label, text })));
                ShowNodes(child.NodePath);
            }
        }

        private void Subscribe()
        {
            var model = _DeviceAccess.DeviceModel;
            var subscriptionId = model.EndCreateSubscription(model.BeginCreateSubscription(500, OnDataChange, null, null));
            var items = new FdiList<MonitoredItemSpecifier>
            {
                new MonitoredItemSpecifier(new NodeSpecifier(TemperaturePath, true), "Value", null, 1, 500),
                new MonitoredItemSpecifier(new NodeSpecifier(SetpointPath, true), "Value", null, 2, 500)
            };
            model.EndSubscribe(model.BeginSubscribe(subscriptionId, items, false, null, null));
        }

        private void OnDataChange(SubscriptionId subscriptionId, FdiList<ChangeNotificationData> changes)
        {
            foreach (var change in changes)
            {
                var name = change.ClientHandle == 1 ? "Temperature" : "Setpoint";
                OnUi(() => _Live.Text = string.Format("Live: {0} = {1}", name, Format(change.Value)));
            }
        }

        private string WriteSetpoint(string setpoint)
        {
            var node = new NodeSpecifier(SetpointPath, true);
            var value = new DoubleValue(double.Parse(setpoint, CultureInfo.InvariantCulture));
            var accessControl = _DeviceAccess.AccessControl;
            var model = _DeviceAccess.DeviceModel;
            accessControl.EndInitLock(accessControl.BeginInitLock(node, "Write setpoint", null, null));
            try
            {
                var result = model.EndWrite(model.BeginWrite(new FdiList<WriteSpecifier> { new WriteSpecifier(node, value, null) }, true, null, null)).Single();
                return result.ResultCode == 0 ? "Setpoint written." : "Write failed: " + result.InnerErrorInfo?.ErrorText?.Text;
            }
            finally
            {
                accessControl.EndExitLock(accessControl.BeginExitLock(node, null, null));
            }
        }

        private string Transfer(string frame)
        {
            var directAccess = _DeviceAccess.DirectAccess;
            directAccess.EndInitDirectAccess(directAccess.BeginInitDirectAccess("Sample", null, null));
            try
            {
                return "Answer: " + directAccess.EndTransfer(directAccess.BeginTransfer(frame, null, null));
            }
            finally
            {
                directAccess.EndExitDirectAccess(directAccess.BeginExitDirectAccess(false, null, null));
            }
        }

        private void OnUi(Action action)
        {
            if (IsHandleCreated)
            {
                BeginInvoke(action);
            }
        }

        private static string Format(DataValue value)
        {
            var enumValue = value as EnumValue;
            return enumValue != null ? enumValue.Value.Label.Text : Convert.ToString(value?.Value, CultureInfo.InvariantCulture);
        }
    }
}
