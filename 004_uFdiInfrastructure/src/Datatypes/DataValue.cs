/*
 * Models device values as they cross the FDI server's WCF contract. Each value class fixes the
 * DataType tag for one CLR type, and DataValue stores that tag next to an object-typed Value.
 * Because Value is declared as object, the serializer must know the runtime type of every value it
 * may meet, and GetKnownTypes supplies those types by reflection. DataValue<T> adds a typed view
 * of the same stored object, and LocalizedText, EUInfo, EnumEntry and Range<T> are the structured
 * payloads that some tags carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace uFDI.Infrastructure.Datatypes
{
    /// <summary>
    /// Tags the kind of value a <see cref="DataValue"/> holds.
    /// </summary>
    public enum DataType
    {
        Null, Float, Double, Byte, SByte, Int, Short, Long, UShort, UInt, ULong, DateTime, TimeSpan,
        String, Binary, Boolean, AccessRight, EUInfo, LocalizedText, Array, Range, Enum
    }

    /// <summary>
    /// Flags, so rights combine: Read | Write is 3, and None is 0.
    /// </summary>
    [Flags]
    public enum AccessRight
    {
        None = 0,
        Read = 1,
        Write = 2
    }

    /// <summary>
    /// A device value with its type tag. The weakly typed Value crosses WCF, so every class that it
    /// can hold is a known type.
    /// </summary>
    [DataContract]
    [KnownType(nameof(GetKnownTypes))]
    public abstract class DataValue
    {
        /// <summary>
        /// Each type here yields RangeValue&lt;T&gt; and Range&lt;T&gt; as known types, so the 13
        /// types give 26. A range over any other element type is not among them.
        /// </summary>
        private static readonly Type[] RangeElementTypes =
        {
            typeof(bool), typeof(double), typeof(byte), typeof(EnumEntry), typeof(EUInfo), typeof(byte[]), typeof(string),
            typeof(float), typeof(ulong), typeof(long), typeof(uint), typeof(int), typeof(TimeSpan)
        };

        /// <summary>
        /// Protected, so only a subclass sets the tag, and each subclass pairs it with its own
        /// value type.
        /// </summary>
        protected DataValue(DataType dataType, object value)
        {
            DataType = dataType;
            Value = value;
        }

        /// <summary>
        /// The private setters are enough for DataContractSerializer, which fills DataMember
        /// properties without running a constructor. After deserialization the tag therefore comes
        /// from the message.
        /// </summary>
        [DataMember]
        public DataType DataType { get; private set; }

        /// <summary>
        /// Declared as object, so the serializer writes the runtime type and the receiver must find
        /// that type among the known types.
        /// </summary>
        [DataMember]
        public object Value { get; private set; }

        /// <summary>
        /// The KnownType attribute names this method, so it must stay static and parameterless and
        /// return IEnumerable&lt;Type&gt;. The reflection pass finds closed classes such as
        /// IntValue and EnumValue but skips the generic definitions ArrayValue&lt;T&gt; and
        /// RangeValue&lt;T&gt;, so their closed forms are listed explicitly. Of the array types,
        /// only ArrayValue&lt;DataValue&gt; and DataValue[] are known.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            return typeof(DataValue).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(DataValue)) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .Concat(RangeElementTypes.SelectMany(t => new[] { typeof(RangeValue<>).MakeGenericType(t), typeof(Range<>).MakeGenericType(t) }))
                .Concat(new[] { typeof(ArrayValue<DataValue>), typeof(DataValue[]), typeof(LocalizedText), typeof(EUInfo), typeof(EnumEntry), typeof(AccessRight) });
        }
    }

    /// <summary>
    /// A DataValue whose Value is also readable with its own type.
    /// </summary>
    [DataContract]
    public abstract class DataValue<T> : DataValue
    {
        protected DataValue(DataType dataType, T value)
            : base(dataType, value)
        {
        }

        /// <summary>
        /// Hides the base Value and returns the same stored object cast to T. Through a DataValue
        /// reference, the object-typed Value is read instead.
        /// </summary>
        public new T Value
        {
            get { return (T)base.Value; }
        }
    }

    [DataContract]
    public class NullValue : DataValue
    {
        public NullValue() : base(DataType.Null, null) { }
    }

    [DataContract]
    public class FloatValue : DataValue<float>
    {
        public FloatValue(float value) : base(DataType.Float, value) { }
    }

    [DataContract]
    public class DoubleValue : DataValue<double>
    {
        public DoubleValue(double value) : base(DataType.Double, value) { }
    }

    [DataContract]
    public class ByteValue : DataValue<byte>
    {
        public ByteValue(byte value) : base(DataType.Byte, value) { }
    }

    [DataContract]
    public class SByteValue : DataValue<sbyte>
    {
        public SByteValue(sbyte value) : base(DataType.SByte, value) { }
    }

    [DataContract]
    public class IntValue : DataValue<int>
    {
        public IntValue(int value) : base(DataType.Int, value) { }
    }

    [DataContract]
    public class LongValue : DataValue<long>
    {
        public LongValue(long value) : base(DataType.Long, value) { }
    }

    [DataContract]
    public class UShortValue : DataValue<ushort>
    {
        public UShortValue(ushort value) : base(DataType.UShort, value) { }
    }

    [DataContract]
    public class UIntValue : DataValue<uint>
    {
        public UIntValue(uint value) : base(DataType.UInt, value) { }
    }

    [DataContract]
    public class ULongValue : DataValue<ulong>
    {
        public ULongValue(ulong value) : base(DataType.ULong, value) { }
    }

    [DataContract]
    public class DateTimeValue : DataValue<DateTime>
    {
        public DateTimeValue(DateTime value) : base(DataType.DateTime, value) { }
    }

    [DataContract]
    public class TimeSpanValue : DataValue<TimeSpan>
    {
        public TimeSpanValue(TimeSpan value) : base(DataType.TimeSpan, value) { }
    }

    [DataContract]
    public class StringValue : DataValue<string>
    {
        public StringValue(string value) : base(DataType.String, value) { }
    }

    [DataContract]
    public class BinaryValue : DataValue<byte[]>
    {
        public BinaryValue(byte[] value) : base(DataType.Binary, value) { }
    }

    [DataContract]
    public class BooleanValue : DataValue<bool>
    {
        public BooleanValue(bool value) : base(DataType.Boolean, value) { }
    }

    [DataContract]
    public class AccessRightsValue : DataValue<AccessRight>
    {
        public AccessRightsValue(AccessRight value) : base(DataType.AccessRight, value) { }
    }

    [DataContract]
    public class EUInfoValue : DataValue<EUInfo>
    {
        public EUInfoValue(EUInfo value) : base(DataType.EUInfo, value) { }
    }

    [DataContract]
    public class LocalizedTextValue : DataValue<LocalizedText>
    {
        /// <summary>
        /// The parameterless form gives the LocalizedText tag with a null Value.
        /// </summary>
        public LocalizedTextValue() : this(null) { }
        public LocalizedTextValue(LocalizedText value) : base(DataType.LocalizedText, value) { }
    }

    [DataContract]
    public class ArrayValue<T> : DataValue<T[]>
        where T : DataValue
    {
        /// <summary>
        /// Every ArrayValue carries the Array tag whatever T is, so the element kind is read from
        /// the elements' own tags.
        /// </summary>
        public ArrayValue(T[] value) : base(DataType.Array, value) { }
    }

    [DataContract]
    public class RangeValue<T> : DataValue<Range<T>>
    {
        public RangeValue(Range<T> value) : base(DataType.Range, value) { }
    }

    [DataContract]
    public class EnumValue : DataValue<EnumEntry>
    {
        public EnumValue(EnumEntry value) : base(DataType.Enum, value) { }
    }

    [DataContract]
    public class LocalizedText
    {
        public LocalizedText(string text, string locale)
        {
            Text = text;
            Locale = locale;
        }

        [DataMember]
        public string Text { get; private set; }

        [DataMember]
        public string Locale { get; private set; }
    }

    /// <summary>
    /// Engineering unit: its numeric unit id and its display name.
    /// </summary>
    [DataContract]
    public class EUInfo
    {
        /// <summary>
        /// UnitId is a plain number, and DisplayName carries the text together with its locale.
        /// </summary>
        public EUInfo(int unitId, LocalizedText displayName)
        {
            UnitId = unitId;
            DisplayName = displayName;
        }

        [DataMember]
        public int UnitId { get; private set; }

        [DataMember]
        public LocalizedText DisplayName { get; private set; }
    }

    [DataContract]
    public class EnumEntry
    {
        public EnumEntry(int index, LocalizedText label)
        {
            Index = index;
            Label = label;
        }

        [DataMember]
        public int Index { get; private set; }

        [DataMember]
        public LocalizedText Label { get; private set; }
    }

    [DataContract]
    public class Range<T>
    {
        /// <summary>
        /// Each bound is a DataValue&lt;T&gt;, so it keeps its own tag; for example, new
        /// Range&lt;int&gt;(new IntValue(0), new IntValue(100)) as the value of a
        /// RangeValue&lt;int&gt;.
        /// </summary>
        public Range(DataValue<T> minValue, DataValue<T> maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        [DataMember]
        public DataValue<T> MinValue { get; private set; }

        [DataMember]
        public DataValue<T> MaxValue { get; private set; }
    }

    /// <summary>
    /// The list type the server's contract uses for every collection.
    /// </summary>
    public class uDTMList<T> : List<T>
    {
    }
}
