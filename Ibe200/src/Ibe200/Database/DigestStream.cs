/*
 * Hashes everything read through it, starting with the header text, and passes the bytes on
 * unchanged. The constructor makes the headers end in a blank line, hashes them and places them in
 * the read buffer, so callers read the headers before any source data. FillBuffer hashes each
 * block as it arrives from the source. When the source ends, FillBuffer calls FinishDigest, which
 * finalizes the digest once and, if SetVerificationData supplied a directory beforehand, writes an
 * XML file holding the MIC from BuildMicHeader. GetDigest and BuildMicHeader return data only
 * after the end of the source has been read.
 */
using Core;
using System;
using System.Text;

#pragma warning disable 1591
namespace Ibe200.Database
{
    // computes a digest of the data as it is read through this stream
    internal class DigestStream : StreamHelper
    {
        private int _hashType;
        private int _position;
        private int _length;
        /// <summary>
        /// Guards FinishDigest so repeated reads at the end neither finalize the hash again nor
        /// rewrite the verification file.
        /// </summary>
        private bool _finished;
        private byte[] _digest;

        private StreamHelper _source;

        private HashProvider _hash;

        /// <summary>
        /// Holds the headers first and then each block read from the source; _position and _length
        /// mark the unread part.
        /// </summary>
        private byte[] _buffer = new byte[65536];
        private string _verificationDirectory = "";
        private string _mdnOptions = "";
        private string _verificationFileName = "";
        private string _customData = "";

        public DigestStream(StreamHelper source, string headers, int hashType)
        {
            _source = source;
            _hashType = hashType;

            InitializeHash();

            // make sure it ends with \r\n\r\n
            if (headers.Length > 0)
            {
                // Example: "A: b" becomes "A: b\r\n\r\n", "A: b\r\n" gains one more "\r\n", and an
                // empty string stays empty.
                if (!headers.EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    if (headers.EndsWith("\r\n", StringComparison.Ordinal))
                    {
                        headers += "\r\n";
                    }
                    else
                    {
                        headers += "\r\n\r\n";
                    }
                }
            }

            byte[] headerBytes = StringUtil.GetBytes(headers);
            // The header bytes are hashed exactly as they will be returned, including any added
            // line breaks.
            UpdateHash(headerBytes);

            ArrayCopyHelper.Copy(headerBytes, 0, _buffer, 0, headerBytes.Length);
            _length = headerBytes.Length;
        }

        /// <summary>
        /// Must be called before the source is exhausted, because the file is written from
        /// FinishDigest, which runs only once.
        /// </summary>
        public void SetVerificationData(string directory, string mdnOptions, string fileName, string customData)
        {
            _verificationDirectory = directory;
            _mdnOptions = mdnOptions;
            _verificationFileName = fileName;
            _customData = customData;
        }

        public byte[] GetDigest()
        {
            return _digest;
        }

        /// <summary>
        /// Returns the digest Base64-encoded rather than as raw bytes, or null before the digest is
        /// finished.
        /// </summary>
        public byte[] GetDigestCopy()
        {
            if (_digest != null)
            {
                return StringUtil.Base64Encode(_digest, false);
            }

            return null;
        }

        public override int ReadByte()
        {
            if (_position >= _length)
            {
                FillBuffer();
            }

            // Checked after any refill, so -1 is returned once the source reports no more data;
            // that refill also finishes the digest.
            if (_length <= 0)
            {
                return -1;
            }

            return _buffer[_position++] & 0xFF;
        }

        public override int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns -1 only when not even one byte is available; otherwise it returns the count
        /// copied, which can be less than count at the end of the source.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int first = ReadByte();

            if (first == -1)
            {
                return -1;
            }

            buffer[offset] = (byte)first;
            int total = 1;

            while (total < count)
            {
                if (_position >= _length)
                {
                    FillBuffer();
                }

                if (_length <= 0)
                {
                    break;
                }

                int chunk = Math.Min(count - total, _length - _position);

                HashtableHelper.Copy(
                    _buffer, _position, buffer, offset + total, chunk);

                total += chunk;
                _position += chunk;
            }

            return total;
        }

        /// <summary>
        /// Reports only the source's count; the headers and any bytes already in _buffer are not
        /// included.
        /// </summary>
        public override int Available() {
            return _source.Available();
        }

        public override void Close()
        {
            _source.Close();
        }

