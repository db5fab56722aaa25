/*
 * Provides overridable hooks for a stream transformation, plus a helper that reads a whole stream
 * into memory. Execute chains two of the hooks, Prepare then Finish, through an in-memory buffer;
 * the base hooks do nothing, so subclasses supply the work.
 */
namespace Ibe200.Database
{
	using Core;

	internal class StreamTransform
	{
		private SecureMailMessage message;
		public StreamTransform(SecureMailMessage message)
		{
			this.message = message;
		}

		protected internal virtual void OnBegin()
		{
		}

		/// <summary>
		/// Reads in 64 KiB chunks until Read returns zero or less, and wraps an IOException in an
		/// EngineException.
		/// </summary>
		public static byte[] ReadAllBytes(StreamHelper input)
		{
			ByteBuffer result = new ByteBuffer();
			int count = 0;
			byte[] chunk = new byte[8192 * 8];
			try
			{
				while ((count = input.Read(chunk)) > 0)
				{
					result.Write(chunk, 0, count);
				}

			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex);
			}
			return result.ToArray();
		}

		protected internal virtual void OnEnd()
		{
		}
		public virtual void Initialize(StreamHelper input, StreamHelper output, ObjectList inputProperties, ObjectList outputProperties)
		{
		}
		public virtual void Compute(StreamHelper input, StreamHelper output, ObjectList inputProperties, ObjectList outputProperties)
		{
		}
		public virtual void Update(StreamHelper input, StreamHelper output, ObjectList inputProperties, ObjectList outputProperties)
		{
		}
		public virtual void Prepare(StreamHelper input, StreamHelper output, ObjectList inputProperties, ObjectList outputProperties)
		{
		}
		public virtual void Finish(StreamHelper input, StreamHelper output, ObjectList inputProperties, ObjectList outputProperties)
		{
		}
		public virtual void Execute(StreamHelper input, StreamHelper output, ObjectList inputProperties, ObjectList outputProperties)
		{
			// All of Prepare's output is held in memory before Finish starts, and Finish receives
			// the property list that Prepare filled rather than the caller's input list.
			MemoryOutputStream buffer = new MemoryOutputStream();
			ObjectList intermediateProperties = new ObjectList();
			Prepare(input, buffer, inputProperties, intermediateProperties);
			MemoryReadStream intermediate = new MemoryReadStream(buffer.ToArray());
			Finish(intermediate, output, intermediateProperties, outputProperties);
		}
	}
}
