using System;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Enumerations
{
	/// <summary>
	/// Days of the week as bit flags; bit n is DayOfWeek n, so Sunday is 0x1 and Saturday 0x40.
	/// </summary>
	[Flags]
	public enum DaysOfWeek
	{
		Sunday = 0x1,
		Monday = 0x2,
		Tuesday = 0x4,
		Wednesday = 0x8,
		Thursday = 0x10,
		Friday = 0x20,
		Saturday = 0x40,
		Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
		Weekends = Saturday | Sunday,
		EveryDay = Weekdays | Weekends
	}

	/// <summary>
	/// Months as bit flags; month m is bit m-1.
	/// </summary>
	[Flags]
	public enum MonthsOfYear
	{
		January = 0x1,
		February = 0x2,
		March = 0x4,
		April = 0x8,
		May = 0x10,
		June = 0x20,
		July = 0x40,
		August = 0x80,
		September = 0x100,
		October = 0x200,
		November = 0x400,
		December = 0x800,
		AllMonths = 0xFFF
	}

	/// <summary>
	/// Days of the month as bit flags; day d is bit d-1 and Last is the top bit.
	/// </summary>
	[Flags]
	public enum DaysOfMonth : long
	{
		Day1 = 0x1,
		Day2 = 0x2,
		Day3 = 0x4,
		Day4 = 0x8,
		Day5 = 0x10,
		Day6 = 0x20,
		Day7 = 0x40,
		Day8 = 0x80,
		Day9 = 0x100,
		Day10 = 0x200,
		Day11 = 0x400,
		Day12 = 0x800,
		Day13 = 0x1000,
		Day14 = 0x2000,
		Day15 = 0x4000,
		Day16 = 0x8000,
		Day17 = 0x10000,
		Day18 = 0x20000,
		Day19 = 0x40000,
		Day20 = 0x80000,
		Day21 = 0x100000,
		Day22 = 0x200000,
		Day23 = 0x400000,
		Day24 = 0x800000,
		Day25 = 0x1000000,
		Day26 = 0x2000000,
		Day27 = 0x4000000,
		Day28 = 0x8000000,
		Day29 = 0x10000000,
		Day30 = 0x20000000,
		Day31 = 0x40000000,
		Last = 0x80000000,
		EveryDay = 0x7FFFFFFF
	}

	/// <summary>
	/// Weeks of the month as bit flags (7-day blocks from day 1); Last is the final 7 days.
	/// </summary>
	[Flags]
	public enum WeeksOfMonth
	{
		First = 0x1,
		Second = 0x2,
		Third = 0x4,
		Fourth = 0x8,
		Last = 0x10
	}

	/// <summary>
	/// What to do when a task is started while an instance of it is still running.
	/// </summary>
	[XmlType(TypeName = "multipleInstancesPolicyType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public enum MultipleInstancesPolicy
	{
		IgnoreNew,
		Parallel,
		Queue,
		StopExisting,
		IgnoreNewWithTimeOut
	}

	public enum TaskState
	{
		Uninitialized,
		Initialized
	}

	public enum SchedulerState
	{
		Stopped,
		Started
	}

	public enum TaskExecution
	{
		Asynchronous = 0,
		Synchronous
	}

	[XmlType(TypeName = "sessionStateChangeType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public enum SessionStateChange
	{
		ConsoleConnect,
		ConsoleDisconnect,
		RemoteConnect,
		RemoteDisconnect,
		SessionLock,
		SessionUnlock
	}

	[XmlType(TypeName = "logonType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public enum Logon
	{
		S4U,
		Password,
		InteractiveToken
	}

	[XmlType(TypeName = "runLevelType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public enum RunLevel
	{
		LeastPrivilege,
		HighestAvailable
	}
}
