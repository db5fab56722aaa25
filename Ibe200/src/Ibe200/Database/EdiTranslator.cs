/*
 * Translates documents between an EDI dialect and XML or JSON, and can also write an XSD schema or
 * a sample XML instance from the loaded schemas. Callers set the input, output, formats and
 * options through the getters, setters and ApplyProperty, then call Translate. Translate resets
 * and configures the parser and writer, feeds every input character to the parser, and rejects
 * input that leaves a segment or envelope open. As the parser recognises envelopes, loops and
 * segments it calls back into the Notify, Accept and BeginSchemaSegment methods; each callback
 * updates currentGroup, the openState bits and loopStack, raises the matching listener event and
 * passes the structure to the writer. Written bytes come back through FireOutput into the output
 * stream or an in-memory buffer. The busy flag keeps Translate, GenerateSchema and
 * SaveRenamingRules from overlapping.
 */
using System;
using System.Text;

namespace Ibe200.Database
{
#pragma warning disable CS1591
	/// <summary>
	/// Both the parser and the writer are constructed with this instance as their first argument,
	/// so their callbacks depend on the state held here; IWarningEvents.FireError is implemented
	/// explicitly and forwards to ReportError.
	/// </summary>
	internal class EdiTranslator : EdiSchemaLoop, IWarningEvents, IStructureEvents
	{
		private bool overwriteFiles;
		/// <summary>
		/// Internal format codes: 0 is EDI in the dialect given by componentType, 1 is XML and 2 is
		/// JSON. When useFormatMapping is on, the public getters and setters translate between
		/// these codes and the public ones.
		/// </summary>
		private int inputFormat;
		private int outputFormat;
		private string inputText = "";
		private string inputFile = "";
		/// <summary>
		/// Collects decoded output only while no output stream is set; it is cleared at the start
		/// of each Translate and by ResetFields, and GetOutputData returns its contents.
		/// </summary>
		private TextBuffer outputBuffer = new TextBuffer();
		private string outputFile = "";
		/// <summary>
		/// Streams supplied by the caller through SetInputStream and SetOutputStream; Translate can
		/// also open outputStream itself from OutputFile, and it sets the field back to null after
		/// a successful close.
		/// </summary>
		private Core.StreamHelper inputStream;
		private Core.StreamHelper outputStream;
		/// <summary>
		/// Rule text in the same source:target line form that SaveRenamingRules writes; it is
		/// filled by SaveRenamingRules with an empty name or by the RenamingRulesData property, and
		/// read back by LoadRenamingRules with an empty name.
		/// </summary>
		private string renamingRulesData = "";
		/// <summary>
		/// Encoding name used to decode stream and file input; the writer uses outputEncoding
		/// instead whenever that string is non-empty.
		/// </summary>
		private string encoding = "ASCII";
		private string outputEncoding = "";
		/// <summary>
		/// XML meta templates set through the IXMetaXML, GSMetaXML and TXMetaXML properties and
		/// handed to the XML builder codec by SetMode; ResetAll clears them but ResetFields does
		/// not.
		/// </summary>
		private string interchangeMetaXml = "";
		private string groupMetaXml = "";
		private string transactionMetaXml = "";
		/// <summary>
		/// Stays null until a delimiter property is set; from then on it holds a complete delimiter
		/// set, which SetMode loads into the reading codec and ConfigureFormats gives to the
		/// writer.
		/// </summary>
		private Delimiters customDelimiters;
		/// <summary>
		/// Null when the listener does not implement IInterchangeEvents; every Raise and Fire
		/// method then does nothing, so events and errors are dropped.
		/// </summary>
		private IInterchangeEvents eventSink;
		/// <summary>
		/// Names of the open loops, outermost first: NotifyText pushes a name, NotifyLoopEnded pops
		/// one, and GetLoopPath joins them into segment paths.
		/// </summary>
		private Core.ObjectList loopStack = new Core.ObjectList();
		/// <summary>
		/// Parallel lists: index i in renamingSources pairs with index i in renamingTargets, and
		/// every add, set and clear in this class touches both lists together.
		/// </summary>
		private Core.ObjectList renamingSources = new Core.ObjectList();
		private Core.ObjectList renamingTargets = new Core.ObjectList();
		private int renamingRuleIndex;
		/// <summary>
		/// Dialect number used by GetDelimiters, ConfigureFormats, SetMode and the format mapping:
		/// 0 selects EdifactSyntax defaults, 1 X12Format, 2 BatchFormat, 3 FlatFileFormat and 4
		/// Hl7Syntax. ResetFields sets it to 1.
		/// </summary>
		private int componentType;
		private int version;
		private EdiParser parser;
		private EdiWriter writer;
		/// <summary>
		/// The group passed to the most recent parser callback; GetFieldValue reads from it, so
		/// field queries reflect the last segment or envelope notified.
		/// </summary>
		private SegmentGroup currentGroup;
		/// <summary>
		/// Bit set changed only by the Notify callbacks and zeroed by ResetTranslation;
		/// ValidateCompleteness fails the run when any bit is still set after parsing.
		/// </summary>
		private int openState;
		private bool includeFooters;
		private string isaDelimiter;
		private bool closeStreamAfterTranslate;
		/// <summary>
		/// Neither flag is read here; ConfigureFormats passes crossFieldValidation to
		/// parser.SetAcknowledgeRequested and fieldDatatypeValidation to
		/// parser.SetLastSegmentMarked.
		/// </summary>
		private bool crossFieldValidation;
		private bool fieldDatatypeValidation;
		private bool hasCustomDelimiters;
		/// <summary>
		/// Makes schema and sample output prefer element ids over names, and ConfigureFormats also
		/// passes it to writer.SetPrettyPrint.
		/// </summary>
		private bool useSchemaId;
		private bool preserveWhitespace;
		private bool allowShortIsa;
		private bool expandQualifierValues;
		private string xmlNamespace = "http://www.vendor.example";
		private bool alwaysOutputFunctionalGroup;
		private bool outputDelimitersAttr;
		private bool sampleIncludeMeta;
		private bool sampleIncludeNullAttr;
		/// <summary>
		/// True while Translate, GenerateSchema or SaveRenamingRules runs; CheckNotBusy throws
		/// error 1100 for a call that starts while it is set.
		/// </summary>
		private bool busy;
		/// <summary>
		/// True by default from the constructor; it turns on the public format code mapping and
		/// makes Translate reject equal input and output formats.
		/// </summary>
		protected internal bool useFormatMapping;
		/// <summary>
		/// Scratch state for schema generation. declaredTypes lists the type names already defined,
		/// typeDefinitions holds their XSD text to be appended after the transaction types, and
		/// restrictions holds the distinct length restriction types. BuildSchema clears all three
		/// when it starts.
		/// </summary>
		private Core.ObjectList declaredTypes = new Core.ObjectList();
		private Core.ObjectList restrictions = new Core.ObjectList();
		private TextBuffer typeDefinitions = new TextBuffer();

		/// <summary>
		/// The listener is kept only if it implements IInterchangeEvents. The flags set here are
		/// not touched by ResetFields, so they keep their values until changed through a setter or
		/// property.
		/// </summary>
		public EdiTranslator(object listener, object owner)
			: base(owner)
		{
			if (listener != null && listener is IInterchangeEvents)
			{
				eventSink = (IInterchangeEvents)listener;
			}
			// The parser and writer must exist before ResetFields runs at the end, because
			// ResetFields calls their reset methods.
			parser = new EdiParser(this);
			parser.SetErrorReporter(this);
			writer = new EdiWriter(this, new object());
			currentGroup = null;
			closeStreamAfterTranslate = true;
			crossFieldValidation = false;
			fieldDatatypeValidation = false;
			includeFooters = true;
			encoding = "ASCII";
			xmlNamespace = "http://www.vendor.example";
			useFormatMapping = true;
			outputDelimitersAttr = true;
			sampleIncludeMeta = true;
			sampleIncludeNullAttr = true;
			expandQualifierValues = false;
			ClearCustomDelimiters();
			ResetFields();
		}

		/// <summary>
		/// Restores per-run settings and clears the rules, loop stack and schema scratch. It keeps
		/// the meta templates, namespace, both encodings, the validation, footer and sample flags,
		/// and CloseStreamAfterTranslate; ResetAll also clears the templates and namespace.
		/// </summary>
		private void ResetFields()
		{
			overwriteFiles = false;
			inputFormat = 0;
			// Stored 1 is XML, which reads as public 0 when mapping is on; input starts as stored
			// 0, which is EDI.
			outputFormat = 1;
			inputText = "";
			inputFile = "";
			outputBuffer.Clear();
			outputFile = "";
			inputStream = null;
			outputStream = null;
			// -1 means no rule is selected; GetRenamingRuleIndex replaces it with a valid index as
			// soon as at least one rule exists.
			renamingRuleIndex = -1;
			componentType = 1;
			version = 3;
			openState = 0;
			hasCustomDelimiters = false;
			useSchemaId = false;
			preserveWhitespace = false;
			allowShortIsa = false;
			isaDelimiter = "";
			alwaysOutputFunctionalGroup = false;
			busy = false;
			currentGroup = null;
			loopStack.Clear();
			renamingSources.Clear();
			renamingTargets.Clear();
			declaredTypes.Clear();
			parser.ResetState();
			writer.Reset();
			restrictions.Clear();
			typeDefinitions.Clear();
		}

		public string GetInputText()
		{
			return this.inputText;
		}

		public void SetInputText(string value)
		{
			this.inputText = value;
		}

		public string GetInputFile()
		{
			return this.inputFile;
		}

		public void SetInputFile(string value)
		{
			this.inputFile = value;
		}

		public string GetOutputData()
		{
			return this.outputBuffer.GetValue();
		}

		public void SetOutputData(string value)
		{
			this.outputBuffer.SetValue(value);
		}

		public string GetOutputFile()
		{
			return this.outputFile;
		}

		public void SetOutputFile(string value)
		{
			this.outputFile = value;
		}

		public string GetEncoding()
		{
			return this.encoding;
		}

		public void SetEncoding(string value)
		{
			this.encoding = value;
		}

		public string GetOutputEncoding()
		{
			return this.outputEncoding;
		}

		public void SetOutputEncoding(string value)
		{
			this.outputEncoding = value;
		}

		public int GetComponentType()
		{
			return this.componentType;
		}

		public void SetComponentType(int value)
		{
			// Changing the dialect drops any custom delimiters, since they were copied from the
			// previous dialect's defaults by GetDelimiters; setting the same value keeps them.
			if (this.componentType != value)
			{
				this.componentType = value;
				this.ClearCustomDelimiters();
			}
		}

		public int GetInputFormat()
		{
			// With format mapping on, the public codes differ from the stored ones: stored 1 reads
			// as 0, stored 2 reads as 1, and stored 0 (EDI) reads as componentType plus 2, e.g.
			// X12 (componentType 1) reads as 3.
			if (this.useFormatMapping)
			{
				if (this.inputFormat == 1)
				{
					return 0;
				}
				if (this.inputFormat == 2)
				{
					return 1;
				}
				if (this.inputFormat == 0)
				{
					if (this.componentType == 0)
					{
						return 2;
					}
					if (this.componentType == 1)
					{
						return 3;
					}
					if (this.componentType == 2)
					{
						return 4;
					}
					if (this.componentType == 3)
					{
						return 5;
					}
					if (this.componentType == 4)
					{
						return 6;
					}
				}
				// A stored EDI format whose componentType is outside 0 to 4 falls through to 3,
				// the same code as X12; SetInputFormat(3) would then switch componentType to 1.
				return 3;
			}
			// With mapping off the stored internal code is returned unchanged, so 0 means EDI here
			// regardless of componentType.
			return this.inputFormat;
		}

		/// <summary>
		/// Inverse of GetInputFormat. Public 2 to 6 select dialect 0 to 4 and store EDI (0), public
		/// 0 stores internal 1, and any other value, including 1 and out-of-range numbers, stores
		/// internal 2. For example, SetInputFormat(3) sets componentType 1 and inputFormat 0, and
		/// GetInputFormat then returns 3.
		/// </summary>
		public void SetInputFormat(int value)
		{
			if (this.useFormatMapping)
			{
				if (value == 2)
				{
					this.SetComponentType(0);
					this.inputFormat = 0;
					return;
				}
				if (value == 3)
				{
					this.SetComponentType(1);
					this.inputFormat = 0;
					return;
				}
				if (value == 4)
				{
					this.SetComponentType(2);
					this.inputFormat = 0;
					return;
				}
				if (value == 5)
				{
					this.SetComponentType(3);
					this.inputFormat = 0;
					return;
				}
				if (value == 6)
				{
					this.SetComponentType(4);
					this.inputFormat = 0;
					return;
				}
				if (value == 0)
				{
					this.inputFormat = 1;
					return;
				}
				// Catch-all for the remaining values, so both 1 and 7 end up stored as internal 2.
				this.inputFormat = 2;
			}
			else
			{
				this.inputFormat = value;
			}
		}

		public int GetOutputFormat()
		{
			// Uses the same mapping as GetInputFormat on outputFormat. Both formats share
			// componentType, so when both are stored as EDI they always report the same dialect
			// code; for example, stored 0 with componentType 0 reads as 2.
			if (this.useFormatMapping)
			{
				if (this.outputFormat == 1)
				{
					return 0;
				}
				if (this.outputFormat == 2)
				{
					return 1;
				}
				if (this.outputFormat == 0)
				{
					if (this.componentType == 0)
					{
						return 2;
					}
					if (this.componentType == 1)
					{
						return 3;
					}
					if (this.componentType == 2)
					{
						return 4;
					}
					if (this.componentType == 3)
					{
						return 5;
					}
					if (this.componentType == 4)
					{
						return 6;
					}
				}
				// Unlike the input getter, an unmatched combination here falls back to 0, not 3.
				return 0;
			}
			return this.outputFormat;
		}

