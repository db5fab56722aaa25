/*
 * Declares a memberless class whose instances cross application domains by reference, not copy.
 */
using System;

namespace Velderen.Communications
{
	public class FileReceiver : MarshalByRefObject
	{
		public FileReceiver()
		{

		}
	}
}
