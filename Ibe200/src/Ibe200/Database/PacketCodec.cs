/*
 * Converts between raw bytes and Packet objects. CreatePacket picks the subclass from the tag in a
 * header byte. ReadPackets parses a whole buffer and joins partial-length chunks into one body for
 * each packet. ReadPacketsFromStream reads a single packet from a stream; for packets that support
 * partial lengths it reads only the leading part and leaves the rest to be read through that
 * packet's stream. WritePacketRange writes packets with their headers and definite lengths.
 */
using Core;

namespace Ibe200.Database {
	class PacketCodec {
		/// <summary>
		/// One buffered chunk, 131072 bytes; EncodeLength writes it as a single partial-length
		/// octet.
		/// </summary>
		public const int BufferSize = 0x20000;
		
		/// <summary>
		/// Bit 6 of the first byte selects new format. Tags outside 1 to 19 return null.
		/// </summary>
		public static Packet CreatePacket(byte first) {
			bool newFormat = PgpHelper.IsBitSet(first, 6);
			int tag = PgpHelper.GetPacketTag(first);
			
			if(tag <= 0 || tag >= 20) {
				return null;
			}
			
			Packet packet = null;
			
			switch(tag) {
				case 1:
					packet = new PublicKeySessionPacket();
					break;
				case 11:
					packet = new LiteralDataPacket2();
					break;
				case 8:
					packet = new PgpCompressedData();
					break;
				case 3:
					packet = new SymmetricKeyEncSessionPacket();
					break;
				case 4:
					packet = new OnePassSignaturePacket();
					break;
				case 9:
					packet = new SymmetricEncDataPacket();
					break;
				case 18:
					packet = new SymmetricEncIntegrityPacket();
					break;
				case 5:
					packet = new SecretKeyPacket();
					break;
				case 7:
					packet = new SecretSubkeyPacket();
					break;
				case 14:
					packet = new PublicSubkeyPacket();
					break;
				case 6:
					packet = new PublicKeyPacket();
					break;
				case 2:
					packet = new SignaturePacket();
					break;
				case 17:
					packet = new UserAttributePacket2();
					break;
				case 12:
					packet = new TrustPacket();
					break;
				case 10:
					packet = new MarkerPacket();
					break;
				case 19:
					packet = new ModificationDetectionCodePacket();
					break;
				case 13:
					packet = new UserIdPacket();
					break;
				// Tags in range without their own class (15 and 16) get a plain Packet carrying
				// the tag.
				default:
					packet = new Packet();
					packet.SetTag(tag);
					break;
			}
			
			packet.SetNewFormat(newFormat);
			
			return packet;
		}
		
		
		/// <summary>
		/// Measuring the length encodes a writable packet first.
		/// </summary>
		public static bool IsEmptyPacket(Packet packet) {
			return packet.GetEncodedLength() <= 0;
		}
		
		public static void ReadAllPackets(Core.ObjectList packets, 
				byte[] data, int length) {
			ReadPackets(packets, data, 0, length);
		}
		
		/// <summary>
		/// Appends every packet found between offset and offset + length; null or too-short data
		/// returns silently, while a bad header or truncated body throws.
		/// </summary>
		public static void ReadPackets(Core.ObjectList packets,
				byte[] data, int offset, int length) {
			
			int end = offset + length;

			if(data == null || PgpHelper.GetLengthOrZero(data) < end) {
				return;
			}
			
			TextBuffer body = new TextBuffer();
			byte[] header = new byte[5];
			
			while(offset < end) {
				body.Clear();
				byte first = data[offset++];
				
				// Every packet header byte has bit 7 set.
				if(!PgpHelper.IsBitSet(first, 7)) {
					throw new EngineException(105, PgpHelper.GetErrorDescription(105));
				}
				
				Packet packet = CreatePacket(first);
				if(packet == null) {
					throw new EngineException(107, PgpHelper.GetErrorDescription(107));
				}
				
				// Each pass reads one length header and its chunk; new-format partial chunks
				// repeat the loop. Example: 0xE1, 2 bytes, 0x03, 3 bytes yields a 5-byte body.
				do {
					if(packet.IsNewFormat() && offset >= end) {
						throw new EngineException(105, PgpHelper.GetErrorDescription(105));
					}
					
					// Old format has no separate length octet; its length type sits in the first
					// byte, which is reused here.
					header[0] = packet.IsNewFormat() ? data[offset++] : first;
					
					int count = Packet.DecodeLength(header, packet.IsNewFormat(), true);
					if(count > end - offset) {
						throw new EngineException(105, PgpHelper.GetErrorDescription(105));
					}
					
					for(int index = 0; index < count; index++) {
						header[index + 1] = data[offset++];
					}
					
					int size = Packet.DecodeLength(header, packet.IsNewFormat(), false);
					// An old-format indeterminate length takes all remaining bytes as the body.
					if(!packet.IsNewFormat() && size < 0) {
						body.AppendAll(StringUtil.Slice(data, offset, end - offset));
						offset = end;
					} else {
						if(size < 0 || size > end - offset) {
							throw new EngineException(105, PgpHelper.GetErrorDescription(105));
						}
						
						body.AppendAll(StringUtil.Slice(data, offset, size));
						offset += size;
					}
				} while(packet.IsNewFormat() && Packet.IsPartialLength(header[0]));
				
				// The packet becomes readable; parsing waits until ProcessBody is called.
				packet.FillBody(body.GetBytes(), body.GetLength());
				packets.Add(packet);
			}
		}
		
