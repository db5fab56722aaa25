/*
 * Derives bounded non-negative integers from bytes supplied by a RandomSource.
 */
namespace Ibe200.Database
{
	internal class RandomIntGenerator
	{
		private RandomSource source;
		public RandomIntGenerator()
		{
			source = new RandomSource();
		}
		public void FillBytes(byte[] buffer)
		{
			source.GetBytes(buffer);
		}
		public int NextBounded(int bound)
		{
			byte[] bytes = new byte[8192 / 2048];
			FillBytes(bytes);
			// Keeps the low 28 bits of four big-endian bytes, then takes them modulo bound; a
			// bound of 0 throws.
			return (((bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]) & 268435455) & 2147483647) % bound;
		}
	}
}
