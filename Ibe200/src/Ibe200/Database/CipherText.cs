/*
 * Keeps an encrypted byte array together with key and IV text held in CipherBase, and its key and
 * IV accessors simply forward to the base class.
 */
namespace Ibe200.Database
{
	using System.Runtime.CompilerServices;


	internal class CipherText : CipherBase
	{
		protected internal byte[] EncryptedData;

	/// <summary>
	/// The shorter constructors chain to the three-string one, with empty strings filling the
	/// missing arguments.
	/// </summary>
	public CipherText() : this("", "", "")
	{
	}

	public CipherText(string e) : this(e, "", "")
	{
	}

	public CipherText(string e, string o, string @as) : base(e, o, @as)
	{
	}

	public CipherText(byte[] e, string o, string @as) : base(o, o, @as)
	{
		this.EncryptedData = e;
	}

		public string GetKey()
		{
			return this.GetKeyText();
		}

		public void SetKey(string e)
		{
			this.SetKeyText(e);
		}

		public string GetIv()
		{
			return this.GetIvText();
		}

		public void SetIv(string e)
		{
            this.SetIvText(e);
		}

		public byte[] GetEncryptedData()
		{
			return EncryptedData;
		}

		public void SetEncryptedData(byte[] e)
		{
			// Input that StringUtil.IsEncoded flags is decoded first, so only the decoded form is
			// stored.
			if (StringUtil.IsEncoded(e))
			{
				e = StringUtil.Decode(8, e);
			}
			this.EncryptedData = StringUtil.Copy(e);
		}

		public void SetEncryptedSegment(byte[] e, int o, int @as)
		{
			this.EncryptedData = StringUtil.CopyRange(e, o, @as);
		}

		public override object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares this instance's EncryptedData array.
			return this.MemberwiseClone();
		}
	}
}
