/*
 * Decodes Base64 text held in byte arrays into raw bytes, skipping any byte that is not in the
 * alphabet. A static table, built once, maps character codes to 6-bit values. Each instance keeps
 * a partly filled group of four values between calls, so one decoder can be fed a stream in pieces
 * and still join groups that cross a piece boundary.
 */
namespace Ibe200.Database
{
	/// Base64 decoding implementation. Ignores invalid characters.
	///  
	internal class Base64Decoder
	{
		/// <summary>
		/// Indexed by character code: a 6-bit value for alphabet characters, -1 for characters
		/// Decode skips, and 99 for the padding character.
		/// </summary>
		private static sbyte[] decodeTable;
		/// <summary>
		/// Cached table length, used as the bound check in Decode so that input bytes from 128 to
		/// 255 are skipped instead of indexing past the table.
		/// </summary>
		private static int decodeTableLength;
		
		static Base64Decoder()
		{
			decodeTable = new sbyte[128];
			decodeTableLength = decodeTable.Length;
			// Slots are assigned in ascending order from 0, so each entry's position is the
			// character code it decodes.
			int index = 0;
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = - 1;
			
			decodeTable[index++] = 62; // +
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = 63; // /
			decodeTable[index++] = 52; // 0
			decodeTable[index++] = 53; // 1
			decodeTable[index++] = 54; // 2
			decodeTable[index++] = 55; // 3
			decodeTable[index++] = 56; // 4
			decodeTable[index++] = 57; // 5
			decodeTable[index++] = 58; // 6
			decodeTable[index++] = 59; // 7
			decodeTable[index++] = 60; // 8
			decodeTable[index++] = 61; // 9
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			// 99 lies outside the 0–63 data range, so it cannot be confused with a real value, and
			// Decode tests for it to find padded groups.
			decodeTable[index++] = 99; // = (padding)
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = 0; // A
			decodeTable[index++] = 1; // B
			decodeTable[index++] = 2; // C
			decodeTable[index++] = 3; // D
			decodeTable[index++] = 4; // E
			decodeTable[index++] = 5; // F
			decodeTable[index++] = 6; // G
			decodeTable[index++] = 7; // H
			decodeTable[index++] = 8; // I
			decodeTable[index++] = 9; // J
			decodeTable[index++] = 10; // K
			decodeTable[index++] = 11; // L
			decodeTable[index++] = 12; // M
			decodeTable[index++] = 13; // N
			decodeTable[index++] = 14; // O
			decodeTable[index++] = 15; // P
			decodeTable[index++] = 16; // Q
			decodeTable[index++] = 17; // R
			decodeTable[index++] = 18; // S
			decodeTable[index++] = 19; // T
			decodeTable[index++] = 20; // U
			decodeTable[index++] = 21; // V
			decodeTable[index++] = 22; // W
			decodeTable[index++] = 23; // X
			decodeTable[index++] = 24; // Y
			decodeTable[index++] = 25; // Z
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = - 1;
			decodeTable[index++] = 26; // a
			decodeTable[index++] = 27; // b
			decodeTable[index++] = 28; // c
			decodeTable[index++] = 29; // d
			decodeTable[index++] = 30; // e
			decodeTable[index++] = 31; // f
			decodeTable[index++] = 32; // g
			decodeTable[index++] = 33; // h
			decodeTable[index++] = 34; // i
			decodeTable[index++] = 35; // j
			decodeTable[index++] = 36; // k
			decodeTable[index++] = 37; // l
			decodeTable[index++] = 38; // m
			decodeTable[index++] = 39; // n
			decodeTable[index++] = 40; // o
			decodeTable[index++] = 41; // p
			decodeTable[index++] = 42; // q
			decodeTable[index++] = 43; // r
			decodeTable[index++] = 44; // s
			decodeTable[index++] = 45; // t
			decodeTable[index++] = 46; // u
			decodeTable[index++] = 47; // v
			decodeTable[index++] = 48; // w
			decodeTable[index++] = 49; // x
			decodeTable[index++] = 50; // y
			decodeTable[index++] = 51; // z
		}

        /// <summary>
        /// Values waiting to form a full group of four. They stay here when Decode returns, and the
        /// next Decode call completes the group.
        /// </summary>
        private sbyte[] quad = new sbyte[4];
        private int quadCount;

		public Base64Decoder()
		{
        }
		
		/// <summary>
		/// Decodes input[offset] up to, but not including, input[offset + length]. Every four
		/// accepted values yield one to three output bytes. Up to three trailing values are kept
		/// for the next call, not flushed.
		/// </summary>
		public byte[] Decode(byte[] input, int offset, int length)
		{
			int end = length + offset;
			ByteBuffer output = new ByteBuffer();
			int position = offset;
			while (position < end)
			{
				// Ignore non-base64 characters
				if (input[position] < decodeTableLength && decodeTable[input[position]] >= 0)
				{
					// quadCount is never above 3 here, because a full group is emitted and reset
					// before the next byte is read.
					quad[quadCount++] = decodeTable[input[position]];
				}
				position++;
				
				// Skipped characters also reach this test, so a group may span any number of
				// ignored bytes, such as line breaks.
				if (quadCount < 4)
				{
					continue;
				}
				// Two trailing pads select 1 output byte, one pad selects 2, and none selects 3.
				// For "TWE=" the values are 19, 22, 4 and 99, so case 2 is chosen.
				switch ((quad[3] == 99) ? ((quad[2] == 99) ? 1 : 2) : 3)
				{
					
					case 1:  ;
						output.Append((byte) (((quad[0] << 2 | quad[1] >> 4) & 0xFF)));
						break;
					
					case 2:  ;
						// For 19, 22, 4: the first byte is 19<<2 | 22>>4 = 77, and this one is
						// (22<<4 | 4>>2) & 0xFF = 353 & 0xFF = 97.
						output.Append((byte) (((quad[0] << 2 | quad[1] >> 4) & 0xFF)));
						output.Append((byte) (((quad[1] << 4 | quad[2] >> 2) & 0xFF)));
						break;
					
					case 3:  ;
						output.Append((byte) (((quad[0] << 2 | quad[1] >> 4) & 0xFF)));
						output.Append((byte) (((quad[1] << 4 | quad[2] >> 2) & 0xFF)));
						// For values 19, 22, 5, 46 the third byte is (5<<6 | 46) & 0xFF = 366 &
						// 0xFF = 110.
						output.Append((byte) (((quad[2] << 6 | (byte) quad[3]) & 0xFF)));
						break;
				}
				// Resets the group only after it has been emitted. An incomplete group never
				// reaches this line.
				quadCount = 0;
			}
			return output.ToArray();
		}
	}
}
