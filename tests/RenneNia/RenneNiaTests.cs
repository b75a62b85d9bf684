/*
 * Unit tests for the RenneNia helpers that convert mapped values, format values, read row settings
 * from view XML and keep connection passwords. MappingUtils.GetFormattedValue takes the raw text,
 * several type and format strings and a column name. It returns the converted value, or throws an
 * exception that names the column. The XMLUtils test builds a small view document in which a row
 * attribute can come from an earlier row or from the options. TM1Connection is checked to
 * round-trip its password through its encrypted property.
 */
using System;
using System.Xml;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class MappingUtilsTests
    {
        [Fact]
        public void NumericMappingEvaluatesTheExpression()
        {
            // The text 2*3+1 is evaluated as an expression, and the result comes back as the
            // double 7.
            Assert.Equal(7.0, MappingUtils.GetFormattedValue("2*3+1", "numeric", "numeric", "", "", "", "", "Amount"));
        }

        [Fact]
        public void BooleanOutputUsesTheCustomFormat()
        {
            // The comma splits the custom format into two parts: 1 selects the first and 0 the
            // second.
            Assert.Equal("Yes", MappingUtils.GetFormattedValue("1", "string", "numeric", "Yes,No", "boolcustom", "", "", "Flag"));
            Assert.Equal("No", MappingUtils.GetFormattedValue("0", "string", "numeric", "Yes,No", "boolcustom", "", "", "Flag"));
        }

        [Fact]
        public void NumericDateIsReadAsAnOADate()
        {
            var date = (DateTime)MappingUtils.GetFormattedValue("43831", "date", "numeric", "", "", "", "", "Day");
            // The number 43831 is read as an OLE Automation date, which is 1 January 2020.
            Assert.Equal(new DateTime(2020, 1, 1), date);
        }

        [Fact]
        public void ConversionErrorNamesTheColumn()
        {
            var e = Assert.Throws<Exception>(() => MappingUtils.GetFormattedValue("abc", "date", "numeric", "", "", "", "", "Day"));
            // The column name appears in square brackets in the message.
            Assert.Contains("[Day]", e.Message);
        }
    }

    public class FormatUtilsTests
    {
        [Fact]
        public void TM1DateFormatBecomesADotNetFormat()
        {
            string formattedType = "";
            // The value goes in as an OADate double, and the ref argument reports the kind of
            // result, here date.
            string text = FormatUtils.GetFormattedValue("b:yyyy-mm-dd\f1.0.6", (object)new DateTime(2021, 3, 4).ToOADate(), ref formattedType);
            Assert.Equal("2021-03-04", text);
            Assert.Equal("date", formattedType);
        }

        [Fact]
        public void AutoNumberFormatFillsPlaceholderOrAppends()
        {
            Assert.Equal("Item5", FormatUtils.ApplyAutoNumberFormat(5, "Item{0}"));
            Assert.Equal("Item5", FormatUtils.ApplyAutoNumberFormat(5, "Item"));
            Assert.Equal("P1-3", FormatUtils.ApplyAutoNumberFormat(3, "Parent.ID-{0}", "M", "P1"));
        }
    }

    public class XMLUtilsTests
    {
        [Fact]
        public void RowAttributeIsInheritedFromAnEarlierRowThenFromTheRowOptions()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<View><Rows><Row><Region Total='Yes'/></Row><Row><Region/></Row></Rows>" +
                        "<Options><Option DimName='Region Dim' Total='No' Sort='asc'/></Options></View>");
            XmlNode rows = doc.SelectSingleNode("//Rows");
            XmlNode secondRegion = doc.SelectNodes("//Row")[1].FirstChild;
            XmlNode options = doc.SelectSingleNode("//Options");

            // The second row's Region has no Total, so the value is taken from the first row's
            // Region rather than from the options.
            Assert.Equal("Yes", XMLUtils.XmlGetRowDimensionAttributeValue("RegionDim", "Total", secondRegion, rows, options));
            // Sort exists only on the option whose DimName is Region Dim, and the name Region-Dim
            // still reaches it.
            Assert.Equal("asc", XMLUtils.XmlGetRowDimensionAttributeValue("Region-Dim", "Sort", secondRegion, rows, options));
            // A dimension with no row value and no matching option yields an empty string, not
            // null.
            Assert.Equal("", XMLUtils.XmlGetRowDimensionAttributeValue("Other", "Sort", secondRegion, rows, options));
        }

        [Fact]
        public void LegalXmlStringEscapesOnce()
        {
            // An existing &amp; is left as it is, and only the bare ampersand is escaped.
            Assert.Equal("a &amp; b &amp; c", XMLUtils.GetLegalXMLString("a &amp; b & c"));
            // The search goes down through nested levels and matches the name without regard to
            // case.
            Assert.Equal("x", XMLUtils.FindChildRecursive(Load("<a><b><X/></b></a>"), "x").LocalName.ToLower());
        }

        private static XmlNode Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }
    }

    public class TM1ConnectionTests
    {
        [Fact]
        public void PasswordIsKeptEncryptedAndReadsBack()
        {
            var connection = new TM1Connection { Password = "s3cret" };
            // Setting Password stores an encrypted form, and a new connection given only that form
            // decrypts it back.
            Assert.NotEqual("s3cret", connection.PasswordEncrypted);

            var copy = new TM1Connection { PasswordEncrypted = connection.PasswordEncrypted };
            Assert.Equal("s3cret", copy.Password);
        }
    }
}
