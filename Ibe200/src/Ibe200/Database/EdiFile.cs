using Ibe200.Database;

namespace Ibe200.Database
{
	/// <summary>
	/// Thin wrapper over MimePart2: every constructor only forwards to a base constructor, so all
	/// storage and parsing behaviour lives in the base class. Overloads without a file name pass
	/// "edi.dat", and the parameterless one also passes an empty value and the format "X12", so
	/// those are the defaults a caller gets by omitting them. Any new overload should keep that
	/// pairing.
	/// </summary>
	internal class EdiFile : MimePart2
	{
		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		public EdiFile() : base("", "X12", "edi.dat")
		{
		}

		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		/// <param name="val">Input data.</param>
		/// <param name="format">Input data format.</param>
		public EdiFile(byte[] val, string format) : base(val, format, "edi.dat")
		{
		}

		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		/// <param name="val">Input data.</param>
		/// <param name="format">Input data format.</param>
		/// <param name="fileName">File name reference.</param>
		public EdiFile(byte[] val, string format, string fileName) : base(val, format, fileName)
		{
		}

		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		/// <param name="val">Input data.</param>
		/// <param name="format">Input data format.</param>
		public EdiFile(Core.StreamHelper val, string format) : base(val, format, "edi.dat")
		{
		}

		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		/// <param name="val">Input data.</param>
		/// <param name="format">Input data format.</param>
		/// <param name="fileName">File name reference.</param>
		public EdiFile(Core.StreamHelper val, string format, string fileName) : base(val, format, fileName)
		{
		}

		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		/// <param name="val">Input data.</param>
		/// <param name="format">Input data format.</param>
		public EdiFile(string val, string format) : base(val, format, "edi.dat")
		{
		}

		/// <summary>Initializes a new instance of the EdiFile class.</summary>
		/// <param name="val">Input data.</param>
		/// <param name="format">Input data format.</param>
		/// <param name="fileName">File name reference.</param>
		public EdiFile(string val, string format, string fileName) : base(val, format, fileName)
		{
		}
	}
}
