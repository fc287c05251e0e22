/*
 * Converts data objects between two parallel type families, the Fdi types and the
 * uFDI.Infrastructure types, through stateless extension methods on single values and on lists.
 * List converters walk the source list, drop null entries, convert each remaining item and collect
 * the results in a new list of the target family. The result can therefore be shorter than the
 * input, but the surviving items keep their order. Data values pass through two switches on the
 * DataType tag, ToFdiDataValue and ToUFdiDataValue; in the Fdi direction arrays recurse element by
 * element and ranges are resolved by GetFdiRangeValueFromDmsRange from the runtime generic type.
 * Error texts in read, write and notification results go through
 * ToFdiLocalizedTextFromUFdiLocalizedText. Null input is handled in two ways: the node specifier,
 * browse, read result and value converters return null, while the other list and response
 * converters throw ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace uFdi.UipHost
{
    /// <summary>
    /// Contains extension methods.
    /// </summary>
    internal static class Extension
    {
        #region uFDI Datatype to FDI Datatype

        #region DeviceAccess

        /// <summary>
        /// Converts <paramref name="nodeSpecifier"/> into uFDI specific NodeSpecifier.
        /// </summary>
        /// <remarks>If <paramref name="nodeSpecifier"/> is nothing then returns nothing. This allows passing a null reference.</remarks>
        /// <param name="nodeSpecifier">NodeSpecifier to be converted.</param>
        /// <returns>uFDI specific NodeSpecifier.</returns>
        public static uFDI.Infrastructure.DeviceAccess.NodeSpecifier ToUFdiNodeSpecifier(this Fdi.DeviceAccess.NodeSpecifier nodeSpecifier)
        {
            // A null specifier maps to null rather than throwing. Callers such as the read and
            // write specifier converters can therefore pass an unset Node straight through, and
            // the uFDI specifier they build then simply has no node.
            if (nodeSpecifier == null)
                return null;
            // Only the node path and the online flag are carried over. For example, a path with
            // UseOnline true gives a uFDI specifier with the same path and true.
            return new uFDI.Infrastructure.DeviceAccess.NodeSpecifier(nodeSpecifier.NodePath, nodeSpecifier.UseOnline);
        }

        /// <summary>
        /// Converts a list of uFDI specific BrowseResults to Fdi BrowseResults.
        /// </summary>
        /// <param name="browseResult">uFDI specific BrowseResult.</param>
        /// <returns>Converted browse result.</returns>
        public static Fdi.FdiList<Fdi.DeviceAccess.BrowseResult> ToFdiBrowseResults(this uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.BrowseResult> browseResult)
        {
            // Unlike most list converters here, a null browse list yields null instead of an
            // ArgumentNullException, so callers of this method must be ready for a null result.
            if (browseResult == null)
                return null;
            var fdibrowseResult = new Fdi.FdiList<Fdi.DeviceAccess.BrowseResult>();
            foreach (uFDI.Infrastructure.DeviceAccess.BrowseResult result in browseResult)
            {
                // Null entries are dropped. For example, three browse results with one null entry
                // give a two-item list in the original order. Node path, name and label of each
                // remaining entry are copied unchanged.
                if (result != null)
                    fdibrowseResult.Add(new Fdi.DeviceAccess.BrowseResult(result.NodePath, result.Name, result.Label));
            }
            return fdibrowseResult;
        }

        /// <summary>
        /// Converts a list of Fdi ReadSpecifiers to uFDI specific ReadSpecifiers.
        /// </summary>
        /// <param name="readSpecifiers">List of Fdi ReadSpecifiers to convert.</param>
        /// <returns>Converted list of ReadSpecifiers.</returns>
        public static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.ReadSpecifier> ToUFdiReadSpecifiers(this Fdi.FdiList<Fdi.DeviceAccess.ReadSpecifier> readSpecifiers)
        {
            // A null list is a precondition failure and throws. A null entry inside the list is
            // only skipped, so the output can hold fewer specifiers than the request.
            if (readSpecifiers == null)
                throw new ArgumentNullException("readSpecifiers");

            var uFdiReadSpecifiers = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.ReadSpecifier>();
            foreach (Fdi.DeviceAccess.ReadSpecifier readSpecifier in readSpecifiers)
            {
                if (readSpecifier != null)
                {
                    // The range stays null when the source has none, and the uFDI read specifier
                    // receives no range. When a range is present, the start and end indices are
                    // copied one to one; for example, StartIndex 2 and EndIndex 5 become
                    // ArrayIndexRange(2, 5). No check is made that start is below end.
                    uFDI.Infrastructure.DeviceAccess.ArrayIndexRange range = null;
                    if (readSpecifier.Range != null)
                        range = new uFDI.Infrastructure.DeviceAccess.ArrayIndexRange(readSpecifier.Range.StartIndex, readSpecifier.Range.EndIndex);
                    // The node goes through ToUFdiNodeSpecifier, so a specifier with a null Node
                    // is still added, with a null uFDI node, rather than being skipped. The
                    // attribute is passed unchanged.
                    uFdiReadSpecifiers.Add(new uFDI.Infrastructure.DeviceAccess.ReadSpecifier(readSpecifier.Node.ToUFdiNodeSpecifier(), readSpecifier.Attribute, range));
                }
            }
            return uFdiReadSpecifiers;
        }

        /// <summary>
        /// Converts a list of uFDI specific ReadResults to Fdi ReadResults.
        /// </summary>
        /// <param name="readResults">List of uFDI specific ReadResults to convert.</param>
        /// <returns>Converted list of ReadResults.</returns>
        public static Fdi.FdiList<Fdi.DeviceAccess.ReadResult> ToFdiReadResults(this uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.ReadResult> readResults)
        {
            // Null input gives null output here, matching ToFdiBrowseResults. The write,
            // notification and other list converters throw in this case instead.
            if (readResults == null)
                return null;
            var fdiReadResults = new Fdi.FdiList<Fdi.DeviceAccess.ReadResult>();
            foreach (uFDI.Infrastructure.DeviceAccess.ReadResult readResult in readResults)
            {
                if (readResult != null)
                {
                    Fdi.DataTypes.LocalizedText errorText = null;
                    Fdi.DeviceAccess.InnerErrorInfo innerErrorInfo = null;
                    // Inner error info is carried over only when both the info and its ErrorText
                    // are present. An inner error whose ErrorText is null is dropped entirely,
                    // even if a SymbolicId was set, and the converted result gets null instead.
                    if (readResult.InnerErrorInfo != null)
                    {
                        if (readResult.InnerErrorInfo.ErrorText != null)
                        {
                            errorText = readResult.InnerErrorInfo.ErrorText.ToFdiLocalizedTextFromUFdiLocalizedText();
                            innerErrorInfo = new Fdi.DeviceAccess.InnerErrorInfo(readResult.InnerErrorInfo.SymbolicId, errorText);
                        }
                    }
                    // ToFdiDataValue returns null for a null Value. A read result without a value
                    // is therefore still added, with a null data value, along with its status code
                    // and both timestamps.
                    var dataValue = readResult.Value.ToFdiDataValue();
                    fdiReadResults.Add(new Fdi.DeviceAccess.ReadResult(dataValue, readResult.StatusCode, readResult.SourceTimestamp, readResult.ServerTimestamp, innerErrorInfo));
                }
            }
            return fdiReadResults;
        }

        /// <summary>
        /// Converts an uFDI specific DataValue to a fdi specific DataValue.
        /// </summary>
        /// <param name="value">DataValue to convert.</param>
        /// <returns>Converted DataValue.</returns>
        internal static Fdi.DataTypes.DataValue ToFdiDataValue(this uFDI.Infrastructure.Datatypes.DataValue value)
        {
            // A null value maps to null. This lets the list converters and the array case below
            // pass missing values through without a check of their own.
            if (value == null)
                return null;
            // The DataType tag, not the runtime class, picks the branch. Each scalar branch casts
            // the untyped Value payload to the CLR type named by the tag, so the payload must
            // already hold exactly that type for the conversion to succeed.
            switch (value.DataType)
            {
                case uFDI.Infrastructure.Datatypes.DataType.Null:
                    return new Fdi.DataTypes.NullValue();
                case uFDI.Infrastructure.Datatypes.DataType.Float:
                    return new Fdi.DataTypes.FloatValue((float)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.Double:
                    return new Fdi.DataTypes.DoubleValue((double)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.Byte:
                    return new Fdi.DataTypes.ByteValue((byte)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.SByte:
                    return new Fdi.DataTypes.SByteValue((sbyte)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.Int:
                    return new Fdi.DataTypes.IntValue((int)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.Short:
                    return new Fdi.DataTypes.IntValue((Int16)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.Long:
                    return new Fdi.DataTypes.LongValue((long)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.UShort:
                    return new Fdi.DataTypes.UShortValue((UInt16)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.UInt:
                    return new Fdi.DataTypes.UIntValue((UInt32)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.ULong:
                    return new Fdi.DataTypes.ULongValue((UInt64)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.DateTime:
                    return new Fdi.DataTypes.DateTimeValue((DateTime)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.TimeSpan:
                    return new Fdi.DataTypes.TimeSpanValue((TimeSpan)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.String:
                    return new Fdi.DataTypes.StringValue((string)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.Binary:
                    return new Fdi.DataTypes.BinaryValue(((uFDI.Infrastructure.Datatypes.BinaryValue)value).Value); // Cast must be done here because of weak typed interface
                case uFDI.Infrastructure.Datatypes.DataType.Boolean:
                    return new Fdi.DataTypes.BooleanValue((bool)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.AccessRight:
                    return new Fdi.DataTypes.AccessRightsValue((Fdi.DataTypes.AccessRight)value.Value);
                case uFDI.Infrastructure.Datatypes.DataType.EUInfo:
                    // The display name is copied into a new LocalizedText. When it is missing, the
                    // unit is converted with a null text rather than being rejected; a missing unit
                    // info stays null.
                    var euInfo = value.Value as uFDI.Infrastructure.Datatypes.EUInfo;
                    Fdi.DataTypes.LocalizedText text = null;
                    if (euInfo != null && euInfo.DisplayName != null)
                        text = new Fdi.DataTypes.LocalizedText(euInfo.DisplayName.Text, euInfo.DisplayName.Locale);
                    return new Fdi.DataTypes.EUInfoValue(euInfo == null ? null : new Fdi.DataTypes.EUInfo(euInfo.UnitId, text));
                case uFDI.Infrastructure.Datatypes.DataType.LocalizedText:
                    // A missing text payload yields an empty LocalizedTextValue from its
                    // parameterless constructor, not null. Otherwise text and locale are copied
                    // into a new Fdi LocalizedText.
                    var localizedText = value.Value as uFDI.Infrastructure.Datatypes.LocalizedText;
                    if (localizedText == null)
                        return new Fdi.DataTypes.LocalizedTextValue();
                    return new Fdi.DataTypes.LocalizedTextValue(new Fdi.DataTypes.LocalizedText(localizedText.Text, localizedText.Locale));
                case uFDI.Infrastructure.Datatypes.DataType.Array:
                    // The array case casts the value object itself rather than its Value payload.
                    // If the object is not an ArrayValue of DataValue, or its element list is
                    // null, an empty Fdi ArrayValue is returned.
                    var arrayValue = value as uFDI.Infrastructure.Datatypes.ArrayValue<uFDI.Infrastructure.Datatypes.DataValue>;
                    if (arrayValue == null || arrayValue.Value == null)
                        return new Fdi.DataTypes.ArrayValue<Fdi.DataTypes.DataValue>();
                    // Each element is converted by recursing into ToFdiDataValue, so nested arrays
                    // and ranges are handled at any depth. For example, elements Int 1, Double 2.5
                    // and Null become IntValue(1), DoubleValue(2.5) and NullValue in the same
                    // order. A null element stays null through the extension call.
                    return new Fdi.DataTypes.ArrayValue<Fdi.DataTypes.DataValue>(
                        arrayValue.Value.Select(uFdiDataValue => uFdiDataValue.ToFdiDataValue()).ToArray()
                        );
                case uFDI.Infrastructure.Datatypes.DataType.Range:
                    // Range dispatch depends on the runtime generic argument of the range object,
                    // not on a tag. GetFdiRangeValueFromDmsRange receives the range value object
                    // itself, as the Array and Enum cases read value itself.
                    return value.GetFdiRangeValueFromDmsRange();
                case uFDI.Infrastructure.Datatypes.DataType.Enum:
                    // As with arrays, the enum case casts the value object itself. If that cast
                    // fails or no entry is set, an empty Fdi EnumValue is returned. Otherwise the
                    // entry index and the text and locale of its label are copied into a new Fdi
                    // EnumEntry.
                    var enumValue = value as uFDI.Infrastructure.Datatypes.EnumValue;
                    if (enumValue == null || enumValue.Value == null)
                        return new Fdi.DataTypes.EnumValue();
                    return new Fdi.DataTypes.EnumValue(new Fdi.DataTypes.EnumEntry(enumValue.Value.Index,  new Fdi.DataTypes.LocalizedText(enumValue.Value.Label.Text,
                        enumValue.Value.Label.Locale)));
                // A tag without its own branch throws InvalidOperationException rather than
                // returning null, so any further DataType member needs a case of its own here.
                default:
                    throw new InvalidOperationException("Unknown Data Value type.");
            }
        }

        /// <summary>
        /// Converts an uFDI specific LocalizedText to a Fdi LocalizedText.
        /// </summary>
        /// <remarks>If <paramref name="localizedText"/> is nothing then returns nothing.</remarks>
        /// <param name="localizedText">LocalizedText to convert.</param>
        /// <returns>Converted LocalizedText.</returns>
        internal static Fdi.DataTypes.LocalizedText ToFdiLocalizedTextFromUFdiLocalizedText(this uFDI.Infrastructure.Datatypes.LocalizedText localizedText)
        {
            // Null maps to null. The result, read and notification converters test ErrorText
            // before calling, so there this method only sees a text.
            if (localizedText == null)
                return null;
            return new Fdi.DataTypes.LocalizedText(localizedText.Text, localizedText.Locale);
        }

        /// <summary>
        ///     Gets the equivalent Fdi value from the Dms Value.
        /// </summary>
        /// <param name="dataValue">The data value represent the value to get equivalent of.</param>
        /// <returns>The equivalent Fdi Range DataValue of the given DMS DataValue.</returns>
        internal static Fdi.DataTypes.DataValue GetFdiRangeValueFromDmsRange(this uFDI.Infrastructure.Datatypes.DataValue dataValue)
        {
            // Each block tests for one exact closed generic RangeValue type. Thirteen element
            // types are covered: bool, double, byte, EnumEntry, EUInfo, byte[], string, float,
            // ulong, long, uint, int and TimeSpan. The types are distinct, so the order of the
            // blocks does not change the result.
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<bool>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<bool>;
                // A range object without an inner range gives an empty Fdi range value of the same
                // element type rather than null, matching how empty arrays and enums are handled.
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<bool>();
                // Each bound is converted through ToFdiDataValue and then narrowed with as. A null
                // bound, or a bound whose tag gives a different Fdi class, becomes null in the new
                // Range instead of throwing. Every block below follows this pattern.
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.BooleanValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.BooleanValue;
                return new Fdi.DataTypes.RangeValue<bool>(new Fdi.DataTypes.Range<bool>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<double>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<double>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<double>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.DoubleValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.DoubleValue;
                return new Fdi.DataTypes.RangeValue<double>(new Fdi.DataTypes.Range<double>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<byte>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<byte>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<byte>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.ByteValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.ByteValue;
                return new Fdi.DataTypes.RangeValue<byte>(new Fdi.DataTypes.Range<byte>(minValue, maxValue));
            }
            // Enum entry bounds go through the Enum case of ToFdiDataValue, so each bound arrives
            // as an EnumValue carrying an index and a label, or as an empty EnumValue if its entry
            // was missing.
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<uFDI.Infrastructure.Datatypes.EnumEntry>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<uFDI.Infrastructure.Datatypes.EnumEntry>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<Fdi.DataTypes.EnumEntry>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.EnumValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.EnumValue;
                return new Fdi.DataTypes.RangeValue<Fdi.DataTypes.EnumEntry>(new Fdi.DataTypes.Range<Fdi.DataTypes.EnumEntry>(minValue, maxValue));
            }
            // EUInfo bounds use the EUInfo case, so a bound without a display name still converts,
            // with a null text.
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<uFDI.Infrastructure.Datatypes.EUInfo>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<uFDI.Infrastructure.Datatypes.EUInfo>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<Fdi.DataTypes.EUInfo>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.EUInfoValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.EUInfoValue;
                return new Fdi.DataTypes.RangeValue<Fdi.DataTypes.EUInfo>(new Fdi.DataTypes.Range<Fdi.DataTypes.EUInfo>(minValue, maxValue));
            }
            // A byte[] range converts its bounds through the Binary case, which reads the bytes
            // from the BinaryValue class rather than from the untyped payload.
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<byte[]>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<byte[]>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<byte[]>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.BinaryValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.BinaryValue;
                return new Fdi.DataTypes.RangeValue<byte[]>(new Fdi.DataTypes.Range<byte[]>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<string>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<string>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<string>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.StringValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.StringValue;
                return new Fdi.DataTypes.RangeValue<string>(new Fdi.DataTypes.Range<string>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<float>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<float>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<float>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.FloatValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.FloatValue;
                return new Fdi.DataTypes.RangeValue<float>(new Fdi.DataTypes.Range<float>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<ulong>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<ulong>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<ulong>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.ULongValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.ULongValue;
                return new Fdi.DataTypes.RangeValue<ulong>(new Fdi.DataTypes.Range<ulong>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<long>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<long>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<long>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.LongValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.LongValue;
                return new Fdi.DataTypes.RangeValue<long>(new Fdi.DataTypes.Range<long>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<uint>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<uint>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<uint>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.UIntValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.UIntValue;
                return new Fdi.DataTypes.RangeValue<uint>(new Fdi.DataTypes.Range<uint>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<int>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<int>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<int>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.IntValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.IntValue;
                return new Fdi.DataTypes.RangeValue<int>(new Fdi.DataTypes.Range<int>(minValue, maxValue));
            }
            if (dataValue is uFDI.Infrastructure.Datatypes.RangeValue<TimeSpan>)
            {
                var rangeValue = dataValue as uFDI.Infrastructure.Datatypes.RangeValue<TimeSpan>;
                if (rangeValue == null || rangeValue.Value == null)
                    return new Fdi.DataTypes.RangeValue<TimeSpan>();
                var minValue = rangeValue.Value.MinValue.ToFdiDataValue() as Fdi.DataTypes.TimeSpanValue;
                var maxValue = rangeValue.Value.MaxValue.ToFdiDataValue() as Fdi.DataTypes.TimeSpanValue;
                return new Fdi.DataTypes.RangeValue<TimeSpan>(new Fdi.DataTypes.Range<TimeSpan>(minValue, maxValue));
            }
            // A range over an element type not tested above, such as sbyte, short or DateTime,
            // throws InvalidOperationException. ToFdiDataValue passes that exception on to its
            // caller.
            throw new InvalidOperationException("Unknown DMS Data Value type.");
        }
      
        #endregion DeviceAccess

        #region Frame

        /// <summary>
        /// Converts the specified Fdi monitored item collection to uFDI monitored item collection.
        /// </summary>
        /// <param name="moniterItemSpecifierToAdd">FdiList to be converted.</param>
        /// <returns>Returns converted uFDI list of monitored items.</returns>
        internal static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.MonitoredItemSpecifier> ToUFdiMoniterItemSpecifiers(this Fdi.FdiList<Fdi.DeviceAccess.MonitoredItemSpecifier> moniterItemSpecifierToAdd)
        {
            // A null list throws, while null items inside it are filtered out below.
            if (moniterItemSpecifierToAdd == null)
                throw new ArgumentNullException("moniterItemSpecifierToAdd");

            var uFdiItemSpecifiers = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.MonitoredItemSpecifier>();
            // Entries that are null or have no Node are skipped. ToUFdiReadSpecifiers, by
            // contrast, keeps entries with a null Node. The output can therefore be shorter than
            // the input, and positions may not line up with the request.
            moniterItemSpecifierToAdd.ForEach(m =>
            {
                if (m != null && m.Node != null)
                {
                    // The node specifier is built inline from the same two fields
                    // ToUFdiNodeSpecifier copies, path and online flag. Node is known to be
                    // non-null at this point.
                    var nodeSpecifier = new uFDI.Infrastructure.DeviceAccess.NodeSpecifier(m.Node.NodePath, m.Node.UseOnline);
                    uFDI.Infrastructure.DeviceAccess.ArrayIndexRange range = null;
                    if (m.Range != null)
                        range = new uFDI.Infrastructure.DeviceAccess.ArrayIndexRange(m.Range.StartIndex, m.Range.EndIndex);
                    // ClientHandle and SamplingInterval are copied unchanged. Because skipped
                    // entries shift positions, the client handle is what identifies each item
                    // after conversion.
                    var uFdiItemSpecifier = new uFDI.Infrastructure.DeviceAccess.MonitoredItemSpecifier(nodeSpecifier, m.Attribute, range, m.ClientHandle, m.SamplingInterval);
                    uFdiItemSpecifiers.Add(uFdiItemSpecifier);
                }
            });
            return uFdiItemSpecifiers;
        }

        /// <summary>
        /// Converts the uFDI WriteResult collection to Fdi WriteResult collection.
        /// </summary>
        /// <param name="writeResults">uDTMList of WriteResult to be converted.</param>
        /// <returns>The converted Fdi list of WriteResult.</returns>
        internal static Fdi.FdiList<Fdi.DeviceAccess.WriteResult> ToFdiWriteResult(this uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.WriteResult> writeResults)
        {
            // A null list throws ArgumentNullException, unlike ToFdiReadResults, which returns
            // null for the same case.
            if (writeResults == null)
                throw new ArgumentNullException("writeResults");

            var fdiWriteResult = new Fdi.FdiList<Fdi.DeviceAccess.WriteResult>();
            foreach (uFDI.Infrastructure.DeviceAccess.WriteResult result in writeResults)
            {
                if (result != null)
                {
                    Fdi.DataTypes.LocalizedText errorText = null;
                    Fdi.DeviceAccess.InnerErrorInfo innerErrorInfo = null;
                    // The same rule as for read results applies: inner error info survives only
                    // when its ErrorText is set, and otherwise the converted result gets null.
                    if (result.InnerErrorInfo != null)
                    {
                        if (result.InnerErrorInfo.ErrorText != null)
                        {
                            errorText = result.InnerErrorInfo.ErrorText.ToFdiLocalizedTextFromUFdiLocalizedText();
                            innerErrorInfo = new Fdi.DeviceAccess.InnerErrorInfo(result.InnerErrorInfo.SymbolicId, errorText);
                        }
                    }
                    // Only ResultCode and the optional inner error are carried over. Null entries
                    // are gone from the output, so the result list lines up with the input only
                    // when the input held no null entries.
                    fdiWriteResult.Add(new Fdi.DeviceAccess.WriteResult(result.ResultCode, innerErrorInfo));
                }
            }
            return fdiWriteResult;
        }

        /// <summary>
        /// Converts the Fdi WriteSpecifier collection to uFDi WriteSpecifier collection.
        /// </summary>
        /// <param name="writeSpecifiers">FdiList of WriteSpecifier to be converted.</param>
        /// <returns>The converted uFDI list of WriteSpecifier.</returns>
        internal static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.WriteSpecifier> ToUFdiWriteSpecifier(this Fdi.FdiList<Fdi.DeviceAccess.WriteSpecifier> writeSpecifiers)
        {
            // A null list throws; null entries inside it are skipped below.
            if (writeSpecifiers == null)
                throw new ArgumentNullException("writeSpecifiers");

            var uFdiWriteSpecifiers = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.WriteSpecifier>();
            foreach (Fdi.DeviceAccess.WriteSpecifier writeSpec in writeSpecifiers)
            {
                if (writeSpec != null)
                {
                    uFDI.Infrastructure.DeviceAccess.ArrayIndexRange range = null;
                    if (writeSpec.Range != null)
                        range = new uFDI.Infrastructure.DeviceAccess.ArrayIndexRange(writeSpec.Range.StartIndex, writeSpec.Range.EndIndex);
                    // The node may convert to null, as in ToUFdiReadSpecifiers. The value goes
                    // through ToUFdiDataValue, which throws for any tag without a branch there, so
                    // one such value aborts the whole list conversion.
                    uFdiWriteSpecifiers.Add(new uFDI.Infrastructure.DeviceAccess.WriteSpecifier(writeSpec.Node.ToUFdiNodeSpecifier(), writeSpec.Value.ToUFdiDataValue(), range));
                }
            }
            return uFdiWriteSpecifiers;
        }

        /// <summary>
        /// Converts an Fdi DataValue to a uFDI DataValue.
        /// </summary>
        /// <param name="value">DataValue to convert.</param>
        /// <returns>Converted DataValue.</returns>
        internal static uFDI.Infrastructure.Datatypes.DataValue ToUFdiDataValue(this Fdi.DataTypes.DataValue value)
        {
            // A null value maps to null, so a write specifier with no value gets a null uFDI value
            // rather than an exception.
            if (value == null)
                return null;
            // Only the scalar tags, EUInfo and LocalizedText have branches here. Every other tag
            // reaches the default and throws, which makes this switch narrower than
            // ToFdiDataValue.
            switch (value.DataType)
            {
                case Fdi.DataTypes.DataType.Null:
                    return new uFDI.Infrastructure.Datatypes.NullValue();
                case Fdi.DataTypes.DataType.Float:
                    return new uFDI.Infrastructure.Datatypes.FloatValue((float)value.Value);
                case Fdi.DataTypes.DataType.Double:
                    return new uFDI.Infrastructure.Datatypes.DoubleValue((double)value.Value);
                case Fdi.DataTypes.DataType.Byte:
                    return new uFDI.Infrastructure.Datatypes.ByteValue((byte)value.Value);
                case Fdi.DataTypes.DataType.SByte:
                    return new uFDI.Infrastructure.Datatypes.SByteValue((sbyte)value.Value);
                case Fdi.DataTypes.DataType.Int:
                    return new uFDI.Infrastructure.Datatypes.IntValue((int)value.Value);
                case Fdi.DataTypes.DataType.Short:
                    return new uFDI.Infrastructure.Datatypes.IntValue((Int16)value.Value);
                case Fdi.DataTypes.DataType.Long:
                    return new uFDI.Infrastructure.Datatypes.LongValue((long)value.Value);
                case Fdi.DataTypes.DataType.UShort:
                    return new uFDI.Infrastructure.Datatypes.UShortValue((UInt16)value.Value);
                case Fdi.DataTypes.DataType.UInt:
                    return new uFDI.Infrastructure.Datatypes.UIntValue((UInt32)value.Value);
                case Fdi.DataTypes.DataType.ULong:
                    return new uFDI.Infrastructure.Datatypes.ULongValue((UInt64)value.Value);
                case Fdi.DataTypes.DataType.DateTime:
                    return new uFDI.Infrastructure.Datatypes.DateTimeValue((DateTime)value.Value);
                case Fdi.DataTypes.DataType.TimeSpan:
                    return new uFDI.Infrastructure.Datatypes.TimeSpanValue((TimeSpan)value.Value);
                case Fdi.DataTypes.DataType.String:
                    return new uFDI.Infrastructure.Datatypes.StringValue((string)value.Value);
                case Fdi.DataTypes.DataType.Binary:
                    return new uFDI.Infrastructure.Datatypes.BinaryValue(((Fdi.DataTypes.BinaryValue)value).Value); // Cast must be done here because of weak typed interface
                case Fdi.DataTypes.DataType.Boolean:
                    return new uFDI.Infrastructure.Datatypes.BooleanValue((bool)value.Value);
                case Fdi.DataTypes.DataType.AccessRight:
                    return new uFDI.Infrastructure.Datatypes.AccessRightsValue((uFDI.Infrastructure.Datatypes.AccessRight)value.Value);
                case Fdi.DataTypes.DataType.EUInfo:
                    // As in the other direction, a missing EUInfo becomes an EUInfoValue holding
                    // null, and a missing display name becomes a unit with null text.
                    var euInfo = value.Value as Fdi.DataTypes.EUInfo;
                    uFDI.Infrastructure.Datatypes.LocalizedText localizedText = null;
                    if (euInfo != null && euInfo.DisplayName != null)
                        localizedText = new uFDI.Infrastructure.Datatypes.LocalizedText(euInfo.DisplayName.Text, euInfo.DisplayName.Locale);
                    return new uFDI.Infrastructure.Datatypes.EUInfoValue(euInfo == null ? null : new uFDI.Infrastructure.Datatypes.EUInfo(euInfo.UnitId, localizedText));
                case Fdi.DataTypes.DataType.LocalizedText:
                    // A missing text payload gives an empty uFDI LocalizedTextValue rather than
                    // null. Otherwise text and locale are copied into a new uFDI LocalizedText.
                    var tempLocalizedText = value.Value as Fdi.DataTypes.LocalizedText;
                    if (tempLocalizedText == null)
                        return new uFDI.Infrastructure.Datatypes.LocalizedTextValue();
                    return new uFDI.Infrastructure.Datatypes.LocalizedTextValue(new uFDI.Infrastructure.Datatypes.LocalizedText(tempLocalizedText.Text, tempLocalizedText.Locale));
                default:
                    throw new InvalidOperationException("Unknown Data Value type.");
            }
        }

        #endregion Frame

        #region DeviceAccess

        /// <summary>
        /// Converts a list of uFDI specific ChangeNotificationDatas to Fdi ChangeNotificationDatas.
        /// </summary>
        /// <param name="notificationDatas">List of uFDI specific ChangeNotificationDatas to convert.</param>
        /// <returns>Converted list of ChangeNotificationDatas.</returns>
        internal static Fdi.FdiList<Fdi.DeviceAccess.ChangeNotificationData> ToFdiChangeNotificationData(this uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.DeviceAccess.ChangeNotificationData> notificationDatas)
        {
            // A null list throws, while null entries are filtered below.
            if (notificationDatas == null)
                throw new ArgumentNullException("notificationDatas");

            var lstChangeNotificationData = new Fdi.FdiList<Fdi.DeviceAccess.ChangeNotificationData>();
            foreach (var notficationData in notificationDatas)
            {
                // Notifications with a null Value are skipped completely, together with their
                // status, timestamps and error info. ToFdiReadResults, by contrast, keeps results
                // whose value is null.
                if (notficationData != null && notficationData.Value != null)
                {
                    var fdiValue = notficationData.Value.ToFdiDataValue();
                    Fdi.DataTypes.LocalizedText fdiErrorText = null;
                    Fdi.DeviceAccess.InnerErrorInfo fdiInnerErrorInfo = null;
                    // Inner error info is kept only when its ErrorText is present, as in the read
                    // and write result converters.
                    if (notficationData.InnerErrorInfo != null)
                    {
                        if (notficationData.InnerErrorInfo.ErrorText != null)
                        {
                            fdiErrorText = notficationData.InnerErrorInfo.ErrorText.ToFdiLocalizedTextFromUFdiLocalizedText();
                            fdiInnerErrorInfo = new Fdi.DeviceAccess.InnerErrorInfo(notficationData.InnerErrorInfo.SymbolicId, fdiErrorText);
                        }
                    }
                    // ClientHandle is copied unchanged, so each converted notification can still
                    // be matched to its monitored item even though skipped entries shift list
                    // positions.
                    var changedNotificationData = new Fdi.DeviceAccess.ChangeNotificationData(fdiValue, notficationData.StatusCode,
                        notficationData.SourceTimestamp, notficationData.ServerTimestamp,
                         notficationData.ClientHandle, fdiInnerErrorInfo);
                    lstChangeNotificationData.Add(changedNotificationData);
                }
            }
            return lstChangeNotificationData;
        }

        #endregion DeviceAccess

        #region AuditTrail

        /// <summary>
        /// Converts the specified Fdi Audit Trail Notification to uFDI Audit Trail Notification.
        /// </summary>
        /// <param name="auditTrailNotifications">FdiList to be converted.</param>
        /// <returns>Returns converted uFDI list of Audit Trail Notification.</returns>
        internal static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Frame.AuditTrail.AuditTrailNotification> ToUFdiAuditTrailNotification(this Fdi.FdiList<Fdi.Frame.AuditTrail.AuditTrailNotification> auditTrailNotifications)
        {
            // A null list throws; null notifications inside it are skipped.
            if (auditTrailNotifications == null)
                throw new ArgumentNullException("auditTrailNotifications");

            var uFdiAuditTrailNotifications = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Frame.AuditTrail.AuditTrailNotification>();
            foreach (var auditTrailNotification in auditTrailNotifications)
            {
                if (auditTrailNotification != null)
                {
                    // Only Descriptor is carried into the uFDI notification.
                    var uFdiAuditTrailNotification = new uFDI.Infrastructure.Frame.AuditTrail.AuditTrailNotification(auditTrailNotification.Descriptor);
                    uFdiAuditTrailNotifications.Add(uFdiAuditTrailNotification);
                }
            }
            return uFdiAuditTrailNotifications;
        }

        #endregion AuditTrail

        #region Frame

        /// <summary>
        /// Converts the specified uFDI HostProperty to FDI list of HostProperty.
        /// </summary>
        /// <param name="hostProperties">uFDI list of HostProperty to be converted.</param>
        /// <returns>Returns converted list of HostProperty.</returns>
        internal static Fdi.FdiList<Fdi.Frame.HostProperty> ToFdiHostProperty(this uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Frame.HostProperty> hostProperties)
        {
            // A null list throws; null properties inside it are skipped.
            if (hostProperties == null)
                throw new ArgumentNullException("hostProperties");

            var fdiHostProperties = new Fdi.FdiList<Fdi.Frame.HostProperty>();
            foreach (var hostProperty in hostProperties)
            {
                if (hostProperty != null)
                {
                    // Key and Value are assigned unchanged through the initializer. Duplicate keys
                    // are not checked, so duplicates in the source stay duplicates in the result.
                    var fdiHostProperty = new Fdi.Frame.HostProperty()
                    {
                        Key = hostProperty.Key,
                        Value = hostProperty.Value
                    };
                    fdiHostProperties.Add(fdiHostProperty);
                }
            }
            return fdiHostProperties;
        }

        /// <summary>
        /// Converts the specified Fdi list of UserSetting to uFDI list of UserSetting.
        /// </summary>
        /// <param name="userSettings">FdiList of UserSetting to be converted.</param>
        /// <returns>Returns converted uDTMList of UserSetting.</returns>
        internal static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Frame.UserSetting> TouFdiUserSetting(this Fdi.FdiList<Fdi.Frame.UserSetting> userSettings)
        {
            // A null list throws; null settings inside it are skipped.
            if (userSettings == null)
                throw new ArgumentNullException("userSettings");

            var uFdiUserSettings = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Frame.UserSetting>();
            foreach (var userSetting in userSettings)
            {
                if (userSetting != null)
                {
                    // Name and value are passed unchanged. Together with ToFdiUserSetting this
                    // gives a round trip that keeps every non-null setting and its order.
                    var uFdiUserSetting = new uFDI.Infrastructure.Frame.UserSetting(userSetting.Name, userSetting.Value);
                    uFdiUserSettings.Add(uFdiUserSetting);
                }
            }
            return uFdiUserSettings;
        }

        /// <summary>
        /// Converts the specified uFDI list of UserSetting to Fdi list of UserSetting.
        /// </summary>
        /// <param name="userSettings">uFDi list of UserSetting to be converted.</param>
        /// <returns>Returns converted Fdi list of UserSetting.</returns>
        internal static Fdi.FdiList<Fdi.Frame.UserSetting> ToFdiUserSetting(this uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Frame.UserSetting> userSettings)
        {
            // A null list throws, matching TouFdiUserSetting in the other direction.
            if (userSettings == null)
                throw new ArgumentNullException("userSettings");

            var fdiUserSettings = new Fdi.FdiList<Fdi.Frame.UserSetting>();
            foreach (var userSetting in userSettings)
            {
                if (userSetting != null)
                {
                    // Name and value are passed unchanged into the Fdi setting.
                    var fdiUserSetting = new Fdi.Frame.UserSetting(userSetting.Name, userSetting.Value);
                    fdiUserSettings.Add(fdiUserSetting);
                }
            }
            return fdiUserSettings;
        }

        /// <summary>
        /// Converts the specified ulib class InitImportResponse to FDI InitImportResponse.
        /// </summary>
        /// <param name="importResponse">uFDI class to be converted.</param>
        /// <returns>Returns converted Fdi type.</returns>
        internal static Fdi.Frame.ImportExport.InitImportResponse ToFdiInitImportResponse(this uFDI.Infrastructure.Frame.ImportExport.InitImportResponse importResponse)
        {
            // A null response throws instead of mapping to null.
            if (importResponse == null)
                throw new ArgumentNullException("importResponse");

            // FileHandle, FullyQualifiedFileName and SelectedFilterIndex are the only fields
            // copied into the new Fdi response.
            return new Fdi.Frame.ImportExport.InitImportResponse()
            {
                FileHandle = importResponse.FileHandle,
                FullyQualifiedFileName = importResponse.FullyQualifiedFileName,
                SelectedFilterIndex = importResponse.SelectedFilterIndex
            };
        }

        /// <summary>
        /// Converts the specified ulib class InitExportResponse to FDI InitExportResponse.
        /// </summary>
        /// <param name="exportResponse">uFDI class to be converted.</param>
        /// <returns>Returns converted Fdi type.</returns>
        internal static Fdi.Frame.ImportExport.InitExportResponse ToFdiInitExportResponse(this uFDI.Infrastructure.Frame.ImportExport.InitExportResponse exportResponse)
        {
            // A null response throws, as in ToFdiInitImportResponse.
            if (exportResponse == null)
                throw new ArgumentNullException("exportResponse");

            // The same three fields as the import response are copied unchanged.
            return new Fdi.Frame.ImportExport.InitExportResponse()
            {
                FileHandle = exportResponse.FileHandle,
                FullyQualifiedFileName = exportResponse.FullyQualifiedFileName,
                SelectedFilterIndex = exportResponse.SelectedFilterIndex
            };
        }

        /// <summary>
        /// Converts the specified Fdi collection to UDTM list.
        /// </summary>
        /// <param name="actionItems">The collection that must be converted.</param>
        /// <returns>Returns converted UDTM list consisting of uFDI standard action items.</returns>
        internal static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Dtm.Ui.StandardActionItem> ToUFdiStandardActionItems(this Fdi.FdiList<Fdi.Dtm.Ui.StandardActionItem> actionItems)
        {
            // A null list throws; null items inside it are skipped.
            if (actionItems == null)
                throw new ArgumentNullException("actionItems");

            var uFdiStandardActionItems = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Dtm.Ui.StandardActionItem>();
            foreach (Fdi.Dtm.Ui.StandardActionItem standardActionItem in actionItems)
            {
                if (standardActionItem != null)
                {
                    // Only Enabled and ActionId are carried over to the uFDI standard action item.
                    var uFdiStandardActionItem = new uFDI.Infrastructure.Dtm.Ui.StandardActionItem(standardActionItem.Enabled, standardActionItem.ActionId);
                    uFdiStandardActionItems.Add(uFdiStandardActionItem);
                }
            }
            return uFdiStandardActionItems;
        }

        /// <summary>
        /// Converts the specified Fdi collection to UDTM list.
        /// </summary>
        /// <param name="actionItems">The collection that must be converted.</param>
        /// <returns>Returns converted UDTM list consisting of uFDI custom action items.</returns>
        internal static uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Dtm.Ui.ApplicationSpecificActionItem> ToUFdiCustomActionItems(this Fdi.FdiList<Fdi.Dtm.Ui.ApplicationSpecificActionItem> actionItems)
        {
            // A null list throws; null items inside it are skipped.
            if (actionItems == null)
                throw new ArgumentNullException("actionItems");

            var uFDICustomActionItems = new uFDI.Infrastructure.Datatypes.uDTMList<uFDI.Infrastructure.Dtm.Ui.ApplicationSpecificActionItem>();
            foreach (Fdi.Dtm.Ui.ApplicationSpecificActionItem customItem in actionItems)
            {
                if (customItem != null)
                {
                    // Unlike standard items, custom items also carry Label and Descriptor
                    // alongside Enabled and ActionId, all passed unchanged.
                    var uFDICustomItem = new uFDI.Infrastructure.Dtm.Ui.ApplicationSpecificActionItem(customItem.Enabled, customItem.ActionId, customItem.Label, customItem.Descriptor);
                    uFDICustomActionItems.Add(uFDICustomItem);
                }
            }
            return uFDICustomActionItems;
        }

        #endregion Frame

        #endregion uFDI Datatype to FDI Datatype
    }
}
