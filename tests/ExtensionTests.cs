/*
 * Tests the Extension conversions between the Fdi types on the UIP side and the
 * uFDI.Infrastructure types toward the server. These cover data values, localized text, browse,
 * read, write and notification lists, frame settings, import and export responses, and action
 * items. Results are compared as strings made by Show, which renders each known type compactly, so
 * one Assert.Equal can check a whole row. Table-driven tests pair a source value with its expected
 * target type and rendering. The other tests check how null lists, null entries and unsupported
 * types are handled.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using uFdi.UipHost;
using Xunit;
using F = Fdi.DataTypes;
using FA = Fdi.DeviceAccess;
using FD = Fdi.Dtm.Ui;
using FF = Fdi.Frame;
using U = uFDI.Infrastructure.Datatypes;
using UA = uFDI.Infrastructure.DeviceAccess;
using UD = uFDI.Infrastructure.Dtm.Ui;
using UF = uFDI.Infrastructure.Frame;

namespace Tests
{
    public class ExtensionTests
    {
        /// <summary>
        /// URaw and FRaw pass any DataType tag and object straight to the base constructor, so a
        /// value can carry a tag such as Short, or an undefined number, that no named class
        /// provides.
        /// </summary>
        private class URaw : U.DataValue
        {
            public URaw(U.DataType type, object value) : base(type, value) { }
        }

        private class FRaw : F.DataValue
        {
            public FRaw(F.DataType type, object value) : base(type, value) { }
        }

        /// <summary>
        /// A fixed timestamp, so the DateTime rows render identically on every run.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2020, 1, 2, 3, 4, 5);

        private static U.uDTMList<T> UL<T>(params T[] items)
        {
            var list = new U.uDTMList<T>();
            list.AddRange(items);
            return list;
        }

        private static Fdi.FdiList<T> FL<T>(params T[] items)
        {
            var list = new Fdi.FdiList<T>();
            list.AddRange(items);
            return list;
        }

        /// <summary>
        /// Case order matters: byte[] and the specific types come before the DataValue and
        /// IEnumerable cases, and strings are kept out of IEnumerable so "abc" prints as text and
        /// not as [a,b,c]. For example, EUInfo(1001, bar/en) renders through J as "1001|bar@en".
        /// </summary>
        private static string Show(object v)
        {
            switch (v)
            {
                case null: return "null";
                case byte[] b: return BitConverter.ToString(b);
                case U.LocalizedText t: return t.Text + "@" + t.Locale;
                case F.LocalizedText t: return t.Text + "@" + t.Locale;
                case U.EUInfo e: return J(e.UnitId, e.DisplayName);
                case F.EUInfo e: return J(e.UnitId, e.DisplayName);
                case F.EnumEntry e: return J(e.Index, e.Label);
                case UA.NodeSpecifier n: return J(n.NodePath, n.UseOnline);
                case UA.ArrayIndexRange r: return r.StartIndex + ".." + r.EndIndex;
                case FA.InnerErrorInfo e: return J(e.SymbolicId, e.ErrorText);
                case F.Range<float> r: return Show(r.MinValue) + ".." + Show(r.MaxValue);
                case F.DataValue d: return d.GetType().Name + ":" + Show(d.Value);
                case IEnumerable a when !(a is string): return "[" + string.Join(",", a.Cast<object>().Select(Show)) + "]";
                // Everything else uses the invariant culture, so 1.5 prints with a dot and the
                // fixed DateTime prints as "01/02/2020 03:04:05".
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Joins the rendered parts with '|'; null parts appear as "null", and nested values
        /// recurse through Show.
        /// </summary>
        private static string J(params object[] parts)
        {
            return string.Join("|", parts.Select(Show));
        }

        // Each server value type arrives as the matching Fdi class with its value.
        [Fact]
        public void ToFdiDataValueConvertsEveryNamedType()
        {
            // Each row holds a server value, the exact Fdi class expected back and Show of its
            // Value. The Short row uses URaw and is expected to come back as an IntValue holding
            // -5. The flags value renders as "Read, Write", and each array element is converted on
            // its own.
            var rows = new (U.DataValue Source, Type Type, string Value)[]
            {
                (new U.NullValue(), typeof(F.NullValue), "null"),
                (new U.FloatValue(1.5f), typeof(F.FloatValue), "1.5"),
                (new U.DoubleValue(2.25), typeof(F.DoubleValue), "2.25"),
                (new U.ByteValue(7), typeof(F.ByteValue), "7"),
                (new U.SByteValue(-7), typeof(F.SByteValue), "-7"),
                (new U.IntValue(42), typeof(F.IntValue), "42"),
                (new URaw(U.DataType.Short, (short)-5), typeof(F.IntValue), "-5"),
                (new U.LongValue(-8L), typeof(F.LongValue), "-8"),
                (new U.UShortValue(65535), typeof(F.UShortValue), "65535"),
                (new U.UIntValue(uint.MaxValue), typeof(F.UIntValue), "4294967295"),
                (new U.ULongValue(9UL), typeof(F.ULongValue), "9"),
                (new U.DateTimeValue(Time), typeof(F.DateTimeValue), "01/02/2020 03:04:05"),
                (new U.TimeSpanValue(TimeSpan.FromMinutes(90)), typeof(F.TimeSpanValue), "01:30:00"),
                (new U.StringValue("abc"), typeof(F.StringValue), "abc"),
                (new U.BinaryValue(new byte[] { 1, 2 }), typeof(F.BinaryValue), "01-02"),
                (new U.BooleanValue(true), typeof(F.BooleanValue), "True"),
                (new U.AccessRightsValue(U.AccessRight.Read | U.AccessRight.Write), typeof(F.AccessRightsValue), "Read, Write"),
                (new U.EUInfoValue(new U.EUInfo(1001, new U.LocalizedText("bar", "en"))), typeof(F.EUInfoValue), "1001|bar@en"),
                (new U.LocalizedTextValue(new U.LocalizedText("Druck", "de")), typeof(F.LocalizedTextValue), "Druck@de"),
                (new U.ArrayValue<U.DataValue>(new U.DataValue[] { new U.IntValue(1), new U.StringValue("a"), new U.EnumValue(new U.EnumEntry(2, new U.LocalizedText("On", "en"))) }),
                    typeof(F.ArrayValue<F.DataValue>), "[IntValue:1,StringValue:a,EnumValue:2|On@en]"),
                (new U.RangeValue<float>(new U.Range<float>(new U.FloatValue(0), new U.FloatValue(100))), typeof(F.RangeValue<float>), "FloatValue:0..FloatValue:100"),
                (new U.EnumValue(new U.EnumEntry(3, new U.LocalizedText("Open", "en"))), typeof(F.EnumValue), "3|Open@en"),
            };
            foreach (var row in rows)
            {
                // Assert.IsType checks the exact type, so a base class or a subclass of the
                // expected class would fail the row.
                F.DataValue result = row.Source.ToFdiDataValue();
                Assert.IsType(row.Type, result);
                Assert.Equal(row.Value, Show(result.Value));
            }
        }

        // Each Fdi value type its branches name arrives as the matching server class with its value.
        [Fact]
        public void ToUFdiDataValueConvertsEveryNamedType()
        {
            // The reverse table has no array, range or enum rows, because those directions throw,
            // as tested below; Short again becomes IntValue.
            var rows = new (F.DataValue Source, Type Type, string Value)[]
            {
                (new F.NullValue(), typeof(U.NullValue), "null"),
                (new F.FloatValue(1.5f), typeof(U.FloatValue), "1.5"),
                (new F.DoubleValue(2.25), typeof(U.DoubleValue), "2.25"),
                (new F.ByteValue(7), typeof(U.ByteValue), "7"),
                (new F.SByteValue(-7), typeof(U.SByteValue), "-7"),
                (new F.IntValue(42), typeof(U.IntValue), "42"),
                (new FRaw(F.DataType.Short, (short)-5), typeof(U.IntValue), "-5"),
                (new F.LongValue(-8L), typeof(U.LongValue), "-8"),
                (new F.UShortValue(65535), typeof(U.UShortValue), "65535"),
                (new F.UIntValue(uint.MaxValue), typeof(U.UIntValue), "4294967295"),
                (new F.ULongValue(9UL), typeof(U.ULongValue), "9"),
                (new F.DateTimeValue(Time), typeof(U.DateTimeValue), "01/02/2020 03:04:05"),
                (new F.TimeSpanValue(TimeSpan.FromMinutes(90)), typeof(U.TimeSpanValue), "01:30:00"),
                (new F.StringValue("abc"), typeof(U.StringValue), "abc"),
                (new F.BinaryValue(new byte[] { 1, 2 }), typeof(U.BinaryValue), "01-02"),
                (new F.BooleanValue(true), typeof(U.BooleanValue), "True"),
                (new F.AccessRightsValue(F.AccessRight.Write), typeof(U.AccessRightsValue), "Write"),
                (new F.EUInfoValue(new F.EUInfo(1001, new F.LocalizedText("bar", "en"))), typeof(U.EUInfoValue), "1001|bar@en"),
                (new F.LocalizedTextValue(new F.LocalizedText("Druck", "de")), typeof(U.LocalizedTextValue), "Druck@de"),
            };
            foreach (var row in rows)
            {
                U.DataValue result = row.Source.ToUFdiDataValue();
                Assert.IsType(row.Type, result);
                Assert.Equal(row.Value, Show(result.Value));
            }
        }

        // Null inputs map to null or throw per converter; null entries are dropped and request values are copied.
        [Fact]
        public void NullListsMapToNullOrThrowAndRequestsCarryTheirValues()
        {
            // A null single value, localized text, browse list or read list maps to null, while
            // null read specifiers, write results or change notifications throw
            // ArgumentNullException.
            Assert.Null(Extension.ToFdiDataValue(null));
            Assert.Null(Extension.ToFdiLocalizedTextFromUFdiLocalizedText(null));
            Assert.Null(Extension.ToFdiBrowseResults(null));
            Assert.Null(Extension.ToFdiReadResults(null));
            Assert.Throws<ArgumentNullException>(() => Extension.ToUFdiReadSpecifiers(null));
            Assert.Throws<ArgumentNullException>(() => Extension.ToFdiWriteResult(null));
            Assert.Throws<ArgumentNullException>(() => Extension.ToFdiChangeNotificationData(null));

            // The null entry is dropped rather than kept as null, so one result remains.
            var browsed = UL(null, new UA.BrowseResult("a/b", "b", "B")).ToFdiBrowseResults();
            Assert.Equal(new[] { "a/b|b|B" }, browsed.Select(b => J(b.NodePath, b.Name, b.Label)));

            var node = new FA.NodeSpecifier("x/y", true).ToUFdiNodeSpecifier();
            Assert.Equal("x/y|True", Show(node));

            // The null entry is dropped, but a specifier with a null node is kept and maps to a
            // null node and a null range, giving "null|Label|null"; the range 2..5 carries over as
            // is.
            var reads = FL(null, new FA.ReadSpecifier(new FA.NodeSpecifier("a", true), "Value", new FA.ArrayIndexRange(2, 5)), new FA.ReadSpecifier(null, "Label", null)).ToUFdiReadSpecifiers();
            Assert.Equal(new[] { "a|True|Value|2..5", "null|Label|null" }, reads.Select(r => J(r.Node, r.Attribute, r.Range)));

            // A write whose node, value and range are all null is kept, which is why
            // w.Value?.Value guards the null value.
            var writes = FL(null, new FA.WriteSpecifier(new FA.NodeSpecifier("w", false), new F.StringValue("v"), new FA.ArrayIndexRange(0, 1)), new FA.WriteSpecifier(null, null, null)).ToUFdiWriteSpecifier();
            Assert.Equal(new[] { "w|False|v|0..1", "null|null|null" }, writes.Select(w => J(w.Node, w.Value?.Value, w.Range)));

            // Unlike the lists above, a monitored item with a null node is dropped along with the
            // null entry, so only the "m" item survives, with its range, client handle 9 and
            // sampling interval 250.
            var items = FL(null, new FA.MonitoredItemSpecifier(null, "Value", null, 1, 100), new FA.MonitoredItemSpecifier(new FA.NodeSpecifier("m", true), "Value", new FA.ArrayIndexRange(1, 3), 9, 250)).ToUFdiMoniterItemSpecifiers();
            var item = Assert.Single(items);
            Assert.Equal("m|True|Value|1..3|9|250", J(item.Node, item.Attribute, item.Range, item.ClientHandle, item.SamplingInterval));
        }

        // Inner error info needs an error text; results skip null entries; notifications keep their client handle.
        [Fact]
        public void InnerErrorInfoNeedsAnErrorTextAndNotificationsKeepTheirHandle()
        {
            // withText has both an id and a text, while idOnly has an id and a null text.
            var withText = new UA.InnerErrorInfo("E1", new U.LocalizedText("bad", "en"));
            var idOnly = new UA.InnerErrorInfo("E2", null);

            // The idOnly result keeps its value and status, but its InnerErrorInfo comes back
            // null, which is why the second row ends in "null" rather than "E2".
            var reads = UL(null, new UA.ReadResult(new U.IntValue(1), 5, Time, Time.AddSeconds(1), withText), new UA.ReadResult(null, 6, Time, Time, idOnly)).ToFdiReadResults();
            Assert.Equal(new[] { "IntValue:1|5|E1|bad@en", "null|6|null" }, reads.Select(r => J(r.Value, r.StatusCode, r.InnerErrorInfo)));
            // The fourth constructor argument (Time plus one second) must become ServerTimestamp,
            // which shows the two timestamps are not swapped.
            Assert.Equal(Time.AddSeconds(1), reads[0].ServerTimestamp);

            // Write results follow the same rule: info without a text and no info at all both give
            // null.
            var writes = UL(null, new UA.WriteResult(0, withText), new UA.WriteResult(7, idOnly), new UA.WriteResult(8, null)).ToFdiWriteResult();
            Assert.Equal(new[] { "0|E1|bad@en", "7|null", "8|null" }, writes.Select(w => J(w.ResultCode, w.InnerErrorInfo)));

            // Entries with a null value are skipped as well: the one with handle 1 is absent,
            // while handles 77 and 78 are kept.
            var changes = UL(null,
                new UA.ChangeNotificationData(null, 0, Time, Time, 1, null),
                new UA.ChangeNotificationData(new U.StringValue("s"), 2, Time, Time, 77, idOnly),
                new UA.ChangeNotificationData(new U.BooleanValue(false), 3, Time, Time, 78, withText)).ToFdiChangeNotificationData();
            Assert.Equal(new[] { "StringValue:s|2|77|null", "BooleanValue:False|3|78|E1|bad@en" },
                changes.Select(c => J(c.Value, c.StatusCode, c.ClientHandle, c.InnerErrorInfo)));
        }

        // Unknown tags, unlisted range types and Fdi array/range/enum toward the server throw.
        [Fact]
        public void UnsupportedValuesThrowInvalidOperationException()
        {
            // The undefined tag 999 fails in both directions with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new URaw((U.DataType)999, 1).ToFdiDataValue());
            Assert.Throws<InvalidOperationException>(() => new FRaw((F.DataType)999, 1).ToUFdiDataValue());
            // Ranges convert only for the listed element types: a short range fails even with null
            // bounds, and a DateTime range fails too, both with the same message.
            var range = Assert.Throws<InvalidOperationException>(() => new U.RangeValue<short>(new U.Range<short>(null, null)).ToFdiDataValue());
            Assert.Equal("Unknown DMS Data Value type.", range.Message);
            var dates = Assert.Throws<InvalidOperationException>(() => new U.RangeValue<DateTime>(new U.Range<DateTime>(new U.DateTimeValue(Time), new U.DateTimeValue(Time))).ToFdiDataValue());
            Assert.Equal("Unknown DMS Data Value type.", dates.Message);
            // Toward the server, Fdi arrays, ranges and enums are not converted and throw.
            Assert.Throws<InvalidOperationException>(() => new F.ArrayValue<F.DataValue>(new F.DataValue[] { new F.IntValue(1) }).ToUFdiDataValue());
            Assert.Throws<InvalidOperationException>(() => new F.RangeValue<int>(new F.Range<int>(new F.IntValue(0), new F.IntValue(1))).ToUFdiDataValue());
            Assert.Throws<InvalidOperationException>(() => new F.EnumValue(new F.EnumEntry(1, new F.LocalizedText("On", "en"))).ToUFdiDataValue());
        }

        // Frame lists and responses carry their values and drop null entries.
        [Fact]
        public void FrameConversionsCarryValuesAndSkipNullEntries()
        {
            // Each list starts with a null entry that must be dropped, leaving one converted pair.
            Assert.Equal(new[] { "k=v" }, UL(null, new UF.HostProperty("k", "v")).ToFdiHostProperty().Select(p => p.Key + "=" + p.Value));
            Assert.Equal(new[] { "n=1" }, FL(null, new FF.UserSetting("n", "1")).TouFdiUserSetting().Select(s => s.Name + "=" + s.Value));
            Assert.Equal(new[] { "m=2" }, UL(null, new UF.UserSetting("m", "2")).ToFdiUserSetting().Select(s => s.Name + "=" + s.Value));

            // Import and export responses keep the file handle, the path and the filter index, in
            // that order.
            var import = new UF.ImportExport.InitImportResponse("h1", "c:\\in.xml", 2).ToFdiInitImportResponse();
            Assert.Equal("h1|c:\\in.xml|2", J(import.FileHandle, import.FullyQualifiedFileName, import.SelectedFilterIndex));
            var export = new UF.ImportExport.InitExportResponse("h2", "c:\\out.xml", 3).ToFdiInitExportResponse();
            // IsType ensures that the export converts to the export response type itself.
            Assert.IsType<FF.ImportExport.InitExportResponse>(export);
            Assert.Equal("h2|c:\\out.xml|3", J(export.FileHandle, export.FullyQualifiedFileName, export.SelectedFilterIndex));

            // Standard action items carry Enabled and ActionId, and custom items add Label and
            // Descriptor.
            Assert.Equal(new[] { "True|Save" }, FL(null, new FD.StandardActionItem(true, "Save")).ToUFdiStandardActionItems().Select(a => J(a.Enabled, a.ActionId)));
            var custom = Assert.Single(FL(null, new FD.ApplicationSpecificActionItem(false, "Id", "Label", "Desc")).ToUFdiCustomActionItems());
            Assert.Equal("False|Id|Label|Desc", J(custom.Enabled, custom.ActionId, custom.Label, custom.Descriptor));
            // Audit trail notifications keep their descriptor text.
            Assert.Equal(new[] { "changed" }, FL(null, new FF.AuditTrail.AuditTrailNotification("changed")).ToUFdiAuditTrailNotification().Select(n => n.Descriptor));
        }
    }
}
