using System.Collections.Generic;
using System.IO;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	public class EdifactTests
	{
		/// <summary>
		/// The UNA segment sets the separators: ':' between components, '+' between elements, '.'
		/// as the decimal mark, '?' as the release character and ''' to end a segment.
		/// </summary>
		internal const string Orders = "UNA:+.? 'UNB+UNOA:3+SENDER+RECEIVER+200101:1000+1'UNH+1+ORDERS:D:96A:UN'BGM+220+PO123+9'DTM+137:20200101:102'NAD+BY+123456::9'LIN+1++4000862141404:EN'QTY+21:10'UNS+S'UNT+8+1'UNZ+1+1'";

		// A small SEF schema for the ORDERS message above.
		internal const string OrdersSef = ".VER 1.6\n.INI\nORDERS,,D 96A,UN\n.SETS\nORDERS=^[UNH,M][BGM,M][DTM,M,35]{10[NAD,M]}{200[LIN,M][QTY,C,10]}^[UNS,M][UNT,M]\n" +
			".SEGS\nUNH=[0062,M][S009,M]\nBGM=[C002][1004][1225]\nDTM=[C507,M]\nNAD=[3035,M][C082]\nLIN=[1082][1229][C212]\nQTY=[C186,M]\nUNS=[0081,M]\nUNT=[0074,M][0062,M]\n" +
			".COMS\nS009=[0065,M][0052,M][0054,M][0051,M]\nC002=[1001][1131][3055][1000]\nC507=[2005,M][2380][2379]\nC082=[3039,M][1131][3055]\nC212=[7140][7143]\nC186=[6063,M][6060,M]\n" +
			".ELMS\n0062=AN,1,14\n0065=ID,1,6\n0052=ID,1,3\n0054=ID,1,3\n0051=ID,1,2\n1001=AN,1,3\n1131=AN,1,3\n3055=ID,1,3\n1000=AN,1,35\n1004=AN,1,35\n1225=ID,1,3\n" +
			"2005=ID,1,3\n2380=AN,1,35\n2379=ID,1,3\n3035=ID,1,3\n3039=AN,1,35\n1082=N,1,6\n1229=ID,1,3\n7140=AN,1,35\n7143=ID,1,3\n6063=ID,1,3\n6060=N,1,15\n0081=ID,1,1\n0074=N,1,6\n";

		[Fact]
		public void ReaderRaisesSegmentEventsAndSelectsByXPath()
		{
			Edifactreader reader = new Edifactreader();
			List<string> segments = new List<string>();
			string transaction = null;
			reader.OnStartTransaction += (s, e) => transaction = e.Code;
			reader.OnSegment += (s, e) => segments.Add(e.Tag);
			reader.InputData = Orders;
			reader.Parse();

			Assert.Equal("ORDERS", transaction);
			// UNB, UNH, UNT and UNZ raise no segment event, so only the body segments are listed.
			Assert.Equal(new[] { "BGM", "DTM", "NAD", "LIN", "QTY", "UNS" }, segments);
			reader.XPath = "/IX/TX/NAD";
			Assert.Equal("NAD", reader.XTag);
			Assert.Equal("BY", reader.XElements[0].Value);
			// A composite element's value is its whole text, component separators included.
			Assert.Equal("123456::9", reader.XElements[1].Value);
		}

		[Fact]
		public void WriterOutputReadsBack()
		{
			Edifactwriter writer = new Edifactwriter();
			writer.StartInterchangeHeader("D96A");
			WriteComposite(writer, "UNOA", "3");
			WriteComposite(writer, "SENDER");
			WriteComposite(writer, "RECEIVER");
			WriteComposite(writer, "200101", "1000");
			writer.WriteElementString("1");
			writer.EndSegment();
			writer.StartTransactionHeader("ORDERS");
			writer.WriteElementString("1");
			WriteComposite(writer, "ORDERS", "D", "96A", "UN");
			writer.EndSegment();
			writer.StartSegment("BGM");
			writer.WriteElementString("220");
			// '?' is the release character, so the writer has to escape it as "??", as checked
			// below.
			writer.WriteElementString("PO?123");
			writer.EndSegment();
			writer.CreateTransactionFooter();
			writer.CreateInterchangeFooter();
			string edi = writer.OutputData;
			// UNT counts UNH, BGM and UNT itself, giving 3.
			Assert.Contains("BGM+220+PO??123'UNT+3+1'UNZ+1+1'", edi);

			Edifactreader reader = new Edifactreader();
			int transactionCount = -1;
			// The control number matches the "1" written as the last UNB element.
			reader.OnEndInterchange += (s, e) => Assert.Equal("1", e.ControlNumber);
			reader.OnEndTransaction += (s, e) => transactionCount = e.Count;
			reader.InputData = edi;
			reader.Parse();
			Assert.Equal(3, transactionCount);
			reader.XPath = "/IX/TX/BGM";
			// On reading back, the release character is removed again.
			Assert.Equal("PO?123", reader.XElements[1].Value);
		}

		[Theory]
		[InlineData(EdifacttranslatorOutputFormats.eofXML, EdifacttranslatorInputFormats.eifXML, "<DTM01.2>20200101</DTM01.2>")]
		[InlineData(EdifacttranslatorOutputFormats.eofJSON, EdifacttranslatorInputFormats.eifJSON, "\"DTM01.2\":{\"value\":\"20200101\"}")]
		public void TranslatorTurnsEdifactIntoXmlOrJsonAndBack(EdifacttranslatorOutputFormats format, EdifacttranslatorInputFormats back, string expected)
		{
			Edifacttranslator toText = new Edifacttranslator();
			toText.InputFormat = EdifacttranslatorInputFormats.eifEDIFACT;
			toText.OutputFormat = format;
			toText.InputData = Orders;
			toText.Translate();
			string text = toText.OutputData;
			Assert.Contains(expected, text);

			Edifacttranslator toEdi = new Edifacttranslator();
			toEdi.InputFormat = back;
			toEdi.OutputFormat = EdifacttranslatorOutputFormats.eofEDIFACT;
			// No suffix means no line break after each segment, so the output can match Orders
			// exactly.
			toEdi.Suffix = EdifacttranslatorSuffixes.suffixNone;
			toEdi.InputData = text;
			toEdi.Translate();
			Assert.Equal(Orders, toEdi.OutputData);
		}

		[Fact]
		public void ValidatorReportsMissingMandatorySegment()
		{
			string schema = Path.Combine(Path.GetTempPath(), "ibe200-orders.sef");
			File.WriteAllText(schema, OrdersSef);
			Edifactvalidator validator = new Edifactvalidator();
			validator.LoadSchema(schema);
			validator.InputData = Orders;
			validator.Validate();
			Assert.Equal(0, validator.ValidationErrors.Count);

			validator.Reset();
			validator.LoadSchema(schema);
			// UNT's segment count drops from 8 to 7 along with BGM, so the only error left is the
			// missing mandatory segment.
			validator.InputData = Orders.Replace("BGM+220+PO123+9'", "").Replace("UNT+8", "UNT+7");
			validator.Validate();
			ValidationErrorDetail error = Assert.Single(validator.ValidationErrors);
			Assert.Equal(30, error.ErrorCode);
			Assert.Contains("BGM", error.Message);
		}

		private static void WriteComposite(Edifactwriter writer, params string[] components)
		{
			writer.StartElement();
			foreach (string component in components)
			{
				writer.WriteComponentString(component);
			}
			writer.EndElement();
		}
	}
}