		public void SetOutputFormat(int value)
		{
			// Mirrors SetInputFormat. Because componentType is shared, choosing an EDI dialect for
			// the output also changes the dialect used for EDI input, and a change clears custom
			// delimiters.
			if (this.useFormatMapping)
			{
				if (value == 2)
				{
					this.SetComponentType(0);
					this.outputFormat = 0;
					return;
				}
				if (value == 3)
				{
					this.SetComponentType(1);
					this.outputFormat = 0;
					return;
				}
				if (value == 4)
				{
					this.SetComponentType(2);
					this.outputFormat = 0;
					return;
				}
				if (value == 5)
				{
					this.SetComponentType(3);
					this.outputFormat = 0;
					return;
				}
				if (value == 6)
				{
					this.SetComponentType(4);
					this.outputFormat = 0;
					return;
				}
				if (value == 0)
				{
					this.outputFormat = 1;
					return;
				}
				this.outputFormat = 2;
			}
			else
			{
				this.outputFormat = value;
			}
		}

		public int GetRenamingRuleCount()
		{
			return this.renamingSources.Size();
		}

		/// <summary>
		/// The getter clamps the stored index into 0..count-1 and writes it back, so an
		/// out-of-range SetRenamingRuleIndex is silently corrected on the next read; with no rules
		/// it becomes -1.
		/// </summary>
		public int GetRenamingRuleIndex()
		{
			if (this.GetRenamingRuleCount() == 0)
			{
				this.renamingRuleIndex = -1;
			}
			else
			{
				if (this.renamingRuleIndex >= this.GetRenamingRuleCount())
				{
					this.renamingRuleIndex = this.GetRenamingRuleCount() - 1;
				}
				else
				{
					if (this.renamingRuleIndex < 0)
					{
						this.renamingRuleIndex = 0;
					}
				}
			}
			return this.renamingRuleIndex;
		}

		public void SetRenamingRuleIndex(int value)
		{
			this.renamingRuleIndex = value;
		}

		/// <summary>
		/// Joins the source and target with a colon, the same form AddRenamingRule accepts; reading
		/// the index here also clamps the stored index.
		/// </summary>
		public string GetCurrentRenamingRule()
		{
			if (this.GetRenamingRuleCount() == 0)
			{
				return "";
			}
			int index = this.GetRenamingRuleIndex();
			return (string)(this.renamingSources.Get(index)) + ":" + (string)(this.renamingTargets.Get(index));
		}

		/// <summary>
		/// Replaces the source and target at the clamped current index; a rule that splits to two
		/// empty parts, or an empty value, leaves the list unchanged.
		/// </summary>
		public void SetCurrentRenamingRule(string value)
		{
			// Nothing changes when there are no rules. For example, with two rules and a stored
			// index of 5, the index clamps to 1 and the second rule is replaced.
			if (this.GetRenamingRuleCount() != 0 && !Hl7Utilities.IsNullOrEmpty(value))
			{
				int index = this.GetRenamingRuleIndex();
				string[] source = new string[1];
				string[] target = new string[1];
				if (this.TrySplitRenamingRule(value, source, target))
				{
					this.renamingSources.SetAt(source[0], index);
					this.renamingTargets.SetAt(target[0], index);
				}
			}
		}

		public bool GetOverwriteFiles()
		{
			return this.overwriteFiles;
		}

		public void SetOverwriteFiles(bool value)
		{
			this.overwriteFiles = value;
		}

		public bool GetUseSchemaId()
		{
			return this.useSchemaId;
		}

		public void SetUseSchemaId(bool value)
		{
			this.useSchemaId = value;
		}

		/// <summary>
		/// Mode numbers and componentType numbers are different scales: mode 0 is componentType 1,
		/// mode 1 is componentType 0, modes 3 to 5 are componentType 2 to 4, and other modes keep
		/// the current componentType.
		/// </summary>
		public override void SetMode(int mode)
		{
			int newType = this.componentType;
			switch (mode)
			{
				case 0:
				{
					newType = 1;
					break;
				}
				case 1:
				{
					newType = 0;
					break;
				}
				case 3:
				{
					newType = 2;
					break;
				}
				case 4:
				{
					newType = 3;
					break;
				}
				case 5:
				{
					newType = 4;
					break;
				}
			}
			// SetComponentType runs before base.SetMode so a dialect change clears custom
			// delimiters before they would be reloaded into the new codec below.
			this.SetComponentType(newType);
			base.SetMode(mode);
			// The codec is fetched after base.SetMode, so it is the one just selected for the new
			// mode.
			RecordCodecBase codec = this.GetStrategy();
			// Depth 2 identifies the XML builder codec; only it takes the meta templates and
			// description settings.
			if (codec.GetDepth() == 2)
			{
				EdiDocumentBuilder builder = (EdiDocumentBuilder)codec;
				builder.SetInterchangeTemplate(this.interchangeMetaXml);
				builder.SetFunctionalGroupTemplate(this.groupMetaXml);
				builder.SetTransactionTemplate(this.transactionMetaXml);
				builder.SetDescriptionMode(this.GetXmlCommentLevel());
				builder.SetStrictParsing(this.preserveWhitespace);
			}
			// Custom delimiters overwrite the codec's defaults only when one has been set through
			// a delimiter property; otherwise the codec keeps the defaults it already has.
			if (this.hasCustomDelimiters)
			{
				codec.LoadBuffer(this.GetDelimiters());
			}
			// The parser is handed this same codec, so the parser and the base agree on the
			// dialect and delimiters for the next run.
			this.parser.SetDialect(codec);
		}

		public int GetVersion()
		{
			return this.version;
		}

		/// <summary>
		/// The writer receives the value right away, and ConfigureFormats passes it again on every
		/// Translate.
		/// </summary>
		public void SetVersion(int value)
		{
			this.version = value;
			this.writer.SetSegmentSuffix(value);
		}

		public bool GetExpandQualifierValues()
		{
			return this.expandQualifierValues;
		}

		public void SetExpandQualifierValues(bool value)
		{
			this.expandQualifierValues = value;
		}

		public bool GetCloseStreamAfterTranslate()
		{
			return this.closeStreamAfterTranslate;
		}

		public void SetCloseStreamAfterTranslate(bool value)
		{
			this.closeStreamAfterTranslate = value;
		}

