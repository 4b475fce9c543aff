/*
 * Checks the field and filter model against the example farm's Projects list and against wrappers
 * built directly. The factory maps each SharePoint field to a wrapper class. The wrappers parse
 * raw strings into typed values and format them back. A list filter becomes a CAML condition, and
 * the field collection finds fields by display name or by name. Every test that reads the farm
 * calls TestFarm.Example before opening a site.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using Microsoft.SharePoint;
using TALNEDOR.SharePoint.Shared;
using TALNEDOR.WebParts;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>004: the field and filter model: field wrappers, typed values, CAML for filters, the field collection.</summary>
    public class FieldModelTests
    {
        /// <summary>
        /// Looks a field up by display name in the Projects list of the example news site, after
        /// TestFarm.Example has run.
        /// </summary>
        private static SPField NewsField(string title)
        {
            TestFarm.Example();
            return new SPSite("http://localhost/sites/news").RootWeb.Lists["Projects"].Fields[title];
        }

        /// <summary>
        /// The wrapper's Id is the internal name: 'Due Date' gives DueDate and 'Created By' gives
        /// Author. InternalId is the field GUID in braces ('B' format). Content Type yields the
        /// plain Field class itself, because Assert.IsType checks the exact type and not a
        /// subclass.
        /// </summary>
        [Theory]
        [InlineData("ID", typeof(WSSFieldNumber), "ID")]
        [InlineData("Budget", typeof(WSSFieldCurrency), "Budget")]
        [InlineData("Due Date", typeof(WSSFieldDateTime), "DueDate")]
        [InlineData("Created By", typeof(WSSFieldUser), "Author")]
        [InlineData("Project Code", typeof(WSSFieldText), "ProjectCode")]
        [InlineData("Content Type", typeof(Field), "ContentType")]
        public void TheFactoryWrapsEachFieldTypeAndKeysItByInternalName(string title, Type wrapper, string id)
        {
            SPField spField = NewsField(title);
            Field field = FieldFactory.GetField(spField);
            Assert.IsType(wrapper, field);
            Assert.Equal(id, field.Id);
            Assert.Equal(spField.Id.ToString("B"), field.InternalId);
            Assert.Equal(title, field.DisplayName);
        }

        [Fact]
        public void FieldsTypeAndFormatTheirValues()
        {
            var number = new FieldNumber("n");
            // The number is parsed with the current culture, so the input is formatted the same
            // way. Text that does not parse gives null rather than an exception.
            Assert.Equal(12.5, number.GetTypedValue(12.5.ToString(CultureInfo.CurrentCulture)));
            Assert.Null(number.GetTypedValue("twelve"));
            var boolean = new WSSFieldBoolean("b");
            // Only "1" reads as true; the word "true" reads as false. True is written back as "1"
            // but shown as "True".
            Assert.Equal(true, boolean.GetTypedValue("1"));
            Assert.Equal(false, boolean.GetTypedValue("true"));
            Assert.Equal("1", boolean.GetTypedValueAsString(true));
            Assert.Equal("True", boolean.GetTypedValueFormatted(true));
            // A user value in the 'id;#name' form is shown as the name part alone.
            Assert.Equal("Bob de Vries", new WSSFieldUser("u").GetTypedValueFormatted("3;#Bob de Vries"));
            // Multi-choice values stored between ';#' separators are joined with '; '. A file
            // value drops its leading 'id;#' part.
            Assert.Equal("Red; Blue", new WSSFieldMultiChoice("m").GetTypedValue(";#Red;#Blue;#"));
            Assert.Equal("Docs/a.txt", new WSSFieldFile("f").GetTypedValue("1;#Docs/a.txt"));
            Assert.Equal(new DateTime(2026, 12, 31), new FieldDateTime("d").GetTypedValue(new DateTime(2026, 12, 31).ToString(CultureInfo.CurrentCulture)));
            // A date filter value comes out in ISO year-month-day form, whatever the current
            // culture's date format is.
            Assert.Equal("2026-03-05", new FieldDateTime("d").GetFilterValue(new DateTime(2026, 3, 5).ToString(CultureInfo.CurrentCulture)));
            // The currency wrapper is built from the real Budget field. Its raw value uses a dot
            // as decimal separator, unlike the culture-formatted number above. The formatted
            // output has a dollar sign, a thousands separator and two decimals.
            var currency = (WSSFieldCurrency)FieldFactory.GetField(NewsField("Budget"));
            Assert.Equal(1500.5, currency.GetTypedValue("1500.5"));
            Assert.Equal("$1,500.50", currency.GetTypedValueFormatted("1500.5"));
        }

        [Fact]
        public void AFilterOnAListFieldJoinsItsNonEmptyValuesByOrAndTypesThem()
        {
            TestFarm.Example();
            SPList projects = new SPSite("http://localhost/sites/news").RootWeb.Lists["Projects"];
            Func<string[], ReadOnlyCollection<string>> values = v => new ReadOnlyCollection<string>(v);
            // Empty values are dropped, so four inputs give three Eq terms nested as Or(a, Or(b,
            // c)). Values are XML-escaped ('P<3' becomes 'P&lt;3'), and FieldRef carries the
            // internal name, not the display name.
            Assert.Equal("<Or><Eq><FieldRef Name=\"ProjectCode\" /><Value Type=\"Text\">P-100</Value></Eq><Or><Eq><FieldRef Name=\"ProjectCode\" /><Value Type=\"Text\">P-200</Value></Eq><Eq><FieldRef Name=\"ProjectCode\" /><Value Type=\"Text\">P&lt;3</Value></Eq></Or></Or>",
                ListSupport.GetCAML(projects, "Project Code", values(new[] { "P-100", "", "P-200", "P<3" })));
            // The date is rewritten to ISO form and typed DateTime, and the Budget value is typed
            // Currency. Each single value gives a bare Eq with no Or.
            Assert.Equal("<Eq><FieldRef Name=\"DueDate\" /><Value Type=\"DateTime\">2027-01-02</Value></Eq>",
                ListSupport.GetCAML(projects, "Due Date", values(new[] { new DateTime(2027, 1, 2).ToString(CultureInfo.CurrentCulture) })));
            Assert.Equal("<Eq><FieldRef Name=\"Budget\" /><Value Type=\"Currency\">800</Value></Eq>", ListSupport.GetCAML(projects, "Budget", values(new[] { "800" })));
            // When every value is empty, no condition is built and the result is an empty string.
            Assert.Equal(string.Empty, ListSupport.GetCAML(projects, "Project Code", values(new[] { "" })));
        }

        [Fact]
        public void FieldsAreFoundByDisplayNameIgnoringCaseAndByName()
        {
            var fields = new Fields { new FieldText("b") { Name = "B", DisplayName = "Same" }, new FieldText("a") { Name = "A", DisplayName = "same" } };
            // Display names that differ only in case both match 'SAME'.
            Assert.Equal(2, fields.GetFieldsWithDisplayName("SAME").Count);
            // This returns the field whose Id is "b", although that field's Name property is "B".
            Assert.Equal("b", fields.GetFirstFieldWithName("b").Id);
        }
    }
}
