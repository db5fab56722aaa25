/*
 * Reads text from a byte source: whole lines with or without their endings, a given number of
 * characters, and runs of number characters. ReadLine decodes the bytes from ReadLineBytes, which
 * calls ReadLineBytesWithEnding without endings. The line and number readers read one byte past
 * their stop point and seek back when that byte belongs to the next read. An IOException from
 * reading is rethrown as an EngineException with code 3002.
 */
using System.IO;
using Core;

namespace Ibe200.Database
{
    class FileTextReader : ByteSource
    {
        public FileTextReader(string path, string mode) : base(path, mode)
        {
        }
        public FileTextReader(FilePath path, string mode) : base(path, mode)
        {
        }
        public FileTextReader(byte[] data) : base(data)
        {
        }
        public FileTextReader(StreamHelper stream) : base(stream)
        {
        }
        public FileTextReader(ByteArraySource source) : base(source)
        {
        }
        public string ReadLine()
        {
            byte[] line = ReadLineBytes();
            if (line == null)
            {
                return null;
            }
            return StringUtil.DecodeBytes(line);
        }
        public byte[] ReadLineBytes()
        {
            return ReadLineBytesWithEnding(false);
        }
        /// <summary>
        /// Stops at CR, LF or CRLF. It returns null only when the input is already at its end, so
        /// an empty line gives an empty array. For example, "a\r\nb" gives "a" (or "a\r\n" when
        /// keepEnding is true), and the next call starts at "b".
        /// </summary>
        public byte[] ReadLineBytesWithEnding(bool keepEnding)
        {
            ByteBuffer buffer = new ByteBuffer();
            try
            {
                int current = ReadByte();
                if (current == -1)
                {
                    return null;
                }
                while (current != -1)
                {
                    if (current == '\r')
                    {
                        if (keepEnding)
                            PdfConvert.WriteByte(buffer, current);
                        // Saves the position just after the CR so that a following byte other than
                        // LF can be read again as the start of the next line.
                        long position = GetPosition();
                        if (ReadByte() == '\n')
                        {
                            if (keepEnding)
                                PdfConvert.WriteByte(buffer, '\n');
                        }
                        else
                        {
                            Seek(position);
                        }
                        break;
                    }
                    else if (current == '\n')
                    {
                        if (keepEnding)
                            PdfConvert.WriteByte(buffer, current);
                        break;
                    }
                    else
                    {
                        PdfConvert.WriteByte(buffer, current);
                    }
                    current = ReadByte();
                }
            }
            catch (IOException ex)
            {
                throw new EngineException(ex, 3002, "Read file error.");
            }
            return buffer.ToArray();
        }
        /// <summary>
        /// A zero or negative count gives null. Only the bytes that Read actually returned are
        /// decoded, so near the end the string can be shorter than count.
        /// </summary>
        public string ReadChars(int count)
        {
            if (count <= 0)
            {
                return null;
            }
            byte[] data = new byte[count];
            try
            {
                int read = Read(data);
                return StringUtil.DecodeRange(data, 0, read);
            }
            catch (IOException ex)
            {
                throw new EngineException(ex, 3002, "Read file error.");
            }
        }

        /// <summary>
        /// Collects sign, dot and digit bytes in any order without checking the format, so "+1.2-"
        /// is returned as it stands. It returns null only when nothing is left to read.
        /// </summary>
        public string ReadNumber()
        {
            ByteBuffer number = new ByteBuffer();
            try
            {
                int current = ReadByte();
                if (current == -1)
                {
                    return null;
                }
                while (current != -1)
                {
                    if (current == '+' || current == '-' || current == '.' || (current >= '0' && current <= '9'))
                    {
                        PdfConvert.WriteByte(number, current);
                    }
                    else
                    {
                        // Steps back one byte so the character that ended the number stays in
                        // place for the next read.
                        Seek(GetPosition() - 1);
                        break;
                    }
                    current = ReadByte();
                }
            }
            catch (IOException ex)
            {
                throw new EngineException(ex, 3002, "Read file error.");
            }
            return number.GetString();
        }
    }
}
