/*
 * Models a literal-data packet made of a one-byte format, a file name, a timestamp and the payload
 * bytes. WriteBody serializes these in that order and ParseBody reads them back in the same order.
 * Getters call ProcessBody before returning a field, and setters call BeginWriting when they
 * change state, so reads and writes go through the BufferedPacketStream base. For streamed
 * payloads, FillBuffer and FlushBuffer move data in chunks between DataBuffer and the source or
 * output.
 */
using System.Text;

namespace Ibe200.Database
{
    internal class LiteralDataPacket2 : BufferedPacketStream
    {

        private int format;

        private long modificationDate;


        private TextBuffer fileName = new TextBuffer();


        private TextBuffer data = new TextBuffer();


        /// <summary>
        /// Defaults are tag 11, format 0x62 and the current time from
        /// PgpHelper.GetCurrentTimestamp. ParseBody later overwrites the format and the timestamp,
        /// but not the tag.
        /// </summary>
        public LiteralDataPacket2()
        {
            SetTag(11);
            format = 0x62;
            modificationDate = PgpHelper.GetCurrentTimestamp();
        }


        public int GetFormat()
        {
            ProcessBody();
            return format;
        }

        public void SetFormat(int value)
        {
            if (format != value)
            {
                format = value;
                BeginWriting();
            }
        }


        public string GetFileName()
        {
            ProcessBody();
            return fileName.GetText();
        }

        /// <summary>
        /// An empty name always calls BeginWriting, even when the stored name is already empty. A
        /// non-empty name calls it only when it differs from the stored text.
        /// </summary>
        public void SetFileName(string name)
        {
            if (PgpHelper.IsEmptyString(name) || !fileName.EqualsText(name))
            {
                fileName.SetText(name);
                BeginWriting();
            }
        }


        public long GetModificationDate()
        {
            ProcessBody();
            return modificationDate;
        }

        public void SetModificationDate(long date)
        {
            if (modificationDate != date)
            {
                modificationDate = date;
                BeginWriting();
            }
        }

        public byte[] GetData()
        {
            ProcessBody();
            return data.GetBytes();
        }

        public int GetDataLength()
        {
            ProcessBody();
            return data.GetLength();
        }

        /// <summary>
        /// Unlike the other setters there is no equality check, so every call triggers
        /// BeginWriting.
        /// </summary>
        public void SetData(byte[] bytes, int length)
        {
            data.SetBytes(bytes, length);
            BeginWriting();
        }

        /// <summary>
        /// The two fixed bytes are the format byte and the file-name length byte, matching the
        /// first two writes in WriteBody.
        /// </summary>
        public override int GetFixedHeaderLength()
        {
            return 2;
        }

        /// <summary>
        /// Adds 4 to the length byte at offset 1; for example, header[1] = 5 gives 9.
        /// </summary>
        public int ReadHeaderLength(byte[] header)
        {
            return (int)((int)(header[1] & 0xFF) + 4);
        }


        /// <summary>
        /// The payload goes last with no length prefix, so it runs to the end of the body. The name
        /// length byte counts the bytes from StringUtil.GetBytes, not the characters of the text.
        /// </summary>
        protected internal override void WriteBody(TextBuffer output)
        {
            Packet.WriteNumber(output, format, 1);

            // An empty name is written as a single zero length byte followed by no name bytes.
            if (fileName.GetLength() <= 0)
            {
                Packet.WriteNumber(output, 0, 1);
            }
            else
            {
                Packet.WriteNumber(output, StringUtil.GetBytes(fileName.GetText()).Length, 1);
                Packet.WriteString(output, fileName.GetText());
            }

            Packet.WriteTimestamp(output, modificationDate);

            output.AppendBytes(data.GetBytes(), data.GetLength());
        }

        /// <summary>
        /// Both buffers are cleared before reading, so bytes from an earlier parse or a setter are
        /// not left in front of the new ones. The payload is read last, with -1 as the length,
        /// because WriteBody gives it no length prefix.
        /// </summary>
        protected internal override void ParseBody()
        {
            format = ReadNumber(1);
            fileName.Clear();
            AppendRawBytes(fileName, ReadNumber(1));
            modificationDate = ReadTimestamp();
            data.Clear();
            AppendBytes(data, -1);
        }

        /// <summary>
        /// Both indexes are set to 0 first. WriteIndex then marks the end of up to 131072 bytes
        /// just read, and it stays 0 when ReadFromSource returns 0 or less, which leaves the buffer
        /// empty.
        /// </summary>
        protected internal override void FillBuffer()
        {
            ReadIndex = 0;
            WriteIndex = 0;

            int bytesRead;
            bytesRead = ReadFromSource(DataBuffer, 131072);

            if (bytesRead > 0)
            {
                WriteIndex = bytesRead;
            }
        }

        /// <summary>
        /// Sends the first WriteIndex bytes of DataBuffer through WritePartial, then resets
        /// WriteIndex so the next chunk starts at offset 0.
        /// </summary>
        protected internal override void FlushBuffer()
        {
            WritePartial(DataBuffer, WriteIndex);
            WriteIndex = 0;
        }

        public override string ToString()
        {
            // The return value of base.ToString() is discarded; the final text is read from
            // DisplayBuffer at the end.
            base.ToString();
            DisplayBuffer.Append("\r\n\tFormat: ");
            DisplayBuffer.Append(PgpHelper.GetLiteralFormatName(GetFormat()));

            DisplayBuffer.Append("\r\n\tFilename: ");
            DisplayBuffer.Append(GetFileName());

            DisplayBuffer.Append("\r\n\tModification Date: ");
            PgpHelper.AppendFormattedTime(GetModificationDate(), "dd-MMM-yyyy HH:mm:ss", DisplayBuffer);

            DisplayBuffer.Append("\r\n\tData: ");


            // With a stream attached, only "[Dynamic Data]" is shown, plus the partial length for
            // an input stream. Otherwise formats 0x74 and 0x75 print the payload through
            // AppendEncodedString, and every other format prints it through AppendKeyId.
            if (HasInputStream() || HasOutputStream())
            {
                DisplayBuffer.Append("[Dynamic Data]");
                if (HasInputStream())
                {
                    DisplayBuffer.Append(", len = ");
                    DisplayBuffer.AppendInt(GetPartialLength());
                }
            }
            else if (GetFormat() == 0x74 || GetFormat() == 0x75)
            {
                PgpHelper.AppendEncodedString(DisplayBuffer, GetData(), 0, GetDataLength());
            }
            else
            {
                PgpHelper.AppendKeyId(GetData(), GetDataLength(), DisplayBuffer);
            }
            return DisplayBuffer.GetText();
        }
    }
}