        private void FillBuffer()
        {
            _length = _source.Read(_buffer, 0, _buffer.Length);

            _position = 0;

            // A read of zero or less marks the end: the digest is finished, and _length keeps that
            // value so readers see the end.
            if (_length <= 0)
            {
                FinishDigest();
                return;
            }

            UpdateHash(_buffer, 0, _length);
        }

        private void InitializeHash()
        {
            try
            {

                // Types map to md5 (2, only outside FIPS mode), sha1 (1), sha-224 (3), sha-256
                // (4), sha-384 (5) and sha-512 (6); any other type, or 2 in FIPS mode, leaves
                // _hash null, so no digest is produced and the MIC is empty.
                if (_hashType == 2 && !ProcessorBase.FipsMode)
                {
                    _hash = new HashProvider("md5");
                }

                if (_hashType == 1)
                {
                    _hash = new HashProvider("sha1");
                }

                if (_hashType == 4)
                {
                    _hash = new HashProvider("sha-256");
                }

                if (_hashType == 5)
                {
                    _hash = new HashProvider("sha-384");
                }

                if (_hashType == 6)
                {
                    _hash = new HashProvider("sha-512");
                }

                if (_hashType == 3)
                {
                    _hash = new HashProvider("sha-224");
                }

                // initialize if possible.
                if (_hash != null)
                {
                    _hash.Initialize();
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating or initializing the hash provider becomes
                // ErrorCode220.
                throw new EngineException(
                    ErrorCodes.ErrorCode220, "Unknown crypto error: " + EngineException.GetMessage(ex));
            }
        }

        private void UpdateHash(byte[] data)
        {
            if (_hash != null)
            {
                _hash.Update(data);
            }
        }

        private void UpdateHash(byte[] data, int offset, int count)
        {
            if (_hash != null)
            {
                _hash.Update(data, offset, count);
            }
        }

        private void FinishDigest()
        {
            if (!_finished)
            {
                _finished = true;

                if (_hash != null)
                {
                    _digest = _hash.Finish();
                }

                // see if we actually have any data to write
                if (!_verificationDirectory.Equals(""))
                {
                    // The file is written only when a directory was set; the MIC inside is the
                    // string from BuildMicHeader, including its trailing line break.
                    TextBuilder text = new TextBuilder();
                    text.Append("<AsyncMDNVerificationData>\n");
                    text.Append("<OriginalContentMIC>" +
                            BuildMicHeader() + "</OriginalContentMIC>\n");
                    text.Append("<OriginalMDNOptions>" +
                            _mdnOptions + "</OriginalMDNOptions>\n");

                    if (!StringUtil.IsNullOrEmpty(_customData))
                    {
                        text.Append("<CustomData>" + _customData + "</CustomData>\n");
                    }

                    text.Append("</AsyncMDNVerificationData>\n");

                    // write the verification data to its file
                    FilePath path = new FilePath(_verificationDirectory, _verificationFileName);

                    byte[] data = StringUtil.GetBytes(text.GetText());
                    FileOutputStream output = null;

                    try
                    {
                        output = new FileOutputStream(path);
                        output.Write(data, 0, data.Length);
                    }
                    catch (System.IO.IOException ex)
                    {
                        // Write failures map to ErrorCode614, while errors from closing the file
                        // are ignored.
                        throw new EngineException(ex, ErrorCodes.ErrorCode614,
                            EngineException.GetMessage(ex));
                    }
                    finally
                    {
                        // close the file
                        try
                        {
                            if (output != null)
                            {
                                output.Close();
                            }
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Base64 digest followed by the algorithm name, such as the digest text plus ",
        /// sha-256\r\n" for type 4; it returns an empty string until the digest exists.
        /// </summary>
        public string BuildMicHeader()
        {
            String mic = "";

            if (_digest != null)
            {
                mic += StringUtil.GetString(GetDigestCopy());

                if (_hashType == 2)
                {
                    mic += ", md5\r\n";
                }
                else if (_hashType == 1)
                {
                    mic += ", sha1\r\n";
                }
                else if (_hashType == 4)
                {
                    mic += ", sha-256\r\n";
                }
                else if (_hashType == 5)
                {
                    mic += ", sha-384\r\n";
                }
                else if (_hashType == 6)
                {
                    mic += ", sha-512\r\n";
                }
                else if (_hashType == 3)
                {
                    mic += ", sha-224\r\n";
                }
            }

            return mic;
        }
    }
}
