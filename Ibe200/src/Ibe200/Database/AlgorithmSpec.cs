/*
 * Holds an algorithm name and an encryption name, each in its own TextBuffer, plus an integer
 * level that every constructor and Clear set to 2 unless a level is passed in. Clone gives the
 * copy buffers of its own. Equals2 matches another AlgorithmSpec on both names and the level.
 * Anything else goes to the base comparison.
 */
using System;
using Ibe200.Database;

namespace Ibe200.Database
{
	internal class AlgorithmSpec : CloneableBase
	{
		private int level;
		/// <summary>
		/// Each instance owns these two buffers. Clone replaces them on the copy so that the two
		/// objects never share one.
		/// </summary>
		private TextBuffer algorithmName = new TextBuffer(), encryptionName = new TextBuffer();

		/// The constructors.
		public AlgorithmSpec()
		{
			level = 2;
		}
		public AlgorithmSpec(string algorithm, string encryption)
		{
			algorithmName._ogD(algorithm);
			encryptionName._ogD(encryption);
			level = 2;
		}
		public AlgorithmSpec(string algorithm, string encryption, int value)
		{
			algorithmName._ogD(algorithm);
			encryptionName._ogD(encryption);
			level = value;
		}

		/// <summary>
		/// Gets or sets the public properties.
		/// </summary>
		public string GetAlgorithmName()
		{
			return algorithmName._Aac();
		}
		public void SetAlgorithmName(string value)
		{
			algorithmName._ogD(value);
		}
		public string GetEncryptionName()
		{
			return encryptionName._Aac();
		}
		public void SetEncryptionName(string value)
		{
			encryptionName._ogD(value);
		}
		public int GetLevel()
		{
			return level;
		}
		public void SetLevel(int value)
		{
			level = value;
		}

		/// <summary>
		/// Resets the object properties to their default values.
		/// </summary>
		public void Clear()
		{
			algorithmName._nyB();
			encryptionName._nyB();
			level = 2;
		}

		/// Overrides for the Object methods.
		public override object Clone()
		{
			AlgorithmSpec copy = (AlgorithmSpec)MemberwiseClone();
			// MemberwiseClone copies only the buffer references. Without new buffers here, a
			// setter called on the copy would also change the original's names.
			copy.algorithmName = new TextBuffer();
			copy.algorithmName.SetValue(algorithmName.GetValue());
			copy.encryptionName = new TextBuffer();
			copy.encryptionName.SetValue(encryptionName.GetValue());
			return copy;
		}
		public override bool Equals2(object other)
		{
			if (other is AlgorithmSpec)
			{
				AlgorithmSpec spec = (AlgorithmSpec)other;
				// Both names are compared by passing this object's buffer contents to the other
				// object's _Skc. The level must also match exactly.
				return spec.algorithmName._Skc(algorithmName._J3E()) && spec.encryptionName._Skc(encryptionName._J3E()) &&
					spec.level == level; 
			}
			// Objects that are not an AlgorithmSpec fall back to the base class comparison.
			return base.Equals2(other);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode(); 
		}
	}
}
