/*
 * Keeps a registry of named tasks, a time-ordered schedule of their next firing times, and a
 * worker queue that runs them, all guarded by one scheduler lock. Start builds a fresh WorkQueue
 * and statistics, then initializes every registered task and places its next run time in
 * scheduledTime (ticks to tasks), with scheduledTaskTime as the reverse map from task to ticks. A
 * one-second timer fires the earliest due slot and reschedules each fired task from its own next
 * run time. Worker state-change events keep per-state counters and the map of running workers. A
 * one-minute timer reads that map, with start times recorded for timeout-tracked names, to kill
 * tasks that run past their execution time limit.
 */
using System;
using System.Xml.Serialization;
using System.Text;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Enumerations;
using Velderen.TaskScheduler.ThreadPool;
using Velderen.TaskScheduler.Tasks;
using Velderen.TaskScheduler.Triggers;
using Velderen.Common.Configuration;
using Velderen.Common.Logging;
using System.Collections.Generic;
using Velderen.TaskScheduler.Resources;
using System.Threading;
using System.Collections;
using Velderen.TaskScheduler.Exceptions;

namespace Velderen.TaskScheduler
{
	public class TaskService
	{
		/// <summary>
		/// Guards tasks, both schedule maps, state, statistics and runningWorkers; most members
		/// take it, and Monitor locks are reentrant, so nested calls on one thread do not block.
		/// </summary>
		object syncObject = new object();
		/// <summary>
		/// Serializes RunTaskSynch calls, so only one synchronous run at a time uses
		/// currentTaskToRun and currentContext.
		/// </summary>
		object synchRunObject = new object();
		object tasksSyncObject;
		System.Threading.Timer periodicTimer;

		//Sync Task Execution
		Task currentTaskToRun;
		/// <summary>
		/// With currentTaskToRun, hands the task and its context from RunTaskSynch to the
		/// LaunchTaskSynch thread; both are set under synchRunObject just before that thread
		/// starts.
		/// </summary>
		ActionContext currentContext;

		public TaskService()
		{
			#region Init
			scheduledTaskTime = new Dictionary<Task, long>();
			this.tasks = new Dictionary<string, Task>();
			this.scheduledTime = new System.Collections.Generic.SortedList<long, List<Task>>();
			threadPoolSize = 25;

			// Ticks every 1000 ms from construction, but TryRunScheduledTasks returns at once
			// until Initialize sets the state to Started.
			this.periodicTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.TryRunScheduledTasks), null, 0, 1000);

