// Stand-in FDI server: the simulated device that answers the UIPs' device access.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using uFDI.Infrastructure.Datatypes;

namespace UipService
{
    /// <summary>
    /// A small tree of nodes; each node holds its attributes by name ("Label", and for a
    /// variable "Value", "EUInfo", "Range"). The temperature follows the setpoint and moves
    /// every half second, as a process value does.
    /// </summary>
    public class SimulatedDevice : IDisposable
    {
        public const string TemperaturePath = "Device/Process/Temperature";
        public const string SetpointPath = "Device/Setup/Setpoint";

        private readonly object _Sync = new object();
        private readonly List<KeyValuePair<string, Dictionary<string, DataValue>>> _Nodes = new List<KeyValuePair<string, Dictionary<string, DataValue>>>();
        private readonly Dictionary<string, string> _LockOwners = new Dictionary<string, string>();
        private readonly Timer _ProcessTimer;
        private int _Tick;

        public SimulatedDevice()
        {
            AddNode("Device", "Sample device", null, null, null);
            AddNode("Device/Identification", "Identification", null, null, null);
            AddNode("Device/Identification/Tag", "Tag", new StringValue("TT-101"), null, null);
            AddNode("Device/Process", "Process", null, null, null);
            AddNode(TemperaturePath, "Temperature", new FloatValue(20f), Celsius(),
                new RangeValue<float>(new Range<float>(new FloatValue(-40f), new FloatValue(150f))));
            AddNode("Device/Setup", "Setup", null, null, null);
            AddNode(SetpointPath, "Setpoint", new DoubleValue(20.0), Celsius(),
                new RangeValue<double>(new Range<double>(new DoubleValue(0.0), new DoubleValue(100.0))));
            AddNode("Device/Setup/Mode", "Mode", Mode(1), null,
                new RangeValue<EnumEntry>(new Range<EnumEntry>(Mode(0), Mode(2))));
            _ProcessTimer = new Timer(state => MoveProcessValue(), null, 500, 500);
        }

        /// <summary>
        /// Raised with the node path and the new value when a variable's value changes.
        /// </summary>
        public event Action<string, DataValue> ValueChanged;

        /// <summary>
        /// The paths, names and labels of a node's children; null or empty names the root.
        /// </summary>
        public IList<string[]> Browse(string nodePath)
        {
            var parent = nodePath ?? string.Empty;
            lock (_Sync)
            {
                return _Nodes.Where(n => ParentOf(n.Key) == parent)
                    .Select(n => new[] { n.Key, n.Key.Substring(n.Key.LastIndexOf('/') + 1), ((LocalizedText)n.Value["Label"].Value).Text })
                    .ToList();
            }
        }

        /// <summary>
        /// Returns the attribute's value, or throws KeyNotFoundException for an unknown node or
        /// attribute.
        /// </summary>
        public DataValue Read(string nodePath, string attribute)
        {
            lock (_Sync)
            {
                return Node(nodePath)[attribute];
            }
        }

        /// <summary>
        /// Writes a variable's value: it must be of the value's type, and the node must not be
        /// locked by another owner.
        /// </summary>
        public void Write(string nodePath, DataValue value, string owner)
        {
            lock (_Sync)
            {
                var node = Node(nodePath);
                string lockOwner;
                if (_LockOwners.TryGetValue(nodePath, out lockOwner) && lockOwner != owner)
                {
                    throw new UnauthorizedAccessException(nodePath + " is locked by another host.");
                }
                if (!node.ContainsKey("Value") || value == null || node["Value"].DataType != value.DataType)
                {
                    throw new ArgumentException("The value does not fit " + nodePath + ".");
                }
                node["Value"] = value;
            }
            ValueChanged?.Invoke(nodePath, value);
        }

        public void Lock(string nodePath, string owner)
        {
            lock (_Sync)
            {
                Node(nodePath);
                string lockOwner;
                if (_LockOwners.TryGetValue(nodePath, out lockOwner))
                {
                    throw new InvalidOperationException(nodePath + " is already locked.");
                }
                _LockOwners[nodePath] = owner;
            }
        }

        public void Unlock(string nodePath, string owner)
        {
            lock (_Sync)
            {
                string lockOwner;
                if (!_LockOwners.TryGetValue(nodePath, out lockOwner) || lockOwner != owner)
                {
                    throw new InvalidOperationException(nodePath + " is not locked by this host.");
                }
                _LockOwners.Remove(nodePath);
            }
        }

        /// <summary>
        /// Releases every lock of an owner that has gone.
        /// </summary>
        public void UnlockAll(string owner)
        {
            lock (_Sync)
            {
                foreach (var nodePath in _LockOwners.Where(l => l.Value == owner).Select(l => l.Key).ToList())
                {
                    _LockOwners.Remove(nodePath);
                }
            }
        }

        /// <summary>
        /// Direct access: the device takes each frame as a node path and answers with its value.
        /// </summary>
        public string Transfer(string sendData)
        {
            try
            {
                var value = Read(sendData, "Value");
                var text = value is EnumValue ? ((EnumValue)value).Value.Label.Text : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                return sendData + "=" + text;
            }
            catch (KeyNotFoundException)
            {
                return sendData + "=?";
            }
        }

        public void Dispose()
        {
            _ProcessTimer.Dispose();
        }

        private void MoveProcessValue()
        {
            var setpoint = (double)Read(SetpointPath, "Value").Value;
            var temperature = new FloatValue((float)(setpoint + 2 * Math.Sin(Interlocked.Increment(ref _Tick) / 2.0)));
            lock (_Sync)
            {
                Node(TemperaturePath)["Value"] = temperature;
            }
            ValueChanged?.Invoke(TemperaturePath, temperature);
        }

        private Dictionary<string, DataValue> Node(string nodePath)
        {
            var node = _Nodes.FirstOrDefault(n => n.Key == nodePath).Value;
            if (node == null)
            {
                throw new KeyNotFoundException("Unknown node " + nodePath + ".");
            }
            return node;
        }

        private void AddNode(string nodePath, string label, DataValue value, DataValue euInfo, DataValue range)
        {
            var attributes = new Dictionary<string, DataValue> { { "Label", new LocalizedTextValue(new LocalizedText(label, "en")) } };
            if (value != null)
            {
                attributes.Add("Value", value);
            }
            if (euInfo != null)
            {
                attributes.Add("EUInfo", euInfo);
            }
            if (range != null)
            {
                attributes.Add("Range", range);
            }
            _Nodes.Add(new KeyValuePair<string, Dictionary<string, DataValue>>(nodePath, attributes));
        }

        private static string ParentOf(string nodePath)
        {
            var slash = nodePath.LastIndexOf('/');
            return slash < 0 ? string.Empty : nodePath.Substring(0, slash);
        }

        private static EUInfoValue Celsius()
        {
            return new EUInfoValue(new EUInfo(4408652, new LocalizedText("°C", "en")));
        }

        private static EnumValue Mode(int index)
        {
            var labels = new[] { "Off", "Manual", "Auto" };
            return new EnumValue(new EnumEntry(index, new LocalizedText(labels[index], "en")));
        }
    }
}
