using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint;
using TALNEDOR.SharePoint.Shared;
using TALNEDOR.SharePoint.Shared.Datasource;
using Xunit;

namespace TALNEDOR.Tests
{
    /// <summary>004: the field and filter model: field wrappers, typed values, CAML for filters, the hash list.</summary>
    public class FieldModelTests
    {
        private static SPField NewsField(string title)
        {
            TestFarm.Example();
            return new SPSite("http://localhost/sites/news").RootWeb.Lists["Projects"].Fields[title];
        }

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
            Assert.Equal(12.5, number.GetTypedValue(12.5.ToString(CultureInfo.CurrentCulture)));
            Assert.Null(number.GetTypedValue("twelve"));
            var boolean = new WSSFieldBoolean("b");
            Assert.Equal(true, boolean.GetTypedValue("1"));
            Assert.Equal(false, boolean.GetTypedValue("true"));
            Assert.Equal("1", boolean.GetTypedValueAsString(true));
            Assert.Equal("True", boolean.GetTypedValueFormatted(true));
            Assert.Equal("Bob de Vries", new WSSFieldUser("u").GetTypedValueFormatted("3;#Bob de Vries"));
            Assert.Equal("Red; Blue", new WSSFieldMultiChoice("m").GetTypedValue(";#Red;#Blue;#"));
            Assert.Equal("Docs/a.txt", new WSSFieldFile("f").GetTypedValue("1;#Docs/a.txt"));
            Assert.Equal(new DateTime(2026, 12, 31), new FieldDateTime("d").GetTypedValue(new DateTime(2026, 12, 31).ToString(CultureInfo.CurrentCulture)));
            Assert.Equal("2026-3-5", new FieldDateTime("d").GetFilterValue(new DateTime(2026, 3, 5).ToString(CultureInfo.CurrentCulture)));
            var currency = (WSSFieldCurrency)FieldFactory.GetField(NewsField("Budget"));
            Assert.Equal("C2", currency.DataFormatString);
            Assert.Equal(1500.5, currency.GetTypedValue("1500.5"));
            Assert.Equal("$1,500.50", currency.GetTypedValueFormatted("1500.5"));
            Assert.Equal("{0:N2}", WSSFieldNumber.GetFormatString(false, SPNumberFormatTypes.TwoDecimals));
            Assert.Equal("{0:P0}", WSSFieldNumber.GetFormatString(true, SPNumberFormatTypes.NoDecimal));
            Assert.Equal(typeof(Uri), new FieldUrl("LinkUrl").DataType);
            Assert.False(Field.IsFieldId("-1"));
            Assert.True(Field.IsFieldId("ProjectCode"));
        }

        private static Filter NewFilter(Field field, FilterOperator op, FilterOperand operand, params string[] values)
        {
            var filter = new Filter(field) { FilterOperator = op, FilterOperand = operand };
            foreach (string value in values)
            {
                filter.FilterValues.Add(new FilterValue(value));
            }
            return filter;
        }

        [Theory]
        [InlineData(FilterOperator.Equals, "Eq")]
        [InlineData(FilterOperator.NotEqual, "Neq")]
        [InlineData(FilterOperator.Contains, "Contains")]
        [InlineData(FilterOperator.BeginsWith, "BeginsWith")]
        [InlineData(FilterOperator.Bigger, "Gt")]
        [InlineData(FilterOperator.BiggerOrEqual, "Geq")]
        [InlineData(FilterOperator.Smaller, "Lt")]
        [InlineData(FilterOperator.SmallerOrEqual, "Leq")]
        public void AFilterBecomesTheCamlElementOfItsOperator(FilterOperator op, string element)
        {
            var filters = new Filters { NewFilter(new FieldNumber("Budget") { Name = "Budget" }, op, FilterOperand.And, "800") };
            Assert.Equal("<" + element + "><FieldRef Name=\"Budget\" /><Value Type=\"Number\">800</Value></" + element + ">", FiltersToCAML.GetCAML(filters));
        }

        [Fact]
        public void ValuesJoinByTheirOperandAndFiltersByAnd()
        {
            var code = new FieldText("ProjectCode") { Name = "ProjectCode" };
            var filters = new Filters
            {
                NewFilter(code, FilterOperator.Equals, FilterOperand.Or, "P-100", "P-200", "P<3"),
                NewFilter(new FieldDateTime("DueDate") { Name = "DueDate" }, FilterOperator.Smaller, FilterOperand.And, new DateTime(2027, 1, 2).ToString(CultureInfo.CurrentCulture))
            };
            Assert.Equal("<And><Or><Eq><FieldRef Name=\"ProjectCode\" /><Value Type=\"Text\">P-100</Value></Eq><Or><Eq><FieldRef Name=\"ProjectCode\" /><Value Type=\"Text\">P-200</Value></Eq><Eq><FieldRef Name=\"ProjectCode\" /><Value Type=\"Text\">P&lt;3</Value></Eq></Or></Or>"
                + "<Lt><FieldRef Name=\"DueDate\" /><Value Type=\"DateTime\">2027-1-2</Value></Lt></And>", FiltersToCAML.GetCAML(filters));
            Assert.Equal(string.Empty, FiltersToCAML.GetCAML(new Filters { NewFilter(code, FilterOperator.Equals, FilterOperand.And) }));
        }

        [Fact]
        public void AHashListFindsItemsByIdAndKeepsTheirOrder()
        {
            var fields = new Fields { new FieldText("b") { Name = "B", DisplayName = "Same" }, new FieldText("a") { Name = "A", DisplayName = "same" } };
            Assert.True(fields.Contains("a"));
            Assert.False(fields.Contains("c"));
            Assert.Null(fields["c"]);
            Assert.Equal("A", fields["a"].Name);
            Assert.Equal(new[] { "b", "a" }, fields.Cast<Field>().Select(f => f.Id));
            Assert.Equal(2, fields.GetFieldsWithDisplayName("SAME").Count);
            Assert.Equal("b", fields.GetFirstFieldWithName("b").Id);
        }
    }
}