		/// <summary>
		/// Reads at most one packet from source and adds it to packets before its body is read. A
		/// first byte of 0 or less returns without adding anything.
		/// </summary>
		public static void ReadPacketsFromStream(IArmorTransform source, Core.ObjectList packets) {
			Packet packet = null;
			int value = 0;

			value = source.ReadByte();
			
			
			if(value > 0) {
				byte first = (byte)(value & 0xff);
				
				if(!PgpHelper.IsBitSet(first, 7)) {
					throw new EngineException(105, PgpHelper.GetErrorDescription(105));
				}
				
				packet = CreatePacket(first);
				if(packet == null) {
					throw new EngineException(107, PgpHelper.GetErrorDescription(107));
				}
				
				packets.Add(packet);
				
				byte[] header = new byte[5];
				byte[] chunk = new byte[BufferSize];
				
				bool incomplete = false;
				
				TextBuffer body = new TextBuffer();
				
				do {
					if(packet.IsNewFormat()) {
						value = source.ReadByte();
						if(value < 0) {
							throw new EngineException(105, PgpHelper.GetErrorDescription(105));
						}
						header[0] = (byte)value;
					} else {
						header[0] = first;
					}
					
					int count, index;
					for(count = Packet.DecodeLength(header, packet.IsNewFormat(), true), index = 0; index < count; index++) {
						value = source.ReadByte();
						if(value < 0) {
							throw new EngineException(105, PgpHelper.GetErrorDescription(105));
						}
						
						header[index + 1] = (byte)value;
					}
					
					int length = Packet.DecodeLength(header, packet.IsNewFormat(), false);
					
					if(packet.IsNewFormat() && length < 0) {
						throw new EngineException(105, PgpHelper.GetErrorDescription(105));
					}
					
					// For streamable packets the source is attached and only the fixed header,
					// plus the name for tag 11, goes into body; partialLength is left covering the
					// rest of the current chunk.
					if(packet.SupportsPartialLength()) {
						BufferedPacketStream stream = (BufferedPacketStream)packet;
						bool partial = false;
						
						stream.SetInputStream(source);
						if(packet.IsNewFormat()) {
							partial = Packet.IsPartialLength(header[0]);
							stream.SetLastPartial(partial);
						}

						if(packet.GetTag() == 11) {
							LiteralDataPacket2 literal = (LiteralDataPacket2)packet;
							
							if(partial) {
								int collected = body.GetLength();
								
								if(collected == 0) {
									value = source.Read(chunk, stream.GetFixedHeaderLength());
									
									if(value != stream.GetFixedHeaderLength()) {
										throw new EngineException(105, PgpHelper.GetErrorDescription(105));
									}
									
									body.Append(chunk, stream.GetFixedHeaderLength());
									collected = value;
								} else {
									value = 0;
								}
								
								// Example, assuming a fixed header of 6: a 512-byte chunk leaves
								// 506, and with a 4-byte name the remaining count is 512 - 6 - 4 =
								// 502.
								length -= value;
								
								int nameLength = literal.ReadHeaderLength(body.GetBytes());
								int headerLength = stream.GetFixedHeaderLength() + nameLength;
								int remaining = collected + length - headerLength;
								
								// If the chunk ends before the name does, the whole chunk is
								// collected and the loop reads the next header; later passes set
								// value to 0 so only the new chunk length is counted.
								if(remaining < 0) {
									incomplete = true;
								
								} else {
									incomplete = false;
									// Only the bytes still missing from the header are read below;
									// the rest stays in the source for the stream.
									length = headerLength - collected;
									stream.SetPartialLength(remaining);
								}
							} else {
								// For a definite length, the name length read from the fixed
								// header decides how much to read here, and partialLength gets the
								// remainder.
								value = source.Read(chunk, stream.GetFixedHeaderLength());
								
								if(value < stream.GetFixedHeaderLength()) {
									throw new EngineException(105, PgpHelper.GetErrorDescription(105));
								}
								
								stream.SetPartialLength(length - stream.GetFixedHeaderLength() - 
									literal.ReadHeaderLength(chunk));
								length = literal.ReadHeaderLength(chunk);
								body.Append(chunk, stream.GetFixedHeaderLength());
							}
						} else {
							// Other streamable packets keep only the fixed header in body and
							// leave the rest for ReadFromSource.
							stream.SetPartialLength(length - stream.GetFixedHeaderLength());
							length = stream.GetFixedHeaderLength();
						}
						
						for(; length > 0; ) {
							value = source.Read(chunk, length != -1 && 
								length < BufferSize ? length : BufferSize);
							
							if(value > 0) {
								body.Append(chunk, value);
								length -= value;
							} else {
								throw new EngineException(105, PgpHelper.GetErrorDescription(105));
							}
						}
						
						// Jumps to the loop condition, which repeats only while the literal header
						// is incomplete.
						continue;
					}
					
					// Length -1 (old indeterminate) reads until the source returns nothing; a
					// known length that runs short throws.
					while(length > 0 || length == -1) {
						value = source.Read(chunk, 
								length != -1 && length < BufferSize ? 
								length : BufferSize);
						
						if(value > 0) {
							body.Append(chunk, value);
							if(length != -1) {
								length -= value;
							}
						} else {
							if(length == -1) {
								break;
							}
							
							throw new EngineException(105, PgpHelper.GetErrorDescription(105));
						}
					}
				} while(incomplete || !packet.SupportsPartialLength() && (packet.IsNewFormat() && 
					Packet.IsPartialLength(header[0])));
				
				// The body holds the joined chunks, or just the leading part for streamable
				// packets.
				packet.FillBody(body.GetBytes(), body.GetLength());
			}
		}
		
