using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	public class Hl7Tests
	{
		internal const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECAPP|RECFAC|20200101120000||ADT^A01|MSG00001|P|2.5\rEVN|A01|20200101120000\rPID|1||123456^^^HOSP^MR||DOE^JOHN||19800101|M\rPV1|1|I|WARD^101^1\r";

		// A compiled schema (the marker bytes 0x07 0x02, then the schema tree) for the ADT^A01 above.
		private const string AdtSchema = "<ts name=\"HL7_2.5_ADT_A01\" docType=\"ADT_A01\" specName=\"HL7\" version=\"2.5\">" +
			"<seg tag=\"EVN\" name=\"EVN\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"EVN.1\" type=\"1\" minOccurs=\"0\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"3\"/><sde name=\"EVN.2\" type=\"3\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"26\"/></seg>" +
			"<seg tag=\"PID\" name=\"PID\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"PID.1\" type=\"3\" minOccurs=\"0\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"4\"/></seg>" +
			"<seg tag=\"PV1\" name=\"PV1\" minOccurs=\"0\" maxOccurs=\"1\"/></ts>";

		[Fact]
		public void ReaderRaisesSegmentEventsAndSelectsByXPath()
		{
			Hl7reader reader = new Hl7reader();
			List<string> segments = new List<string>();
			string message = null;
			reader.OnStartTransaction += (s, e) => message = e.Code;
			reader.OnSegment += (s, e) => segments.Add(e.Tag);
			reader.InputData = Adt;
			reader.Parse();

			Assert.Equal("ADT_A01", message);
			Assert.Equal(new[] { "EVN", "PID", "PV1" }, segments);
			reader.XPath = "/IX/TX/PID";
			Assert.Equal("PID", reader.XTag);
			Assert.Equal("DOE^JOHN", reader.XElements[4].Value);
		}

		[Fact]
		public void PlainMessagesReadAsTwoTransactionsWithoutEnvelopeWarnings()
		{
			string input = Adt + "MSH|^~\\&|SENDAPP|SENDFAC|RECAPP|RECFAC|20200101120500||ADT^A08|MSG00002|P|2.5\rPID|1||654321^^^HOSP^MR||ROE^JANE\r";
			Hl7reader reader = new Hl7reader();
			List<string> events = new List<string>();
			reader.OnStartTransaction += (s, e) => events.Add("TX " + e.ControlNumber);
			reader.OnSegment += (s, e) => events.Add(e.Tag);
			reader.OnEndTransaction += (s, e) => events.Add("/TX");
			reader.OnEndInterchange += (s, e) => events.Add("/IX");
			reader.OnWarning += (s, e) => events.Add(e.Message);
			reader.InputData = input;
			reader.Parse();
			Assert.Equal(new[] { "TX MSG00001", "EVN", "PID", "PV1", "/TX", "TX MSG00002", "PID", "/TX", "/IX" }, events);
			reader.XPath = "/IX/TX[2]/PID";
			Assert.Equal("654321^^^HOSP^MR", reader.XElements[2].Value);

			Hl7validator validator = new Hl7validator();
			validator.InputData = input;
			validator.Validate();
			Assert.Empty(validator.ValidationErrors.Cast<ValidationErrorDetail>());
		}

		[Fact]
		public void WriterOutputReadsBack()
		{
			Hl7writer writer = new Hl7writer();
			writer.StartInterchangeHeader("2.5");
			writer.StartTransactionHeader("ADT_A01");
			writer.WriteElementString("|");
			writer.WriteElementString("^~\\&");
			WriteComposite(writer, "SENDAPP");
			WriteComposite(writer, "SENDFAC");
			WriteComposite(writer, "RECAPP");
			WriteComposite(writer, "RECFAC");
			WriteComposite(writer, "20200101120000");
			writer.SkipElement();
			WriteComposite(writer, "ADT", "A01");
			writer.WriteElementString("MSG00002");
			WriteComposite(writer, "P");
			WriteComposite(writer, "2.5");
			writer.EndSegment();
			writer.StartSegment("PID");
			writer.WriteElementString("1");
			writer.SkipElement();
			WriteComposite(writer, "123456", "", "", "HOSP");
			writer.EndSegment();
			writer.CreateTransactionFooter();
			writer.CreateInterchangeFooter();
			string hl7 = writer.OutputData;
			Assert.Equal("MSH|^~\\&|SENDAPP|SENDFAC|RECAPP|RECFAC|20200101120000||ADT^A01|MSG00002|P|2.5\rPID|1||123456^^^HOSP\r", hl7);

			Hl7reader reader = new Hl7reader();
			string control = null;
			reader.OnStartTransaction += (s, e) => control = e.ControlNumber;
			reader.InputData = hl7;
			reader.Parse();
			Assert.Equal("MSG00002", control);
			reader.XPath = "/IX/TX/PID";
			Assert.Equal("123456^^^HOSP", reader.XElements[2].Value);
		}

		[Fact]
		public void TranslatorTurnsHl7IntoXmlAndBack()
		{
			Hl7translator toXml = new Hl7translator();
			toXml.InputFormat = Hl7translatorInputFormats.hifHL7;
			toXml.OutputFormat = Hl7translatorOutputFormats.hofXML;
			toXml.InputData = Adt;
			toXml.Translate();
			string xml = toXml.OutputData;
			Assert.Contains("<PID05.2>JOHN</PID05.2>", xml);

			Hl7translator toHl7 = new Hl7translator();
			toHl7.InputFormat = Hl7translatorInputFormats.hifXML;
			toHl7.OutputFormat = Hl7translatorOutputFormats.hofHL7;
			toHl7.Suffix = Hl7translatorSuffixes.suffixNone;
			toHl7.InputData = xml;
			toHl7.Translate();
			Assert.Equal(Adt, toHl7.OutputData);
		}

		// A repeated field cannot be written to XML while no RepetitionChar is set; the fields after it
		// are still written.
		[Fact]
		public void TranslatorWritesTheFieldsAfterOneItCannotWrite()
		{
			Hl7translator toXml = new Hl7translator { InputFormat = Hl7translatorInputFormats.hifHL7, OutputFormat = Hl7translatorOutputFormats.hofXML };
			toXml.InputData = Adt.Replace("123456^^^HOSP^MR", "123456^^^HOSP^MR~654321^^^HOSP^MR");
			toXml.Translate();
			Assert.Contains("<PID05.2>JOHN</PID05.2>", toXml.OutputData);
		}

		[Fact]
		public void ValidatorReportsFieldTooLong()
		{
			string schema = Path.Combine(Path.GetTempPath(), "ibe200-adt.bin");
			File.WriteAllBytes(schema, new byte[] { 7, 2 }.Concat(Encoding.UTF8.GetBytes(AdtSchema)).ToArray());
			Hl7validator validator = new Hl7validator();
			validator.LoadSchema(schema);
			validator.InputData = Adt;
			validator.Validate();
			Assert.DoesNotContain(validator.ValidationErrors.Cast<ValidationErrorDetail>(), e => e.ErrorCode == 11);

			validator.Reset();
			validator.LoadSchema(schema);
			validator.InputData = Adt.Replace("PID|1|", "PID|12345|");
			validator.Validate();
			Assert.Contains(validator.ValidationErrors.Cast<ValidationErrorDetail>(), e => e.ErrorCode == 11 && e.SegmentTag == "PID" && e.Message.Contains("length (5)"));
		}

		private static void WriteComposite(Hl7writer writer, params string[] components)
		{
			writer.StartElement();
			foreach (string component in components)
			{
				if (component.Length == 0)
				{
					writer.SkipComponent();
				}
				else
				{
					writer.WriteComponentString(component);
				}
			}
			writer.EndElement();
		}
	}
}
