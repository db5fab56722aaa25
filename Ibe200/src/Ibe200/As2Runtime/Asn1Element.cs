using System;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// One BER/DER element: tag, length and content. Decoding can resume: ReadFrom parses the header
	/// once (HeaderParsed), then hands the content to DecodeContent, which returns the offset reached;
	/// Complete is set when the element (and, for indefinite length, its end-of-contents marker) has
	/// been read. A plain Asn1Element keeps its content bytes as they are (Content).
	/// </summary>
	internal class Asn1Element
	{
		protected internal const int UtcTimeTag = 23;

		/// <summary>Tag byte, with the class and constructed bits (48 = SEQUENCE, 160 = [0] ...).</summary>
		public int Tag;
		/// <summary>Content bytes (primitive value, or the raw nested encoding of a generic element).</summary>
		public byte[] Content = new byte[0];
		/// <summary>Content length from the last header read.</summary>
		public int Length;
		public int HeaderLength;
		public bool IndefiniteLength;
		public bool HeaderParsed;
		public bool Complete;
		/// <summary>Tag byte of the last header read (the element's own, or a chunk's).</summary>
		public int ChunkTag;
		private bool tagFixed = true;
		private bool present = true;
		private bool constructed;

		public Asn1Element()
		{
		}

		public Asn1Element(int tag)
		{
			Tag = tag;
		}

		// other names the engine files use for the same state
		public byte[] ValueBytes { get { return Content; } set { Content = value; } }
		public byte[] Bytes { get { return Content; } set { Content = value; } }
		public byte[] Data { get { return Content; } set { Content = value; } }
		public byte[] Encoded { get { return Content; } set { Content = value; } }
		public int ContentLength { get { return Length; } set { Length = value; } }
		public bool IsComplete { get { return Complete; } set { Complete = value; } }
		public bool IsDecoded { get { return Complete; } set { Complete = value; } }
		public bool IsIndefinite { get { return IndefiniteLength; } set { IndefiniteLength = value; } }
		public bool IsIndefiniteLength { get { return IndefiniteLength; } set { IndefiniteLength = value; } }

		public void SetTag(int tag) { Tag = tag; }
		public void SetTagFixed(bool value) { tagFixed = value; }
		public void SetPresent(bool value) { present = value; }
		public bool IsPresent() { return present; }
		public bool HasValue { get { return present; } }
		public void SetConstructed(bool value) { constructed = value; }
		public bool IsConstructed() { return constructed || (Tag & 32) == 32; }

		/// <summary>Byte at offset, or -1 past the end.</summary>
		protected internal int PeekTag(byte[] data, int offset)
		{
			return offset < data.Length ? data[offset] : -1;
		}

		protected internal int GetByte(byte[] data, int offset)
		{
			return PeekTag(data, offset);
		}

		/// <summary>
		/// Reads a tag and length at offset. Sets HeaderParsed and returns the content offset when the
		/// whole header is buffered, else returns offset unchanged. Two zero bytes (end of contents)
		/// set Complete and leave offset where it is.
		/// </summary>
		protected internal int ParseHeader(byte[] data, int offset)
		{
			if (offset + 1 >= data.Length)
			{
				return offset;
			}
			int tag = data[offset];
			int first = data[offset + 1];
			if (tag == 0 && first == 0)
			{
				Complete = true;
				return offset;
			}
			int length;
			int headerLength = 2;
			bool indefinite = false;
			if (first == 0x80)
			{
				length = 0;
				indefinite = true;
			}
			else if (first < 0x80)
			{
				length = first;
			}
			else
			{
				int count = first & 0x7f;
				if (offset + 1 + count >= data.Length)
				{
					return offset;
				}
				length = 0;
				for (int i = 0; i < count; i++)
				{
					length = (length << 8) | data[offset + 2 + i];
				}
				headerLength += count;
			}
			ChunkTag = tag;
			// A generic element (no tag of its own yet, 0) takes the tag it reads.
			if (!tagFixed || Tag == 0)
			{
				Tag = tag;
			}
			Length = length;
			IndefiniteLength = indefinite;
			HeaderLength = headerLength;
			HeaderParsed = true;
			return offset + headerLength;
		}

		/// <summary>
		/// Ends the element: for indefinite length the end-of-contents marker is skipped (the element
		/// stays incomplete until it is buffered).
		/// </summary>
		protected internal int FinishDecode(byte[] data, int offset)
		{
			if (IndefiniteLength)
			{
				if (offset + 1 < data.Length && data[offset] == 0 && data[offset + 1] == 0)
				{
					Complete = true;
					Decode();
					return offset + 2;
				}
				Complete = false;
				return offset;
			}
			Complete = true;
			Decode();
			return offset;
		}

		protected internal int ReadEnd(byte[] data, int offset)
		{
			return FinishDecode(data, offset);
		}

		/// <summary>Reads (or goes on reading) this element from data at offset; returns the offset reached.</summary>
		public virtual int ReadFrom(byte[] data, int offset)
		{
			if (Complete)
			{
				return offset;
			}
			if (!HeaderParsed)
			{
				int next = ParseHeader(data, offset);
				if (!HeaderParsed)
				{
					return offset;
				}
				offset = next;
			}
			return DecodeContent(data, offset);
		}

		public int Parse(byte[] data, int offset)
		{
			return ReadFrom(data, offset);
		}

		/// <summary>
		/// Content decoder. This one keeps the content as bytes: a definite length is taken once it
		/// is all buffered; indefinite content is collected element by element up to its end marker.
		/// </summary>
		protected internal virtual int DecodeContent(byte[] data, int offset)
		{
			if (!IndefiniteLength)
			{
				if (offset + Length > data.Length)
				{
					return offset;
				}
				Content = StringUtil.SubArray(data, offset, Length);
				return FinishDecode(data, offset + Length);
			}
			while (offset + 1 < data.Length && !(data[offset] == 0 && data[offset + 1] == 0))
			{
				Asn1Element child = new Asn1Element();
				child.SetTagFixed(false);
				int next = child.ReadFrom(data, offset);
				if (!child.Complete)
				{
					return offset;
				}
				byte[] joined = new byte[Content.Length + next - offset];
				ArrayCopyHelper.Copy(Content, 0, joined, 0, Content.Length);
				ArrayCopyHelper.Copy(data, offset, joined, Content.Length, next - offset);
				Content = joined;
				offset = next;
			}
			return FinishDecode(data, offset);
		}

		/// <summary>Called after the element has been read completely (FinishDecode calls it; it may run again).</summary>
		protected internal virtual void Decode()
		{
		}

		protected internal void FinishDecoding() { Decode(); }
		protected internal void FinalizeDecode() { Decode(); }

		/// <summary>Clears the read state before a new decode.</summary>
		protected internal virtual void ResetState()
		{
			HeaderParsed = false;
			Complete = false;
			Length = 0;
			HeaderLength = 0;
			IndefiniteLength = false;
		}

		/// <summary>Decodes a whole encoding.</summary>
		public void Decode(byte[] encoded)
		{
			ResetState();
			ReadFrom(encoded, 0);
			if (!Complete)
			{
				throw new EngineException(221, "Incomplete ASN.1 data.");
			}
			Decode();
		}

		public void DecodeBytes(byte[] encoded) { Decode(encoded); }

		public void Parse(byte[] encoded) { Decode(encoded); }

		public virtual void Encode(Asn1Writer writer)
		{
			writer.WritePrimitive(Content, Tag);
		}

		public byte[] GetEncoded()
		{
			Asn1Writer writer = new Asn1Writer();
			Encode(writer);
			return writer.ToArray();
		}

		/// <summary>Reads from data at offset, like ReadFrom.</summary>
		public int Decode(byte[] data, int offset)
		{
			return ReadFrom(data, offset);
		}

		/// <summary>
		/// Encodes for streaming: the empty constructed octet string inside is where content will be
		/// streamed, so it and every element around it get an indefinite length; ContentOffset is the
		/// position right after its header.
		/// </summary>
		public EncodedOutput Encode()
		{
			byte[] marker = Guid.NewGuid().ToByteArray();
			byte[] encoded;
			Asn1Writer.StreamMarker = marker;
			try
			{
				encoded = GetEncoded();
			}
			finally
			{
				Asn1Writer.StreamMarker = null;
			}
			int at = ByteBuffer.Find(encoded, marker);
			if (at < 0)
			{
				return new EncodedOutput { Bytes = encoded, ContentOffset = encoded.Length };
			}
			byte[] result = new byte[encoded.Length - marker.Length];
			Array.Copy(encoded, 0, result, 0, at);
			Array.Copy(encoded, at + marker.Length, result, at, encoded.Length - at - marker.Length);
			return new EncodedOutput { Bytes = result, ContentOffset = at };
		}
	}

	/// <summary>Element whose tag is set by its owner ([n] fields of a sequence); content kept as bytes.</summary>
	internal class ImplicitTag : Asn1Element
	{
	}

	/// <summary>Base of elements that are one of several types; the subclass picks the type on reading.</summary>
	internal abstract class Asn1Choice : Asn1Element
	{
	}

	/// <summary>OBJECT IDENTIFIER (tag 6) held as dotted text.</summary>
	internal class Asn1Identifier : Asn1Element
	{
		public string Value = "";

		public Asn1Identifier()
		{
			Tag = 6;
		}

		public Asn1Identifier(string oid)
		{
			Tag = 6;
			Value = oid;
		}

		public string Oid { get { return Value; } set { Value = value; } }
		public string Id { get { return Value; } set { Value = value; } }

		public override void Encode(Asn1Writer writer)
		{
			writer.WritePrimitive(Asn1Writer.EncodeOid(Value), Tag);
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = base.DecodeContent(data, offset);
			if (Complete)
			{
				Value = Asn1Writer.DecodeOid(Content, 0, Content.Length);
			}
			return offset;
		}
	}

	/// <summary>INTEGER (tag 2) that fits an int.</summary>
	internal class Asn1Integer : Asn1Element
	{
		public int Value;

		public Asn1Integer()
		{
			Tag = 2;
		}

		public int Number { get { return Value; } set { Value = value; } }
		public int IntValue { get { return Value; } set { Value = value; } }

		public override void Encode(Asn1Writer writer)
		{
			writer.WritePrimitive(Asn1Writer.EncodeInteger(Value), Tag);
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = base.DecodeContent(data, offset);
			if (Complete)
			{
				int value = Content.Length > 0 && (Content[0] & 0x80) != 0 ? -1 : 0;
				for (int i = 0; i < Content.Length; i++)
				{
					value = (value << 8) | Content[i];
				}
				Value = value;
			}
			return offset;
		}
	}

	/// <summary>INTEGER (tag 2) kept as its big-endian two's-complement octets (key numbers, serials).</summary>
	internal class Asn1OctetContent : Asn1Element
	{
		public Asn1OctetContent()
		{
			Tag = 2;
		}
	}
}
