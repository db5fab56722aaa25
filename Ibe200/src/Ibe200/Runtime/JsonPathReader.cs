using System.Text;
using System.Collections.Generic;

namespace Ibe200.Database
{
	/// <summary>
	/// Receives a JSON document from JsonPathReader as it is read.
	/// </summary>
	internal interface IEdiWritable
	{
		/// <summary>A member (its name) or an array item ("") begins.</summary>
		void EnterState(string token);
		/// <summary>A member or array item ends.</summary>
		void LeaveState(string token);
		/// <summary>The scalar value of the current member or item, as text ("null" for null).</summary>
		void SetStateValue(string value);
		/// <summary>Reports text that is not valid JSON: an error code and its description.</summary>
		void SetLastValue(int code, string message);
		void OnElement(string name);
		void OnFinish();
		void Reinitialize();
	}

	/// <summary>
	/// Reads JSON that arrives in pieces: Parse may be called with any part of the document and
	/// the owner (an IEdiWritable) hears of each member and value as soon as it is complete.
	/// The document itself counts as an item with the empty token. Text that is not valid JSON is
	/// reported to the owner (SetLastValue) and the rest of the input is ignored.
	/// </summary>
	internal class JsonPathReader
	{
		private enum Expect { Value, NameOrEnd, Colon, CommaOrEnd }

		private readonly IEdiWritable owner;
		private object syncRoot;
		private bool streaming;
		private bool strict;
		// Per open container: true for an object, false for an array.
		private readonly Stack<bool> containers = new Stack<bool>();
		// Token of each open member or item, innermost last.
		private readonly Stack<string> tokens = new Stack<string>();
		private Expect expect = Expect.Value;
		private StringBuilder literal;
		private bool inString;
		private bool escape;
		private int unicodeDigits;
		private StringBuilder unicode;
		private bool pendingIsName;

		public JsonPathReader(object owner, object syncRoot)
		{
			this.owner = owner as IEdiWritable;
			this.syncRoot = syncRoot;
		}

		/// <summary>Kept for the callers; this reader always streams.</summary>
		public void SetStreaming(bool value)
		{
			streaming = value;
		}

		/// <summary>Kept for the callers; this reader reads the same way either way.</summary>
		public void SetStrict(bool value)
		{
			strict = value;
		}

		public void Parse(string text)
		{
			foreach (char c in text)
			{
				if (failed)
				{
					return;
				}
				Feed(c);
			}
		}

		private bool failed;

		private void Fail(string message)
		{
			failed = true;
			if (owner != null)
			{
				owner.SetLastValue(1000, "Invalid JSON: " + message);
			}
		}

		private void Feed(char c)
		{
			if (inString)
			{
				ReadStringChar(c);
				return;
			}
			if (literal != null)
			{
				if (char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '+')
				{
					literal.Append(c);
					return;
				}
				string value = literal.ToString();
				literal = null;
				Value(value);
			}
			if (char.IsWhiteSpace(c))
			{
				return;
			}
			switch (c)
			{
			case '{':
			case '[':
				if (!BeginValue())
				{
					return;
				}
				containers.Push(c == '{');
				expect = c == '{' ? Expect.NameOrEnd : Expect.Value;
				if (c == '[')
				{
					tokens.Push("");
					Enter("");
				}
				return;
			case '}':
			case ']':
				CloseContainer(c == '}');
				return;
			case ':':
				if (!CheckExpect(Expect.Colon, c))
				{
					return;
				}
				expect = Expect.Value;
				return;
			case ',':
				if (!CheckExpect(Expect.CommaOrEnd, c))
				{
					return;
				}
				if (containers.Peek())
				{
					expect = Expect.NameOrEnd;
				}
				else
				{
					tokens.Push("");
					Enter("");
					expect = Expect.Value;
				}
				return;
			case '"':
				inString = true;
				pendingIsName = expect == Expect.NameOrEnd;
				if (!pendingIsName)
				{
					if (!BeginValue())
				{
					return;
				}
				}
				unicode = new StringBuilder();
				literal = null;
				stringText = new StringBuilder();
				return;
			default:
				if (!BeginValue())
				{
					return;
				}
				literal = new StringBuilder().Append(c);
				return;
			}
		}

		private StringBuilder stringText;

		private void ReadStringChar(char c)
		{
			if (unicodeDigits > 0)
			{
				unicode.Append(c);
				if (--unicodeDigits == 0)
				{
					stringText.Append((char)System.Convert.ToInt32(unicode.ToString(), 16));
					unicode.Length = 0;
				}
				return;
			}
			if (escape)
			{
				escape = false;
				switch (c)
				{
				case 'n': stringText.Append('\n'); break;
				case 'r': stringText.Append('\r'); break;
				case 't': stringText.Append('\t'); break;
				case 'b': stringText.Append('\b'); break;
				case 'f': stringText.Append('\f'); break;
				case 'u': unicodeDigits = 4; break;
				default: stringText.Append(c); break;
				}
				return;
			}
			if (c == '\\')
			{
				escape = true;
				return;
			}
			if (c != '"')
			{
				stringText.Append(c);
				return;
			}
			inString = false;
			string text = stringText.ToString();
			if (pendingIsName)
			{
				tokens.Push(text);
				Enter(text);
				expect = Expect.Colon;
			}
			else
			{
				Value(text);
			}
		}

		/// <summary>A value starts: at the top level it is the document item.</summary>
		private bool BeginValue()
		{
			if (expect != Expect.Value)
			{
				Fail("unexpected value.");
				return false;
			}
			if (containers.Count == 0)
			{
				tokens.Push("");
				Enter("");
			}
			return true;
		}

		private void Value(string value)
		{
			if (owner != null)
			{
				owner.SetStateValue(value);
			}
			EndItem();
		}

		private void CloseContainer(bool isObject)
		{
			if (containers.Count == 0 || containers.Peek() != isObject)
			{
				Fail("unbalanced brackets.");
				return;
			}
			if (!isObject && expect == Expect.Value && tokens.Count > 0)
			{
				// An empty array, or a trailing comma: the item opened for it ends empty.
				Leave(tokens.Pop());
			}
			containers.Pop();
			EndItem();
		}

		/// <summary>The member or item holding the value just read ends.</summary>
		private void EndItem()
		{
			if (tokens.Count > 0)
			{
				Leave(tokens.Pop());
			}
			if (containers.Count == 0)
			{
				expect = Expect.Value;
				if (owner != null)
				{
					owner.OnFinish();
				}
				return;
			}
			expect = Expect.CommaOrEnd;
		}

		private bool CheckExpect(Expect wanted, char c)
		{
			if (expect != wanted)
			{
				Fail("unexpected '" + c + "'.");
				return false;
			}
			return true;
		}

		private void Enter(string token)
		{
			if (owner != null)
			{
				owner.EnterState(token);
			}
		}

		private void Leave(string token)
		{
			if (owner != null)
			{
				owner.LeaveState(token);
			}
		}
	}
}
