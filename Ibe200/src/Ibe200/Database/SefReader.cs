/*
 * Turns SEF text into a SefDocument, reading line by line. A line starting with '.' is a section
 * header and sets the current section; each other non-blank line is parsed according to that
 * section and added to the document. Text headers also record which kind of text follows, and that
 * kind is passed on with every text line.
 */
using System;
using System.Globalization;
using System.IO;
using Core;

namespace Ibe200.Database
{
	internal class SefReader : CloneableBase
	{
		internal const int SectionIni = 0;
		internal const int SectionSets = 1;
		internal const int SectionSegments = 2;
		internal const int SectionComments = 3;
		internal const int SectionElements = 4;
		internal const int SectionCodes = 5;
		internal const int SectionText = 6;
		internal const int SectionUnknown = 7;
		/// <summary>
		/// These fields carry state across lines; document and section are reset at each Read,
		/// while textKind keeps its last value until a text header sets it.
		/// </summary>
		private SefDocument document;
		private int section;
		private int textKind;
		
		public SefReader()
		{
			section = - 1;
			textKind = - 1;
		}
		
		/// <summary>
		/// Opens the file itself and passes true so the reader is closed when parsing ends;
		/// ReadSource passes false, leaving the caller's source open.
		/// </summary>
		public SefDocument ReadFile(string path)
		{
			TextReader reader = new StreamReader(StreamHelper.ToStream(new FileInputStream(path)));
			return Read(reader, true);
		}
		
		public SefDocument ReadSource(StreamHelper source)
		{
			TextReader reader = new StreamReader(StreamHelper.ToStream(source));
			return Read(reader, false);
		}
		
		private SefDocument Read(TextReader reader, bool closeReader)
		{
			int lineNumber = 0;
			try
			{
				string line = null;
				section = - 1;
				document = new SefDocument();
				// Lines before the first header run with section -1, which ParseLine matches to no
				// branch, so they are ignored, as are lines under an unknown section (7).
				while ((line = reader.ReadLine()) != null)
				{
					++lineNumber;
					if (line.StartsWith(".", StringComparison.Ordinal))
					{
						section = ParseSectionHeader(line);
					}
					else if (line.Trim().Length > 0)
					{
						ParseLine(line, lineNumber);
					}
				}
			}
			catch (EngineException)
			{
				// EngineException passes through unchanged; any other exception is wrapped in code
				// 1000 with the number of the line being read.
				throw ;
			}
			catch (Exception ex)
			{
				throw  new EngineException(1000, "Error while parsing SEF file at line " + lineNumber + ": " + EngineException.GetMessage(ex));
			}
			finally
			{
				if (reader != null & closeReader)
				{
					reader.Close();
				}
			}
			return document;
		}
		
		/// <summary>
		/// Returns the Section constant values 0 to 7 as char literals; the name is the text after
		/// the dot up to the first space, in upper case. For ".TEXT,SEGS" the name "TEXT,SEGS" sets
		/// textKind to 1 and returns 6; a TEXT name with no known ending returns 7 and leaves
		/// textKind alone.
		/// </summary>
		private int ParseSectionHeader(string line)
		{
			int end = line.IndexOf(' ');
			if (end < (0))
			{
				end = line.Length;
			}
			string name = StringUtil.Substring(line, 1, end).ToUpper(CultureInfo.InvariantCulture);
			if (name.Equals("INI"))
			{
				return (int) ('\x0000');
			}
			if (name.Equals("SETS"))
			{
				return '\x0001';
			}
			if (name.Equals("SEGS"))
			{
				return '\x0002';
			}
			if (name.Equals("COMS"))
			{
				return '\x0003';
			}
			if (name.Equals("ELMS"))
			{
				return '\x0004';
			}
			if (name.Equals("CODES"))
			{
				return '\x0005';
			}
			if (name.StartsWith("TEXT", StringComparison.Ordinal))
			{
				if (name.EndsWith("SETS", StringComparison.Ordinal))
				{
					textKind = (int) ('\x0000');
				}
				else if (name.EndsWith("SEGS", StringComparison.Ordinal))
				{
					textKind = '\x0001';
				}
				else if (name.EndsWith("COMS", StringComparison.Ordinal))
				{
					textKind = '\x0002';
				}
				else if (name.EndsWith("ELMS", StringComparison.Ordinal))
				{
					textKind = '\x0003';
				}
				else
				{
					return '\x0007';
				}
				return '\x0006';
			}
			return '\x0007';
		}
		
		private void ParseLine(string line, int lineNumber)
		{
			Tokenizer tokenizer = new Tokenizer(line, lineNumber);
			if (section == (int) ('\x0000'))
			{
				ParseIni(line);
				return ;
			}
			if (section == '\x0001')
			{
				document.AddSet(SefLineParser.ParseSet(tokenizer));
				return ;
			}
			if (section == '\x0002')
			{
				document.AddSegment(SefLineParser.ParseSegment(tokenizer));
				return ;
			}
			if (section == '\x0003')
			{
				document.AddComposite(SefLineParser.ParseComposite(tokenizer));
				return ;
			}
			if (section == '\x0004')
			{
				document.AddElement(SefLineParser.ParseElement(tokenizer));
				return ;
			}
			if (section == '\x0005')
			{
				document.AddCodeSet(SefLineParser.ParseCodeSet(tokenizer));
				return ;
			}
			if (section == '\x0006')
			{
				document.AddText(SefLineParser.ParseText(tokenizer, textKind));
				return ;
			}
		}
		
		private void ParseIni(string line)
		{
			// Needs at least four fields: 0 is the title, 3 the usage mode and 2 the document
			// code; the mode is set before the code because BuildDocumentCode depends on it.
			string[] fields = StringUtil.Split(line, ",", true, true);
			document.SetTitle(fields[0].Trim());
			document.SetUsageMode(fields[3].Trim());
			document.BuildDocumentCode(fields[2].Trim());
		}
	}
}
