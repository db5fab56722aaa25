namespace nsoftware.IPWorksEDI
{
	// Public enums of the X12, TRADACOMS and VDA components. Members and values follow the
	// EDIFACT and HL7 enums of the same kind; translator formats use the engine's codes
	// (0 XML, 1 JSON, 2 EDIFACT, 3 X12, 4 TRADACOMS, 5 VDA, 6 HL7).
	public enum X12readerBuildDOMs
	{
		/// <summary>
		/// Scopes run from the widest (0) to none (3). Being 0, bdEntireDocument is also what an
		/// uninitialized field of this type holds.
		/// </summary>
		bdEntireDocument = 0,
		bdInterchange = 1,
		bdTransaction = 2,
		bdNone = 3,
	}
	/// <summary>
	/// Every SchemaFormats enum numbers its members the same way, so a value moves between reader,
	/// writer, validator and translator through its int. Change all copies together.
	/// </summary>
	public enum X12readerSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	/// <summary>
	/// Containers come first (1 to 3). Then come the header, segment, loop and footer kinds in
	/// document order, running from the interchange inward and back out.
	/// </summary>
	public enum X12readerXSegmentTypes
	{
		stNone = 0,
		stInterchange = 1,
		stFunctionalGroup = 2,
		stTransaction = 3,
		stInterchangeHeader = 4,
		stFunctionalGroupHeader = 5,
		stTransactionHeader = 6,
		stTransactionSegment = 7,
		stTransactionLoop = 8,
		stTransactionFooter = 9,
		stFunctionalGroupFooter = 10,
		stInterchangeFooter = 11,
	}
	public enum X12translatorInputFormats
	{
		xifXML = 0,
		xifJSON = 1,
		/// <summary>
		/// Value 3, not 2, because these members carry the engine's format codes listed above,
		/// where 2 is EDIFACT. The gap is intended, and casting 2 to this enum gives an undefined
		/// member.
		/// </summary>
		xifX12 = 3,
	}
	public enum X12translatorOutputFormats
	{
		xofXML = 0,
		xofJSON = 1,
		xofX12 = 3,
	}
	public enum X12translatorSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum X12translatorSuffixes
	{
		suffixNone = 0,
		suffixCR = 1,
		suffixLF = 2,
		/// <summary>
		/// CRLF's 3 equals CR's 1 plus LF's 2.
		/// </summary>
		suffixCRLF = 3,
	}
	public enum X12validatorSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum X12writerFileWriteModes
	{
		/// <summary>
		/// Because fwmCreate is 0, it is the default value of this type.
		/// </summary>
		fwmCreate = 0,
		fwmOverwrite = 1,
		fwmAppend = 2,
	}
	public enum X12writerSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum X12writerSuffixes
	{
		suffixNone = 0,
		suffixCR = 1,
		suffixLF = 2,
		suffixCRLF = 3,
	}
	public enum TradacomsreaderBuildDOMs
	{
		bdEntireDocument = 0,
		bdInterchange = 1,
		bdTransaction = 2,
		bdNone = 3,
	}
	public enum TradacomsreaderSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum TradacomsreaderXSegmentTypes
	{
		stNone = 0,
		stInterchange = 1,
		stFunctionalGroup = 2,
		stTransaction = 3,
		stInterchangeHeader = 4,
		stFunctionalGroupHeader = 5,
		stTransactionHeader = 6,
		stTransactionSegment = 7,
		stTransactionLoop = 8,
		stTransactionFooter = 9,
		stFunctionalGroupFooter = 10,
		stInterchangeFooter = 11,
	}
	public enum TradacomstranslatorInputFormats
	{
		tifXML = 0,
		tifJSON = 1,
		/// <summary>
		/// Input and output enums share code 4, so a value casts from one to the other without
		/// remapping.
		/// </summary>
		tifTRADACOMS = 4,
	}
	public enum TradacomstranslatorOutputFormats
	{
		tofXML = 0,
		tofJSON = 1,
		tofTRADACOMS = 4,
	}
	public enum TradacomstranslatorSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum TradacomstranslatorSuffixes
	{
		suffixNone = 0,
		suffixCR = 1,
		suffixLF = 2,
		suffixCRLF = 3,
	}
	public enum TradacomsvalidatorSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum VdareaderBuildDOMs
	{
		bdEntireDocument = 0,
		bdInterchange = 1,
		bdTransaction = 2,
		bdNone = 3,
	}
	public enum VdareaderSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum VdareaderXSegmentTypes
	{
		stNone = 0,
		stInterchange = 1,
		stFunctionalGroup = 2,
		stTransaction = 3,
		stInterchangeHeader = 4,
		stFunctionalGroupHeader = 5,
		stTransactionHeader = 6,
		stTransactionSegment = 7,
		stTransactionLoop = 8,
		stTransactionFooter = 9,
		stFunctionalGroupFooter = 10,
		stInterchangeFooter = 11,
	}
	public enum VdatranslatorInputFormats
	{
		vifXML = 0,
		vifJSON = 1,
		vifVDA = 5,
	}
	public enum VdatranslatorOutputFormats
	{
		vofXML = 0,
		vofJSON = 1,
		vofVDA = 5,
	}
	public enum VdatranslatorSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum VdatranslatorSuffixes
	{
		suffixNone = 0,
		suffixCR = 1,
		suffixLF = 2,
		suffixCRLF = 3,
	}
	public enum VdavalidatorSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum VdawriterFileWriteModes
	{
		fwmCreate = 0,
		fwmOverwrite = 1,
		fwmAppend = 2,
	}
	public enum VdawriterSchemaFormats
	{
		schemaAutomatic = 0,
		schemaBinary = 1,
		schemaBizTalk = 2,
		schemaSEF = 3,
		schemaBOTS = 4,
		schemaAltova = 5,
		schemaJSON = 6,
	}
	public enum VdawriterSuffixes
	{
		suffixNone = 0,
		suffixCR = 1,
		suffixLF = 2,
		suffixCRLF = 3,
	}
}
