// Stand-in for the FDI UIP interface assemblies: the FDI device-access types that the UIP host uses.
using System;
using Fdi.DataTypes;

namespace Fdi.DeviceAccess
{
    /// <summary>
    /// Names a node of the device model by its path.
    /// </summary>
    public class NodeSpecifier
    {
        public NodeSpecifier(string nodePath, bool useOnline)
        {
            NodePath = nodePath;
            UseOnline = useOnline;
        }

        public string NodePath { get; }
        public bool UseOnline { get; }
    }

    public class ArrayIndexRange
    {
        public ArrayIndexRange(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public int StartIndex { get; }
        public int EndIndex { get; }
    }

    public class BrowseResult
    {
        public BrowseResult(string nodePath, string name, string label)
        {
            NodePath = nodePath;
            Name = name;
            Label = label;
        }

        public string NodePath { get; }
        public string Name { get; }
        public string Label { get; }
    }

    public class InnerErrorInfo
    {
        public InnerErrorInfo(string symbolicId, LocalizedText errorText)
        {
            SymbolicId = symbolicId;
            ErrorText = errorText;
        }

        public string SymbolicId { get; }
        public LocalizedText ErrorText { get; }
    }

    /// <summary>
    /// One attribute of one node to read; the attribute is named, such as "Value" or "Label".
    /// </summary>
    public class ReadSpecifier
    {
        public ReadSpecifier(NodeSpecifier node, string attribute, ArrayIndexRange range)
        {
            Node = node;
            Attribute = attribute;
            Range = range;
        }

        public NodeSpecifier Node { get; }
        public string Attribute { get; }
        public ArrayIndexRange Range { get; }
    }

    public class ReadResult
    {
        public ReadResult(DataValue value, uint statusCode, DateTime sourceTimestamp, DateTime serverTimestamp, InnerErrorInfo innerErrorInfo)
        {
            Value = value;
            StatusCode = statusCode;
            SourceTimestamp = sourceTimestamp;
            ServerTimestamp = serverTimestamp;
            InnerErrorInfo = innerErrorInfo;
        }

        public DataValue Value { get; }
        public uint StatusCode { get; }
        public DateTime SourceTimestamp { get; }
        public DateTime ServerTimestamp { get; }
        public InnerErrorInfo InnerErrorInfo { get; }
    }

    public class WriteSpecifier
    {
        public WriteSpecifier(NodeSpecifier node, DataValue value, ArrayIndexRange range)
        {
            Node = node;
            Value = value;
            Range = range;
        }

        public NodeSpecifier Node { get; }
        public DataValue Value { get; }
        public ArrayIndexRange Range { get; }
    }

    public class WriteResult
    {
        public WriteResult(uint resultCode, InnerErrorInfo innerErrorInfo)
        {
            ResultCode = resultCode;
            InnerErrorInfo = innerErrorInfo;
        }

        public uint ResultCode { get; }
        public InnerErrorInfo InnerErrorInfo { get; }
    }

    public class MonitoredItemSpecifier
    {
        public MonitoredItemSpecifier(NodeSpecifier node, string attribute, ArrayIndexRange range, uint clientHandle, uint samplingInterval)
        {
            Node = node;
            Attribute = attribute;
            Range = range;
            ClientHandle = clientHandle;
            SamplingInterval = samplingInterval;
        }

        public NodeSpecifier Node { get; }
        public string Attribute { get; }
        public ArrayIndexRange Range { get; }
        public uint ClientHandle { get; }
        public uint SamplingInterval { get; }
    }

    /// <summary>
    /// The UIP's handle of a subscription; each one is its own.
    /// </summary>
    public class SubscriptionId
    {
        public SubscriptionId(uint revisedUpdateRate)
        {
            RevisedUpdateRate = revisedUpdateRate;
        }

        public uint RevisedUpdateRate { get; }
    }

    /// <summary>
    /// The UIP's handle of a monitored item; each one is its own.
    /// </summary>
    public class MonitoredItemId
    {
    }

    public class SubscribeResult
    {
        public SubscribeResult(uint resultCode, MonitoredItemId monitoredItemId, uint revisedSamplingInterval)
        {
            ResultCode = resultCode;
            MonitoredItemId = monitoredItemId;
            RevisedSamplingInterval = revisedSamplingInterval;
        }

        public uint ResultCode { get; }
        public MonitoredItemId MonitoredItemId { get; }
        public uint RevisedSamplingInterval { get; }
    }

    public class UnsubscribeResult
    {
        public UnsubscribeResult(uint resultCode)
        {
            ResultCode = resultCode;
        }

        public uint ResultCode { get; }
    }

    public class ChangeNotificationData
    {
        public ChangeNotificationData(DataValue value, uint statusCode, DateTime sourceTimestamp, DateTime serverTimestamp, uint clientHandle, InnerErrorInfo innerErrorInfo)
        {
            Value = value;
            StatusCode = statusCode;
            SourceTimestamp = sourceTimestamp;
            ServerTimestamp = serverTimestamp;
            ClientHandle = clientHandle;
            InnerErrorInfo = innerErrorInfo;
        }

        public DataValue Value { get; }
        public uint StatusCode { get; }
        public DateTime SourceTimestamp { get; }
        public DateTime ServerTimestamp { get; }
        public uint ClientHandle { get; }
        public InnerErrorInfo InnerErrorInfo { get; }
    }
}
