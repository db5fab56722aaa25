using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	public class X12TradacomsVdaTests
	{
		private const string Po850 = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *200101*1253*U*00401*000000001*0*T*>~" +
			"GS*PO*SENDER*RECEIVER*20200101*1253*1*X*004010~ST*850*0001~BEG*00*SA*PO123**20200101~PO1*1*10*EA*9.95**VP*ABC~CTT*1~SE*5*0001~GE*1*1~IEA*1*000000001~";

		// A small SEF schema for the 850 above.
		private const string Po850Sef = ".VER 1.6\n.INI\n850,,004 010,X\n.SETS\n850=^[ST,M][BEG,M]{100000[PO1,M]}^[CTT,M][SE,M]\n" +
			".SEGS\nST=[143,M][329,M]\nBEG=[353,M][92,M][324,M][328][373,M]\nPO1=[350][330][355][212][639][235][234]\nCTT=[354,M]\nSE=[96,M][329,M]\n" +
			".ELMS\n143=ID,3,3\n329=AN,4,9\n353=ID,2,2\n92=ID,2,2\n324=AN,1,22\n328=AN,1,30\n373=DT,8,8\n350=AN,1,20\n330=R,1,15\n355=ID,2,2\n212=R,1,17\n" +
			"639=ID,2,2\n235=ID,2,2\n234=AN,1,48\n354=N0,1,6\n96=N0,1,10\n";

		private const string OrdHdr = "STX=ANA:1+5000000000000:SENDER+5010000000000:RECEIVER+200101:120000+REF1'MHD=1+ORDHDR:9'TYP=0430+NEW-ORDERS'SDT=5000000000000:SUPPLIER'MTR=4'END=1'";

		// A compiled schema for the ORDHDR above (a SEF file cannot name the one-character TRADACOMS version).
		private const string OrdHdrSchema = "<ts name=\"ORDHDR\" docType=\"ORDHDR\" specName=\"TRADACOMS\" version=\"9\">" +
			"<seg tag=\"MHD\" name=\"MHD\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"MHD01\" type=\"3\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"12\"/><cde name=\"MHD02\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"MHD02.1\" type=\"3\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"6\"/><sde name=\"MHD02.2\" type=\"3\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"1\"/></cde></seg>" +
			"<seg tag=\"TYP\" name=\"TYP\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"TYP01\" type=\"3\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"4\" maxLen=\"4\"/><sde name=\"TYP02\" type=\"3\" minOccurs=\"0\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"12\"/></seg>" +
			"<seg tag=\"SDT\" name=\"SDT\" minOccurs=\"1\" maxOccurs=\"1\"><cde name=\"SDT01\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"SDT01.1\" type=\"3\" minOccurs=\"0\" maxOccurs=\"1\" minLen=\"13\" maxLen=\"13\"/><sde name=\"SDT01.2\" type=\"3\" minOccurs=\"0\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"17\"/></cde></seg>" +
			"<seg tag=\"MTR\" name=\"MTR\" minOccurs=\"1\" maxOccurs=\"1\"><sde name=\"MTR01\" type=\"1\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"1\" maxLen=\"10\"/></seg></ts>";

		private const string Vda511 = "511011234567899876543210000100002200101" + "\r\n" + "51201CALL00001200101" + "\r\n" + "519010000003" + "\r\n";

		// A compiled schema for the VDA records above (Padded fills each to 128 characters): the 3-digit
		// record type, then fixed-width fields.
		private static readonly string VdaSchema = "<ts name=\"511\" docType=\"511\" specName=\"VDA\" version=\"01\">" +
			"<seg tag=\"511\" name=\"511\" minOccurs=\"1\" maxOccurs=\"1\">" + Field("51102", 2) + Field("51103", 9) + Field("51104", 9) + Field("51105", 5) + Field("51106", 5) + Field("51107", 6) + Field("51108", 89) + "</seg>" +
			"<seg tag=\"512\" name=\"512\" minOccurs=\"1\" maxOccurs=\"1\">" + Field("51202", 2) + Field("51203", 9) + Field("51204", 6) + Field("51205", 108) + "</seg>" +
			"<seg tag=\"519\" name=\"519\" minOccurs=\"1\" maxOccurs=\"1\">" + Field("51902", 2) + Field("51903", 7) + Field("51904", 116) + "</seg></ts>";

		[Fact]
		public void X12ReaderParsesAn850()
		{
			X12reader reader = new X12reader();
			List<string> segments = new List<string>();
			string transaction = null;
			reader.OnStartTransaction += (s, e) => transaction = e.Code;
			reader.OnSegment += (s, e) => segments.Add(e.Tag);
			reader.InputData = Po850;
			reader.Parse();

			Assert.Equal("850", transaction);
			Assert.Equal(new[] { "BEG", "PO1", "CTT" }, segments);
			reader.XPath = "/IX/FG/TX/BEG";
			Assert.Equal("BEG", reader.XTag);
			Assert.Equal("PO123", reader.XElements[2].Value);
		}

		[Fact]
		public void X12WriterWritesAn850ThatReadsBack()
		{
			X12writer writer = new X12writer();
			writer.StartInterchangeHeader("004010");
			foreach (string element in new[] { "00", "          ", "00", "          ", "ZZ", "SENDER         ", "ZZ", "RECEIVER       ", "200101", "1253", "U", "00401", "000000001", "0", "T", ">" })
			{
				writer.WriteElementString(element);
			}
			writer.EndSegment();
			writer.StartFunctionalGroupHeader();
			foreach (string element in new[] { "PO", "SENDER", "RECEIVER", "20200101", "1253", "1", "X", "004010" })
			{
				writer.WriteElementString(element);
			}
			writer.EndSegment();
			writer.StartTransactionHeader("850");
			writer.WriteElementString("850");
			writer.WriteElementString("0001");
			writer.EndSegment();
			writer.StartSegment("BEG");
			writer.WriteElementString("00");
			writer.WriteElementString("SA");
			writer.WriteElementString("PO456");
			writer.SkipElement();
			writer.WriteElementString("20200101");
			writer.EndSegment();
			writer.CreateTransactionFooter();
			writer.CreateFunctionalGroupFooter();
			writer.CreateInterchangeFooter();
			string edi = writer.OutputData;
			Assert.Equal(Po850.Replace("BEG*00*SA*PO123**20200101~PO1*1*10*EA*9.95**VP*ABC~CTT*1~SE*5", "BEG*00*SA*PO456**20200101~SE*3"), edi);

			X12reader reader = new X12reader();
			int segmentCount = -1;
			reader.OnEndTransaction += (s, e) => segmentCount = e.Count;
			reader.InputData = edi;
			reader.Parse();
			Assert.Equal(3, segmentCount);
			reader.XPath = "/IX/FG/TX/BEG";
			Assert.Equal("PO456", reader.XElements[2].Value);
		}

		[Fact]
		public void X12TranslatorTurnsX12IntoXmlAndBack()
		{
			X12translator toXml = new X12translator();
			toXml.InputFormat = X12translatorInputFormats.xifX12;
			toXml.OutputFormat = X12translatorOutputFormats.xofXML;
			toXml.InputData = Po850;
			toXml.Translate();
			string xml = toXml.OutputData;
			Assert.Contains("<BEG03>PO123</BEG03>", xml);

			X12translator toX12 = new X12translator();
			toX12.InputFormat = X12translatorInputFormats.xifXML;
			toX12.OutputFormat = X12translatorOutputFormats.xofX12;
			toX12.Suffix = X12translatorSuffixes.suffixNone;
			toX12.InputData = xml;
			toX12.Translate();
			Assert.Equal(Po850, toX12.OutputData);
		}

		// The rules file is closed once read, so it can be written again.
		[Fact]
		public void X12TranslatorClosesTheRenamingRulesFile()
		{
			string rules = Path.Combine(Path.GetTempPath(), "ibe200-rules.txt");
			File.WriteAllText(rules, "BEG:BEGIN\r\n");
			new X12translator().LoadRenamingRules(rules);
			File.WriteAllText(rules, "BEG:START\r\n");
		}

		[Fact]
		public void X12ValidatorReportsMissingMandatorySegment()
		{
			string schema = Path.Combine(Path.GetTempPath(), "ibe200-850.sef");
			File.WriteAllText(schema, Po850Sef);
			X12validator validator = new X12validator();
			validator.LoadSchema(schema);
			validator.InputData = Po850;
			validator.Validate();
			Assert.Equal(0, validator.ValidationErrors.Count);

			validator.Reset();
			validator.LoadSchema(schema);
			validator.InputData = Po850.Replace("BEG*00*SA*PO123**20200101~", "").Replace("SE*5", "SE*4");
			validator.Validate();
			ValidationErrorDetail error = Assert.Single(validator.ValidationErrors);
			Assert.Equal(30, error.ErrorCode);
			Assert.Contains("BEG", error.Message);
		}

		// An Altova-style schema (a .config map and its .segment file) whose BEG holds an inline composite.
		[Fact]
		public void X12ValidatorChecksTheCompositeOfAConfigSchema()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ibe200-config");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "850.segment"), "<Segments><Segment name=\"ST\"><Data ref=\"F329\" nodeName=\"ST01\"/><Data ref=\"F329\" nodeName=\"ST02\"/></Segment>" +
				"<Segment name=\"SE\"><Data ref=\"F329\" nodeName=\"SE01\"/><Data ref=\"F329\" nodeName=\"SE02\"/></Segment><Segment name=\"BEG\"><Data ref=\"F353\" nodeName=\"BEG01\"/><Data ref=\"F353\" nodeName=\"BEG02\"/>" +
				"<Composite nodeName=\"BEG03\"><Data nodeName=\"BEG03-1\" type=\"string\" minLength=\"1\" maxLength=\"22\"/><Data nodeName=\"BEG03-2\" type=\"string\" minLength=\"1\" maxLength=\"5\"/></Composite></Segment>" +
				"<Data name=\"F353\" type=\"string\" minLength=\"2\" maxLength=\"2\"/><Data name=\"F329\" type=\"string\" minLength=\"1\" maxLength=\"9\"/></Segments>");
			File.WriteAllText(Path.Combine(dir, "850.config"), "<Config><Meta><Agency>X12</Agency><Release>004010</Release><MessageType>850</MessageType></Meta>" +
				"<Include href=\"850.segment\"/><Group name=\"Message\"><Segment ref=\"ST\"/><Segment ref=\"BEG\"/><Segment ref=\"SE\"/></Group></Config>");
			X12validator validator = new X12validator();
			validator.LoadSchema(Path.Combine(dir, "850.config"));
			validator.InputData = Po850.Replace("PO1*1*10*EA*9.95**VP*ABC~CTT*1~SE*5", "SE*3").Replace("BEG*00*SA*PO123**20200101", "BEG*00*SA*PO123>TOOLONG");
			validator.Validate();
			ValidationErrorDetail error = Assert.Single(validator.ValidationErrors);
			Assert.Equal("BEG3", error.SegmentTag + error.ElementPosition);
			Assert.Contains("BEG03-2", error.Message);
		}

		// One entry per element fault, at the element's own position (NAD02 is a composite), with the field named.
		[Fact]
		public void ValidatorsReportEachElementFaultOnce()
		{
			string sef = Path.Combine(Path.GetTempPath(), "ibe200-once.sef");
			File.WriteAllText(sef, EdifactTests.OrdersSef);
			Edifactvalidator edifact = new Edifactvalidator();
			edifact.LoadSchema(sef);
			edifact.InputData = EdifactTests.Orders.Replace("PO123+9", new string('P', 36) + "+9+1").Replace("123456", new string('1', 36));
			edifact.Validate();
			Assert.Equal(new[] { "BGM2", "BGM4", "NAD2" }, edifact.ValidationErrors.Select(e => e.SegmentTag + e.ElementPosition));

			X12validator x12 = new X12validator();
			File.WriteAllText(sef, Po850Sef);
			x12.LoadSchema(sef);
			x12.InputData = Po850.Replace("PO123", new string('P', 23));
			x12.Validate();
			Assert.Equal(new[] { "BEG3" }, x12.ValidationErrors.Select(e => e.SegmentTag + e.ElementPosition));

			Tradacomsvalidator tradacoms = new Tradacomsvalidator();
			tradacoms.LoadSchema(WriteSchema("ibe200-once.bin", OrdHdrSchema));
			tradacoms.InputData = OrdHdr.Replace("NEW-ORDERS", "NEW-ORDERS-AND-MORE");
			tradacoms.Validate();
			Assert.StartsWith("Value for field TYP02 has length", Assert.Single(tradacoms.ValidationErrors).Message);
		}

		[Fact]
		public void TradacomsReaderParsesAnOrderHeader()
		{
			Tradacomsreader reader = new Tradacomsreader();
			List<string> segments = new List<string>();
			string transaction = null;
			reader.OnStartTransaction += (s, e) => transaction = e.Code;
			reader.OnSegment += (s, e) => segments.Add(e.Tag);
			reader.InputData = OrdHdr;
			reader.Parse();

			Assert.Equal("ORDHDR", transaction);
			Assert.Equal(new[] { "TYP", "SDT" }, segments);
			reader.XPath = "/IX/TX/SDT";
			Assert.Equal("SDT", reader.XTag);
			Assert.Equal("5000000000000:SUPPLIER", reader.XElements[0].Value);
		}

		// A released terminator ("?'") in the STX header does not end the header.
		[Fact]
		public void TradacomsReaderKeepsAReleasedTerminatorInTheHeader()
		{
			Tradacomsreader reader = new Tradacomsreader();
			List<string> segments = new List<string>();
			reader.OnSegment += (s, e) => segments.Add(e.Tag);
			reader.InputData = OrdHdr.Replace(":SENDER+", ":O?'NEILL+");
			reader.Parse();

			Assert.Equal(new[] { "TYP", "SDT" }, segments);
		}

		[Fact]
		public void TradacomsTranslatorTurnsTradacomsIntoXmlAndBack()
		{
			Tradacomstranslator toXml = new Tradacomstranslator();
			toXml.InputFormat = TradacomstranslatorInputFormats.tifTRADACOMS;
			toXml.OutputFormat = TradacomstranslatorOutputFormats.tofXML;
			toXml.InputData = OrdHdr;
			toXml.Translate();
			string xml = toXml.OutputData;
			Assert.Contains("<TYP02>NEW-ORDERS</TYP02>", xml);

			Tradacomstranslator toEdi = new Tradacomstranslator();
			toEdi.InputFormat = TradacomstranslatorInputFormats.tifXML;
			toEdi.OutputFormat = TradacomstranslatorOutputFormats.tofTRADACOMS;
			toEdi.Suffix = TradacomstranslatorSuffixes.suffixNone;
			toEdi.InputData = xml;
			toEdi.Translate();
			Assert.Equal(OrdHdr, toEdi.OutputData);
		}

		[Fact]
		public void TradacomsValidatorReportsMissingMandatorySegment()
		{
			string schema = WriteSchema("ibe200-ordhdr.bin", OrdHdrSchema);
			Tradacomsvalidator validator = new Tradacomsvalidator();
			validator.LoadSchema(schema);
			validator.InputData = OrdHdr;
			validator.Validate();
			Assert.Equal(0, validator.ValidationErrors.Count);

			validator.Reset();
			validator.LoadSchema(schema);
			validator.InputData = OrdHdr.Replace("SDT=5000000000000:SUPPLIER'", "").Replace("MTR=4", "MTR=3");
			validator.Validate();
			ValidationErrorDetail error = Assert.Single(validator.ValidationErrors);
			Assert.Equal(30, error.ErrorCode);
			Assert.Contains("SDT", error.Message);
		}

		[Fact]
		public void VdaReaderParsesFixedWidthRecords()
		{
			Vdareader reader = new Vdareader();
			List<string> segments = new List<string>();
			int count = -1;
			reader.OnSegment += (s, e) => segments.Add(e.Tag);
			reader.OnEndTransaction += (s, e) => count = e.Count;
			reader.LoadSchema(WriteSchema("ibe200-vda.bin", VdaSchema));
			reader.InputData = Padded(Vda511);
			reader.Parse();

			Assert.Equal(new[] { "511", "512", "519" }, segments);
			Assert.Equal(3, count);
			reader.XPath = "/IX/TX/512";
			Assert.Equal("CALL00001", reader.XElements[1].Value);
		}

		[Fact]
		public void VdaWriterWritesRecordsThatReadBack()
		{
			Vdawriter writer = new Vdawriter();
			writer.LoadSchema(WriteSchema("ibe200-vda.bin", VdaSchema));
			writer.Suffix = VdawriterSuffixes.suffixCRLF;
			writer.StartInterchangeHeader("01");
			writer.StartTransactionHeader("511");
			WriteRecord(writer, "511", "01", "123456789", "987654321", "00001", "00002", "200101", "");
			WriteRecord(writer, "512", "01", "CALL00002", "200102", "");
			WriteRecord(writer, "519", "01", "0000003", "");
			writer.CreateTransactionFooter();
			writer.CreateInterchangeFooter();
			string vda = writer.OutputData;
			Assert.Equal(Padded(Vda511.Replace("CALL00001200101", "CALL00002200102")), vda);

			Vdareader reader = new Vdareader();
			reader.LoadSchema(WriteSchema("ibe200-vda.bin", VdaSchema));
			reader.InputData = vda;
			reader.Parse();
			reader.XPath = "/IX/TX/512";
			Assert.Equal("200102", reader.XElements[2].Value);
		}

		[Fact]
		public void VdaTranslatorTurnsVdaIntoXmlAndBack()
		{
			string schema = WriteSchema("ibe200-vda.bin", VdaSchema);
			Vdatranslator toXml = new Vdatranslator();
			toXml.LoadSchema(schema);
			toXml.InputFormat = VdatranslatorInputFormats.vifVDA;
			toXml.OutputFormat = VdatranslatorOutputFormats.vofXML;
			toXml.InputData = Padded(Vda511);
			toXml.Translate();
			string xml = toXml.OutputData;
			Assert.Contains("<_51203>CALL00001</_51203>", xml);

			Vdatranslator toVda = new Vdatranslator();
			toVda.LoadSchema(schema);
			toVda.InputFormat = VdatranslatorInputFormats.vifXML;
			toVda.OutputFormat = VdatranslatorOutputFormats.vofVDA;
			toVda.Suffix = VdatranslatorSuffixes.suffixCRLF;
			toVda.InputData = xml;
			toVda.Translate();
			Assert.Equal(Padded(Vda511), toVda.OutputData);
		}

		// Each kind's JSON output reads back into the same EDI, as it does for EDIFACT and X12.
		[Theory]
		[InlineData("TRADACOMS")]
		[InlineData("VDA")]
		[InlineData("HL7")]
		public void TranslatorTurnsItsJsonBackIntoTheSameEdi(string kind)
		{
			if (kind == "TRADACOMS")
			{
				Tradacomstranslator toJson = new Tradacomstranslator { InputFormat = TradacomstranslatorInputFormats.tifTRADACOMS, OutputFormat = TradacomstranslatorOutputFormats.tofJSON, InputData = OrdHdr };
				toJson.Translate();
				Tradacomstranslator toEdi = new Tradacomstranslator { InputFormat = TradacomstranslatorInputFormats.tifJSON, OutputFormat = TradacomstranslatorOutputFormats.tofTRADACOMS, Suffix = TradacomstranslatorSuffixes.suffixNone, InputData = toJson.OutputData };
				toEdi.Translate();
				Assert.Equal(OrdHdr, toEdi.OutputData);
			}
			else if (kind == "VDA")
			{
				string schema = WriteSchema("ibe200-vda.bin", VdaSchema);
				Vdatranslator toJson = new Vdatranslator { InputFormat = VdatranslatorInputFormats.vifVDA, OutputFormat = VdatranslatorOutputFormats.vofJSON, InputData = Padded(Vda511) };
				toJson.LoadSchema(schema);
				toJson.Translate();
				Vdatranslator toEdi = new Vdatranslator { InputFormat = VdatranslatorInputFormats.vifJSON, OutputFormat = VdatranslatorOutputFormats.vofVDA, Suffix = VdatranslatorSuffixes.suffixCRLF, InputData = toJson.OutputData };
				toEdi.LoadSchema(schema);
				toEdi.Translate();
				Assert.Equal(Padded(Vda511), toEdi.OutputData);
			}
			else
			{
				Hl7translator toJson = new Hl7translator { InputFormat = Hl7translatorInputFormats.hifHL7, OutputFormat = Hl7translatorOutputFormats.hofJSON, InputData = Hl7Tests.Adt };
				toJson.Translate();
				Hl7translator toEdi = new Hl7translator { InputFormat = Hl7translatorInputFormats.hifJSON, OutputFormat = Hl7translatorOutputFormats.hofHL7, Suffix = Hl7translatorSuffixes.suffixNone, InputData = toJson.OutputData };
				toEdi.Translate();
				Assert.Equal(Hl7Tests.Adt, toEdi.OutputData);
			}
		}

		[Fact]
		public void VdaValidatorReportsMissingMandatoryRecord()
		{
			string schema = WriteSchema("ibe200-vda.bin", VdaSchema);
			Vdavalidator validator = new Vdavalidator();
			validator.LoadSchema(schema);
			validator.InputData = Padded(Vda511);
			validator.Validate();
			Assert.Equal(0, validator.ValidationErrors.Count);

			validator.Reset();
			validator.LoadSchema(schema);
			validator.InputData = Padded(Vda511.Replace("51201CALL00001200101\r\n", ""));
			validator.Validate();
			ValidationErrorDetail error = Assert.Single(validator.ValidationErrors);
			Assert.Equal(30, error.ErrorCode);
			Assert.Contains("512", error.Message);
		}

		private static string Field(string name, int length)
		{
			return "<sde name=\"" + name + "\" type=\"3\" minOccurs=\"1\" maxOccurs=\"1\" minLen=\"" + length + "\" maxLen=\"" + length + "\"/>";
		}

		// Pads each CRLF-ended record to the VDA record length of 128 characters.
		private static string Padded(string records)
		{
			return string.Join("", records.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries).Select(r => r.PadRight(128) + "\r\n"));
		}

		// Writes a compiled schema: the marker bytes 0x07 0x02, then the schema tree.
		private static string WriteSchema(string name, string schema)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			File.WriteAllBytes(path, new byte[] { 7, 2 }.Concat(Encoding.UTF8.GetBytes(schema)).ToArray());
			return path;
		}

		private static void WriteRecord(Vdawriter writer, string type, params string[] fields)
		{
			writer.StartSegment(type);
			foreach (string field in fields)
			{
				writer.WriteElementString(field);
			}
			writer.EndSegment();
		}
	}
}