		/// <summary>
		/// A null list writes nothing.
		/// </summary>
		public static void WritePackets(Core.ObjectList packets, TextBuffer output) {
			if(packets == null) {
				return;
			}
			
			WritePacketRange(packets, 0, packets.GetCount(), output);
		}
		
		/// <summary>
		/// Each packet is encoded, then written with a header byte and length. New format always
		/// uses a definite length.
		/// </summary>
		public static void WritePacketRange(Core.ObjectList packets, int start, int end,
				TextBuffer output) {
			TextBuffer encoded = new TextBuffer();
			
			for(int index = start; packets != null && index < end; index++) {
				Packet packet = (Packet)packets.GetItem(index);

				int first = 0x80;
				
				encoded.SetBytes(packet.GetEncoded(), packet.GetEncodedLength());
				
				if(packet.IsNewFormat()) {
					first |= 0x40;
					first |= packet.GetTag() & 0x3f;
					
					output.AppendByte((byte)(first & 0xff));
					
					Packet.EncodeLength(output, encoded.GetLength(), false);
				} else {
					// Old format picks 1, 2 or 4 length bytes by body size: a 300-byte body with
					// tag 2 gives 0x89 followed by 0x01 0x2C.
					int size = 0;
					
					first |= (packet.GetTag() & 0x0f) << 2;
					if(encoded.GetLength() > 65535) {
						first |= 0x02;
						size = 4;
					} else if(encoded.GetLength() > 255) {
						first |= 0x01;
						size = 2;
					} else {
						size = 1;
					}
					
					output.AppendByte((byte)(first & 0xff));
					PgpHelper.AppendBigEndianValue(output, encoded.GetLength(), size);
				}
				
				output.Append(encoded.GetBytes(), encoded.GetLength());
			}
		}
	}
}
