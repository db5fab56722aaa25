using Core;
namespace Ibe200.Database
{
	/// <summary>
	/// Deflater stream that writes data in the ZLIB compressed format,
	/// with the ZLIB header and the Adler-32 checksum.
	/// </summary>
	internal class ZlibOutputStream : DeflaterStream
	{
		static ZlibOutputStream()
		{
			// Same two header bytes as ZlibCompressor, so both forms emit an identical zlib
			// header.
			ZlibHeader = new byte[] { 120, 156 };
		}
		/// <summary>
		/// Creates a new ZLIB output stream.
		/// </summary>
		public ZlibOutputStream(StreamHelper stream) : base(stream)
		{
		}
		/// <summary>
		/// Creates a new ZLIB output stream and passes the given flag to the base stream.
		/// </summary>
		public ZlibOutputStream(StreamHelper stream, bool flag) : base(stream)
		{
			_RzB(flag);
		}
		private Adler32Checksum _checksum = new Adler32Checksum();
		/// <summary>	
		/// Writes the specified data and updates the checksum.
		/// </summary>
		/// <param name="data">Data to write.</param>
		/// <param name="offset">Offset in the specified byte array.  
		/// </param>
		/// <param name="count">Number of bytes to write.
		/// </param>
		public override void Write(byte[] data, int offset, int count)
		{
			base.Write(data, offset, count);
			// The checksum is updated with the uncompressed bytes after the base stream has taken
			// them.
			_checksum._DED(data, offset, count);
		}
		/// <summary>	 
		/// Writes the ZLIB header to the underlying output.  
		/// </summary>
		protected internal override void WriteHeader()
		{
			_FLD._ZhE(ZlibHeader, 0, 2);
		}
		/// <summary>
		/// Writes the ZLIB checksum to the underlying output.
		/// </summary>	  
		protected internal override void Finish()
		{
			// The checksum is written after the compressed data, as the trailer of the stream.
			byte[] checksum = _checksum._g2E();
			_FLD._ZhE(checksum, 0, checksum.Length);
		}
		private static byte[] ZlibHeader;
	}
}