		public void Translate()
		{
			// busy is true for the whole parse, so a call made from an event handler while a
			// translation is running also fails here.
			this.CheckNotBusy();
			// Internal 1 and 2 are the two non-EDI formats, so a direct conversion between them is
			// rejected; every translation must have EDI on one side.
			if ((this.inputFormat == 1 && this.outputFormat == 2) || (this.inputFormat == 2 && this.outputFormat == 1))
			{
				throw new EngineException(1105, "Translation between JSON and XML is not supported.");
			}
			// Applies only with mapping on. Two EDI formats always share componentType, so equal
			// internal codes mean the same format on both sides.
			if (this.useFormatMapping && this.inputFormat == this.outputFormat)
			{
				throw new EngineException(1105, "InputFormat and OutputFormat must be different.");
			}
			// Reset and configure before the busy flag is set; ConfigureFormats calls SetMode,
			// which does not check busy, but parser and writer must be rebuilt before any input is
			// read.
			this.ResetTranslation();
			this.ConfigureFormats();
			// Cleared after configuration so that GetOutputData returns only this run's output
			// when no output stream is used.
			this.outputBuffer.Clear();
			this.busy = true;
			// The caller's choice applies only to a stream it supplied; a stream opened here from
			// OutputFile is always closed after the run.
			bool closeOutput = this.closeStreamAfterTranslate;
			try
			{
				// A stream set through SetOutputStream takes precedence over OutputFile; the file
				// is opened only when no stream is present.
				if (this.outputStream == null && !Hl7Utilities.IsNullOrEmpty(this.outputFile))
				{
					closeOutput = true;
					this.outputStream = this.CreateOutputFile(this.outputFile);
				}
				// Input sources are tried in a fixed order: a set stream wins over InputFile,
				// which wins over InputText.
				if (this.inputStream != null)
				{
					this.ParseStream(this.inputStream);
				}
				else
				{
					if (!Hl7Utilities.IsNullOrEmpty(this.inputFile))
					{
						this.ParseFile(this.inputFile);
					}
					else
					{
						this.ParseText(this.inputText);
					}
				}
				// Runs only after all input has been parsed, so a document truncated mid-segment
				// or mid-envelope raises an error instead of producing partial output silently.
				this.ValidateCompleteness();
			}
			finally
			{
				this.busy = false;
				// Close failures are swallowed so they cannot hide an exception already raised by
				// the parse.
				if (closeOutput && this.outputStream != null)
				{
					try
					{
						this.outputStream.Close();
						// Set to null so the next Translate opens OutputFile again or falls back
						// to the buffer instead of reusing a closed stream.
						this.outputStream = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		public void GenerateSchema(string fileName)
		{
			// Writes an XSD built from all loaded schemas to the named file. The file must pass
			// the same existence and OverwriteFiles check as translation output.
			this.CheckNotBusy();
			this.busy = true;
			Core.StreamHelper stream = null;
			try
			{
				// The file is created before the schema is checked, so an empty schema list still
				// leaves an empty output file behind.
				stream = this.CreateOutputFile(fileName);
				// BuildSchema reads writer.GetStrategy(), which ConfigureFormats chooses from the
				// current formats, so these two calls must run before the schema is built.
				this.ResetTranslation();
				this.ConfigureFormats();
				Core.ObjectList schemas = this.GetSchemaOptions().GetLoadedItems();
				if (schemas.Size() == 0)
				{
					throw new EngineException(1005, "No schema.");
				}
				StringBuilder sb = new StringBuilder();
				this.BuildSchema(sb, schemas);
				try
				{
					// The whole schema string is written as bytes in one call and flushed; any
					// failure is rethrown as ErrorWriteFailed, and the finally block still closes
					// the file.
					stream.Write(StringUtil.GetBytes(sb.ToString()));
					stream.Flush();
				}
				catch (Exception ex)
				{
					throw new EngineException(ErrorWriteFailed, "Failed to write bytes to output stream (" + EngineException.GetMessage(ex) + ").");
				}
			}
			finally
			{
				this.busy = false;
				if (stream != null)
				{
					try
					{
						stream.Close();
						stream = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Full reset: first clears the three meta templates and the namespace, which ResetFields
		/// keeps, then runs ResetFields for everything else.
		/// </summary>
		public virtual void ResetAll()
		{
			this.interchangeMetaXml = "";
			this.groupMetaXml = "";
			this.transactionMetaXml = "";
			this.xmlNamespace = "http://www.vendor.example";
			this.ResetFields();
		}

		/// <summary>
		/// Appends to the end of both lists, so an earlier rule with the same source keeps
		/// priority. Text that TrySplitRenamingRule rejects is dropped without an error.
		/// </summary>
		public void AddRenamingRule(string rule)
		{
			string[] source = new string[1];
			string[] target = new string[1];
			if (this.TrySplitRenamingRule(rule, source, target))
			{
				this.renamingSources.Add(source[0]);
				this.renamingTargets.Add(target[0]);
			}
		}

		/// <summary>
		/// The same options string goes to the base first and then to the writer, so both sides see
		/// identical settings.
		/// </summary>
		public override void ApplyOptions(string options)
		{
			base.ApplyOptions(options);
			this.writer.ApplyOptions(options);
		}

		/// <summary>
		/// The writer receives the same loader as the base, so reading and writing resolve schemas
		/// from one source.
		/// </summary>
		public override void SetSchemaOptions(SchemaLoader loader)
		{
			base.SetSchemaOptions(loader);
			this.writer.SetSchemaOptions(loader);
		}

		/// <summary>
		/// Reads rules from the file, or, when the name is empty and RenamingRulesData is set, from
		/// that stored text; existing rules are cleared first even if the read then fails.
		/// </summary>
		public void LoadRenamingRules(string fileName)
		{
			this.renamingSources.Clear();
			this.renamingTargets.Clear();
			int start = 0;
			int position = 0;
			Core.FileInputStream file = null;
			try
			{
				// Stays empty unless one of the branches below fills it, so an empty byte array
				// simply adds no rules.
				byte[] data = new byte[0];
				// With an empty name and no stored data, the else branch tries to open the empty
				// file name and the failure surfaces as the wrapped exception below.
				if (Hl7Utilities.IsNullOrEmpty(fileName) && this.renamingRulesData.Length > 0)
				{
					data = StringUtil.GetBytes(this.renamingRulesData);
				}
				else
				{
					// The buffer is sized from Available and filled with a single Read call.
					file = new Core.FileInputStream(fileName);
					data = new byte[file.Available()];
					file.Read(data, 0, data.Length);
				}
				while (position < data.Length)
				{
					// Any CR or LF ends a line; runs of line breaks produce no empty rules because
					// zero-length spans are skipped below.
					if (data[position] != 13 && data[position] != 10)
					{
						position++;
					}
					else
					{
						if (position - start <= 0)
						{
							position++;
							start = position;
							continue;
						}
						// Each line becomes one rule. For example, "A:B\r\nC:D" adds "A:B" at the
						// CR; the LF then gives a zero-length span that is skipped, and "C:D" is
						// added after the loop.
						string rule = StringUtil.GetString(data, start, position - start);
						this.AddRenamingRule(rule);
						position++;
						start = position;
					}
				}
				// The final line needs no trailing newline; text after the last break is still
				// added as a rule.
				if (position - start > 0)
				{
					string lastRule = StringUtil.GetString(data, start, position - start);
					this.AddRenamingRule(lastRule);
				}
			}
			catch (Exception ex)
			{
				throw new EngineException(ErrorReadFailed, "Failed to read renaming rules (" + EngineException.GetMessage(ex) + ").");
			}
			finally
			{
				if (file != null)
				{
					try
					{
						file.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// With an empty file name, rules are written to memory and stored as RenamingRulesData,
		/// which LoadRenamingRules with an empty name reads back.
		/// </summary>
		public void SaveRenamingRules(string fileName)
		{
			this.CheckNotBusy();
			this.busy = true;
			Core.StreamHelper stream = null;
			try
			{
				// With no file name the rules go to a memory stream, whose contents become
				// renamingRulesData in the finally block below.
				if (Hl7Utilities.IsNullOrEmpty(fileName))
				{
					stream = new Core.MemoryOutputStream();
				}
				else
				{
					stream = this.CreateOutputFile(fileName);
				}
			}
			catch (Exception ex)
			{
				// An open failure must reset busy and close the stream here, because the second
				// try, with its own finally, has not been entered yet.
				this.busy = false;
				if (stream != null)
				{
					try
					{
						stream.Close();
						stream = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
				throw new EngineException(ex);
			}
			try
			{
				for (int count = this.renamingSources.Size(), i = 0; i < count; i++)
				{
					string source = (string)(this.renamingSources.Get(i));
					string target = (string)(this.renamingTargets.Get(i));
					// Each rule is written as source, colon, target and CrLf and then flushed,
					// e.g. "A:B" followed by CrLf, which is exactly the line form
					// LoadRenamingRules splits.
					stream.Write(StringUtil.GetBytes(source + ":" + target + CrLf));
					stream.Flush();
				}
			}
			catch (Exception ex)
			{
				throw new EngineException(ErrorWriteFailed, "Failed to save renaming rules (" + EngineException.GetMessage(ex) + ").");
			}
			finally
			{
				this.busy = false;
				// The finally block also runs after a failed write, so renamingRulesData then
				// holds only the rules written before the failure.
				if (Hl7Utilities.IsNullOrEmpty(fileName))
				{
					this.renamingRulesData = StringUtil.GetString(((Core.MemoryOutputStream)stream).ToArray());
				}
				if (stream != null)
				{
					try
					{
						stream.Close();
						stream = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// A non-null stream takes priority over InputFile and InputText until it is set back to
		/// null; ResetFields also clears it.
		/// </summary>
		public void SetInputStream(Core.StreamHelper stream)
		{
			this.inputStream = stream;
		}

		public void SetOutputStream(Core.StreamHelper stream)
		{
			this.outputStream = stream;
		}

		/// <summary>
		/// After the base reads options from the stream, the writer is handed the resulting schema
		/// options so both sides stay in step.
		/// </summary>
		public override void ApplyOptionsFromStream(Core.StreamHelper stream)
		{
			base.ApplyOptionsFromStream(stream);
			this.writer.SetSchemaOptions(this.GetSchemaOptions());
		}

		public string GetUnsupportedFeature()
		{
			throw new EngineException(ErrorNotImplemented, "This functionality is not yet implemented.");
		}

		/// <summary>
		/// Handles properties specific to this translator by name. A query returns the current
		/// value as text; a set stores the value and reaches the empty return at the end. Names not
		/// listed here go to base.ApplyProperty.
		/// </summary>
		protected internal override string ApplyProperty(ConfigItem item)
		{
			// Encoding is the only property not chained with else, so a set falls through into the
			// OutputEncoding test and the rest of the chain; for any other name that ends in the
			// else branch below and base.ApplyProperty is also called.
			if (item.Is("Encoding"))
			{
				if (item.IsQuery())
				{
					return this.GetEncoding();
				}
				this.SetEncoding(item.GetValue());
			}
			if (item.Is("OutputEncoding"))
			{
				if (item.IsQuery())
				{
					return this.GetOutputEncoding();
				}
				this.SetOutputEncoding(item.GetValue());
			}
			else if (item.Is("CrossFieldValidationEnabled"))
			{
				if (item.IsQuery())
				{
					// bool.ToString gives "True" or "False", so boolean queries answer in that
					// form.
					return this.crossFieldValidation.ToString() ?? "";
				}
				this.crossFieldValidation = item.GetBool();
			}
			else if (item.Is("FieldDatatypeValidationEnabled"))
			{
				if (item.IsQuery())
				{
					return this.fieldDatatypeValidation.ToString() ?? "";
				}
				this.fieldDatatypeValidation = item.GetBool();
			}
			else if (item.Is("RenamingRulesData"))
			{
				if (item.IsQuery())
				{
					return this.renamingRulesData;
				}
				this.renamingRulesData = item.GetValue();
			}
			else if (item.Is("CloseStreamAfterTranslate"))
			{
				if (item.IsQuery())
				{
					return this.closeStreamAfterTranslate.ToString() ?? "";
				}
				this.closeStreamAfterTranslate = item.GetBool();
			}
			else if (item.Is("ComponentType"))
			{
				if (item.IsQuery())
				{
					return Convert.ToString(this.GetComponentType()) ?? "";
				}
				// Goes through SetComponentType, so setting a different dialect also drops any
				// custom delimiters.
				this.SetComponentType(item.GetInt());
			}
			else if (item.Is("IXMetaXML"))
			{
				if (item.IsQuery())
				{
					return this.interchangeMetaXml;
				}
				this.interchangeMetaXml = item.GetValue();
			}
			else if (item.Is("GSMetaXML"))
			{
				if (item.IsQuery())
				{
					return this.groupMetaXml;
				}
				this.groupMetaXml = item.GetValue();
			}
			else if (item.Is("TXMetaXML"))
			{
				if (item.IsQuery())
				{
					return this.transactionMetaXml;
				}
				this.transactionMetaXml = item.GetValue();
			}
			else if (item.Is("XsdLoopIdentifier") || item.Is("XsdRootElement") || item.Is("SchemaDictionaryFile") || item.Is("UseXMLComments"))
			{
				// These four names are shared: the writer applies the item first, then the base
				// result is returned, so a query answers from the base side.
				this.writer.ApplyProperty(item);
				return base.ApplyProperty(item);
			}
			else if (item.Is("IncludeFooters"))
			{
				if (item.IsQuery())
				{
					return this.includeFooters.ToString() ?? "";
				}
				this.includeFooters = item.GetBool();
			}
			else if (item.Is("AllowShortISA"))
			{
				if (item.IsQuery())
				{
					return this.allowShortIsa.ToString() ?? "";
				}
				this.allowShortIsa = item.GetBool();
			}
			else if (item.Is("ISADelimiter"))
			{
				if (item.IsQuery())
				{
					return this.isaDelimiter ?? "";
				}
				this.isaDelimiter = item.GetValue();
			}
			else if (item.Is("AllowTrailingSeparator"))
			{
				if (item.IsQuery())
				{
					return this.parser.ShouldReport().ToString() ?? "";
				}
				// The flag lives on the parser rather than in a field here, so ResetFields does
				// not change it.
				this.parser.SetShouldReport(item.GetBool());
			}
			else if (item.IsQuery() && item.Is("EDIStandardVersion"))
			{
				// Query only: a set with this name does not match here, passes down the chain and
				// ends in base.ApplyProperty.
				return this.GetStrategyName();
			}
			else if (item.Is("ElementDelimiter"))
			{
				if (item.IsQuery())
				{
					// Queries report the custom set if there is one, otherwise a fresh set of
					// defaults for the current dialect, formatted with Convert.ToString.
					return Convert.ToString(this.GetDelimiters().ElementSeparator()) ?? "";
				}
				// Each delimiter property starts from the current custom set, or from the dialect
				// defaults, so setting one delimiter keeps the others.
				this.customDelimiters = this.GetDelimiters();
				this.customDelimiters.SetElementSeparator(this.ReadChar(item));
				this.hasCustomDelimiters = true;
			}
			else if (item.Is("SegmentDelimiter"))
			{
				if (item.IsQuery())
				{
					return Convert.ToString(this.GetDelimiters().SegmentTerminator()) ?? "";
				}
				this.customDelimiters = this.GetDelimiters();
				// SegmentDelimiter and RepetitionChar read their value with ReadCharValue(item,
				// true), while the other delimiters use ReadChar.
				this.customDelimiters.SetSegmentTerminator(this.ReadCharValue(item, true));
				this.hasCustomDelimiters = true;
			}
			else if (item.Is("ComponentDelimiter"))
			{
				if (item.IsQuery())
				{
					return Convert.ToString(this.GetDelimiters().SubElementSeparator()) ?? "";
				}
				this.customDelimiters = this.GetDelimiters();
				this.customDelimiters.SetSubElementSeparator(this.ReadChar(item));
				this.hasCustomDelimiters = true;
			}
			else if (item.Is("ReleaseChar"))
			{
				if (item.IsQuery())
				{
					return Convert.ToString(this.GetDelimiters().ReleaseCharacter()) ?? "";
				}
				this.customDelimiters = this.GetDelimiters();
				this.customDelimiters.SetReleaseCharacter(this.ReadChar(item));
				this.hasCustomDelimiters = true;
			}
			else if (item.Is("RepetitionChar"))
			{
				if (item.IsQuery())
				{
					return Convert.ToString(this.GetDelimiters().RepetitionSeparator()) ?? "";
				}
				this.customDelimiters = this.GetDelimiters();
				this.customDelimiters.SetRepetitionSeparator(this.ReadCharValue(item, true));
				this.hasCustomDelimiters = true;
			}
			else if (item.Is("ExpandQualifierValues"))
			{
				if (item.IsQuery())
				{
					return this.GetExpandQualifierValues().ToString() ?? "";
				}
				this.SetExpandQualifierValues(item.GetBool());
				// The writer gets the flag immediately; the stored copy is what schema generation
				// reads.
				this.writer.SetExpandQualifierValues(this.GetExpandQualifierValues());
			}
			else if (item.Is("IncludeUNA") || item.Is("IncludeEmptyElements"))
			{
				// Both names are handled entirely by the writer, for queries and sets alike.
				return this.writer.ApplyProperty(item);
			}
			else if (item.Is("Namespace"))
			{
				if (item.IsQuery())
				{
					return this.xmlNamespace;
				}
				this.xmlNamespace = item.GetValue();
			}
			else if (item.Is("UseSchemaId"))
			{
				if (item.IsQuery())
				{
					return this.useSchemaId.ToString() ?? "";
				}
				this.useSchemaId = item.GetBool();
			}
			else if (item.Is("PreserveWhitespace"))
			{
				if (item.IsQuery())
				{
					return this.preserveWhitespace.ToString() ?? "";
				}
				this.preserveWhitespace = item.GetBool();
			}
			else if (item.Is("GenerateXMLEDI") && item.IsQuery())
			{
				// Query only; returns sample XML built from the last loaded schema, and throws
				// error 1005 when no schema is loaded.
				return this.GenerateSampleXml();
			}
			else if (item.Is("GenerateXMLEDIIncludeMeta"))
			{
				if (item.IsQuery())
				{
					return this.sampleIncludeMeta.ToString() ?? "";
				}
				this.sampleIncludeMeta = item.GetBool();
			}
			else if (item.Is("GenerateXMLEDIIncludeNullAttr"))
			{
				if (item.IsQuery())
				{
					return this.sampleIncludeNullAttr.ToString() ?? "";
				}
				this.sampleIncludeNullAttr = item.GetBool();
			}
			else if (item.Is("GetFieldValue") && item.IsQuery())
			{
				// The path comes from the item's parameter and is resolved against currentGroup; a
				// bad path gives null.
				return this.GetFieldValue(item.GetParameter());
			}
			else if (item.Is("AlwaysOutputFunctionalGroup"))
			{
				if (item.IsQuery())
				{
					return this.alwaysOutputFunctionalGroup.ToString() ?? "";
				}
				this.alwaysOutputFunctionalGroup = item.GetBool();
			}
			else if (item.Is("OutputDelimitersAttrInXML"))
			{
				if (item.IsQuery())
				{
					return this.outputDelimitersAttr.ToString() ?? "";
				}
				this.outputDelimitersAttr = item.GetBool();
			}
			else if (item.Is("LastIXControlNumber"))
			{
				if (item.IsQuery())
				{
					// Both control number names are query only: a set reaches the empty return
					// without going to the base.
					return this.parser.GetTransactionType() ?? "";
				}
			}
			else if (item.Is("LastTransactionControlNumber"))
			{
				if (item.IsQuery())
				{
					return this.parser.GetGroupCode() ?? "";
				}
			}
			else
			{
				return base.ApplyProperty(item);
			}
			// Reached after every handled set, including sets of the query-only control number
			// names.
			return "";
		}

		/// <summary>
		/// The results come back through one-element arrays used as out parameters; callers read
		/// index 0 only when the method returns true.
		/// </summary>
		private bool TrySplitRenamingRule(string rule, string[] source, string[] target)
		{
			// Only the first colon splits, so "A:B:C" maps A to "B:C"; a rule without a colon
			// yields two empty parts and is rejected.
			int separator = rule.IndexOf(":", StringComparison.Ordinal);
			if (separator >= 0)
			{
				source[0] = StringUtil.Substring(rule, 0, separator);
				target[0] = StringUtil.Substring(rule, separator + 1);
			}
			else
			{
				source[0] = "";
				target[0] = "";
			}
			// A rule with one empty side, such as "A:", is kept; it maps to an empty name, which
			// the writers treat as a request to skip that item.
			return source[0].Length > 0 || target[0].Length > 0;
		}

		/// <summary>
		/// After this, GetDelimiters builds the dialect defaults again until a delimiter property
		/// is set.
		/// </summary>
		private void ClearCustomDelimiters()
		{
			this.hasCustomDelimiters = false;
			this.customDelimiters = null;
		}

		/// <summary>
		/// Without custom delimiters, returns a fresh default set for the current dialect each
		/// call, so changes to it are lost unless stored in customDelimiters.
		/// </summary>
		private Delimiters GetDelimiters()
		{
			if (this.customDelimiters == null)
			{
				Delimiters delimiters = new Delimiters();
				if (this.componentType == 0)
				{
					new EdifactSyntax().ResetBuffer(delimiters);
				}
				else
				{
					if (this.componentType == 1)
					{
						new X12Format().ResetBuffer(delimiters);
					}
					else
					{
						if (this.componentType == 2)
						{
							new BatchFormat().ResetBuffer(delimiters);
						}
						else
						{
							if (this.componentType == 3)
							{
								new FlatFileFormat().ResetBuffer(delimiters);
							}
							else
							{
								// A componentType outside 0 to 4 leaves the Delimiters as
								// constructed, with no dialect defaults applied.
								if (this.componentType == 4)
								{
									new Hl7Syntax().ResetBuffer(delimiters);
								}
							}
						}
					}
				}
				return delimiters;
			}
			return this.customDelimiters;
		}

		/// <summary>
		/// Returns the first element parsed as an integer, or 0 for a segment with no elements.
		/// </summary>
		private int GetControlCount(SegmentGroup group)
		{
			if (group.SegmentCount() <= 0)
			{
				return 0;
			}
			// The count is passed as the count argument of the end-of-group and end-of-transaction
			// events.
			return Hl7Utilities.ParseInt(group.GetSegment(0).GetCurrentRaw());
		}

		/// <summary>
		/// Guards Translate, GenerateSchema and SaveRenamingRules against starting while one of
		/// them is still running.
		/// </summary>
		private void CheckNotBusy()
		{
			if (this.busy)
			{
				throw new EngineException(1100, "Component is busy.");
			}
		}

		/// <summary>
		/// EnsureEnvelopeStarted before the characters and Flush after them bracket the run the
		/// same way as in ParseStream and ParseFile; an empty text still makes both calls.
		/// </summary>
		private void ParseText(string text)
		{
			this.parser.EnsureEnvelopeStarted();
			for (int i = 0; i < text.Length; i++)
			{
				this.parser.ParseChar(text[i]);
			}
			this.parser.Flush();
		}

		private void ParseStream(Core.StreamHelper stream)
		{
			System.IO.StreamReader reader = null;
			try
			{
				// Decodes with the Encoding property. An unknown encoding name makes
				// Encoding.GetEncoding throw an ArgumentException, which the IOException handler
				// below does not catch.
				reader = new System.IO.StreamReader(Core.StreamHelper.ToStream(stream), Encoding.GetEncoding(this.encoding));
				// Reads in chunks of 10000 characters, so memory use does not grow with the input
				// size.
				char[] buffer = new char[10000];
				int read = 0;
				this.parser.EnsureEnvelopeStarted();
				while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					for (int i = 0; i < read; i++)
					{
						this.parser.ParseChar(buffer[i]);
					}
					// Called after each 10000-character chunk; ParseFile and ParseText do not make
					// this call.
					this.DoEvents(0);
				}
				this.parser.Flush();
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex, ErrorReadFailed, EngineException.GetMessage(ex));
			}
		}

		private void ParseFile(string fileName)
		{
			System.IO.TextReader reader = null;
			try
			{
				// The reader is built from the file with the Encoding name and is closed in the
				// finally block, unlike ParseStream, which never closes its reader.
				reader = HashtableHelper.CreateReader(new Core.FileInputStream(fileName), this.encoding);
				char[] buffer = new char[10000];
				int read = 0;
				this.parser.EnsureEnvelopeStarted();
				while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
				{
					for (int i = 0; i < read; i++)
					{
						this.parser.ParseChar(buffer[i]);
					}
				}
				this.parser.Flush();
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex, ErrorReadFailed, "Could not parse EDI file: " + EngineException.GetMessage(ex));
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						reader.Close();
						reader = null;
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Whitespace-only leftovers, such as a newline after the last terminator, pass the first
		/// check because of Trim.
		/// </summary>
		private void ValidateCompleteness()
		{
			// Leftover unparsed text means the last segment had no terminator.
			if (this.parser.GetRawText().Trim().Length > 0)
			{
				throw new EngineException(1014, "Invalid input: Document contains incomplete segments.");
			}
			// The bits are 1 interchange, 2 functional group, 4 transaction set; the innermost
			// open level is reported first.
			if ((this.openState & 4) != 0)
			{
				throw new EngineException(1015, "Invalid input: Document contains an open transaction set.");
			}
			if ((this.openState & 2) != 0)
			{
				throw new EngineException(1015, "Invalid input: Document contains an open functional group.");
			}
			if ((this.openState & 1) != 0)
			{
				throw new EngineException(1015, "Invalid input: Document contains an open interchange.");
			}
		}

		/// <summary>
		/// Chooses reader and writer modes from componentType and internal formats: EDI input uses
		/// the dialect mode and writes mode 2 (XML) or 6 (JSON); XML input (internal 1) reads mode
		/// 2 and writes the dialect mode; JSON input (internal 2) reads mode 6.
		/// </summary>
		private void ConfigureFormats()
		{
			// An empty OutputEncoding means output uses the input Encoding.
			this.writer.SetEncoding((this.outputEncoding.Length > 0) ? this.GetOutputEncoding() : this.GetEncoding());
			// ISA qualifier checking follows the base setting on every run.
			this.writer.SetCheckIsaQualifiers(this.GetCheckIsaQualifiers());
			// Each dialect pairs a reading mode with its own mode number: componentType 0 uses 1,
			// 1 uses 0, 2 uses 3, 3 uses 4, 4 uses 5 and 5 uses 7. A componentType outside 0 to 5
			// selects no mode, and both codecs keep their previous modes.
			if (this.componentType == 0)
			{
				if (this.inputFormat == 0)
				{
					// SetMode(1) maps back to componentType 0 in its own table, so the dialect
					// stays unchanged and custom delimiters survive.
					this.SetMode(1);
					if (this.outputFormat == 2)
					{
						this.writer.SetMode(6);
						((EdiWriter2)this.writer.GetStrategy()).CreateNodeByKind(1);
					}
					else
					{
						if (this.outputFormat == 1)
						{
							this.writer.SetMode(2);
							EdiDocumentBuilder builder = (EdiDocumentBuilder)(this.writer.GetStrategy());
							// CreateHandler and CreateNodeByKind receive the same mode number the
							// reader uses, here 1, so the XML or JSON codec knows which dialect it
							// wraps.
							builder.CreateHandler(1);
							builder.SetProductUrl(this.xmlNamespace);
							builder.SetWriteDelimiters(this.outputDelimitersAttr);
						}
					}
				}
				else
				{
					if (this.inputFormat == 1)
					{
						// Mode 2 is not in SetMode's table, so XML input leaves componentType as
						// it is; the dialect then decides only the writer mode.
						this.SetMode(2);
						this.writer.SetMode(1);
					}
					else
					{
						if (this.inputFormat == 2)
						{
							// Mode 6 is not in SetMode's table either; the reading JSON codec gets
							// the dialect kind directly through CreateNodeByKind.
							this.SetMode(6);
							((EdiWriter2)this.GetStrategy()).CreateNodeByKind(1);
							this.writer.SetMode(1);
						}
					}
				}
			}
			else
			{
				if (this.componentType == 1)
				{
					if (this.inputFormat == 0)
					{
						this.SetMode(0);
						if (this.outputFormat == 2)
						{
							this.writer.SetMode(6);
							((EdiWriter2)this.writer.GetStrategy()).CreateNodeByKind(0);
						}
						else
						{
							if (this.outputFormat == 1)
							{
								this.writer.SetMode(2);
								EdiDocumentBuilder builder = (EdiDocumentBuilder)(this.writer.GetStrategy());
								builder.CreateHandler(0);
								builder.SetProductUrl(this.xmlNamespace);
								builder.SetWriteDelimiters(this.outputDelimitersAttr);
							}
						}
					}
					else
					{
						if (this.inputFormat == 1)
						{
							this.SetMode(2);
							this.writer.SetMode(0);
						}
						else
						{
							if (this.inputFormat == 2)
							{
								this.SetMode(6);
								((EdiWriter2)this.GetStrategy()).CreateNodeByKind(0);
								this.writer.SetMode(0);
							}
						}
					}
				}
				else
				{
					if (this.componentType == 5)
					{
						if (this.inputFormat == 0)
						{
							// Mode 7 is not in SetMode's table, so componentType stays 5 here.
							this.SetMode(7);
							if (this.outputFormat == 2)
							{
								this.writer.SetMode(6);
								((EdiWriter2)this.writer.GetStrategy()).CreateNodeByKind(7);
							}
							else
							{
								if (this.outputFormat == 1)
								{
									this.writer.SetMode(2);
									EdiDocumentBuilder builder = (EdiDocumentBuilder)(this.writer.GetStrategy());
									builder.CreateHandler(7);
									builder.SetProductUrl(this.xmlNamespace);
									builder.SetWriteDelimiters(this.outputDelimitersAttr);
								}
							}
						}
						else
						{
							if (this.inputFormat == 1)
							{
								this.SetMode(2);
								this.writer.SetMode(7);
							}
							else
							{
								if (this.inputFormat == 2)
								{
									this.SetMode(6);
									((EdiWriter2)this.GetStrategy()).CreateNodeByKind(7);
									this.writer.SetMode(7);
								}
							}
						}
					}
					else
					{
						if (this.componentType == 2)
						{
							if (this.inputFormat == 0)
							{
								this.SetMode(3);
								if (this.outputFormat == 2)
								{
									this.writer.SetMode(6);
									((EdiWriter2)this.writer.GetStrategy()).CreateNodeByKind(3);
								}
								else
								{
									if (this.outputFormat == 1)
									{
										this.writer.SetMode(2);
										EdiDocumentBuilder builder = (EdiDocumentBuilder)(this.writer.GetStrategy());
										builder.CreateHandler(3);
										builder.SetProductUrl(this.xmlNamespace);
										builder.SetWriteDelimiters(this.outputDelimitersAttr);
									}
								}
							}
							else
							{
								if (this.inputFormat == 1)
								{
									this.SetMode(2);
									this.writer.SetMode(3);
								}
								else if (this.inputFormat == 2)
								{
									this.SetMode(6);
									((EdiWriter2)this.GetStrategy()).CreateNodeByKind(3);
									this.writer.SetMode(3);
								}
							}
						}
						else
						{
							if (this.componentType == 3)
							{
								if (this.inputFormat == 0)
								{
									this.SetMode(4);
									if (this.outputFormat == 2)
									{
										this.writer.SetMode(6);
										((EdiWriter2)this.writer.GetStrategy()).CreateNodeByKind(4);
									}
									else
									{
										if (this.outputFormat == 1)
										{
											this.writer.SetMode(2);
											EdiDocumentBuilder builder = (EdiDocumentBuilder)(this.writer.GetStrategy());
											builder.CreateHandler(4);
											builder.SetProductUrl(this.xmlNamespace);
											builder.SetWriteDelimiters(this.outputDelimitersAttr);
										}
									}
								}
								else
								{
									if (this.inputFormat == 1)
									{
										this.SetMode(2);
										// Unlike dialects 0, 1, 2 and 5, this branch and the
										// componentType 4 branch also give the reading XML builder
										// a handler for the dialect.
										this.writer.SetMode(4);
										((EdiDocumentBuilder)(this.GetStrategy())).CreateHandler(4);
									}
									else if (this.inputFormat == 2)
									{
										this.SetMode(6);
										((EdiWriter2)this.GetStrategy()).CreateNodeByKind(4);
										this.writer.SetMode(4);
									}
								}
							}
							else
							{
								if (this.componentType == 4)
								{
									if (this.inputFormat == 0)
									{
										this.SetMode(5);
										if (this.outputFormat == 2)
										{
											this.writer.SetMode(6);
											((EdiWriter2)this.writer.GetStrategy()).CreateNodeByKind(5);
										}
										else
										{
											if (this.outputFormat == 1)
											{
												this.writer.SetMode(2);
												EdiDocumentBuilder builder = (EdiDocumentBuilder)(this.writer.GetStrategy());
												builder.CreateHandler(5);
												builder.SetProductUrl(this.xmlNamespace);
												builder.SetWriteDelimiters(this.outputDelimitersAttr);
											}
										}
									}
									else
									{
										if (this.inputFormat == 1)
										{
											this.SetMode(2);
											this.writer.SetMode(5);
											((EdiDocumentBuilder)(this.GetStrategy())).CreateHandler(5);
										}
										else if (this.inputFormat == 2)
										{
											this.SetMode(6);
											((EdiWriter2)this.GetStrategy()).CreateNodeByKind(5);
											this.writer.SetMode(5);
										}
									}
								}
							}
						}
					}
				}
			}
			// Applied after the writer mode is chosen, because SetMode replaces the writer's
			// codec.
			if (this.hasCustomDelimiters)
			{
				this.writer.SetNode(this.customDelimiters);
			}
			this.writer.SetSegmentSuffix(this.version);
			// useSchemaId is passed to the writer's pretty-print setting.
			this.writer.SetPrettyPrint(this.useSchemaId);
			this.writer.SetDisableMemoryOutput(true);
			// The writer never validates; validation level applies only to the parser.
			this.writer.SetValidationLevel(0);
			// The parser's report level comes from the base ValidationLevel, and the next four
			// lines pass AllowShortISA, ISADelimiter and the two validation flags to it.
			this.parser.SetReportLevel(this.GetValidationLevel());
			this.parser.SetNewlineTerminated(this.allowShortIsa);
			this.parser.SetSegmentTerminator(this.isaDelimiter);
			this.parser.SetAcknowledgeRequested(this.crossFieldValidation);
			this.parser.SetLastSegmentMarked(this.fieldDatatypeValidation);
		}

		/// <summary>
		/// Per-run reset that keeps the configuration and rules. currentGroup is not cleared here,
		/// so GetFieldValue answers from the previous run until the first callback of the new run.
		/// </summary>
		private void ResetTranslation()
		{
			this.parser.ResetState();
			this.writer.Reset();
			this.writer.SetJsonElementPrefix(this.GetJsonElementPrefix());
			this.writer.SetOutputCommentsToJson(this.GetOutputCommentsToJson());
			this.busy = false;
			this.openState = 0;
			this.loopStack.Clear();
		}

		/// <summary>
		/// Rules apply only when EDI is the input, and the first match wins when several rules
		/// share a source name.
		/// </summary>
		private string ApplyRenamingRule(string name)
		{
			if (this.inputFormat == 0)
			{
				for (int count = this.renamingSources.Size(), i = 0; i < count; i++)
				{
					// Ordinal, case-sensitive match against the stored source; for example, the
					// rule "NM1:Name" renames "NM1" but not "nm1".
					if (name.Equals(this.renamingSources.Get(i)))
					{
						return (string)(this.renamingTargets.Get(i));
					}
				}
			}
			return name;
		}

		/// <summary>
		/// Builds the path from all open loop names, e.g. loops ["2000", "2100"] and segment "NM1"
		/// give "2000/2100/NM1".
		/// </summary>
		private string GetLoopPath(string name)
		{
			// With no open loops the bare name is returned, so segments outside any loop have no
			// path prefix.
			int count = this.loopStack.Size();
			if (count == 0)
			{
				return name;
			}
			string path = "";
			for (int i = 0; i < count; i++)
			{
				path = path + (string)(this.loopStack.Get(i)) + "/";
			}
			path += name;
			return path;
		}

		/// <summary>
		/// Checks the name and the overwrite rule before opening. A failure from the
		/// FileOutputStream constructor is rethrown as ErrorWriteFailed with the file name in the
		/// message.
		/// </summary>
		private Core.StreamHelper CreateOutputFile(string fileName)
		{
			if (Hl7Utilities.IsNullOrEmpty(fileName))
			{
				throw new EngineException(1000, "The file name cannot be empty.");
			}
			// An existing file is refused unless OverwriteFiles is set.
			if (!this.overwriteFiles && Hl7Utilities.IsValidDocument(fileName))
			{
				throw new EngineException(ErrorWriteFailed, "File exists and overwrite is set to false.");
			}
			Core.StreamHelper stream = null;
			try
			{
				stream = new Core.FileOutputStream(fileName);
			}
			catch (Exception)
			{
				throw new EngineException(ErrorWriteFailed, "Failed to create output stream for the file '" + fileName + "'.");
			}
			return stream;
		}

		/// <summary>
		/// Called from NotifyTransactionOpened after the start event is raised. The header's
		/// elements are written only when the writer codec reports CanWriteBody.
		/// </summary>
		private void BeginInterchangeOutput(SegmentGroup group)
		{
			RecordCodecBase output = this.writer.GetStrategy();
			// UNA delimiters seen on input are carried to the output only when the writer is set
			// to include UNA and no custom delimiters were configured.
			if (this.parser.IsDelimiterSeen() && this.writer.GetIncludeUna())
			{
				this.writer.SetIncludeUna(true);
				if (!this.hasCustomDelimiters)
				{
					RecordCodecBase input = this.GetStrategy();
					// Copies the work buffer from the reading codec into the writer codec, so the
					// output uses the delimiters announced in the input.
					output.LoadBuffer(input.GetWorkBuffer());
				}
			}
			this.writer.StartInterchange("");
			if (output.CanWriteBody())
			{
				this.WriteElements(group);
			}
		}

		private void EndInterchangeOutput(SegmentGroup group)
		{
			if (this.parser.IsDelimiterSeen())
			{
				// Cleared so the next interchange starts without the previous interchange's
				// delimiter flag.
				this.parser.SetDelimiterSeen(false);
			}
			RecordCodecBase codec = this.GetStrategy();
			// When CreateChild returns a codec, that codec decides IsSpecialRecord; otherwise the
			// reading codec decides.
			RecordCodecBase target = (codec.CreateChild() != null) ? codec.CreateChild() : codec;
			// The trailer segment is written for EDI input when footers are on, or always when the
			// codec marks the segment as special.
			if ((codec.IsValid() && this.includeFooters && this.inputFormat == 0) || target.IsSpecialRecord(group))
			{
				this.WriteSegmentCore(group, true);
			}
			this.writer.EndInterchange();
			// Resets the writer's schema-written flag before the next interchange.
			this.writer.SetSchemaWritten(false);
		}

		private void BeginGroupOutput(SegmentGroup group)
		{
			this.writer.StartGroup();
			this.WriteElements(group);
		}

		/// <summary>
		/// Same trailer rule as EndInterchangeOutput, but without the codec IsValid test.
		/// </summary>
		private void EndGroupOutput(SegmentGroup group)
		{
			RecordCodecBase codec = this.GetStrategy();
			RecordCodecBase target = (codec.CreateChild() != null) ? codec.CreateChild() : codec;
			if ((this.includeFooters && this.inputFormat == 0) || target.IsSpecialRecord(group))
			{
				this.WriteSegmentCore(group, true);
			}
			this.writer.EndGroup();
		}

		private void BeginTransactionOutput(SegmentGroup group)
		{
			RecordCodecBase input = this.GetStrategy();
			RecordCodecBase output = this.writer.GetStrategy();
			// FormatFirst gives the transaction code that opens the writer's transaction, and the
			// reading codec's text is copied to the writer codec before that.
			string code = input.FormatFirst(group);
			output.SetText(input.GetText());
			this.writer.StartTransaction(code);
			if (output.CanWrite())
			{
				this.WriteElements(group);
			}
		}

		/// <summary>
		/// The trailer is written only for EDI input with footers on when the reading codec reports
		/// CanPad; there is no special-record check here.
		/// </summary>
		private void EndTransactionOutput(SegmentGroup group)
		{
			if (this.GetStrategy().CanPad() && this.includeFooters && this.inputFormat == 0)
			{
				this.WriteSegmentCore(group, true);
			}
			this.writer.EndTransaction();
		}

		private void BeginLoopOutput(string name)
		{
			this.writer.StartLoop(name);
		}

		private void EndLoopOutput()
		{
			this.writer.EndLoop();
		}

		private void WriteSegment(SegmentGroup group)
		{
			this.WriteSegmentCore(group, false);
		}

		private void WriteSegmentCore(SegmentGroup group, bool isTrailer)
		{
			// A group with no definition but a recorded error rethrows that error here.
			if (group.GetDefinition() == null && group.GetParent() != null)
			{
				throw group.GetParent();
			}
			// Renaming is applied before the path is built. For XML or JSON input
			// ApplyRenamingRule returns the name unchanged, so the else branch builds the path
			// from the original name.
			string name = this.ApplyRenamingRule(group.GetName());
			// A rule mapping to an empty name drops the segment and its elements entirely.
			if (name != null && this.TextLength(name) == 0)
			{
				return;
			}
			if (this.inputFormat == 0)
			{
				string path = this.GetLoopPath(group.GetName());
				// With no renaming, no original name is passed, so no SegmentName attribute is
				// written.
				if (this.CompareText(name, group.GetName()) == 0)
				{
					this.writer.StartSegment(path, null, null, isTrailer);
				}
				else
				{
					// Example: loops ["2000"], rule "NM1:Name" and EDI input give
					// StartSegment("2000/NM1", "Name", "NM1", isTrailer).
					this.writer.StartSegment(path, name, group.GetName(), isTrailer);
				}
			}
			else
			{
				string path = this.GetLoopPath(name);
				this.writer.StartSegment(path, null, null, isTrailer);
			}
			this.WriteElements(group);
			this.writer.EndSegment();
		}

		private void WriteElements(SegmentGroup group)
		{
			// Errors while writing single elements are swallowed so one bad element does not abort
			// the segment.
			for (int count = group.SegmentCount(), i = 0; i < count; i++)
			{
				try
				{
					RepeatingElement element = group.GetSegment(i);
					string name = this.ApplyRenamingRule(element.GetName());
					// A null name still reaches the writer; only an empty rename target skips the
					// element.
					if (name == null || this.TextLength(name) != 0)
					{
						this.writer.WriteElementDefinition(element, name);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Writes the XSD in a fixed order: interchange meta, optional interchange trailer,
		/// functional group type, transaction types, then collected element types and length
		/// restrictions.
		/// </summary>
		private void BuildSchema(StringBuilder sb, Core.ObjectList schemas)
		{
			// Any dialect other than X12 gets EDIFACT UNB and UNG headers in the meta sections.
			bool isX12 = this.componentType == 1;
			this.declaredTypes.Clear();
			this.typeDefinitions.Clear();
			this.restrictions.Clear();
			// The Namespace property becomes both the targetNamespace and the default namespace of
			// the schema.
			sb.Append("<?" + "xml version=\"1.0\"?>\r\n<xs:schema attributeFormDefault=\"unqualified\" \r\n  elementFormDefault=\"qualified\"\r\n  xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"\r\n  targetNamespace=\"" + this.xmlNamespace + "\"\r\n  xmlns=\"" + this.xmlNamespace + "\">\r\n");
			sb.Append("  <xs:element name=\"Interchange\">\r\n    <xs:complexType>\r\n      <xs:sequence>\r\n        <xs:element name=\"Meta\">\r\n          <xs:complexType>\r\n            <xs:sequence>\r\n");
			string indent = "              ";
			SegmentNode interchangeHeader;
			SegmentNode groupHeader;
			if (isX12)
			{
				X12Format x12 = new X12Format();
				// SetActive receives ExpandQualifierValues before the header nodes are built from
				// the codec.
				x12.SetActive(this.GetExpandQualifierValues());
				interchangeHeader = x12.CreateNode("ISA");
				groupHeader = x12.CreateNode("GS");
			}
			else
			{
				EdifactSyntax edifact = new EdifactSyntax();
				edifact.SetActive(this.GetExpandQualifierValues());
				interchangeHeader = edifact.CreateNode("UNB");
				groupHeader = edifact.CreateNode("UNG");
			}
			// Header elements go into the interchange Meta. Kind 1 is cast to a simple element and
			// kind 2 to a composite; other kinds are skipped.
			for (int i = 0; i < interchangeHeader.GetElementCount(); i++)
			{
				SchemaNode3 node = interchangeHeader.GetElement(i);
				if (node.GetElementKind() == 1)
				{
					this.AppendSimpleElement(sb, indent, (ElementDefinition)node, null);
				}
				else
				{
					if (node.GetElementKind() == 2)
					{
						this.AppendCompositeElement(sb, indent, (CompositeNode)node, null);
					}
				}
			}
			sb.Append("            </xs:sequence>\r\n          </xs:complexType>\r\n        </xs:element>\r\n        <xs:choice>\r\n          <xs:element name=\"FunctionalGroup\" type=\"functionalgroup\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n          <xs:element name=\"TransactionSet\" type=\"transactionset\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n        </xs:choice>\r\n");
			RecordCodecBase codec = this.writer.GetStrategy();
			if (this.inputFormat == 0)
			{
				// For EDI input the writer is the XML builder, and its child codec supplies the
				// trailer segment names.
				codec = ((EdiDocumentBuilder)codec).CreateChild();
			}
			if (codec != null)
			{
				// A segment node built from the codec's sixth slot is added after the choice as
				// optional and at most once, but only when the node exists and IncludeFooters is
				// on.
				SegmentNode interchangeTrailer = codec.CreateNode(codec.GetSixthSlot());
				if (interchangeTrailer != null && this.includeFooters)
				{
					indent = "        ";
					interchangeTrailer.SetMinOccurs(0);
					interchangeTrailer.SetMaxOccurs(1);
					this.AppendSegmentElement(sb, indent, interchangeTrailer);
				}
			}
			sb.Append("      </xs:sequence> \r\n      <xs:attribute name=\"Delimiters\" type=\"xs:string\"/>\r\n    </xs:complexType>\r\n  </xs:element>\r\n  <xs:complexType name=\"functionalgroup\">\r\n    <xs:sequence>\r\n      <xs:element name=\"Meta\">\r\n        <xs:complexType>\r\n          <xs:sequence>\r\n");
			indent = "            ";
			for (int i = 0; i < groupHeader.GetElementCount(); i++)
			{
				SchemaNode3 node = groupHeader.GetElement(i);
				if (node.GetElementKind() == 1)
				{
					this.AppendSimpleElement(sb, indent, (ElementDefinition)node, null);
				}
				else
				{
					if (node.GetElementKind() == 2)
					{
						this.AppendCompositeElement(sb, indent, (CompositeNode)node, null);
					}
				}
			}
			sb.Append("          </xs:sequence>\r\n        </xs:complexType>\r\n      </xs:element>\r\n      <xs:element name=\"TransactionSet\" type=\"transactionset\" minOccurs=\"0\" maxOccurs =\"unbounded\"></xs:element>\r\n");
			if (codec != null)
			{
				// The same rule, using the fifth slot, applies inside the functionalgroup type.
				SegmentNode groupTrailer = codec.CreateNode(codec.GetFifthSlot());
				if (groupTrailer != null && this.includeFooters)
				{
					indent = "      ";
					groupTrailer.SetMinOccurs(0);
					groupTrailer.SetMaxOccurs(1);
					this.AppendSegmentElement(sb, indent, groupTrailer);
				}
			}
			sb.Append("    </xs:sequence>\r\n  </xs:complexType>\r\n");
			indent = "  ";
			this.AppendTransactionSetTypes(sb, indent, schemas);
			// Type definitions collected while the elements were written are appended after all
			// the transaction types, followed by the length restriction types.
			sb.Append(this.typeDefinitions.GetValue());
			for (int i = 0; i < this.restrictions.Size(); i++)
			{
				((StringRestriction)this.restrictions.Get(i)).WriteSchema(sb, indent);
			}
			sb.Append("</xs:schema>");
		}

		private void AppendTransactionSetTypes(StringBuilder sb, string indent, Core.ObjectList schemas)
		{
			Core.ObjectList typeNames = new Core.ObjectList();
			sb.Append(indent + "<xs:complexType name=\"transactionset\">\r\n");
			// More than one loaded schema gives an xs:choice of transaction sets; with one it is a
			// sequence.
			if (schemas.Size() > 1)
			{
				sb.Append(indent + "  <xs:choice>\r\n");
			}
			else
			{
				sb.Append(indent + "  <xs:sequence>\r\n");
			}
			for (int i = 0; i < schemas.Size(); i++)
			{
				// The element name comes from EdiDocumentBuilder.GetErrorCode, and the type name
				// adds "-Type"; for example, "ABC" gives element ABC of type "ABC-Type".
				string name = EdiDocumentBuilder.GetErrorCode((DocumentNode)schemas.Get(i));
				string typeName = name + "-Type";
				sb.Append(indent + "    <xs:element name=\"" + name + "\" type=\"" + typeName + "\"/>\r\n");
				typeNames.Add(typeName);
			}
			if (schemas.Size() > 1)
			{
				sb.Append(indent + "  </xs:choice>\r\n");
			}
			else
			{
				sb.Append(indent + "  </xs:sequence>\r\n");
			}
			sb.Append(indent + "</xs:complexType>\r\n");
			// The per-schema complex types follow the transactionset type, in the same order as
			// the element list.
			for (int i = 0; i < schemas.Size(); i++)
			{
				this.AppendTransactionSetType(sb, indent, (DocumentNode)schemas.Get(i), (string)(typeNames.Get(i)));
			}
		}

		private void AppendTransactionSetType(StringBuilder sb, string indent, DocumentNode schema, string typeName)
		{
			sb.Append(indent + "<xs:complexType name=\"" + typeName + "\">\r\n");
			sb.Append(indent + "  <xs:sequence>\r\n");
			sb.Append(indent + "    <xs:element name=\"Meta\" minOccurs=\"1\" maxOccurs=\"1\">\r\n");
			sb.Append(indent + "      <xs:complexType>\r\n");
			sb.Append(indent + "        <xs:sequence>\r\n");
			string childIndent = indent + "          ";
			// Child 0 is cast to SegmentNode and its elements are written as the transaction's
			// Meta.
			SegmentNode header = (SegmentNode)schema.GetChild(0);
			for (int i = 0; i < header.GetElementCount(); i++)
			{
				SchemaNode3 node = header.GetElement(i);
				if (node.GetElementKind() == 1)
				{
					this.AppendSimpleElement(sb, childIndent, (ElementDefinition)node, null);
				}
				else
				{
					if (node.GetElementKind() == 2)
					{
						this.AppendCompositeElement(sb, childIndent, (CompositeNode)node, null);
					}
				}
			}
			sb.Append(indent + "        </xs:sequence>\r\n");
			sb.Append(indent + "      </xs:complexType>\r\n");
			sb.Append(indent + "    </xs:element>\r\n");
			childIndent = indent + "    ";
			RecordCodecBase codec = this.writer.GetStrategy();
			if (this.inputFormat == 0)
			{
				codec = ((EdiDocumentBuilder)codec).CreateChild();
			}
			int count = schema.GetChildCount();
			// Without footers the last child is dropped if it is the trailer segment; child 0 is
			// the header, written as Meta, so the loop starts at 1.
			if (!this.includeFooters && codec != null && codec.GetFourthSlot().Equals(schema.GetChild(count - 1).GetTag()))
			{
				count--;
			}
			for (int i = 1; i < count; i++)
			{
				SchemaNode2 child = schema.GetChild(i);
				if (child.GetKind() == 2)
				{
					this.AppendLoopElement(sb, childIndent, (CompositeSpec)child);
				}
				else
				{
					if (child.GetKind() == 1)
					{
						this.AppendSegmentElement(sb, childIndent, (SegmentNode)child);
					}
				}
			}
			sb.Append(indent + "  </xs:sequence>\r\n");
			sb.Append(indent + "  <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"TransactionSet\"/>\r\n");
			sb.Append(indent + "</xs:complexType>\r\n");
		}

		/// <summary>
		/// Recurses for nested loops, adding six spaces of indent per level; an ignored loop is
		/// left out together with everything inside it.
		/// </summary>
		private void AppendLoopElement(StringBuilder sb, string indent, CompositeSpec loop)
		{
			if (loop.IsIgnored())
			{
				return;
			}
			sb.Append(string.Concat(new object[]
			{
				indent,
				"<xs:element name=\"",
				loop.GetName(),
				"\" minOccurs=\"",
				loop.GetMinOccurs(),
				"\" maxOccurs=\"",
				this.FormatMaxOccurs(loop),
				"\">\r\n"
			}));
			sb.Append(indent + "  <xs:complexType>\r\n");
			sb.Append(indent + "    <xs:sequence>\r\n");
			string childIndent = indent + "      ";
			for (int i = 0; i < loop.GetChildCount(); i++)
			{
				SchemaNode2 child = loop.GetChild(i);
				if (child.GetKind() == 2)
				{
					this.AppendLoopElement(sb, childIndent, (CompositeSpec)child);
				}
				else
				{
					if (child.GetKind() == 1)
					{
						this.AppendSegmentElement(sb, childIndent, (SegmentNode)child);
					}
				}
			}
			sb.Append(indent + "    </xs:sequence>\r\n");
			sb.Append(indent + "    <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"Loop\"/>\r\n");
			sb.Append(indent + "  </xs:complexType>\r\n");
			sb.Append(indent + "</xs:element>\r\n");
		}

		/// <summary>
		/// -1 means no upper limit; for example, -1 gives "unbounded" and 5 gives "5".
		/// </summary>
		private string FormatMaxOccurs(SchemaNode2 node)
		{
			if (node.GetMaxOccurs() == -1)
			{
				return "unbounded";
			}
			return Convert.ToString(node.GetMaxOccurs());
		}

		private string FormatElementMaxOccurs(SchemaNode3 node)
		{
			if (node.GetMaxOccurs() == -1)
			{
				return "unbounded";
			}
			return Convert.ToString(node.GetMaxOccurs());
		}

		/// <summary>
		/// For example, an optional element with min length 2 is nillable, while an optional
		/// element with min 0 or a mandatory element is not.
		/// </summary>
		private string GetNillableAttribute(ElementDefinition element)
		{
			if (element.IsOptional() && element.GetMinLength() > 0)
			{
				return "nillable=\"true\"";
			}
			return "";
		}

		private void AppendSegmentElement(StringBuilder sb, string indent, SegmentNode segment)
		{
			if (segment.IsIgnored())
			{
				return;
			}
			// The tag is renamed the same way as segments in translation, and an empty target
			// leaves the segment out of the schema.
			string name = this.ApplyRenamingRule(segment.GetTag());
			if (name != null && this.TextLength(name) == 0)
			{
				return;
			}
			sb.Append(string.Concat(new object[]
			{
				indent,
				"<xs:element name=\"",
				name,
				"\" minOccurs=\"",
				segment.GetMinOccurs(),
				"\" maxOccurs=\"",
				this.FormatMaxOccurs(segment),
				"\">\r\n"
			}));
			sb.Append(indent + "  <xs:complexType>\r\n");
			sb.Append(indent + "    <xs:sequence>\r\n");
			string childIndent = indent + "      ";
			StringBuilder elements = new StringBuilder();
			System.Collections.ArrayList seen = new System.Collections.ArrayList();
			string[] elementName = new string[1];
			for (int i = 0; i < segment.GetElementCount(); i++)
			{
				SchemaNode3 node = segment.GetElement(i);
				StringBuilder element = new StringBuilder();
				if (node.GetElementKind() == 1)
				{
					this.AppendSimpleElement(element, childIndent, (ElementDefinition)node, elementName);
				}
				else
				{
					if (node.GetElementKind() == 2)
					{
						this.AppendCompositeElement(element, childIndent, (CompositeNode)node, elementName);
					}
				}
				// Unnamed elements are counted but not emitted; duplicate names are emitted once.
				// Either case makes seen.Count fall below the element count and switches to an
				// unbounded choice.
				if (elementName[0] == null || elementName[0].Length <= 0)
				{
					seen.Add(i);
				}
				else
				{
					if (seen.IndexOf(elementName[0]) < 0)
					{
						elements.Append(element);
						seen.Add(elementName[0]);
					}
				}
			}
			// Example: elements named A, B and A leave seen as [A, B]; since 2 is less than 3, A
			// and B are written once each inside an unbounded choice.
			if (seen.Count < segment.GetElementCount())
			{
				sb.Append(indent + "      <xs:choice maxOccurs=\"unbounded\">\r\n");
			}
			sb.Append(elements);
			if (seen.Count < segment.GetElementCount())
			{
				sb.Append(indent + "      </xs:choice>\r\n");
			}
			sb.Append(indent + "    </xs:sequence>\r\n");
			sb.Append(indent + "    <xs:attribute name=\"type\" type=\"xs:string\" fixed=\"Segment\" use=\"required\"/>\r\n");
			// Mirrors WriteSegmentCore, which passes the original name only when it differs from
			// the renamed one.
			if (this.CompareText(name, segment.GetTag()) != 0)
			{
				sb.Append(indent + "    <xs:attribute name=\"SegmentName\" type=\"xs:string\" fixed=\"" + segment.GetTag() + "\" use=\"required\"/>\r\n");
			}
			sb.Append(indent + "    <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n");
			sb.Append(indent + "  </xs:complexType>\r\n");
			sb.Append(indent + "</xs:element>\r\n");
		}

		private void AppendSimpleElement(StringBuilder sb, string indent, ElementDefinition element, string[] nameOut)
		{
			// The schema id is used only when UseSchemaId is set and the id is non-empty; the name
			// is then renamed and made an identifier.
			string name = Hl7Utilities.ToIdentifier(this.ApplyRenamingRule((this.useSchemaId && this.TextLength(element.GetId()) > 0) ? element.GetId() : element.GetName()));
			// nameOut gives the caller the final name for duplicate detection, even when it is
			// empty and nothing is written.
			if (nameOut != null && nameOut.Length != 0)
			{
				nameOut[0] = name;
			}
			if (name.Length <= 0)
			{
				return;
			}
			sb.Append(string.Concat(new object[]
			{
				indent,
				"<xs:element name=\"",
				name,
				"\" type=\"",
				name,
				"\" minOccurs=\"",
				element.GetMinOccurs(),
				"\" maxOccurs=\"",
				this.FormatElementMaxOccurs(element),
				"\" ",
				this.GetNillableAttribute(element),
				"/>\r\n"
			}));
			// Each type name is defined once per schema, so the first element with a given name
			// fixes its type.
			if (this.declaredTypes.IndexOf(name) < 0)
			{
				string typeDefinition;
				// With ExpandQualifierValues set and HasEnumValues true, the type has mixed
				// content with Code and Value children; otherwise it is a string extension with
				// the length restriction.
				if (this.GetExpandQualifierValues() && element.HasEnumValues())
				{
					typeDefinition = "  <xs:complexType name=\"" + name + "\" mixed=\"true\">\r\n    <xs:sequence>\r\n      <xs:element name=\"Code\" type=\"" + this.GetRestrictionType(element) + "\" minOccurs=\"0\" maxOccurs=\"1\" />\r\n      <xs:element name=\"Value\" type=\"xs:string\" minOccurs=\"0\" maxOccurs=\"1\" />\r\n    </xs:sequence>\r\n    <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n  </xs:complexType>\r\n";
				}
				else
				{
					typeDefinition = "  <xs:complexType name=\"" + name + "\">\r\n    <xs:simpleContent>\r\n      <xs:extension base=\"" + this.GetRestrictionType(element) + "\">\r\n        <xs:attribute name=\"desc\" type=\"xs:string\"/>\r\n      </xs:extension>\r\n    </xs:simpleContent>\r\n  </xs:complexType>\r\n";
				}
				this.declaredTypes.Add(name);
				this.typeDefinitions.Append(typeDefinition);
			}
		}

		private void AppendCompositeElement(StringBuilder sb, string indent, CompositeNode composite, string[] nameOut)
		{
			// Named like a simple element. The type's children go into typeDefinitions rather than
			// sb, so they use a fixed six-space indent.
			string name = Hl7Utilities.ToIdentifier(this.ApplyRenamingRule((this.useSchemaId && this.TextLength(composite.GetId()) > 0) ? composite.GetId() : composite.GetName()));
			if (nameOut != null && nameOut.Length != 0)
			{
				nameOut[0] = name;
			}
			if (name.Length <= 0)
			{
				return;
			}
			sb.Append(string.Concat(new object[]
			{
				indent,
				"<xs:element name=\"",
				name,
				"\" type=\"",
				name,
				"\" minOccurs=\"",
				composite.GetMinOccurs(),
				"\" maxOccurs=\"",
				this.FormatElementMaxOccurs(composite),
				"\" />\r\n"
			}));
			if (this.declaredTypes.IndexOf(name) < 0)
			{
				// Children are written into a separate builder first, so unnamed and duplicate
				// ones can be filtered with the same seen rule as AppendSegmentElement.
				StringBuilder children = new StringBuilder();
				System.Collections.ArrayList seen = new System.Collections.ArrayList();
				string[] childName = new string[1];
				for (int i = 0; i < composite.GetChildCount(); i++)
				{
					SchemaNode3 node = composite.GetChild(i);
					StringBuilder child = new StringBuilder();
					if (node.IsComposite())
					{
						this.AppendCompositeElement(child, "      ", (CompositeNode)node, childName);
					}
					else
					{
						this.AppendSimpleElement(child, "      ", (ElementDefinition)node, childName);
					}
					if (childName[0] == null || childName[0].Length <= 0)
					{
						seen.Add(i);
					}
					else
					{
						if (seen.IndexOf(childName[0]) < 0)
						{
							children.Append(child);
							seen.Add(childName[0]);
						}
					}
				}
				// Types of nested children were appended during the loop above, so they come
				// before this composite's type in typeDefinitions.
				this.typeDefinitions.Append("  <xs:complexType name=\"");
				this.typeDefinitions.Append(name);
				this.typeDefinitions.Append("\">\r\n");
				this.typeDefinitions.Append("    <xs:sequence>\r\n");
				if (seen.Count < composite.GetChildCount())
				{
					this.typeDefinitions.Append("      <xs:choice maxOccurs=\"unbounded\">\r\n");
				}
				this.typeDefinitions.Append(children.ToString());
				if (seen.Count < composite.GetChildCount())
				{
					this.typeDefinitions.Append("      </xs:choice>\r\n");
				}
				this.typeDefinitions.Append("    </xs:sequence>\r\n");
				this.typeDefinitions.Append("    <xs:attribute name=\"");
				this.typeDefinitions.Append("type");
				this.typeDefinitions.Append("\" type=\"xs:string\"");
				this.typeDefinitions.Append(" fixed=\"");
				this.typeDefinitions.Append("Composite");
				this.typeDefinitions.Append("\"/>\r\n");
				this.typeDefinitions.Append("    <xs:attribute name=\"");
				this.typeDefinitions.Append("desc");
				this.typeDefinitions.Append("\" type=\"xs:string\"/>\r\n");
				this.typeDefinitions.Append("  </xs:complexType>\r\n");
				this.declaredTypes.Add(name);
			}
		}

		/// <summary>
		/// Equal length pairs share one restriction type; default bounds use plain xs:string.
		/// </summary>
		private string GetRestrictionType(ElementDefinition element)
		{
			StringRestriction restriction = new StringRestriction(element.GetMinLength(), element.GetMaxLength());
			if (!restriction.IsDefault())
			{
				for (int i = 0; i < this.restrictions.Size(); i++)
				{
					// A match returns without storing the new restriction, so BuildSchema writes
					// each distinct length pair once.
					if (restriction.IsSameAs((StringRestriction)this.restrictions.Get(i)))
					{
						return restriction.GetTypeName();
					}
				}
				this.restrictions.Add(restriction);
				return restriction.GetTypeName();
			}
			return "xs:string";
		}

		private string GenerateSampleXml()
		{
			Core.ObjectList schemas = this.GetSchemaOptions().GetLoadedItems();
			if (schemas.Size() == 0)
			{
				throw new EngineException(1005, "No schema.");
			}
			// Only the last loaded schema is used for the sample.
			DocumentNode schema = (DocumentNode)schemas.Get(schemas.Size() - 1);
			RecordCodecBase codec = this.GetStrategy();
			// The header nodes come from the reading codec's first and second slots, not from the
			// writer codec.
			SegmentNode interchangeHeader = codec.CreateNode(codec.GetFirstSlot());
			SegmentNode groupHeader = codec.CreateNode(codec.GetSecondSlot());
			StringBuilder sb = new StringBuilder();
			string indent = "  ";
			string newLine = CrLf;
			sb.Append("<?" + "xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.Append(newLine);
			sb.Append("<Interchange Delimiters=\"Delimiters1\" xmlns=\"" + this.xmlNamespace + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
			sb.Append(newLine);
			// The interchange Meta needs both GenerateXMLEDIIncludeMeta and the codec's
			// CanWriteBody, while the functional group Meta needs only the flag.
			if (this.sampleIncludeMeta && codec.CanWriteBody())
			{
				sb.Append(indent);
				sb.Append("<Meta>");
				sb.Append(newLine);
				this.AppendSampleSegment(sb, indent + indent, indent, newLine, interchangeHeader);
				sb.Append(indent);
				sb.Append("</Meta>");
				sb.Append(newLine);
			}
			// The FunctionalGroup wrapper appears only with AlwaysOutputFunctionalGroup;
			// TransactionSet is indented two levels either way.
			if (this.alwaysOutputFunctionalGroup)
			{
				sb.Append(indent);
				sb.Append("<FunctionalGroup>");
				sb.Append(newLine);
				if (this.sampleIncludeMeta)
				{
					sb.Append(indent + indent);
					sb.Append("<Meta>");
					sb.Append(newLine);
					this.AppendSampleSegment(sb, indent + indent + indent, indent, newLine, groupHeader);
					sb.Append(indent + indent);
					sb.Append("</Meta>");
					sb.Append(newLine);
				}
			}
			sb.Append(indent + indent);
			sb.Append("<TransactionSet>");
			sb.Append(newLine);
			this.AppendSampleTransaction(sb, indent + indent + indent, indent, newLine, schema);
			sb.Append(indent + indent);
			sb.Append("</TransactionSet>");
			sb.Append(newLine);
			if (this.alwaysOutputFunctionalGroup)
			{
				sb.Append(indent);
				sb.Append("</FunctionalGroup>");
				sb.Append(newLine);
			}
			sb.Append("</Interchange>");
			return sb.ToString();
		}

		/// <summary>
		/// The path is "segment,repeat,component,subcomponent" with up to four parts, e.g. "2,0,1"
		/// is the second component of element 2; any bad index returns null.
		/// </summary>
		private string GetFieldValue(string path)
		{
			SegmentGroup group = this.currentGroup;
			if (group == null || group.SegmentCount() <= 0)
			{
				return null;
			}
			// Example: path "1" returns the raw value of the group's second element at its current
			// repeat, and "1,2" selects repeat 2 first.
			string[] parts = StringUtil.Split(path, ",", true);
			if (parts.Length == 0 || parts.Length > 4)
			{
				return null;
			}
			int index = StringUtil.ParseInt(parts[0]);
			if (index < 0 || index >= group.SegmentCount())
			{
				return null;
			}
			RepeatingElement element = group.GetSegment(index);
			if (parts.Length == 1)
			{
				return element.GetCurrentRaw();
			}
			index = StringUtil.ParseInt(parts[1]);
			// Repeat index 0 is always accepted, even when the element has no repeats.
			if (index < 0 || (index > 0 && index >= element.GetRepeatCount()))
			{
				return null;
			}
			// Nothing resets the repeat index afterwards, so the element stays on the chosen
			// repeat for later queries.
			element.SetRepeatIndex(index);
			if (parts.Length == 2)
			{
				return element.GetCurrentRaw();
			}
			index = StringUtil.ParseInt(parts[2]);
			// The component index is checked against GetRepetitionCount, and a valid index returns
			// the component's value.
			if (index < 0 || index >= element.GetRepetitionCount())
			{
				return null;
			}
			EdiElement component = element.GetRepetitionAt(index);
			if (parts.Length == 3)
			{
				return component.GetValue();
			}
			index = StringUtil.ParseInt(parts[3]);
			if (index < 0 || index >= component.CountChildren())
			{
				return null;
			}
			return component.GetChildValue(index);
		}

		private void AppendSampleTransaction(StringBuilder sb, string indent, string step, string newLine, DocumentNode schema)
		{
			sb.Append(indent);
			// The root element is named by GetErrorCode, the same name the schema uses for the
			// transaction element.
			sb.Append("<" + EdiDocumentBuilder.GetErrorCode(schema) + " " + this.TypeAttribute("TransactionSet") + ">");
			sb.Append(newLine);
			SegmentNode header = (SegmentNode)schema.GetChild(0);
			sb.Append(indent + step);
			sb.Append("<Meta>");
			sb.Append(newLine);
			this.AppendSampleSegment(sb, indent + step + step, step, newLine, header);
			sb.Append(indent + step);
			sb.Append("</Meta>");
			sb.Append(newLine);
			for (int i = 1; i < schema.GetChildCount(); i++)
			{
				SchemaNode2 child = schema.GetChild(i);
				// A kind 3 child with children stands for its first child only; a kind 3 child
				// with no children is skipped because it is neither 2 nor 1.
				if (child.GetKind() == 3 && child.GetChildCount() > 0)
				{
					child = child.GetChild(0);
				}
				if (child.GetKind() == 2)
				{
					this.AppendSampleLoop(sb, indent + step, step, newLine, (CompositeSpec)child);
				}
				else
				{
					if (child.GetKind() == 1)
					{
						this.AppendSampleSegment(sb, indent + step, step, newLine, (SegmentNode)child);
					}
				}
			}
			sb.Append(indent);
			sb.Append("</" + EdiDocumentBuilder.GetErrorCode(schema) + ">");
			sb.Append(newLine);
		}

		private void AppendSampleLoop(StringBuilder sb, string indent, string step, string newLine, CompositeSpec loop)
		{
			if (loop.IsIgnored())
			{
				return;
			}
			sb.Append(indent);
			sb.Append("<" + loop.GetName() + " " + this.TypeAttribute("Loop") + ">");
			sb.Append(newLine);
			for (int i = 0; i < loop.GetChildCount(); i++)
			{
				SchemaNode2 child = loop.GetChild(i);
				if (child.GetKind() == 3 && child.GetChildCount() > 0)
				{
					child = child.GetChild(0);
				}
				if (child.GetKind() == 2)
				{
					this.AppendSampleLoop(sb, indent + step, step, newLine, (CompositeSpec)child);
				}
				else
				{
					if (child.GetKind() == 1)
					{
						this.AppendSampleSegment(sb, indent + step, step, newLine, (SegmentNode)child);
					}
				}
			}
			sb.Append(indent);
			sb.Append("</" + loop.GetName() + ">");
			sb.Append(newLine);
		}

		private void AppendSampleSegment(StringBuilder sb, string indent, string step, string newLine, SegmentNode segment)
		{
			// Consistent with AppendTransactionSetType, which drops a last child whose tag equals
			// the fourth slot when footers are off.
			if (!this.includeFooters && this.GetStrategy().MatchesFourth(segment.GetName()))
			{
				return;
			}
			sb.Append(indent);
			sb.Append("<" + segment.GetName() + " " + this.TypeAttribute("Segment") + ">");
			sb.Append(newLine);
			for (int i = 0; i < segment.GetElementCount(); i++)
			{
				SchemaNode3 node = segment.GetElement(i);
				if (node.GetElementKind() == 1)
				{
					this.AppendSampleElement(sb, indent + step, step, newLine, (ElementDefinition)node);
				}
				else
				{
					if (node.GetElementKind() == 2)
					{
						this.AppendSampleComposite(sb, indent + step, step, newLine, (CompositeNode)node);
					}
				}
			}
			sb.Append(indent);
			sb.Append("</" + segment.GetName() + ">");
			sb.Append(newLine);
		}

		private void AppendSampleElement(StringBuilder sb, string indent, string step, string newLine, ElementDefinition element)
		{
			string name = Hl7Utilities.ToIdentifier(this.ApplyRenamingRule((this.useSchemaId && this.TextLength(element.GetId()) > 0) ? element.GetId() : element.GetName()));
			if (name.Length <= 0)
			{
				return;
			}
			string value = this.BuildSampleValue(element);
			// xsi:nil="false" can only appear on elements that have a value, and only when
			// GenerateXMLEDIIncludeNullAttr is on and the element is nillable.
			bool nillable = this.sampleIncludeNullAttr && this.GetNillableAttribute(element).Length > 0;
			if (value.Length > 0)
			{
				sb.Append(indent);
				sb.Append("<" + name + ((this.GetXmlCommentLevel() == 0) ? " desc=\"\"" : "") + (nillable ? " xsi:nil=\"false\"" : "") + ">");
				sb.Append(value);
				sb.Append("</" + name + ">");
			}
			else
			{
				// An empty sample value, as for min and max length 0, gives a self-closing tag
				// without a nil attribute.
				sb.Append(indent);
				sb.Append("<" + name + ((this.GetXmlCommentLevel() == 0) ? " desc=\"\"" : "") + "/>");
			}
			sb.Append(newLine);
		}

		private void AppendSampleComposite(StringBuilder sb, string indent, string step, string newLine, CompositeNode composite)
		{
			string name = Hl7Utilities.ToIdentifier(this.ApplyRenamingRule((this.useSchemaId && this.TextLength(composite.GetId()) > 0) ? composite.GetId() : composite.GetName()));
			if (name.Length <= 0)
			{
				return;
			}
			sb.Append(indent);
			// An empty desc attribute is added only when the XML comment level is 0, the same rule
			// as for simple elements.
			sb.Append("<" + name + " " + this.TypeAttribute("Composite") + ((this.GetXmlCommentLevel() == 0) ? " desc=\"\"" : "") + ">");
			sb.Append(newLine);
			for (int i = 0; i < composite.GetChildCount(); i++)
			{
				SchemaNode3 node = composite.GetChild(i);
				if (node.IsComposite())
				{
					this.AppendSampleComposite(sb, indent + step, step, newLine, (CompositeNode)node);
				}
				else
				{
					this.AppendSampleElement(sb, indent + step, step, newLine, (ElementDefinition)node);
				}
			}
			sb.Append(indent);
			sb.Append("</" + name + ">");
			sb.Append(newLine);
		}

		private string TypeAttribute(string type)
		{
			return "type=\"" + type + "\"";
		}

		/// <summary>
		/// For example, min 2 and max 5 give "xxXXX"; when max is below min, only the min length of
		/// "x" is written.
		/// </summary>
		private string BuildSampleValue(ElementDefinition element)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < element.GetMinLength(); i++)
			{
				sb.Append("x");
			}
			// Min length is filled with "x" and the rest up to max with "X"; a gap of 128 or more
			// is summarized, e.g. min 1 max 500 gives "x" and "XXXXXXXXXXXXXXXX....(499)".
			if (element.GetMaxLength() - element.GetMinLength() < 128)
			{
				for (int i = element.GetMinLength(); i < element.GetMaxLength(); i++)
				{
					sb.Append("X");
				}
			}
			else
			{
				sb.Append("XXXXXXXXXXXXXXXX....(").Append(element.GetMaxLength() - element.GetMinLength()).Append(")");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Parser callback for an opening interchange. It sets bit 1, copies the EDIFACT syntax
		/// version between codecs, raises StartInterchange, and then writes the header.
		/// </summary>
		public void NotifyTransactionOpened(SegmentGroup group)
		{
			this.currentGroup = group;
			this.openState |= 1;
			RecordCodecBase output = this.writer.GetStrategy();
			RecordCodecBase input = this.GetStrategy();
			// Depth 1 is the EDIFACT codec; its syntax version is copied between EDIFACT and XML
			// or JSON in whichever direction applies.
			if (input.GetDepth() == 1)
			{
				EdifactSyntax syntax = (EdifactSyntax)input;
				if (output.GetDepth() == 2)
				{
					((EdiDocumentBuilder)output).SetReleaseLevel(syntax.GetSyntaxVersion());
				}
				else
				{
					if (output.GetDepth() == 6)
					{
						((EdiWriter2)output).SetValue(syntax.GetSyntaxVersion());
					}
				}
			}
			else
			{
				if (output.GetDepth() == 1)
				{
					EdifactSyntax syntax = (EdifactSyntax)output;
					if (input.GetDepth() == 2)
					{
						EdiDocumentBuilder builder = (EdiDocumentBuilder)input;
						syntax.SetSyntaxVersion(builder.GetReleaseLevel());
					}
					else
					{
						if (input.GetDepth() == 6)
						{
							EdiWriter2 jsonReader = (EdiWriter2)input;
							syntax.SetSyntaxVersion(jsonReader.GetValue());
						}
					}
				}
			}
			// The reading codec's FormatValue supplies the control number passed to the start
			// event.
			string controlNumber = input.FormatValue(group);
			this.RaiseStartInterchange(group.GetDefinitionName(), controlNumber, this.parser.GetRawText());
			this.BeginInterchangeOutput(group);
		}

		public void NotifyTransactionClosed(SegmentGroup group)
		{
			RecordCodecBase codec = this.GetStrategy();
			// A functional group opened artificially for AlwaysOutputFunctionalGroup is closed
			// before the interchange ends.
			if (this.alwaysOutputFunctionalGroup && (this.openState & 2) != 0)
			{
				// Clears bit 2, the group flag; -2 below clears bit 1 and -5 clears bit 4.
				this.openState &= -3;
				this.RaiseEndFunctionalGroup(codec.GetFifthSlot(), string.Empty, 0, string.Empty);
				this.writer.WriteFunctionalGroupMarker(false);
			}
			this.currentGroup = group;
			this.openState &= -2;
			string controlNumber = "";
			// A missing trailer control number is reported as a warning and the close continues
			// with an empty number.
			try
			{
				// When FormatIndent throws, the reported element position, line and offset all use
				// SegmentCount+1; for example, a trailer with 3 elements reports position 4.
				controlNumber = codec.FormatIndent(group);
			}
			catch (EngineException)
			{
				this.ReportError(10, "IX End Control Number is missing.", group.GetSegmentIndex(), group.GetDefinitionName(), "000", "8", "1", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
			}
			this.RaiseEndInterchange(group.GetDefinitionName(), controlNumber, this.parser.GetRawText());
			this.EndInterchangeOutput(group);
		}

		/// <summary>
		/// Parser callback for an opening functional group: it sets bit 2, takes the control number
		/// from FormatDetail, raises the event, and writes the group header.
		/// </summary>
		public void NotifyHeaderStarted(SegmentGroup group)
		{
			this.currentGroup = group;
			this.openState |= 2;
			string controlNumber = this.GetStrategy().FormatDetail(group);
			this.RaiseStartFunctionalGroup(group.GetDefinitionName(), controlNumber, this.parser.GetRawText());
			this.BeginGroupOutput(group);
		}

		/// <summary>
		/// Parser callback for a closing functional group: it clears bit 2 and reports the count
		/// from GetControlCount along with the control number.
		/// </summary>
		public void NotifyTrailerStarted(SegmentGroup group)
		{
			this.currentGroup = group;
			this.openState &= -3;
			RecordCodecBase codec = this.GetStrategy();
			string controlNumber = "";
			try
			{
				controlNumber = codec.FormatIndent(group);
			}
			catch (EngineException)
			{
				this.ReportError(10, "GS End Control Number is missing.", group.GetSegmentIndex(), group.GetDefinitionName(), "000", "8", "1", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
			}
			// The control number is empty when FormatIndent failed, but the end event and trailer
			// output still happen.
			this.RaiseEndFunctionalGroup(group.GetDefinitionName(), controlNumber, this.GetControlCount(group), this.parser.GetRawText());
			this.EndGroupOutput(group);
		}

		/// <summary>
		/// Parser callback for an opening transaction set, which sets bit 4 after any synthetic
		/// group has been opened.
		/// </summary>
		public void NotifyGroupOpened(SegmentGroup group)
		{
			RecordCodecBase codec = this.GetStrategy();
			// Opens a synthetic functional group before the first transaction when the input has
			// none open.
			if (this.alwaysOutputFunctionalGroup && (this.openState & 2) == 0)
			{
				this.openState |= 2;
				this.RaiseStartFunctionalGroup(codec.GetSecondSlot(), string.Empty, string.Empty);
				this.writer.WriteFunctionalGroupMarker(true);
			}
			this.currentGroup = group;
			this.openState |= 4;
			if ("UNH".Equals(group.GetDefinitionName()))
			{
				this.writer.SetControllingAgency("");
				if (group.SegmentCount() >= 2)
				{
					RepeatingElement messageIdentifier = group.GetSegment(1);
					// The controlling agency is the fourth component of the second UNH element; it
					// is reset first so a shorter header leaves it empty.
					if (messageIdentifier.GetRepetitionCount() >= 4)
					{
						EdiElement agency = messageIdentifier.GetRepetitionAt(3);
						this.writer.SetControllingAgency(agency.GetValue());
					}
				}
			}
			// FormatText gives the control number and FormatFirst the transaction code; both reach
			// StartTransaction before the writer starts the transaction.
			string controlNumber = codec.FormatText(group);
			string code = codec.FormatFirst(group);
			this.RaiseStartTransaction(group.GetDefinitionName(), controlNumber, code, this.parser.GetRawText());
			this.BeginTransactionOutput(group);
		}

		/// <summary>
		/// Parser callback for a closing transaction set: it clears bit 4 and reports the control
		/// count before writing the trailer.
		/// </summary>
		public void NotifyGroupClosed(SegmentGroup group)
		{
			this.currentGroup = group;
			this.openState &= -5;
			RecordCodecBase codec = this.GetStrategy();
			string controlNumber = "";
			try
			{
				controlNumber = codec.FormatIndent(group);
			}
			catch (EngineException)
			{
				this.ReportError(10, "TX End Control Number is missing.", group.GetSegmentIndex(), group.GetDefinitionName(), "000", "8", "1", group.SegmentCount() + 1, group.GetLineNumber(group.SegmentCount() + 1), group.GetOffset(group.SegmentCount() + 1));
			}
			this.RaiseEndTransaction(group.GetDefinitionName(), controlNumber, this.GetControlCount(group), this.parser.GetRawText());
			this.EndTransactionOutput(group);
		}

		/// <summary>
		/// The name is pushed after the writer starts the loop, so segments inside the loop get it
		/// in their path.
		/// </summary>
		public void NotifyText(string name)
		{
			this.RaiseStartLoop(name);
			this.BeginLoopOutput(name);
			this.loopStack.Add(name);
		}

		public void NotifyLoopEnded()
		{
			this.RaiseEndLoop();
			this.EndLoopOutput();
			// Removes the innermost loop name; assumes every end matches an earlier start.
			this.loopStack.RemoveAt(this.loopStack.Size() - 1);
		}

		/// <summary>
		/// Every ordinary segment raises the Segment event and is then written through
		/// WriteSegment, which applies renaming and the loop path.
		/// </summary>
		public void Accept(SegmentGroup group)
		{
			this.currentGroup = group;
			this.RaiseSegment(group.GetDefinitionName(), group.GetName(), group.GetPrimaryCode(), this.parser.GetRawText());
			this.WriteSegment(group);
		}

		public void ProcessServiceString(string value)
		{
		}

		public void FinishSegment(SegmentGroup group)
		{
		}

		/// <summary>
		/// Looks up a loaded schema by name. If none is found, the ResolveSchema event lets the
		/// listener load one and the lookup runs once more; the parser then receives whatever was
		/// found, which may be null.
		/// </summary>
		public void BeginSchemaSegment(RecordCodecBase codec, string name)
		{
			DocumentNode schema = this.FindSchemaComponent(name);
			if (schema == null)
			{
				this.RaiseResolveSchema(name, this.GetStrategyName());
				schema = this.FindSchemaComponent(name);
			}
			this.parser.SetSchema(schema);
		}

		/// <summary>
		/// Output sink: bytes go straight to the output stream when one is set, and otherwise are
		/// decoded into outputBuffer.
		/// </summary>
		public void FireOutput(byte[] outputData)
		{
			if (this.outputStream != null)
			{
				try
				{
					this.outputStream.Write(outputData);
				}
				catch (Exception)
				{
					// Any write failure becomes error 1000, and the original exception's message
					// is not included.
					throw new EngineException(1000, "Failed to write output data to output stream.");
				}
			}
			else
			{
				// With no output stream, output is decoded with the writer encoding and buffered
				// for GetOutputData.
				this.outputBuffer.Append(StringUtil.GetString(outputData, this.writer.GetEncoding()));
			}
		}

		/// <summary>
		/// Errors reach only the listener; with no listener they are dropped without a trace.
		/// </summary>
		public override void ReportError(int errorCode, string description)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireError(errorCode, description);
			}
		}

		void IWarningEvents.FireError(int errorCode, string description)
		{
			this.ReportError(errorCode, description);
		}

		public virtual void RaiseResolveSchema(string schemaName, string standardVersion)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireResolveSchema(schemaName, standardVersion);
			}
		}

		/// <summary>
		/// lineNumber and offset are not forwarded, so the listener receives eight of the ten
		/// values.
		/// </summary>
		public override void OnSegmentError(int warnCode, string message, int segmentNumber, string segmentTag, string techErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int lineNumber, int offset)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireWarning(warnCode, message, segmentNumber, segmentTag, techErrorCode, segmentErrorCode, elementErrorCode, elementPosition);
			}
		}

		public virtual void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition)
		{
			if (this.eventSink != null)
			{
				// This overload has no technical error code and passes "000" in its place.
				this.eventSink.FireWarning(warnCode, message, segmentNumber, segmentTag, "000", segmentErrorCode, elementErrorCode, elementPosition);
			}
		}

		/// <summary>
		/// Each Raise method forwards to the listener when one is present and does nothing
		/// otherwise; all of them are virtual, so a subclass can override them.
		/// </summary>
		public virtual void RaiseStartInterchange(string tag, string controlNumber, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireStartInterchange(tag, controlNumber, rawText);
			}
		}

		public virtual void RaiseStartFunctionalGroup(string tag, string controlNumber, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireStartFunctionalGroup(tag, controlNumber, rawText);
			}
		}

		public virtual void RaiseStartTransaction(string tag, string controlNumber, string code, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireStartTransaction(tag, controlNumber, code, rawText);
			}
		}

		public virtual void RaiseStartLoop(string name)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireStartLoop(name);
			}
		}

		public virtual void RaiseEndLoop()
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireEndLoop();
			}
		}

		public virtual void RaiseEndTransaction(string tag, string controlNumber, int count, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireEndTransaction(tag, controlNumber, count, rawText);
			}
		}

		public virtual void RaiseEndFunctionalGroup(string tag, string controlNumber, int count, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireEndFunctionalGroup(tag, controlNumber, count, rawText);
			}
		}

		public virtual void RaiseEndInterchange(string tag, string controlNumber, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireEndInterchange(tag, controlNumber, rawText);
			}
		}

		public virtual void RaiseSegment(string tag, string name, string code, string rawText)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireSegment(tag, name, code, rawText);
			}
		}
	}
#pragma warning restore CS1591
}
