/*
 * Normalizes line endings of a wrapped byte stream to CR LF: a bare LF or a bare CR becomes CR LF,
 * and an existing CR LF passes through unchanged.
 */
using Core;
namespace Ibe200.Database {
internal class CrLfStream : StreamHelper {
	private StreamHelper source;
	private bool skipLineFeed;
	private int pending = -1;

	internal CrLfStream(StreamHelper source) {
		this.source = source;
	}

	/// <summary>
	/// For a, CR, LF, b: the CR yields 13 and sets pending, then 10 sets skipLineFeed, so the
	/// source LF is dropped and b follows.
	/// </summary>
	public override int ReadByte() {
		if (pending != -1) {
			if (pending == 13) {
				skipLineFeed = true;
			}
			pending = -1;
			return 10;
		}
		int current = source.ReadByte();
		if (skipLineFeed) {
			skipLineFeed = false;
			if (current == 10) {
				return ReadByte();
			}
		}
		if (current == 13 || current == 10) {
			pending = current;
			return 13;
		} else {
			return current;
		}
	}

	public override int Read(byte[] buffer, int offset, int count) {
		int position = offset;
		for (int i = 0; i < count && position < buffer.Length; i++, position++) {
			int value = ReadByte();
			if (value == -1) {
				break;
			}
			buffer[position] = (byte) value;
		}
		return position - offset;
	}
}
}
