/*
 * Compresses byte arrays incrementally through an IDeflater, returning each call's new output as a
 * fresh array. The two-byte header precedes the first output, and each input byte also feeds a
 * running checksum. Callers send data through Compress or CompressRange, may Flush, and end with
 * Finish, which flushes, drains the deflater and appends the checksum.
 */
using System.IO;
namespace Ibe200.Database
{
	/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/*' />
	internal class ZlibCompressor
	{
		/// <summary>
		/// Scratch space reused by every drain; its length caps how much one deflater call may
		/// return.
		/// </summary>
		private byte[] _outputBuffer;
		private IDeflater _deflater;
		/// <summary>
		/// Set by CompressRange so the header goes out once across calls.
		/// </summary>
		private bool _headerWritten;
		private Adler32Checksum _checksum = new Adler32Checksum();
		static ZlibCompressor()
		{
			ZlibHeader = new byte[] { 120, 156 };
		}
		/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/ctor/*' />
		public ZlibCompressor()
		{
			_outputBuffer = new byte[4096];
			_deflater = new ZlibDeflater();
		}
		/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/SetLevel/*' />
		public void SetLevel(int level)
		{
			// Levels apply only to a ZlibDeflater; other deflaters ignore the call.
			if (_deflater is ZlibDeflater)
			{
				((ZlibDeflater) _deflater)._TU(level);
			}
		}
		private int DrainOutput(ByteBuffer output)
		{
			int count = _deflater._fKC(_outputBuffer, 0, _outputBuffer.Length);
			if (count > 0)
			{
				output._kJb(_outputBuffer, 0, count);
			}
			return count;
		}
		/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/Write/*' />
		public byte[] Compress(byte[] data)
		{
			return CompressRange(data, 0, data.Length);
		}
		/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/Write1/*' />
		public byte[] CompressRange(byte[] data, int offset, int count)
		{
			ByteBuffer by = new ByteBuffer();
			if (!_headerWritten)
			{
				WriteHeader(by);
				_headerWritten = true;
			}
			// The checksum covers the raw input, not the compressed bytes.
			_checksum._DED(data, offset, count);
			while (count > 0)
			{
				// Example: 2500 bytes go in as chunks of 1000, 1000 and 500.
				int chunk = count < 1000 ? count : 1000;
				_deflater._fxA(data, offset, chunk);
				while (!_deflater._vYE())
				{
					// A drain that yields nothing while _vYE() stays false means no progress, so
					// it throws rather than loop forever.
					if (DrainOutput(by) <= 0 && !_deflater._vYE())
					{
						throw new IOException("Failed to deflate input.");
					}
				}
				offset += chunk;
				count -= chunk;
			}
			return by._B6C();
		}
		/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/Finish/*' />
		public virtual byte[] Finish()
		{
			ByteBuffer output = new ByteBuffer();
			if (!_headerWritten)
			{
				WriteHeader(output);
			}
			output._NO(Flush());
			_deflater._uQb();
			while (!_deflater._y0d())
			{
				DrainOutput(output);
			}
			WriteChecksum(output);
			return output._B6C();
		}
		/// <include file='help_doc.xml' path='item[@name="CompatibilityJOpenSource"]/Writer/Flush/*' />
		public virtual byte[] Flush()
		{
			ByteBuffer output = new ByteBuffer();
			_deflater._Qo();
			while (!_deflater._ONE())
			{
				if (DrainOutput(output) <= 0 && !_deflater._ONE())
				{
					throw new EngineException(199, "Unable to deflate all input.");
				}
			}
			int count = _deflater._jID(_outputBuffer, 0, _outputBuffer.Length);
			output._kJb(_outputBuffer, 0, count);
			return output._B6C();
		}
		private void WriteHeader(ByteBuffer output)
		{
			output._kJb(ZlibHeader, 0, 2);
		}
		private void WriteChecksum(ByteBuffer output)
		{
			byte[] checksum = _checksum._g2E();
			output._kJb(checksum, 0, checksum.Length);
		}
		private static byte[] ZlibHeader;
	}
}
