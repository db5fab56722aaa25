using System.Collections;

namespace Velderen.LORVENIA.Common
{
		/// <summary>
		/// A null props value passes no properties to the update.
		/// </summary>
		public interface IUpdaterService
		{
			/// <summary>
			/// Runs the update.
			/// </summary>
			/// <param name="props">Properties to pass to task. If null does not pass any properties.</param>
			void RunUpdate(Hashtable props);
		}
}
