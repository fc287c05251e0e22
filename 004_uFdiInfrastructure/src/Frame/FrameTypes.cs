/*
 * Immutable value holders for the frame side of the UIP host: a trace sink interface, host
 * properties and user settings as string pairs, an audit-trail notification, import and export
 * file responses, and UI action items. Each class takes all its values in the constructor and
 * exposes get-only properties, so an instance cannot change after creation. No value is checked,
 * so null strings are kept as they are.
 */
namespace uFDI.Infrastructure.Frame
{
    /// <summary>
    /// Where the UIP host writes what it does.
    /// </summary>
    public interface ITrace
    {
        void Info(string message);
        void Error(string message);
    }

    public class HostProperty
    {
        public HostProperty(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public string Value { get; }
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

namespace uFDI.Infrastructure.Frame.AuditTrail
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

namespace uFDI.Infrastructure.Frame.ImportExport
{
    /// <summary>
    /// SelectedFilterIndex is stored as given; nothing here bounds it against any list of filters.
    /// </summary>
    public class InitImportResponse
    {
        public InitImportResponse(string fileHandle, string fullyQualifiedFileName, int selectedFilterIndex)
        {
            FileHandle = fileHandle;
            FullyQualifiedFileName = fullyQualifiedFileName;
            SelectedFilterIndex = selectedFilterIndex;
        }

        public string FileHandle { get; }
        public string FullyQualifiedFileName { get; }
        public int SelectedFilterIndex { get; }
    }

    /// <summary>
    /// Adds no members, so the distinct type is the only difference. Code that tests for
    /// InitExportResponse can tell an export response from an import one while both share the same
    /// three values.
    /// </summary>
    public class InitExportResponse : InitImportResponse
    {
        public InitExportResponse(string fileHandle, string fullyQualifiedFileName, int selectedFilterIndex)
            : base(fileHandle, fullyQualifiedFileName, selectedFilterIndex)
        {
        }
    }
}

namespace uFDI.Infrastructure.Dtm.Ui
{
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

    /// <summary>
    /// Because it is a StandardActionItem, code that takes the base type also accepts it. Label and
    /// Descriptor are reachable only after a cast to this type.
    /// </summary>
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