			this._timeoutableTasks = new Dictionary<string, DateTime>();
			// Runs every 60 seconds even before Start; the check tolerates runningWorkers still
			// being null.
			this._timerForTimeoutableTasks = new System.Threading.Timer(new System.Threading.TimerCallback(_checkTimoutableTasks), null, 0, 60 * 1000);
			#endregion
		}


		#region Threading

		internal WorkQueue ThreadPool
		{
			get { return threadPool; }
			set { threadPool = value; }
		}

		/// <summary>
		/// Defaults to 25 and is read only by Start, so a change affects the WorkQueue built by the
		/// next Start.
		/// </summary>
		public int ThreadPoolSize
		{
			get
			{
				return threadPoolSize;
			}
			set
			{
				threadPoolSize = value;
			}
		}

		#endregion

		#region Behavior

		public bool IsStarted
		{
			get { return state != SchedulerState.Stopped; }
		}

		/// <summary>
		/// All tasks are initialized with the same tick value before the state becomes Started,
		/// because UpdateNextFiringTime ignores calls unless Started; the second loop then queues
		/// each next run time quietly, and one LogNextScheduling reports the result.
		/// </summary>
		private void Initialize()
		{
			lock (syncObject)
			{
				long now = DateTime.Now.Ticks;

				foreach (Task task in tasks.Values)
				{
					task.Initialize(now);
				}

				state = SchedulerState.Started;

				foreach (Task task in tasks.Values)
				{
					UpdateNextFiringTime(task.GetNextRunTime(now), task, false);
				}

				LogNextScheduling();
			}
		}

		/// <summary>
		/// Start Task Scheduler and Task Trigger. 
		/// </summary>
		public void Start()
		{
			lock (syncObject)
			{
				// Start throws only when the scheduler is already started.
				if (state == SchedulerState.Started)
				{
					throw new InvalidOperationException(SR.TS_StateStartException(state.ToString()));
				}

				// Counters are indexed by the WorkItemState value cast to int, so every state that
				// reaches OnWorkerStateChange must be below 6; they restart at zero on each Start.
				statistics = new int[6];

				runningWorkers = new Dictionary<string, List<IWorkItem>>();
				// Each Start builds a new queue whose concurrent limit is ThreadPoolSize at this
				// moment.
				threadPool = new WorkQueue();
				threadPool.ConcurrentLimit = this.threadPoolSize;
				threadPool.WorkerException += new ResourceExceptionEventHandler(OnWorkerException);
				threadPool.ChangedWorkItemState += new ChangedWorkItemStateEventHandler(OnWorkerStateChange);

				// Initialize takes syncObject again; this is allowed because the lock is already
				// held on this thread.
				Initialize();
			}
		}

		/// <summary>
		/// Stop Task Scheduler and Task Triggers. 
		/// </summary>
		public void Stop()
		{
			lock (syncObject)
			{
				// Stopped is set first so the timer callback, UpdateNextFiringTime, RegisterTask
				// and LogNextScheduling refuse work from here on; registered tasks and schedule
				// maps are kept.
				state = SchedulerState.Stopped;

				if (threadPool != null)
				{
					threadPool.Pause();
				}

				threadPool = null;

				GC.Collect();
				Thread.Sleep(200);
				GC.WaitForPendingFinalizers();
			}

			Logger.Write(string.Format("Task scheduler service stopped. Task statistics: {0}{1}", Environment.NewLine, Statistics()));
		}

		/// <summary>
		/// Task Statistics. 
		/// </summary>
		private string Statistics()
		{
			// Each count is padded to the width of its header word, such as 9 for "Generated", so
			// the figures line up under the header row.
			StringBuilder sb = new StringBuilder("Generated Scheduled Queued Running Failed Completed");
			sb.Append(Environment.NewLine);
			sb.Append(WorkItemsGenerated.ToString().PadLeft(9));
			sb.Append(" ");
			sb.Append(WorkItemsScheduled.ToString().PadLeft(9));
			sb.Append(" ");
			sb.Append(WorkItemsQueued.ToString().PadLeft(6));
			sb.Append(" ");
			sb.Append(WorkItemsRunning.ToString().PadLeft(7));
			sb.Append(" ");
			sb.Append(WorkItemsFailed.ToString().PadLeft(6));
			sb.Append(" ");
			sb.Append(WorkItemsCompleted.ToString().PadLeft(9));
			return sb.ToString();
		}

		#endregion

		#region Event Handlers

		private void OnWorkerException(object sender, ResourceExceptionEventArgs e)
		{
			Logger.WriteError(e.Exception);
		}

		/// <summary>
		/// Counts work items per state: leaving Created increments Created without a decrement, so
		/// it is a running total, and any other move takes one from the previous state and adds one
		/// to the new state, except that Failing is never decremented. For example, Created to
		/// Queued to Running to Completed ends with Generated 1, Queued 0, Running 0, Completed 1.
		/// </summary>
		private void OnWorkerStateChange(object sender, ChangedWorkItemStateEventArgs e)
		{
			// An explicit cast lets null through, which is then skipped; any other non-TaskWorker
			// item makes this cast throw.
			TaskWorker worker = (TaskWorker)e.WorkItem;
			if (worker == null) return;

			string message = "WorkItem [" + worker.Task.Name + "] State Change from [" + e.PreviousState.ToString() + "] to [" + e.WorkItem.State.ToString() + "]";
            Logger.WriteInfo(message);

			lock (syncObject)
			{
				if (e.PreviousState == WorkItemState.Created)
				{
					statistics[(int)WorkItemState.Created]++;
				}
				else if (e.PreviousState != WorkItemState.Failing)
				{
					// don't allow double-decrements
					statistics[(int)e.PreviousState]--;
				}

				statistics[(int)e.WorkItem.State]++;
				// Only the first running worker of a task name creates its list and stamps the
				// start time for a timeout-tracked name, so later concurrent workers of that name
				// do not restart the clock.
				if (e.WorkItem.State == WorkItemState.Running)
				{
					if (!runningWorkers.ContainsKey(worker.Task.Name))
					{
						runningWorkers.Add(worker.Task.Name, new List<IWorkItem>());
						// Lock order here is syncObject then _objTimeoutable, the same order
						// _checkTimoutableTasks uses.
						lock (this._objTimeoutable)
						{
							if (this._timeoutableTasks.ContainsKey(worker.Task.Name))
							{
								DateTime startTime = DateTime.Now;
								Logger.WriteInfo("Task [{0}] with IgnoreNewWithTimeOut policy setting starTime {1}.", worker.Task.Name, startTime);
								this._timeoutableTasks[worker.Task.Name] = startTime;
							}
						}
					}
					runningWorkers[worker.Task.Name].Add(e.WorkItem);
				}
				else
				{
					// A name leaves runningWorkers when its last running worker leaves, so
					// ContainsKey means at least one worker of that name is Running.
					if (runningWorkers.ContainsKey(worker.Task.Name))
					{
						runningWorkers[worker.Task.Name].Remove(e.WorkItem);

						if (runningWorkers[worker.Task.Name].Count == 0)
						{
							runningWorkers.Remove(worker.Task.Name);
						}
					}
				}

				if (e.WorkItem.State == WorkItemState.Completed)
				{
					Task t = worker.Task;
					t.ResetWorker();
				}
			}
		}

		#endregion

		#region Statistics

		/// <summary>
		/// Counts every work item that has left the Created state since the last Start.
		/// </summary>
		public int WorkItemsGenerated
		{
			get { return statistics[(int)WorkItemState.Created]; }
		}

		public int WorkItemsCompleted
		{
			get { return statistics[(int)WorkItemState.Completed]; }
		}

		public int WorkItemsQueued
		{
			get { return statistics[(int)WorkItemState.Queued]; }
		}

		public int WorkItemsRunning
		{
			get { return statistics[(int)WorkItemState.Running]; }
		}

		public int WorkItemsScheduled
		{
			get { return statistics[(int)WorkItemState.Scheduled]; }
		}

		public int WorkItemsFailed
		{
			get { return statistics[(int)WorkItemState.Failed]; }
		}

		/// <summary>
		/// Returns a new list, empty when the name has no running worker, and skips any item that
		/// is not a TaskWorker.
		/// </summary>
		internal List<TaskWorker> GetRunningWorkItemForTask(string taskName)
		{
			List<TaskWorker> runningWorkItemForTask = new List<TaskWorker>();
			if (runningWorkers.ContainsKey(taskName))
			{
				foreach (var workItem in runningWorkers[taskName])
				{
					if (workItem is TaskWorker)
					{
						runningWorkItemForTask.Add(workItem as TaskWorker);

					}
				}
			}
			return runningWorkItemForTask;
		}

		#endregion

		#region Tasks

		#region Create

		/// <summary>
		/// RegisterTask throws when the scheduler is stopped or the name is taken, but only logs
		/// for an empty name, so this can return a task that was never registered.
		/// </summary>
		public Task NewTask(string taskName)
		{
			Task task = new Task(taskName);
			Logger.WriteInfo($"Task [{taskName}] created.");
			RegisterTask(task);
			return task;
		}

		#endregion

		#region Register

		/// <summary>
		/// Registration only stores the task by name and links it to this service; it gets no run
		/// time until Start, InitializeNewTasks or RegisterInternalTask initializes and schedules
		/// it.
		/// </summary>
		public void RegisterTask(Task task)
		{
			lock (syncObject)
			{
				if (state == SchedulerState.Stopped)
				{
					throw new InvalidOperationException(SR.TS_RegisterTaskException);
				}

				if (String.IsNullOrEmpty(task.Name))
				{
					Logger.WriteError(SR.TS_InvalidTaskName);
					return;
				}

				if (tasks.ContainsKey(task.Name))
				{
					throw new ArgumentException(SR.TS_TaskExistsException(task.Name));
				}

				task.TaskService = this;
				tasks[task.Name] = task;
				Logger.WriteInfo($"Task [{task.Name}] registered.");
			}
		}
		#endregion

		#region Internal Tasks
		/// <summary>
		/// Unlike RegisterTask, this also initializes the task and queues its first run time right
		/// away.
		/// </summary>
		internal void RegisterInternalTask(Task task)
		{
			if (task == null) return;
			RegisterTask(task);
			lock (syncObject)
			{
				long now = DateTime.Now.Ticks;

				task.Initialize(now);
				UpdateNextFiringTime(task.GetNextRunTime(now), task, false);

				LogNextScheduling();
			}
		}
		#endregion

		/// <summary>
		/// Uninitialized tasks are collected before any is initialized; each failure is logged and
		/// the loop goes on, so one bad task does not stop the rest from being scheduled.
		/// </summary>
		public void InitializeNewTasks()
		{
			lock (syncObject)
			{
				if (state != SchedulerState.Started)
				{
					throw new InvalidOperationException(SR.TS_InitializeTasksException(state.ToString()));
				}

				Logger.Write("Initializing new tasks.");

				long now = DateTime.Now.Ticks;
				Logger.Write("Current Ticks = {0}", now);
				List<Task> newTasks = new List<Task>();
				foreach (Task task in tasks.Values)
				{
					if (task.State == TaskState.Uninitialized)
					{
						newTasks.Add(task);
					}
				}

				foreach (Task task in newTasks)
				{
					try
					{
						task.Initialize(now);
						UpdateNextFiringTime(task.GetNextRunTime(now), task, false);
					}
					catch (Exception e)
					{
						Logger.WriteError("Error Initializing Task {0}:\r\n{1}", task.Name, e);
					}
				}

				LogNextScheduling();
			}
		}

		#region Remove

		/// <summary>
		/// RemoveTask does nothing unless the scheduler is Started, so the reverse-map entry is
		/// removed here again to drop it in any state.
		/// </summary>
		public void KillTask(Task task)
		{
			lock (syncObject)
			{
				RemoveTask(task);
				scheduledTaskTime.Remove(task);
				LogNextScheduling();
				Console.WriteLine("Killed Task: [" + task.Name + "].");
			}
		}

		#endregion

		#region Run

		/// <summary>
		/// Run a Task with name as it's registered in the scheduler. 
		/// </summary>
		/// <param name="name">Task name to run.</param>
		public void RunTask(string name)
		{
			// Exact key lookup first; the fallback compares each task's Name with
			// invariant-culture rules, so a name that is not ordinally equal to a key can still
			// match. An unknown name is silently ignored.
			lock (syncObject)
			{
				Task task = null;
				if (tasks.ContainsKey(name))
				{
					task = tasks[name];
				}
				else
				{
					foreach (KeyValuePair<string, Task> kv in tasks)
					{
						if (string.Compare(kv.Value.Name, name, StringComparison.InvariantCulture) == 0)
						{
							task = kv.Value;
							break;
						}
					}
				}

				if (task != null) task.Run();
			}
		}

		/// <summary>
		/// Run a Task with name as it's registered in the scheduler.
		/// </summary>
		/// <param name="name">Task name to run.</param>
		/// <param name="timeout">Timeout in seconds.</param>
		public void RunTaskSynch(string name, int timeout)
		{
			// Resolves the name, then delegates with an empty property table and discards the
			// returned table.
			Task task = null;
			lock (syncObject)
			{
				if (tasks.ContainsKey(name))
				{
					task = tasks[name];
				}
				else
				{
					foreach (KeyValuePair<string, Task> kv in tasks)
					{
						if (string.Compare(kv.Value.Name, name, StringComparison.InvariantCulture) == 0)
						{
							task = kv.Value;
							break;
						}
					}
				}
			}

			if (task != null) RunTaskSynch(task.Name, new Hashtable(), timeout);
		}

		/// <summary>
		/// Run a Task by name with context . 
		/// </summary>
		/// <param name="name">Task name to run.</param>
		public void RunTask(string name, Hashtable props)
		{
			lock (syncObject)
			{
				Task task = null;
				if (tasks.ContainsKey(name))
				{
					task = tasks[name];
				}
				else
				{
					foreach (KeyValuePair<string, Task> kv in tasks)
					{
						if (string.Compare(kv.Value.Name, name, StringComparison.InvariantCulture) == 0)
						{
							task = kv.Value;
							break;
						}
					}
				}

				if (task != null)
				{
					// The context holds the caller's Hashtable itself, not a copy, and is marked
					// Asynchronous.
					ActionContext actionContext = new ActionContext();
					actionContext.Properties = props;
					actionContext.CurrentTaskExecutionType = TaskExecution.Asynchronous;
					task.Run(actionContext);
				}
			}
		}

		/// <summary>
		/// Run a Task with context and wait for the result.
		/// </summary>
		/// <param name="name">Task name to run.</param>
		/// <param name="props">Task context properties.</param>
		/// <param name="timeout">Seconds to wait for the task to complete.</param>
		public Hashtable RunTaskSynch(string name, Hashtable props, int timeout)
		{
			// The name is resolved under syncObject, which is released before the wait below.
			Task task = null;
			lock (syncObject)
			{
				if (tasks.ContainsKey(name))
				{
					task = tasks[name];
				}
				else
				{
					foreach (KeyValuePair<string, Task> kv in tasks)
					{
						if (string.Compare(kv.Value.Name, name, StringComparison.InvariantCulture) == 0)
						{
							task = kv.Value;
							break;
						}
					}
				}
			}

			// The wait below holds only this lock, so the task can call back into the service
			// (ConfigureTasks, RemoveTask) and scheduled tasks go on firing meanwhile.
			lock (synchRunObject)
			{
				if (task != null)
				{
					ActionContext actionContext = new ActionContext();
					actionContext.Properties = props;
					actionContext.CurrentTaskExecutionType = TaskExecution.Synchronous;

					if (actionContext.SyncObject == null) actionContext.SyncObject = new Object();

					currentContext = actionContext;
					currentTaskToRun = task;

					bool result = false;
					// The lock on SyncObject is taken before the thread starts, so code on that
					// thread that locks SyncObject waits until Monitor.Wait releases it; Wait
					// returns true when pulsed and false after timeout seconds.
					lock (actionContext.SyncObject)
					{
						Thread thread = new Thread(this.LaunchTaskSynch);
						thread.Start();
						result = Monitor.Wait(actionContext.SyncObject, TimeSpan.FromSeconds(timeout));
						actionContext.SyncObject = null;
						// On timeout, a TimeoutException is stored under the "Exception" key of
						// the caller's table before it is returned.
						if (!result)
						{
							Logger.WriteInfo($"Timeout executing task [{task.Name}]");
							TimeoutException timeoutException = new TimeoutException();
							actionContext.Properties["Exception"] = timeoutException;
							try
							{
								thread.Abort();
							}
							catch (ThreadAbortException)
							{
								Logger.WriteWarning($"Task [{task.Name}] was canceled.");
							}
						}

						// The same table passed in as props is returned whether or not the run
						// finished in time.
						return actionContext.Properties;
					}
				}

				// Null means no task matched the name.
				return null;
			}
		}

		/// <summary>
		/// Used to launch an synchronous task. . 
		/// </summary>
		public void LaunchTaskSynch()
		{
			// Reads the fields RunTaskSynch set just before starting this thread.
			Task task = currentTaskToRun;
			ActionContext actionContext = currentContext;
			task.RunSync(actionContext);
		}

		#endregion

		#region Remove

		/// <summary>
		/// Names are copied to an array first because RemoveTask removes entries from tasks while
		/// the loop runs.
		/// </summary>
		public void RemoveAllTaks()
		{
			lock (syncObject)
			{
				string[] taskNames = new string[tasks.Count];
				tasks.Keys.CopyTo(taskNames, 0);

				foreach (string taskName in taskNames)
				{
					RemoveTask(taskName);
				}
			}
		}

		public void RemoveTask(string taskName)
		{
			lock (syncObject)
			{
				if (tasks.ContainsKey(taskName))
				{
					RemoveTask(tasks[taskName]);
				}
			}
		}

		/// <summary>
		/// Does nothing unless Started; otherwise it resets triggers, takes the task out of its
		/// time slot and drops the slot once empty, removes the reverse entry and the registration,
		/// then refreshes scheduling without per-task log lines.
		/// </summary>
		public void RemoveTask(Task task)
		{
			if (task == null) return;
			lock (syncObject)
			{
				if (state == SchedulerState.Started)
				{
					task.ResetTriggers();
					if (scheduledTaskTime.ContainsKey(task))
					{
						long runTime = scheduledTaskTime[task];

						if (scheduledTime.ContainsKey(runTime))
						{
							List<Task> tasksAtTime = scheduledTime[runTime];
							if (tasksAtTime != null)
							{
								task.ResetWorker();
								tasksAtTime.Remove(task);

								if (tasksAtTime.Count == 0)
									scheduledTime.Remove(runTime);
								Logger.Write($"Task [{task.Name}] removed from scheduler list");
							}
						}
						scheduledTaskTime.Remove(task);
					}

					tasks.Remove(task.Name);
					LogNextScheduling(true);
				}
			}
		}

		/// <summary>
		/// Repeats the map removals so they take effect even when RemoveTask skipped them because
		/// the scheduler was not Started.
		/// </summary>
		internal void RemoveInternalTask(Task task)
		{
			lock (syncObject)
			{
				RemoveTask(task);
				scheduledTaskTime.Remove(task);
				tasks.Remove(task.Name);
				LogNextScheduling(true);
			}
		}

		#endregion

		#region Get

		/// <summary>
		/// Returns a snapshot, so callers can iterate while tasks change.
		/// </summary>
		public List<Task> GetTasks()
		{
			List<Task> tempTasks = new List<Task>();
			lock (syncObject)
			{
				foreach (Task task in tasks.Values)
				{
					tempTasks.Add(task);
				}
			}
			return tempTasks;
		}

		#endregion

		#region Scheduled Time

		internal void UpdateNextFiringTime(long ticks, Task task)
		{
			UpdateNextFiringTime(ticks, task, true);
		}


		/// <summary>
		/// Keeps each task at its earliest pending time: with a task held at 1000 ticks, a call
		/// with 1200 is skipped and a call with 900 moves it to the 900 slot. A tick value of zero
		/// or less changes nothing. The list left behind at the old time stays in scheduledTime
		/// until RunScheduledTasks removes it.
		/// </summary>
		private void UpdateNextFiringTime(long ticks, Task task, bool updateTimer)
		{
			lock (syncObject)
			{
				if (state == SchedulerState.Started)
				{
					if (ticks > 0)
					{
						List<Task> tasksAtTime;

						if (scheduledTaskTime.ContainsKey(task))
						{
							long startTime = scheduledTaskTime[task];
							if (ticks >= startTime)
							{
								Logger.WriteInfo($"Task {task.Name} had already a earlier scheduling at {startTime}({new DateTime(startTime)}), skipping {ticks}({new DateTime(ticks)})");
								return;
							}
							else
							{
								scheduledTaskTime[task] = ticks;
								if (scheduledTime.ContainsKey(startTime))
									scheduledTime[startTime].Remove(task);
							}
						}
						else
						{
							scheduledTaskTime[task] = ticks;
						}
						Logger.WriteInfo($"Task {task.Name} set to run at {ticks}({new DateTime(ticks)})");

						tasksAtTime = null;
						if (scheduledTime.ContainsKey(ticks))
							tasksAtTime = scheduledTime[ticks];

						if (tasksAtTime == null)
						{
							tasksAtTime = new List<Task>();
						}
						tasksAtTime.Add(task);
						scheduledTime[ticks] = tasksAtTime;
					}
					if (updateTimer)
					{
						LogNextScheduling();
					}
				}
			}
		}
		#endregion

		#region Task Processing
		//根据任务名称添加到集合中，该任务必须被跟踪运行时长
		public void AddTimoutAbleTask(string taskName)
		{
			lock (this._objTimeoutable)
			{
				// The start time stays MaxValue until a worker of this task reaches Running; a
				// name already added keeps its entry.
				if (!this._timeoutableTasks.ContainsKey(taskName))
					this._timeoutableTasks.Add(taskName, DateTime.MaxValue);
			}
		}

		//该方法为定时器的回调方法
		private void _checkTimoutableTasks(Object state)
		{
			// The scheduler lock comes first, as in OnWorkerStateChange, since KillTask takes it too.
			lock (syncObject)
			lock (this._objTimeoutable)
			{
				// Names to kill are gathered first because _timeoutableTasks is modified in the
				// second loop, which is not allowed while enumerating it.
				Dictionary<String, TimeSpan> killedTasks = new Dictionary<String, TimeSpan>();
				foreach (KeyValuePair<string, DateTime> item in this._timeoutableTasks)
				{
					// Only names with a running worker that are still registered are checked.
					if (runningWorkers != null && runningWorkers.ContainsKey(item.Key) && this.tasks.ContainsKey(item.Key))//判断实时队列中是否含有该任务
					{
						TimeSpan timeout = this.tasks[item.Key].Settings.ExecutionTimeLimit;//获取该任务的设置值
						// A start time still at DateTime.MaxValue gives a negative interval, so
						// the task cannot time out before a worker of it is Running. With a
						// one-hour limit and a start at 10:00, the check at 11:00 gives exactly
						// one hour and kills it.
						TimeSpan interval = DateTime.Now - item.Value;
						if (interval >= timeout)
						{
							killedTasks.Add(item.Key, timeout);
						}
					}
				}

				foreach (KeyValuePair<string, TimeSpan> item in killedTasks)
				{
					// KillTask removes the task from the scheduler, so it is not scheduled again
					// unless it is registered anew.
					Logger.WriteWarning($"Task [{item.Key}] is running for more than {item.Value} hours . Will be killed!.");
					//杀死任务
					this.KillTask(this.tasks[item.Key]);
					//移除实时记录
					if (this.runningWorkers.ContainsKey(item.Key))
					{
						// Removing the name from _timeoutableTasks below means a task registered
						// again under this name is not tracked until AddTimoutAbleTask is called
						// again.
						this.runningWorkers[item.Key].Clear(); //清除ThreadPool中当前Taskname中的线程引用
						this.runningWorkers.Remove(item.Key); //清除实时任务集合中的Task
					}
					//移除任务超时记录
					this._timeoutableTasks.Remove(item.Key);
				}
			}
		}
		#endregion

		#region Data
		/// <summary>
		/// Reverse of scheduledTime: each scheduled task appears in exactly one time slot.
		/// </summary>
		Dictionary<Task, long> scheduledTaskTime;
		Dictionary<string, Task> tasks;
		volatile SchedulerState state;
		/// <summary>
		/// Sorted ascending, so Keys[0] is always the earliest pending time.
		/// </summary>
		SortedList<long, List<Task>> scheduledTime;
		/// <summary>
		/// When true, RunScheduledTasks only logs the next scheduling and fires nothing.
		/// </summary>
		bool periodicPooling;
		WorkQueue threadPool;
		int threadPoolSize;
		int[] statistics;
		/// <summary>
		/// Task name to its work items currently Running; built by Start and null before it.
		/// </summary>
		Dictionary<string, List<IWorkItem>> runningWorkers;
		/// <summary>
		/// Timeout-tracked names mapped to the start of their first running worker, or
		/// DateTime.MaxValue before one runs.
		/// </summary>
		Dictionary<String, DateTime> _timeoutableTasks;
		Timer _timerForTimeoutableTasks;
		Object _objTimeoutable = new Object();
		#endregion

		/// <summary>
		/// Fires only the earliest slot: the slot and each task's reverse entry are removed before
		/// the task runs, then after a one-second sleep, during which syncObject stays held, each
		/// fired task is asked for its next time from the later clock. Tasks returning a negative
		/// time stay unscheduled; the rest are queued again.
		/// </summary>
		private void RunScheduledTasks(object state)
		{
			lock (syncObject)
			{
				if (periodicPooling)
				{
					LogNextScheduling();
				}
				else if (scheduledTime.Count > 0)
				{
					long time = scheduledTime.Keys[0];

                    Logger.Write("Executing tasks in scheduler");
					long now = DateTime.Now.Ticks;
					Logger.WriteInfo($"Scheduled time: {time}({new DateTime(time)}) - Actual Time: {now}({new DateTime(now)})");                    

					List<Task> executingTasks = scheduledTime[time];
					scheduledTime.Remove(time);
					foreach (Task task in executingTasks)
					{
						Logger.Write($"Fire task [{task.Name}] at {new DateTime(now)}. Task was scheduled at {new DateTime(scheduledTaskTime[task])}.");
						scheduledTaskTime.Remove(task);
						task.Run(null, "CalendarTrigger");
						Logger.Write($"Fired task [{task.Name}]");
					}

                    System.Threading.Thread.Sleep(1000);
					long nextRun = DateTime.Now.Ticks;
					foreach (Task task in executingTasks)
					{
						long nextTime = task.GetNextRunTime(nextRun);
						if (nextTime < 0)
						{
							scheduledTaskTime.Remove(task);
						}
						else
						{
							UpdateNextFiringTime(nextTime, task, false);
						}
					}
					LogNextScheduling();

				}
			}
		}

		private void LogNextScheduling()
		{
			LogNextScheduling(false);
		}

		/// <summary>
		/// At most one slot fires per tick; when several slots are overdue, the others fire on the
		/// following ticks.
		/// </summary>
		private void TryRunScheduledTasks(object state)
		{
			lock (syncObject)
			{
				if (this.state != SchedulerState.Started) return;

				if (scheduledTime.Count > 0)
				{
					long time = scheduledTime.Keys[0];
					if (DateTime.Now >= new DateTime(time))
					{
						RunScheduledTasks(null);
					}
				}
			}
		}

		/// <summary>
		/// Computes milliseconds until the earliest slot, for example 5000 for a slot five seconds
		/// ahead, or a negative number when it is overdue. silentMode only suppresses the per-task
		/// lines, and an empty schedule always logs the pooling message.
		/// </summary>
		private void LogNextScheduling(bool silentMode)
		{
			lock (syncObject)
			{
				if (state != SchedulerState.Started) return;

				long fireTime = int.MaxValue;
				if (scheduledTime.Count > 0)
				{
					long time = scheduledTime.Keys[0];
					fireTime = (time - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond;

					if (!silentMode)
					{
						LogNextTaskTime(fireTime);
					}
				}
				else
				{
					LogPoolingState();
				}
			}
		}

		private void LogPoolingState()
		{
			Logger.Write("TaskScheduler service is in pooling mode.");
			Logger.Write("Next check {0}", BuildNextTimeLogMessage(int.MaxValue));
		}

		private void LogNextTaskTime(long fireTime)
		{
			string nextTimeMessage = BuildNextTimeLogMessage(fireTime);

			// Called only when scheduledTime has at least one slot, so Keys[0] exists.
			foreach (Task task in scheduledTime[scheduledTime.Keys[0]])
			{
				Logger.Write("Task [{0}] will be fired {1}.", task.Name, nextTimeMessage);
			}
		}

		/// <summary>
		/// Builds a text such as "today at 10:00:05 (after 05 seconds, 00 milliseconds)" for a
		/// fireTime of 5000 at 10:00:00. Each nonzero unit from days down to seconds is prepended,
		/// and milliseconds always appear.
		/// </summary>
		private string BuildNextTimeLogMessage(long fireTime)
		{
			StringBuilder message = new StringBuilder();

			TimeSpan timeSpan = TimeSpan.FromMilliseconds(fireTime);
			message.Append(string.Format("{0:00} milliseconds", timeSpan.Milliseconds));
			if (timeSpan.Seconds > 0) message.Insert(0, string.Format("{0:00} seconds, ", timeSpan.Seconds));
			if (timeSpan.Minutes > 0) message.Insert(0, string.Format("{0:00} minutes, ", timeSpan.Minutes));
			if (timeSpan.Hours > 0) message.Insert(0, string.Format("{0:00} hours, ", timeSpan.Hours));
			if (timeSpan.Days > 0) message.Insert(0, string.Format("{0:00} days, ", timeSpan.Days));

			DateTime nextDateTime = DateTime.Now;
			DateTime nextEventTime = nextDateTime.AddMilliseconds(fireTime);
			int nextDays = (nextEventTime - nextDateTime).Days;
			// Adds a day when adding the span's hours to now moves to a later day of the month, so
			// a run a few hours away just past midnight reads as tomorrow.
			if (nextDateTime.AddHours(timeSpan.Hours).Day > nextDateTime.Day) nextDays++;

			message.Insert(0, " (after ");
			message.Insert(0, nextEventTime.ToLongTimeString());

			if (nextDays == 0)
			{
				message.Insert(0, "today at ");
			}
			else if (nextDays == 1)
			{
				message.Insert(0, "tomorrow at ");
			}
			else if (nextDays > 1)
			{
				message.Insert(0, string.Format("in {0} days at ", nextDays));
			}

			message.Append(")");

			return message.ToString();
		}
		#endregion

		/// <summary>
		/// The new task is only registered here, not initialized or scheduled; InitializeNewTasks
		/// has to run before it can fire.
		/// </summary>
		public void ReplaceTask(Task oldtask, Task newtask)
		{
			if (oldtask != null)
			{
				if (IsSafeToRemove(oldtask))
				{
					RemoveTask(oldtask);
					RegisterTask(newtask);
				}
				else
				{
					Logger.WriteInfo("Task [{0}] is not safe to remove, skipping update", oldtask.Name);
				}

			}
		}

		public bool IsSafeToRemove(Task oldtask)
		{
			return true;
		}
	}
}
