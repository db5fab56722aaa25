using Core;

namespace Ibe200.Database
{
	/// Passes written data on to an inner stream and a log sink.
	///  
	internal class TeeStream:StreamHelper
	{
		private ILogSink sink;
		private string label;
		private StreamHelper inner;
		/// <summary>
		/// Reused for every single-byte write so the sink always receives an array; the buffer is
		/// shared, so this stream is not meant for concurrent writers.
		/// </summary>
		private byte[] singleByte = new byte[1];
		
		public TeeStream(StreamHelper innerStream, ILogSink logSink, string logLabel):base()
		{
			sink = logSink;
			label = logLabel;
			inner = innerStream;
		}
		
		/// Writes a byte to the inner stream and the log sink.
		///  
		public override void WriteByte(int value)
		{
			if (inner != null)
			{
				inner.WriteByte(value);
			}
			if (sink != null)
			{
				singleByte[0] = (byte) (value & 0xff);
				sink.LogData(label, singleByte, 0, 1);
			}
		}

		public override void Write(byte[] data)
		{
			Write(data, 0, data.Length);
		}
		
		/// Writes a sequence of bytes to the inner stream and the log sink.
		///  
		/// The byte array to be written.
		/// 
		/// The zero-based byte offset in buffer at which to begin writing from.
		/// 
		/// The number of bytes to write.
		/// 
		public override void Write(byte[] data, int offset, int count)
		{
			if (inner != null)
			{
				inner.Write(data, offset, count);
			}
			if (sink != null)
			{
				sink.LogData(label, data, offset, count);
			}
		}
		
		/// Flushes the inner stream.
		///  
		public override void Flush()
		{
			if (inner != null)
			{
				inner.Flush();
			}
		}

		/// <summary>
		/// Closes only the inner stream; the sink stays open and is left to its owner.
		/// </summary>
		public override void Close()
		{
			if (inner != null)
			{
				inner.Close();
			}
		}
	}
}
