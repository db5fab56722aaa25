namespace Ibe200.Database
{
	/// <summary>
	/// Root of the engine's value classes, with the byte constants they share.
	/// </summary>
	internal abstract partial class ReferenceBase
	{
		public static readonly byte[] EmptyBytes = new byte[0];
		/// <summary>CR LF.</summary>
		public static readonly byte[] NewLine = { 13, 10 };
		/// <summary>The blank line that ends a header block: CR LF CR LF.</summary>
		public static readonly byte[] HeaderEnd = { 13, 10, 13, 10 };
	}
}
