/*
 * Serializable data-contract copies of the device-access requests and results: node specifiers,
 * read, write and monitored-item specifiers, their results, and the subscription and
 * monitored-item identifiers. Each class takes every value in its constructor and exposes it
 * through a [DataMember] property with a private setter. The sending side builds objects with the
 * constructor, and DataContractSerializer rebuilds them on the receiving side without running it.
 * Specifiers nest a NodeSpecifier and an ArrayIndexRange, and read, write and change-notification
 * results pair a numeric code with an InnerErrorInfo. SubscriptionId and MonitoredItemId compare
 * by a Guid that is serialised with them.
 */
using System;
using System.Runtime.Serialization;
using uFDI.Infrastructure.Datatypes;

namespace uFDI.Infrastructure.DeviceAccess
{
    /// <summary>
    /// Names a node of the device model by its path.
    /// </summary>
    [DataContract]
    public class NodeSpecifier
    {
        public NodeSpecifier(string nodePath, bool useOnline)
        {
            NodePath = nodePath;
            UseOnline = useOnline;
        }

        /// <summary>
        /// The private setter is what DataContractSerializer writes through when it rebuilds the
        /// object. A get-only auto-property marked [DataMember] has no setter, so it cannot be
        /// deserialised.
        /// </summary>
        [DataMember] public string NodePath { get; private set; }
        [DataMember] public bool UseOnline { get; private set; }
    }

    /// <summary>
    /// Both bounds are stored as given. Nothing here checks that they are non-negative or that
    /// StartIndex is at most EndIndex, so a range such as (5, 2) reaches the receiver unchanged.
    /// </summary>
    [DataContract]
    public class ArrayIndexRange
    {
        public ArrayIndexRange(int startIndex, int endIndex)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        [DataMember] public int StartIndex { get; private set; }
        [DataMember] public int EndIndex { get; private set; }
    }

    [DataContract]
    public class BrowseResult
    {
        public BrowseResult(string nodePath, string name, string label)
        {
            NodePath = nodePath;
            Name = name;
            Label = label;
        }

        [DataMember] public string NodePath { get; private set; }
        [DataMember] public string Name { get; private set; }
        [DataMember] public string Label { get; private set; }
    }

    /// <summary>
    /// Extra error detail that ReadResult, WriteResult and ChangeNotificationData can carry next to
    /// their numeric code. ErrorText is the LocalizedText type from uFDI.Infrastructure.Datatypes.
    /// </summary>
    [DataContract]
    public class InnerErrorInfo
    {
        public InnerErrorInfo(string symbolicId, LocalizedText errorText)
        {
            SymbolicId = symbolicId;
            ErrorText = errorText;
        }

        [DataMember] public string SymbolicId { get; private set; }
        [DataMember] public LocalizedText ErrorText { get; private set; }
    }

    /// <summary>
    /// One attribute of one node to read; the attribute is named, such as "Value" or "Label".
    /// </summary>
    [DataContract]
    public class ReadSpecifier
    {
        /// <summary>
        /// All three references are stored without null checks, so a null node or range is
        /// serialised as null.
        /// </summary>
        public ReadSpecifier(NodeSpecifier node, string attribute, ArrayIndexRange range)
        {
            Node = node;
            Attribute = attribute;
            Range = range;
        }

        [DataMember] public NodeSpecifier Node { get; private set; }
        [DataMember] public string Attribute { get; private set; }
        [DataMember] public ArrayIndexRange Range { get; private set; }
    }

    /// <summary>
    /// Holds one read outcome: the DataValue, a numeric StatusCode and two DateTime stamps. The
    /// stamps are stored as given, with no time-zone conversion here.
    /// </summary>
    [DataContract]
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

