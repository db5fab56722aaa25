namespace Velderen.TaskScheduler.Interfaces
{
	/// <summary>
	/// A trigger that fires at computed times.
	/// </summary>
	public interface ITimeTrigger
	{
		/// <summary>
		/// Returns the ticks of the next fire time after <paramref name="ticks"/>, or -1 when there is none.
		/// </summary>
		long CalcNextTriggerTime(long ticks);
	}
}
