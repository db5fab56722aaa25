using System;
using Core;

namespace Ibe200.Database
{

   /// <summary>
   /// Reads chunks, each given as a length line ending in CRLF followed by that many bytes and a
   /// CRLF. A zero length ends the stream, and a negative length raises an error.
   /// </summary>
   internal class LengthPrefixedStream:StreamHelper
	{
			public const int HeaderState = 0;
			public const int DataState = 1;
			
			private int state;
			private StreamHelper inner;
			private long chunkLength;
			private long chunkPosition;
			private bool finished;
			private byte[] chunk;
			private const int PrefetchSize = 4096;
			
			public LengthPrefixedStream(StreamHelper innerStream):base()
			{
				inner = innerStream;
			}
			
			private int NextByte()
			{
				// Serves up to PrefetchSize bytes from the prefetched buffer, then falls through
				// to the inner stream.
				if (chunk != null && chunkPosition < chunk.Length)
				{
					return chunk[(int) chunkPosition] & 0xff;
				}
				else
				{
					chunk = null;
					return inner.ReadByte();
				}
			}
			
			/// Get single byte from the container.
			///  
			/// The byte read, or EOF.
			public override int ReadByte()
			{
				if (finished)
				{
					return - 1;
				}
				while (true)
				{
					switch (state)
					{
						
						case 0: 
							System.String line;
							line = "";
							while (true)
							{
								int next = NextByte();
								if (next == - 1)
								{
									finished = true;
									return - 1;
								}
								// Reads the LF that follows the CR; a LF without a CR is simply
								// skipped.
								if (next == '\r')
								{
									next = NextByte();
									chunkLength = StringUtil.HexToLong(line);
									if (chunkLength == 0)
									{
										finished = true;
										chunk = null;
										return - 1;
									}
									if (chunkLength < 0)
									{
										finished = true;
										chunk = null;
										throw new System.IO.IOException("Invalid chunk length.");
									}
									chunkPosition = 0;
									// Bytes of the chunk beyond the prefetched part are read from the inner stream.
									chunk = new byte[(int) Math.Min(chunkLength, PrefetchSize)];
									int bytes = inner.Read(chunk);
									if (bytes <= 0)
									{
										chunk = null;
									}
									else if (bytes != chunk.Length)
									{
										// A short read trims the buffer so that NextByte switches
										// to the inner stream at the right position.
										chunk = StringUtil.CopyRange(chunk, 0, bytes);
									}
									state = DataState;
									break;
								}
								else if (next != '\n')
								{
									line += (char) next;
								}
							}
							continue;
						
						case DataState: 
							// Just give back the content
							if (chunkPosition >= chunkLength)
							{
								chunk = null;
								NextByte(); // eat \r
								NextByte(); // eat \n
								state = HeaderState;
								continue;
							}
							int value = NextByte();
							// End of input in the middle of a chunk ends the stream without an
							// error.
							if (value < 0)
							{
								finished = true;
								return value;
							}
							chunkPosition++;
							
							return value;
						
						default: 
							return - 1;
						
					}
				}
			}
			
			public override void Close()
			{
				chunk = null;
				inner.Close();
			}
			
			/// Returns a nonnegative number of bytes that can be read without blocking.
			///  
			/// The number of bytes available.
			public override int Available()
			{
				if (finished)
				{
					return 0;
				}
				// This may count raw bytes, including framing, so it is only an estimate of
				// content.
				return inner.Available();
			}
			
			/// Reads an array of bytes from the container.
			///  
			/// The number of bytes read.
			public override int Read(byte[] buffer)
			{
				// Stops early at the end of the stream and returns the count read; it returns 0
				// only at the end.
				for (int i = 0; i < buffer.Length; i++)
				{
					int value = ReadByte();
					if (value < 0)
						return i;
					buffer[i] = (byte) (0xFF & value);
				}
				return buffer.Length;
			}
		}
}
