// Stand-in for the FDI UIP interface assemblies: the FDI data types that the UIP host uses.
using System;

namespace Fdi.DataTypes
{
    /// <summary>
    /// Tags the kind of value a <see cref="DataValue"/> holds.
    /// </summary>
    public enum DataType
    {
        Null, Float, Double, Byte, SByte, Int, Short, Long, UShort, UInt, ULong, DateTime, TimeSpan,
        String, Binary, Boolean, AccessRight, EUInfo, LocalizedText, Array, Range, Enum
    }

    [Flags]
    public enum AccessRight
    {
        None = 0,
        Read = 1,
        Write = 2
    }

    /// <summary>
    /// A device value with its type tag.
    /// </summary>
    public abstract class DataValue
    {
        protected DataValue(DataType dataType, object value)
        {
            DataType = dataType;
            Value = value;
        }

        public DataType DataType { get; }

        public object Value { get; }
    }

    /// <summary>
    /// A DataValue whose Value is also readable with its own type.
    /// </summary>
    public abstract class DataValue<T> : DataValue
    {
        protected DataValue(DataType dataType, T value)
            : base(dataType, value)
        {
        }

        public new T Value
        {
            get { return (T)base.Value; }
        }
    }

    public class NullValue : DataValue
    {
        public NullValue() : base(DataType.Null, null) { }
    }

    public class FloatValue : DataValue<float>
    {
        public FloatValue(float value) : base(DataType.Float, value) { }
    }

    public class DoubleValue : DataValue<double>
    {
        public DoubleValue(double value) : base(DataType.Double, value) { }
    }

    public class ByteValue : DataValue<byte>
    {
        public ByteValue(byte value) : base(DataType.Byte, value) { }
    }

    public class SByteValue : DataValue<sbyte>
    {
        public SByteValue(sbyte value) : base(DataType.SByte, value) { }
    }

    public class IntValue : DataValue<int>
    {
        public IntValue(int value) : base(DataType.Int, value) { }
    }

    public class LongValue : DataValue<long>
    {
        public LongValue(long value) : base(DataType.Long, value) { }
    }

    public class UShortValue : DataValue<ushort>
    {
        public UShortValue(ushort value) : base(DataType.UShort, value) { }
    }

    public class UIntValue : DataValue<uint>
    {
        public UIntValue(uint value) : base(DataType.UInt, value) { }
    }

    public class ULongValue : DataValue<ulong>
    {
        public ULongValue(ulong value) : base(DataType.ULong, value) { }
    }

    public class DateTimeValue : DataValue<DateTime>
    {
        public DateTimeValue(DateTime value) : base(DataType.DateTime, value) { }
    }

    public class TimeSpanValue : DataValue<TimeSpan>
    {
        public TimeSpanValue(TimeSpan value) : base(DataType.TimeSpan, value) { }
    }

    public class StringValue : DataValue<string>
    {
        public StringValue(string value) : base(DataType.String, value) { }
    }

    public class BinaryValue : DataValue<byte[]>
    {
        public BinaryValue(byte[] value) : base(DataType.Binary, value) { }
    }

    public class BooleanValue : DataValue<bool>
    {
        public BooleanValue(bool value) : base(DataType.Boolean, value) { }
    }

    public class AccessRightsValue : DataValue<AccessRight>
    {
        public AccessRightsValue(AccessRight value) : base(DataType.AccessRight, value) { }
    }

    public class EUInfoValue : DataValue<EUInfo>
    {
        public EUInfoValue(EUInfo value) : base(DataType.EUInfo, value) { }
    }

    public class LocalizedTextValue : DataValue<LocalizedText>
    {
        public LocalizedTextValue() : this(null) { }
        public LocalizedTextValue(LocalizedText value) : base(DataType.LocalizedText, value) { }
    }

    public class ArrayValue<T> : DataValue<T[]>
        where T : DataValue
    {
        public ArrayValue() : this(null) { }
        public ArrayValue(T[] value) : base(DataType.Array, value) { }
    }

    public class RangeValue<T> : DataValue<Range<T>>
    {
        public RangeValue() : this(null) { }
        public RangeValue(Range<T> value) : base(DataType.Range, value) { }
    }

    public class EnumValue : DataValue<EnumEntry>
    {
        public EnumValue() : this(null) { }
        public EnumValue(EnumEntry value) : base(DataType.Enum, value) { }
    }

    public class LocalizedText
    {
        public LocalizedText(string text, string locale)
        {
            Text = text;
            Locale = locale;
        }

        public string Text { get; }

        public string Locale { get; }
    }

    /// <summary>
    /// Engineering unit: its numeric unit id and its display name.
    /// </summary>
    public class EUInfo
    {
        public EUInfo(int unitId, LocalizedText displayName)
        {
            UnitId = unitId;
            DisplayName = displayName;
        }

        public int UnitId { get; }

        public LocalizedText DisplayName { get; }
    }

    public class EnumEntry
    {
        public EnumEntry(int index, LocalizedText label)
        {
            Index = index;
            Label = label;
        }

        public int Index { get; }

        public LocalizedText Label { get; }
    }

    public class Range<T>
    {
        public Range(DataValue<T> minValue, DataValue<T> maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public DataValue<T> MinValue { get; }

        public DataValue<T> MaxValue { get; }
    }

}
