namespace Ibe200.Database
{
	/// <summary>
	/// Detects a "-----BEGIN CMS-----" wrapper at the start of a stream and trims the body up to
	/// the end marker. Input without the marker is handed back unchanged.
	/// </summary>
	internal class PemReader
	{
		private bool headerFound;
		private byte[] outputBuffer;
		private int outputOffset;
      private bool searchingHeader = true;
		private int outputLength;
		/// <summary>
		/// Holds the marker prefix seen so far while searching, and later the tail that starts at a
		/// '-' near the end.
		/// </summary>
		private ByteBuffer pending = new ByteBuffer();
		public static byte[] BeginMarker = StringUtil.GetBytes("-----BEGIN CMS-----");
      public static byte[] EndMarker = StringUtil.GetBytes("-----END CMS-----");

		public byte[] GetOutputBuffer()
		{
			return outputBuffer;
		}

		public int GetOutputOffset()
		{
			return outputOffset;
		}

		public int GetOutputLength()
		{
			return outputLength;
		}

		public bool HasEndMarker()
		{
         return headerFound;
      }

      /// Checks the end marker of a found block and returns the input still held back
      /// while the begin marker was being searched for.
      ///  
      /// The held back input, or null.
      /// 
      public byte[] TakeCompletedBlock()
		{
			// Once the header has been found, the held tail must be exactly the end marker
			// followed by whitespace.
			if (headerFound && !ByteBuffer.EndsWith(pending.ToArray(), EndMarker))
			{
				throw new EngineException(10000, "Invalid PEM data.");
			}
			// Only when the stream ended before enough bytes arrived to decide on the marker; the
			// held bytes are then plain data.
			if (searchingHeader && !headerFound && pending.Length() > 0)
			{
				byte[] held = pending.ToArray();
				pending.Clear();
				searchingHeader = headerFound = false;
				return held;
			}
			return null;
		}

      /// Processes a piece of input that is from an unknown point in the stream.
      ///  
      /// The input data.
      /// 
      /// The index of the input that should be processed first.
      /// 
      /// The number of bytes that should be processed.
      /// 
      /// Returns true if the output buffer was set, false if the input should be used as it is.
      /// 
      public bool ProcessChunk(byte[] input, int offset, int count)
		{
			bool result = false;
			// Let's find the header if we haven't yet
			if (searchingHeader)
			{
				int needed = BeginMarker.Length - pending.Length();
				// The marker may be split across reads, so only the bytes still missing are taken
				// from this chunk.
				if (count < needed)
				{
					needed = count;
				}
				pending.AppendRange(input, offset, offset+needed);
				if (ByteBuffer.StartsWith(BeginMarker, pending.ToArray()))
				{
					if (pending.Length() == BeginMarker.Length)
					{
						headerFound = true;
						searchingHeader = false; // header search is done
						pending.Clear();
						offset += needed;
						count -= needed;
						outputBuffer = input;
						outputOffset = offset;
						outputLength = count;
						result = true;
					}
					else
					{
						// A partial match so far: the caller gets an empty buffer and the bytes
						// stay held for the next call.
						outputBuffer = ProcessorBase.EmptyBytes;
						outputOffset = outputLength = 0;
						return true;
					}
				}
				else
				{
					searchingHeader = false; // header wasn't found, stop searching
					// Nothing beyond the held bytes remains; result false lets the caller use the
					// input as it is.
					if (needed == pending.Length())
					{
						result = false;
					}
					else
					{
						// Returns the held bytes together with the rest of this chunk, so no input
						// is lost when the marker does not match.
						pending.Append(input, offset + needed, count - needed);
						outputBuffer = pending.ToArray();
						outputOffset = 0;
						outputLength = outputBuffer.Length;
						result = true;
					}
				}
				pending.Clear();
			}
			
			if (headerFound)
			{
				// The end marker was already started in an earlier chunk; every later byte belongs
				// to the trailer and none to the body.
				if (pending.Length() > 0)
				{
					pending.AppendRange(input, offset, offset + count);
					if (pending.Length() > EndMarker.Length)
					{
						// Everything after the end marker may only be spaces, tabs, CR or LF.
						byte[] trailer = pending.GetFrom(EndMarker.Length);
						for (int i = 0; i < trailer.Length; i++)
						{
							if (trailer[i] != 0x20 && trailer[i] != 0x09 && trailer[i] != 0x0D &&
								trailer[i] != 0x0A)
							{
								throw new EngineException(10000, "Invalid PEM data.");
							}
						}
						pending.RemoveLast(trailer.Length);
					}
					outputBuffer = ProcessorBase.EmptyBytes;
					outputOffset = 0;
					outputLength = 0;
					return true;
				}
				// Only the last bytes (the marker length plus 8) are scanned for '-', which leaves
				// room for trailing whitespace. A '-' inside the body that falls before this
				// window is not treated as the end.
				int searchStart = (offset + count - EndMarker.Length - 8);
				if (searchStart < offset)
				{
					searchStart = offset;
				}
				for (int position = searchStart; position < (offset + count); position++)
				{
					if (input[position] == 0x2D)
					{
						pending.AppendRange(input, position, offset + count);
						if (pending.Length() > EndMarker.Length)
						{
							byte[] trailer = pending.GetFrom(EndMarker.Length);
							for (int j = 0; j < trailer.Length; j++)
							{
								if (trailer[j] != 0x20 && trailer[j] != 0x09 && trailer[j] != 0x0D &&
									trailer[j] != 0x0A)
								{
									throw new EngineException(10000, "Invalid PEM data.");
								}
							}
							pending.RemoveLast(trailer.Length);
						}
						outputBuffer = input;
						outputOffset = offset;
						// The body is returned up to the first '-', and the rest is held for
						// checking.
						outputLength = position-offset;
						return true;
					}
				}
			}
			
			return result;
		}
	}
}
