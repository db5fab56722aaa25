/*
 * Holds two settable limits that a message handler reports: its largest message size, and whether
 * it can send files.
 */
namespace Velderen.Communications
{
	/// <summary>
	/// Determine the capabilities of a message handler
	/// </summary>
	public class HandlerCapabilites
	{
		public HandlerCapabilites()
		{
		}

		private long _maxMessageSize;
		public long MaxMessageSize
		{
			get
			{
				return _maxMessageSize;
			}
			set
			{
				_maxMessageSize = value;
			}
		}

		public bool CanSendFiles
		{
            get
            {
                return _canSendFiles;
            }
            set
            {
                _canSendFiles = value;
            }
		}
		/// <summary>
		/// Stays false until a handler sets it.
		/// </summary>
		private bool _canSendFiles = false;
	}
}
