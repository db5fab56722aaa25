using System;
using System.IO;

namespace Ibe200.Database
{
	/// <summary>
	/// Splits a structure or record definitions file into tokens.
	/// </summary>
	internal class EdiTokenReader: CloneableBase
	{
		private TextReader _reader = null;
		private int _column;
		private int _line;

		private bool _atEnd;
		/// <summary>
		/// '\0' marks that no character is peeked, so a NUL character in the input cannot be peeked
		/// and is dropped.
		/// </summary>
		private char _peekedChar;

		public EdiTokenReader()
		{
		  // Column starts at -1 so that the first character read is column 0.
		  _column = -1;
			_line = 1;
		  _atEnd = false;
		  _peekedChar = '\0';
		}

		public EdiTokenReader( string sInputStr )
		{
			_reader = new StringReader(sInputStr);
		  _column = -1;
			_line = 1;
		  _atEnd = false;
		  _peekedChar = '\0';
		}

		public EdiTokenReader(Core.StreamHelper omStreamWrapper)
		{
			this._reader = new StreamReader(Core.StreamHelper.ToStream(omStreamWrapper));
			_column = -1;
			_line = 1;
			_atEnd = false;
			_peekedChar = '\0';
		}

		public void Close()
		{
		  if (_reader != null) {
				try {
			    _reader.Close();
				}
				catch (IOException) {
				}
				_reader = null;
		  }
		}

		/// <summary>
		/// Reads a keyword from the input stream and fails if its empty.
		/// 
		/// it throws an exception if the keyword is an empty string
		/// </summary>
		/// <param name="omNameOfExpectedValue">What is the end user going to see?  
		/// 
		/// it may be the name of an attribute</param>
		/// <returns></returns>
		public string ReadExpected(string omNameOfExpectedValue)
		{
			string sKeyword = ReadToken();
			RequireNonEmpty(sKeyword, omNameOfExpectedValue);
			return sKeyword;
		}

		/// <summary>
		/// Reads the next token: a quoted string, a one-char symbol or an identifier.
		/// </summary>
		/// <returns>The token, or null at the end of the stream.</returns>
		public string ReadToken()
		{
			try {
				// _atEnd becomes true only after a read has hit end of stream, so trailing
				// whitespace can still produce one empty token, read as "\0". Callers use
				// RequireNonEmpty or Expect to catch this.
				if (IsEnd()) {
					return null;
				}
				SkipWhitespace();
				var ch = NextChar();
				// Only single quotes start a string, and there is no escape sequence, so a quoted
				// value cannot contain a quote.
				if (ch == '\'') {
					return ReadQuoted();
				}
				else
				{
					return ReadWord(ch);
				}
			}
			catch (IOException ioe) {
				throw new EngineException(ioe);
			}
		}

		public void SkipWhitespace()
		{
			while (!IsEnd()) {
				var ch = PeekChar();
				if (IsEnd() || !Hl7Utilities.IsWhitespaceChar(ch)) break;
				NextChar();
			}
		}

		/// <summary>
		/// Is the character a syntax character, that is, neither a letter, a digit nor a dot?
		/// </summary>
		public bool IsDelimiter(char ch)
		{
			// A dot counts as part of a word, so numbers such as 1.5 and dotted names stay one
			// token.
			if (Hl7Utilities.IsLetterChar(ch) || Hl7Utilities.IsDigitChar(ch) || ch=='.') {
				return false;
			}
			return true;
		}

		public bool IsToken(string s_, string compare_)
		{
			// A null or empty token never matches, so an end-of-file null can be passed in safely.
			if (Hl7Utilities.IsNullOrEmpty(s_)) {
				return false;
			}
			return StringUtil.AreEqual(s_, compare_);
		}

		/// <summary>
		/// Is the reader at the end of the stream?
		/// </summary>
		/// <returns>true if reader is at end of stream.  false otherwise.</returns>
		public bool IsEnd()
		{
			return _atEnd;
		}

		public void RequireNonEmpty(string sKeyword, string sDescriptionOfExpectedValue)
		{
			if (Hl7Utilities.IsNullOrEmpty(sKeyword)) {
				ReportPrematureEnd(sDescriptionOfExpectedValue); //Premature end of file while parsing {0}.
			}
		}

		public void Expect(string sActualKeyword, string sExpectedKeyword )
		{
			if (Hl7Utilities.IsNullOrEmpty(sActualKeyword)) {
				ReportPrematureEnd(sExpectedKeyword); //Premature end of file while parsing {0}.
			}
			if (!StringUtil.AreEqual(sActualKeyword, sExpectedKeyword)) {
					ReportUnexpected(sExpectedKeyword, sActualKeyword); //Expected '{0}' but found '{1}'.
			}
		}

		private string ReadQuoted()
		{
			String result = "";
			while (true) {
				char ch = NextChar();
				// Hitting end of file before the closing quote is an error and is never returned
				// as a partial string.
				if (IsEnd()) {
					ReportPrematureEnd("quoted string"); //Premature end of file while parsing {0}.
				}
				if (ch == '\'') {
					break;
				}
				result += ch.ToString();
			}
			return result;
		}

		private string ReadWord(char firstChar)
		{
			var result = firstChar.ToString() ?? "";
			// This will either be a one-char symbol or an identifier.
			if (IsDelimiter(firstChar)) {
				return result;
			}
			// read until we find a non-identifier character
			while (true) {
				var ch = PeekChar();
				if (IsEnd() || Hl7Utilities.IsWhitespaceChar(ch) || IsDelimiter(ch)) {
					break;
				}
				result += ch.ToString();
				NextChar();
			}
			return result;
		}

		private char PeekChar()
		  {
				if (_peekedChar != '\0') {
					return _peekedChar;
				}

				int fi = _reader.Read();
				if (fi<0) {
					_atEnd = true;
					return '\0';
				}
				// Line counting happens both here and in NextChar, because a peeked newline is
				// counted here when it is read.
				if (fi==10) {
					_line++;
					_column = -1;
				}
				_peekedChar = (char) fi;
				return _peekedChar;
		  }

		private char NextChar()
		  {
				char result = _peekedChar;
				_peekedChar = '\0';
				if (result != '\0') {
					_column++;
					return result;
				}
				if (_atEnd) {
					return '\0';
				}

				int fi = _reader.Read();
				if (fi<0) {
					_atEnd = true;
					return '\0';
				}
				if (fi==10) {
					_line++;
					_column = -1;
				}
				_column++;
			  return (char) fi;
		  }

		private void ReportUnexpected(string sExpectedWhat, string sFoundWhat)
		{
			  ThrowError("Expected '" + sExpectedWhat + "' but found '" + sFoundWhat + "'.");
		}
		private void ReportPrematureEnd( string sExpectedWhat )
		  {
				  ThrowError("Premature end of file while parsing " + sExpectedWhat + ".");
		  }
		private void ThrowError( string sMessage )
		  {
				// The position is where reading stopped, which can be past the token in error.
				sMessage = sMessage + " Line " + _line + ", Column " + _column + ".";
				throw Hl7Utilities.CreateValidationError( sMessage);
		  }
	}
}
