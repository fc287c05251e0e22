// Stand-in for the FDI UIP interface assemblies: the frame types and the UIP interface that the
// UIP host uses.
using System.Globalization;
using Fdi.DeviceAccess;

namespace Fdi.Frame
{
    public class HostProperty
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class UserSetting
    {
        public UserSetting(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}

namespace Fdi.Frame.AuditTrail
{
    public class AuditTrailNotification
    {
        public AuditTrailNotification(string descriptor)
        {
            Descriptor = descriptor;
        }

        public string Descriptor { get; }
    }
}

namespace Fdi.Frame.ImportExport
{
    public class InitImportResponse
    {
        public string FileHandle { get; set; }
        public string FullyQualifiedFileName { get; set; }
        public int SelectedFilterIndex { get; set; }
    }

    public class InitExportResponse : InitImportResponse
    {
    }
}

namespace Fdi.Dtm.Ui
{
    /// <summary>
    /// A user-interface plug-in: the host creates it, then initialises it with its device access.
    /// </summary>
    public interface IDtmUiFunction
    {
        void Initialize(IDeviceAccess deviceAccess, CultureInfo currentCulture, RegionInfo currentCountry);
    }

    public class StandardActionItem
    {
        public StandardActionItem(bool enabled, string actionId)
        {
            Enabled = enabled;
            ActionId = actionId;
        }

        public bool Enabled { get; }
        public string ActionId { get; }
    }

    public class ApplicationSpecificActionItem : StandardActionItem
    {
        public ApplicationSpecificActionItem(bool enabled, string actionId, string label, string descriptor)
            : base(enabled, actionId)
        {
            Label = label;
            Descriptor = descriptor;
        }

        public string Label { get; }
        public string Descriptor { get; }
    }
}