        [DataMember] public DataValue Value { get; private set; }
        [DataMember] public uint StatusCode { get; private set; }
        [DataMember] public DateTime SourceTimestamp { get; private set; }
        [DataMember] public DateTime ServerTimestamp { get; private set; }
        [DataMember] public InnerErrorInfo InnerErrorInfo { get; private set; }
    }

    /// <summary>
    /// Unlike ReadSpecifier, it has no attribute name. Instead it carries the DataValue to write,
    /// along with the node and range.
    /// </summary>
    [DataContract]
    public class WriteSpecifier
    {
        public WriteSpecifier(NodeSpecifier node, DataValue value, ArrayIndexRange range)
        {
            Node = node;
            Value = value;
            Range = range;
        }

        [DataMember] public NodeSpecifier Node { get; private set; }
        [DataMember] public DataValue Value { get; private set; }
        [DataMember] public ArrayIndexRange Range { get; private set; }
    }

    /// <summary>
    /// Has no value or timestamps, only ResultCode and InnerErrorInfo.
    /// </summary>
    [DataContract]
    public class WriteResult
    {
        public WriteResult(uint resultCode, InnerErrorInfo innerErrorInfo)
        {
            ResultCode = resultCode;
            InnerErrorInfo = innerErrorInfo;
        }

        [DataMember] public uint ResultCode { get; private set; }
        [DataMember] public InnerErrorInfo InnerErrorInfo { get; private set; }
    }

    /// <summary>
    /// Has the same fields as ReadSpecifier plus ClientHandle and SamplingInterval. ClientHandle is
    /// a number set by whoever builds the specifier, and it has the same type as
    /// ChangeNotificationData.ClientHandle.
    /// </summary>
    [DataContract]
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

        [DataMember] public NodeSpecifier Node { get; private set; }
        [DataMember] public string Attribute { get; private set; }
        [DataMember] public ArrayIndexRange Range { get; private set; }
        [DataMember] public uint ClientHandle { get; private set; }
        [DataMember] public uint SamplingInterval { get; private set; }
    }

    /// <summary>
    /// Identifies a subscription by value, since the server hands it back as a new object.
    /// </summary>
    [DataContract]
    public class SubscriptionId
    {
        /// <summary>
        /// Each construction draws a fresh Guid, so two SubscriptionIds both built with rate 1000
        /// are still unequal. Only a deserialised copy equals the original, because the serializer
        /// skips this constructor and fills Id from the stream.
        /// </summary>
        public SubscriptionId(uint revisedUpdateRate)
        {
            Id = Guid.NewGuid();
            RevisedUpdateRate = revisedUpdateRate;
        }

        [DataMember] public Guid Id { get; private set; }
        /// <summary>
        /// Not part of Equals or GetHashCode, so two objects with the same Id but rates 500 and
        /// 1000 compare equal.
        /// </summary>
        [DataMember] public uint RevisedUpdateRate { get; private set; }

        /// <summary>
        /// The pattern match makes null or any other type give false. Equality rests on Id alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SubscriptionId other && other.Id == Id;
        }

        /// <summary>
        /// Hashes the same Id that Equals compares, keeping the two consistent so a SubscriptionId
        /// can key a dictionary or set.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    /// <summary>
    /// Identifies a monitored item by value, like <see cref="SubscriptionId"/>.
    /// </summary>
    [DataContract]
    public class MonitoredItemId
    {
        /// <summary>
        /// Like SubscriptionId, each construction gets a new Guid. There is no other data, so Id is
        /// the whole identity.
        /// </summary>
        public MonitoredItemId()
        {
            Id = Guid.NewGuid();
        }

        [DataMember] public Guid Id { get; private set; }

        /// <summary>
        /// Follows the same rule as SubscriptionId.Equals: an equal Guid means the same item, and
        /// null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MonitoredItemId other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    /// <summary>
    /// Carries the MonitoredItemId assigned to one item. Because that id compares by Guid, the
    /// deserialised copy here still equals any other copy of it.
    /// </summary>
    [DataContract]
    public class SubscribeResult
    {
        public SubscribeResult(uint resultCode, MonitoredItemId monitoredItemId, uint revisedSamplingInterval)
        {
            ResultCode = resultCode;
            MonitoredItemId = monitoredItemId;
            RevisedSamplingInterval = revisedSamplingInterval;
        }

        [DataMember] public uint ResultCode { get; private set; }
        [DataMember] public MonitoredItemId MonitoredItemId { get; private set; }
        [DataMember] public uint RevisedSamplingInterval { get; private set; }
    }

    /// <summary>
    /// Carries only a numeric code, with no InnerErrorInfo.
    /// </summary>
    [DataContract]
    public class UnsubscribeResult
    {
        public UnsubscribeResult(uint resultCode)
        {
            ResultCode = resultCode;
        }

        [DataMember] public uint ResultCode { get; private set; }
    }

    /// <summary>
    /// Has the same fields as ReadResult plus ClientHandle. It carries no MonitoredItemId or node,
    /// so ClientHandle is its only link back to an item.
    /// </summary>
    [DataContract]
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

        [DataMember] public DataValue Value { get; private set; }
        [DataMember] public uint StatusCode { get; private set; }
        [DataMember] public DateTime SourceTimestamp { get; private set; }
        [DataMember] public DateTime ServerTimestamp { get; private set; }
        [DataMember] public uint ClientHandle { get; private set; }
        [DataMember] public InnerErrorInfo InnerErrorInfo { get; private set; }
    }
}
