/*
 * Keeps one process-wide monitoring hub that turns a MonitorConfig, read from an XML file or
 * passed in directly, into a list of event sources. It starts and stops those sources and routes
 * the events they raise through each source's action rules. A one-second timer drives polling:
 * each polled source owns a countdown counter and is checked when that counter runs out. The
 * source list, the counters and the timer are shared state guarded by the static syncObj lock;
 * Configure stops the sources, rebuilds the list under that lock and then starts them again. Node
 * states live in a SQL Server table reached through the "Monitor" connection string, where the
 * state methods write rows, compare severities and notify recipients found by stored procedures.
 * The constructor also starts a task scheduler running an hourly package-update task and the tasks
 * loaded from a watched provider file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;
using Castle.Windsor;
using Castle.Windsor.Configuration;
using Castle.Windsor.Configuration.Interpreters;
using Velderen.Common.Logging;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Configuration;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Model.Actions;
using Velderen.Monitor.Model.Events;
using Velderen.Monitor.Model.Events.Network;
using Velderen.TaskScheduler;
using Velderen.TaskScheduler.Providers;
using Velderen.TaskScheduler.Tasks;
using Velderen.TaskScheduler.Triggers;

namespace Velderen.Monitor.Model
{
	/// <summary>
	/// Marked serializable, but the source list, the timer, the polling counters and the task
	/// service are all NonSerialized, so only the events queue field would travel with a serialized
	/// copy.
	/// </summary>
	[Serializable()]
    public class Dashboard : IDisposable
    {
        private EventsQueue _eventsQueue;

        /// <summary>
        /// Every source built from the current configuration, in configuration order.
        /// ProcessConfiguration clears and refills it on each reload, and the RemoteEventSource,
        /// PerformanceCounters and PolledEventSources views are filtered from it each time they are
        /// enumerated.
        /// </summary>
        [NonSerialized]
        List<IEventSource> m_eventSources = new List<IEventSource>();

        /// <summary>
        /// Created once, by the first Configure call, and reused by every later reload; its Elapsed
        /// handler is what drives performance-counter restarts and countdown polling.
        /// </summary>
        [NonSerialized]
        System.Timers.Timer m_timer = null;

        /// <summary>
        /// State of event sources - if all are stopped returns true
        /// </summary>
        private bool stopped = true;

        /// <summary>
        /// A countdown measured in timer ticks. PollEventSources lowers Value by one per tick and
        /// runs a check when it reaches zero, while InitialValue records the interval the counter
        /// was built for, so a changed interval can be detected.
        /// </summary>
        private class Counter
        {
            public long Value { get; set; }
            /// <summary>
            /// Compared with the source's current Interval in InitializePollingCounters; Value is
            /// reset on every check, but this stays fixed for the counter's whole life.
            /// </summary>
            public long InitialValue { get; set; }

            public Counter() { }

            /// <summary>
            /// Starts the countdown at the full interval, so a newly added source waits that many
            /// ticks before its first check.
            /// </summary>
            public Counter(long initialValue)
            {
                Value = initialValue;
                InitialValue = initialValue;
            }

            // For simplicity, I'm not decorating this with synchronization
            // attributes, so it's not thread-safe. Fine for this app.
            public long Decrease()
            {
                // No lower bound here; PollEventSources only calls this while Value is above zero,
                // so in that path it stops at zero.
                Value -= 1;
                return Value;
            }
        }
        /// <summary>
        /// The single instance handed out by Instance; it is created lazily on first access, which
        /// is also when the task scheduler starts.
        /// </summary>
        static Dashboard m_dashboard = null;
        /// <summary>
        /// One lock for everything shared: singleton creation, the source list, the polling
        /// counters, configuration reloads, start and stop, and remote event dispatch. C# locks are
        /// re-entrant, so methods already holding it can call others that take it again.
        /// </summary>
        static object syncObj = new object();

        /// <summary>
        /// Maps each polled source object to its countdown. Only InitializePollingCounters adds or
        /// removes entries, and only PollEventSources reads them on each tick.
        /// </summary>
        [NonSerialized]
        private Dictionary<IEventSource, Counter> _pollingCounters = new Dictionary<IEventSource, Counter>();

        /// <summary>
        /// Private so Instance is the only way to get a dashboard; building one immediately starts
        /// the task service and schedules the package update task.
        /// </summary>
        private Dashboard()
        {
            InitializeTaskService();
        }

        /// <summary>
        /// Set by InitializeTaskService and stopped in Dispose.
        /// </summary>
        [NonSerialized]
        private TaskService taskService = null;

        /// <summary>
        /// Singleton instance of the dashboard
        /// </summary>
        public static Dashboard Instance
        {
            get
            {
                // This first test skips the lock once the instance exists, so routine accesses do
                // not contend on syncObj with reloads and timer ticks.
                if (m_dashboard == null)
                {
                    lock (syncObj)
                    {
                        // Checked again inside the lock because two threads can both pass the
                        // outer test while the field is still null; only the first to enter
                        // constructs the dashboard.
                        if (m_dashboard == null)
                            m_dashboard = new Dashboard();
                    }
                }

                return m_dashboard;
            }
        }

        /// <summary>
        /// Called when a new event entry is raised by an event source
        /// </summary>
        /// <param name="args"></param>
        /// <param name="eventSource"></param>
        public void OnEventArrived(MonitorEventEntry args, IEventSource eventSource)
        {
            // While stopped, local events are dropped silently, unlike OnRemoteEventArrived, which
            // throws in the same state.
            if (stopped)
                return;

            // Any exception from rule evaluation or from an action is logged here and goes no
            // further, so an event source calling this method never sees it.
            try
            {
                HandleEvent(args, eventSource);
            }
            catch (Exception e)
            {
                Logger.Write(e);
            }

        }
        /// <summary>
        /// Has no stopped check and no exception handling of its own; callers going through
        /// OnEventArrived get both.
        /// </summary>
        public void HandleEvent(MonitorEventEntry args, IEventSource eventSource)
        {
            // An event without its own tag inherits the tag of the source that raised it, which
            // the recipient queries later filter on.
            if (string.IsNullOrEmpty(args.Tag))
                args.Tag = eventSource.Tag;

            AddEventClassProperty(args);

            // Rules run in list order. An action that throws leaves HandleEvent at once, so the
            // remaining actions and rules for that event do not run.
            List<ActionRule> actionRules = eventSource.ActionRules;
            foreach (ActionRule actionRule in actionRules)
            {
                // A rule entry with no Rule matches every event; otherwise the rule is applied to
                // the event's TargetObject, not to the entry itself.
                if (actionRule.Rule == null || actionRule.Rule.Apply(args.TargetObject))
                {
                    foreach (Actions.Action action in actionRule.Actions)
                    {
                        action.Execute(args);
                    }
                }
            }
        }

        /// <summary>
        /// Only events whose TargetObject is an EventData are changed; when EventClass already has
        /// a value it is kept, and otherwise the entry's AppDomainName is stored under it.
        /// </summary>
        private void AddEventClassProperty(MonitorEventEntry args)
        {
            EventData evData = args.TargetObject as EventData;
            if (evData != null)
            {
                if (evData["EventClass"] == null)
                    evData.Add("EventClass", (args).AppDomainName);
            }
        }

        /// <summary>
        /// Notifies the recipients from the database about the specified node state
        /// </summary>
        public static void SendEmail(NodeStateEntry nodeStateEntry)
        {
            // Only machine name, tag and correlated id are copied because those are the only
            // fields GetRecipientsEmails sends to its stored procedure.
            MonitorEventEntry args = new MonitorEventEntry();
            args.MachineName = nodeStateEntry.MachineName;
            args.Tag = nodeStateEntry.Tag;
            args.CorrelatedId = nodeStateEntry.CorrelatedId;

            List<string> recipients = GetRecipientsEmails(args);
            // When the query fails or finds nobody, the list is empty and nothing is sent.
            if (recipients.Count > 0)
                EmailAction.SendNotifications(args, recipients);
        }

        #region Notification Methods

        /// <summary>
        /// Notifies the recipients from the database (specified entity and general errors)
        /// </summary>
        public static void SendNotifications(MonitorEventEntry args)
        {
            // Notifications go out only from an application domain whose friendly name contains
            // "Server" (a case-sensitive match); anywhere else the call does nothing.
            if (AppDomain.CurrentDomain.FriendlyName.Contains("Server"))
            {
                // Profiled recipients are fetched for every severity; the general email and SMS
                // lists are added only for Error and Critical events.
                List<string> recipients = GetRecipientsProfiledEmails(args);

                if (args.Severity == TraceEventType.Error || args.Severity == TraceEventType.Critical) 
                { 
                    recipients.AddRange(GetRecipientsEmails(args));
                    recipients.AddRange(GetRecipientsSms(args));
                }

                //remove duplicates
                int i = 0;
                // Sorting puts equal addresses next to each other so one pass can drop repeats.
                // Example: [b, a, b] sorts to [a, b, b]; at i = 0 a differs from b and i becomes
                // 1, then b equals b and index 1 is removed, leaving [a, b]. An empty list skips
                // the loop because Count - 1 is -1.
                recipients.Sort();
                while (i < recipients.Count - 1)
                {
                    if (recipients[i] == recipients[i + 1])
                        recipients.RemoveAt(i);
                    else
                        i++;
                }

                // Email addresses and "sms:"-prefixed numbers are different strings, so the same
                // person can appear once in each form.
                if (recipients.Count > 0)
                    EmailAction.SendNotifications(args, recipients);
            }
        }

        /// <summary>
        /// Notifies the recipients from the database (specified entity and general errors) for NodeState Notifications
        /// </summary>
        public static void SendStateNotifications(NodeStateEntry args)
        {
            // Unlike SendNotifications, this has no application domain or severity filter and uses
            // only the profiled state recipients.
            List<string> recipients = GetRecipientsStateProfiledEmails(args);

            //remove duplicates
            int i = 0;
            recipients.Sort();
            while (i < recipients.Count - 1)
            {
                if (recipients[i] == recipients[i + 1])
                    recipients.RemoveAt(i);
                else
                    i++;
            }

            if (recipients.Count > 0)
                EmailAction.SendNotifications(args, recipients);
        }
        #endregion

        /// <summary>
        /// Called when a new event entry is raised by remote event sources
        /// </summary>
        /// <param name="args"></param>
        public void OnRemoteEventArrived(MonitorEventEntry args)
        {
            // Remote callers get an exception while the dashboard is stopped, so they can tell
            // their event was not accepted.
            if (stopped)
                throw new ApplicationException("Dashboard service is stopped.");

            // Holding syncObj keeps Configure from clearing the list mid-loop, but it also means
            // every matched event's actions run under the lock, delaying timer ticks and reloads
            // until they finish.
            lock (syncObj)
            {
                foreach (RemoteEventSource eventSource in RemoteEventSource)
                {
                    // Each remote source's Id is used as a case-insensitive, unanchored regular
                    // expression against the event Id, so one event can reach several sources.
                    // Example: a source Id of "disk" matches an event Id "Server1-Disk-Usage".
                    if (Regex.Match(args.Id, eventSource.Id, RegexOptions.Compiled | RegexOptions.IgnoreCase).Success)
                    {
                        OnEventArrived(args, eventSource);
                    }
                }
            }
        }

        /// <summary>
        /// Timer => poll the performance counters (when time is elapsed) => check event sources
        /// </summary>
        void PerformanceTimer_Tick(object source, ElapsedEventArgs e)
        {
            // Every enabled performance-counter source is started again on each one-second tick,
            // not only when it is first configured. The loop runs under syncObj, which Configure
            // holds while it rebuilds m_eventSources.
            lock (syncObj)
            {
                foreach (PcEventSource evSource in PerformanceCounters)
                {
                    if (evSource.Enabled) evSource.Start();
                }
            }

            //poll for all the other sorts of event sources
            PollEventSources();
        }

        /// <summary>
        /// Called once per second by the timer. With Interval 3 a counter starts at 3, becomes 2, 1
        /// and 0 on the next three ticks, and on the fourth tick triggers a check and resets to 3,
        /// so checks come every Interval + 1 ticks.
        /// </summary>
        private void PollEventSources()
        {
            // This lock guards the counters and the source list against InitializePollingCounters
            // and Configure, which also run under syncObj. A timer tick can arrive while a previous
            // tick is still running, because System.Timers.Timer raises Elapsed on thread-pool threads.
            lock (syncObj)
            {
                // Ticks can overlap because the timer raises Elapsed on thread-pool threads; the
                // lock makes them take turns.
                foreach (IEventSource evSource in _pollingCounters.Keys)
                {
                    Counter counter = _pollingCounters[evSource];

                    if (counter.Value <= 0)
                    {
                        // The counter is reset before the check runs, so a check that throws still
                        // waits a full interval before the next try.
                        counter.Value = evSource.Interval;

                        try
                        {
                            Logger.WriteInfo("Checking Polled Source {0}", evSource.Id);

                            if (evSource is PcEventSource == false)
                            {
                                // Non-performance-counter sources are checked on a thread-pool
                                // thread, so this loop, and the lock it holds, does not wait for
                                // them. An exception from their Check is raised through EndInvoke
                                // in the callback and never reaches the catch below.
                                Action<IEventSource> asyncTask = (IEventSource pes) => pes.Check();
                                asyncTask.BeginInvoke(evSource, asyncTask.EndInvoke, null);
                            }
                            else foreach (IEventSource eventSource in PerformanceCounters)
                                {
                                    if (eventSource.Id == evSource.Id)
                                        eventSource.Check();
                                }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteWarning("Esception while polling {0}:\r\n{1}", evSource.Id, e.ToString());
                        }
                    }
                    else
                    {
                        counter.Decrease();
                    }
                }
            }
        }

        /// <summary>
        /// This brings the counter dictionary into line with the sources now configured: it drops
        /// counters whose source object is no longer present, adds any missing ones, and resets a counter when
        /// its interval has changed.
        /// </summary>
        private void InitializePollingCounters()
        {
            // Runs from StartEvents under syncObj, after ProcessConfiguration has rebuilt the
            // list.
            Logger.WriteInfo("Initiailizing Polling...");

            // Stale keys are gathered first because a dictionary cannot be changed while its Keys
            // collection is being enumerated.
            List<IEventSource> removeCounters = new List<IEventSource>();
            foreach (IEventSource evSource in _pollingCounters.Keys)
            {
                bool stillConfigured = false;
                foreach (IEventSource pevSource in PolledEventSources)
                {
                    // Staleness is decided by the object itself: sources compare equal by Id, so
                    // a counter kept for the object a reload replaced would go on polling it.
                    if (ReferenceEquals(pevSource, evSource))
                        stillConfigured = true;
                }

                if (!stillConfigured)
                {
                    removeCounters.Add(evSource);
                }
            }

            foreach (IEventSource evSource in removeCounters)
            {
                Logger.WriteInfo("Removing Polling Counter {0}", evSource.Id);
                _pollingCounters.Remove(evSource);
            }

            // PolledEventSources skips disabled sources and those with Interval of zero or less,
            // so those get no counter and are never countdown-polled.
            foreach (IEventSource evSource in PolledEventSources)
            {
                // A source object that stays in the list with the same interval keeps its running
                // countdown, so a reload does not reset its timing.
                if (!_pollingCounters.ContainsKey(evSource))
                {
                    _pollingCounters.Add(evSource, new Counter(evSource.Interval));

                    Logger.WriteInfo("Added Polling Counter {0}", evSource.Id);
                }
                else if (evSource.Interval != _pollingCounters[evSource].InitialValue)
                {
                    _pollingCounters.Remove(evSource);
                    _pollingCounters.Add(evSource, new Counter(evSource.Interval));

                    Logger.WriteInfo("Updating Polling Counter {0} with new polling interval {1}", evSource.Id, evSource.Interval);
                }
            }
        }

        /// <summary>
        /// Lazily filters the current source list each time it is enumerated, so it reflects the
        /// latest reload; the callers shown enumerate it under syncObj.
        /// </summary>
        IEnumerable<RemoteEventSource> RemoteEventSource
        {
            get
            {
                foreach (IEventSource evSource in m_eventSources)
                {
                    if (evSource is RemoteEventSource)
                    {
                        yield return evSource as RemoteEventSource;
                    }
                }
            }
        }

        /// <summary>
        /// Also used by the timer tick to restart enabled performance-counter sources every second
        /// and by PollEventSources to find them by Id.
        /// </summary>
        IEnumerable<PcEventSource> PerformanceCounters
        {
            get
            {
                foreach (IEventSource evSource in m_eventSources)
                {
                    if (evSource is PcEventSource)
                    {
                        yield return evSource as PcEventSource;
                    }
                }
            }
        }

        /// <summary>
        /// A source is polled only if it is enabled and its Interval is positive; an Interval of
        /// zero turns countdown polling off for that source.
        /// </summary>
        IEnumerable<IEventSource> PolledEventSources
        {
            get
            {
                foreach (IEventSource evSource in m_eventSources)
                {
                    if (evSource.Enabled && evSource.Interval > 0)
                    {
                        yield return evSource;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first source whose Id equals the argument under a case-sensitive
        /// invariant-culture comparison, or null when none matches.
        /// </summary>
        private IEventSource GetEventSourceById(string id)
        {
            foreach (IEventSource evSource in m_eventSources)
                if (String.Compare(evSource.Id, id, StringComparison.InvariantCulture) == 0)
                    return evSource;

            return null;
        }

        /// <summary>
        /// Configures the dashboard to log the events by using the specified configuration
        /// </summary>
        /// <param name="config"></param>
        public void LoadPackage(MonitorConfig config)
        {
            // Applies the configuration object directly, with no file watching; a null config
            // leaves the current sources as they are.
            Configure(config);
        }

        /// <summary>
        /// Configures the dashboard to log the events from the specified package by using the configuration defined in the specified file
        /// </summary>
        /// <param name="filename"></param>
        public void LoadPackage(string filename)
        {
            ConfigureHandler onConfigChangeHandler = new ConfigureHandler(this.Configure);
            // Watching is reset first so only this file is monitored from now on.
            ConfigWatcherHandler.ClearFilesMonitored();

            ConfigWatcherHandler.AddFileToWatch(new FileInfo(filename));


            TimerCallback timerDelegate =
                new TimerCallback(OnConfigFileChange);

            StateConfig stateTimer = new StateConfig();
            stateTimer.FileName = filename;
            stateTimer.ConfigureHandler = onConfigChangeHandler;

            // The first load runs synchronously on the caller's thread, so sources are configured
            // before this method returns; later file changes reach Configure through the same
            // callback and state.
            OnConfigFileChange(stateTimer);
            new ConfigWatcherHandler(timerDelegate, stateTimer);
        }

        /// <summary>
        /// The state must be a StateConfig; its handler is Configure and its argument is the file
        /// name, which Configure treats as a path.
        /// </summary>
        private static void OnConfigFileChange(object obj)
        {
            StateConfig state = (StateConfig)obj;
            state.ConfigureHandler(state.FileName);
        }

        /// <summary>
        /// Configures the system dashboard
        /// </summary>
        void Configure(object obj)
        {
            // A null argument changes nothing and leaves the sources running.
            if (obj == null) return;

            Logger.WriteInfo("Initializing dashboard configuration.");

            // A string is taken as a file path; any other object falls through to the
            // MonitorConfig cast below.
            string fileName = obj as string;

            // Sources are stopped before the lock is taken, and stopped is set, so events arriving
            // during the reload are dropped or rejected.
            StopEvents();

            lock (syncObj)
            {
                // Only the first configuration creates and starts the timer, so no polling happens
                // before something has been loaded.
                if (m_timer == null)
                {
                    m_timer = new System.Timers.Timer();
                    m_timer.Elapsed += new ElapsedEventHandler(PerformanceTimer_Tick);
                    m_timer.Interval = 1000;
                    m_timer.Start();
                }

                MonitorConfig config = null;
                // If the file no longer exists, the string fails the MonitorConfig cast, config
                // stays null, and the previous sources are kept and restarted.
                if (fileName != null && System.IO.File.Exists(fileName))
                {
                    using (FileStream stream = System.IO.File.OpenRead(fileName))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(MonitorConfig));
                        // An unreadable or invalid file raises InvalidOperationException from the
                        // serializer; it is logged, config stays null, and the old sources stay in
                        // place.
                        try
                        {
                            config = ser.Deserialize(stream) as MonitorConfig;
                        }
                        catch (InvalidOperationException ioe)
                        {
                            Logger.WriteError(ioe);
                            Logger.WriteInfo("Previous configuration is used.");
                        }
                    }
                }
                else
                {
                    config = obj as MonitorConfig;
                }

                ProcessConfiguration(config);
            }

            // Called after the lock is released; StartEvents takes it again itself.
            StartEvents();

            Logger.WriteInfo("Dashboard configuration initialized.");
        }

        /// <summary>
        /// A null config leaves the list untouched. Otherwise the list is cleared and rebuilt, and
        /// a source whose configuration yields null is logged and left out. An exception from
        /// GetEventSource leaves Configure before StartEvents, with the list holding only the
        /// sources added so far.
        /// </summary>
        void ProcessConfiguration(MonitorConfig config)
        {
            if (config != null)
            {
                m_eventSources.Clear();

                foreach (EventSourceConfiguration evSourceConfiguration in config.SourceConfigurations)
                {
                    Logger.WriteInfo("Creating config {0} ({1})",
                        evSourceConfiguration.Id, evSourceConfiguration.GetType().ToString());

                    IEventSource eSource = evSourceConfiguration.GetEventSource();
                    if (eSource != null)
                    {
                        m_eventSources.Add(eSource);
                        Logger.WriteInfo("Added Event SOurce {0}", evSourceConfiguration.Id);
                    }
                    else
                    {
                        Logger.WriteError("Error Creating Event Source {0}", evSourceConfiguration.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when already started, so a second call does not start sources twice.
        /// </summary>
        public void StartEvents()
        {
            if (!stopped) return;

            lock (syncObj)
            {
                // Counters are synced to the new list before any source starts, so the next tick
                // polls the current objects and not those a reload replaced.
                InitializePollingCounters();

                foreach (IEventSource eventSource in m_eventSources)
                {
                    // A source that fails to start is logged and skipped; the others still start,
                    // and the dashboard is marked running even if every start failed.
                    try
                    {
                        if (eventSource.Enabled)
                            eventSource.Start();
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteWarning("Error starting event source  {0}:\r\n{1}", eventSource.Id, ex.ToString());
                    }
                }
            }

            // Set only after the lock is released, so events are accepted only once all starts
            // have been attempted.
            stopped = false;
            Logger.WriteInfo("Dashboard configured events started.");
        }

        public void StopEvents()
        {
            // Does nothing when already stopped. The timer is not stopped, so ticks keep
            // restarting enabled performance-counter sources and polling counters.
            if (stopped) return;

            // Set before the sources are stopped, so events raised while they shut down are
            // already refused.
            stopped = true;
            lock (syncObj)
            {
                foreach (IEventSource eventSource in m_eventSources)
                {
                    // There is no exception handling here; a Stop that throws leaves later sources
                    // running while stopped is already true.
                    if (eventSource.Enabled)
                        eventSource.Stop();
                }
            }

            Logger.WriteInfo("Dashboard configured events stopped.");
        }

        /// <summary>
        /// Shuts down in order: the events queue, then the event sources, then the task scheduler.
        /// </summary>
        public void Dispose()
        {
            if (_eventsQueue != null)
                _eventsQueue.Stop();

            StopEvents();

            if (taskService != null)
            {
                taskService.Stop();
            }
        }

        #region TASK Scheduler

        /// <summary>
        /// Initializes the task service.
        /// </summary>
        public void InitializeTaskService()
        {
            //start task service (just for package updates purpose so far)
            taskService = new TaskService();
            // The service is started before any task is added; the tasks are picked up later by
            // InitializeNewTasks.
            taskService.Start();

            // Any failure reading the provider's MaxRunningTasks is ignored and the service keeps
            // its current pool size.
            try
            {
                taskService.ThreadPoolSize = TaskScheduler.Providers.TaskProviderUtil.Provider.MaxRunningTasks;
            }
            catch { }

            //add package update action
            Task packageChecker = taskService.NewTask("PackageUpdateTask");

            // The first package check is due twenty seconds after construction and then repeats
            // every hour, with RandomDelay set to fifteen seconds.
            TimeTrigger timeTrigger = new TimeTrigger();
            timeTrigger.StartBoundary = DateTime.Now.AddSeconds(20);
            timeTrigger.Repetition = new RepetitionPattern();
            timeTrigger.Repetition.Interval = TimeSpan.FromHours(1);
            timeTrigger.RandomDelay = TimeSpan.FromSeconds(15);

            packageChecker.AddAction(new PackageUpdateAction());
            packageChecker.AddTrigger(timeTrigger);

            // Registers the package task, loads tasks from the provider's file and watches that
            // file with ConfigureTasks as its handler. Any exception in these steps is swallowed,
            // leaving whatever had succeeded before it.
            try
            {
                taskService.InitializeNewTasks();
                ConfigureTasks(TaskProviderUtil.Provider.FileName);

                Velderen.Common.Configuration.ConfigWatcherHandler.AddFileToWatch(new FileInfo(TaskProviderUtil.Provider.FileName), new Velderen.Common.Configuration.ConfigureHandler(this.ConfigureTasks));
            }
            catch { }
        }

        void ConfigureTasks(object obj)
        {
            // Returns early only when the provider's file name compares greater than the argument,
            // which includes a null argument. Example: with provider file "b.xml", an argument
            // "a.xml" returns, while "b.xml" or "c.xml" reloads the tasks. A non-string argument
            // makes CompareTo throw.
            if (1 == TaskProviderUtil.Provider.FileName.CompareTo(obj))
                return;

            Logger.WriteInfo("Configuring tasks.");
            // A null task list from the provider is logged and the registered tasks are left
            // unchanged.
            List<Task> tasks = TaskProviderUtil.Provider.LoadTasks();
            if (tasks != null)
                ConfigureTasksList(tasks);
            else
                Logger.WriteWarning("No tasks available for Update Manager Service");

            Logger.WriteInfo("Tasks configured.");
        }

        /// <summary>
        /// Each loaded task replaces the first registered task with the same name, matched by a
        /// culture-sensitive string comparison, or is simply added. Registered tasks missing from
        /// the list, such as the package update task, are kept.
        /// </summary>
        void ConfigureTasksList(List<Task> tasks)
        {
            foreach (Task task in tasks)
            {
                //search for task ...
                Task rmvTask = null;
                foreach (Task existingTask in taskService.GetTasks())
                {
                    if (existingTask.Name.CompareTo(task.Name) == 0)
                    {
                        rmvTask = existingTask;
                        break;
                    }
                }

                //remove old task?
                if (rmvTask != null)
                    taskService.RemoveTask(rmvTask);

                //add new task
                taskService.RegisterTask(task);
            }

            //reinitialize service
            taskService.InitializeNewTasks();
        }

        #endregion

        /// <summary>
        /// Alert detected
        /// </summary>
        public void UpdateOrCreateState(MonitorEventEntry args, string stateObject, string MainPropertyName, object mainProp, TraceEventType severity, string clientIP)
        {
            //Connection will be established
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {

                try
                {
                    // @Category receives the event's Id and @Severity the enum name, for example
                    // "Warning".
                    SqlCommand cmd = new SqlCommand("[dbo].[UpdateOrCreateNodeState]", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Name", args.MachineName);
                    cmd.Parameters.AddWithValue("@Category", args.Id);
                    cmd.Parameters.AddWithValue("@Severity", severity.ToString());
                    cmd.Parameters.AddWithValue("@Description", args.Message);
                    cmd.Parameters.AddWithValue("@Property", MainPropertyName);
                    cmd.Parameters.AddWithValue("@DefaultValue", "TODO");
                    // ADO.NET does not send a parameter whose value is null, so DBNull is used to
                    // pass a database NULL explicitly.
                    if (mainProp != null)
                        cmd.Parameters.AddWithValue("@Value", mainProp); //value
                    else
                        cmd.Parameters.AddWithValue("@Value", System.DBNull.Value);

                    cmd.Parameters.AddWithValue("@StateObject", stateObject); //value

                    //statement executed !
                    con.Open();
                    cmd.ExecuteNonQuery();
                    con.Close();
                }
                catch (Exception e)
                {
                    // The client IP is logged before the exception so the failing node can be
                    // identified. A missing "Monitor" connection string fails in the using header,
                    // outside this try, and reaches the caller instead.
                    if (!String.IsNullOrEmpty(clientIP))
                    {
                        Logger.WriteError("Exception for node with IP address: {0} ", clientIP);
                    }

                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }
        }

        /// <summary>
        /// Alert detected ver 2 - tag, correlatedId, alerted
        /// </summary>
        public void UpdateOrCreateState(NodeStateEntry nodeState, string clientIP)
        {
            // Both stay 0 if the procedure fails or returns no row, which means no notification
            // and no follow-up update.
            int isChanged = 0;
            int logId = 0;
            //Connection will be established
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {

                try
                {
                    SqlCommand cmd = new SqlCommand("[dbo].[UpdateOrCreateNodeState2]", con);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Name", nodeState.EventEntry.MachineName);
                    cmd.Parameters.AddWithValue("@Category", nodeState.EventEntry.Id);
                    cmd.Parameters.AddWithValue("@Severity", nodeState.Severity.ToString());
                    cmd.Parameters.AddWithValue("@Description", nodeState.EventEntry.Message);
                    cmd.Parameters.AddWithValue("@Property", nodeState.MainPropertyName);

                    if (nodeState.Instance != null)
                        cmd.Parameters.AddWithValue("@Instance", nodeState.Instance.ToString());
                    else
                        cmd.Parameters.AddWithValue("@Instance", System.DBNull.Value);

                    if (nodeState.RuleScript != null)
                        cmd.Parameters.AddWithValue("@RuleScript", nodeState.RuleScript.ToString());
                    else
                        cmd.Parameters.AddWithValue("@RuleScript", System.DBNull.Value);

                    cmd.Parameters.AddWithValue("@DefaultValue", "TODO");
                    if (nodeState.MainPropertyValue != null)
                        cmd.Parameters.AddWithValue("@Value", nodeState.MainPropertyValue.ToString()); //value
                    else
                        cmd.Parameters.AddWithValue("@Value", System.DBNull.Value);

                    cmd.Parameters.AddWithValue("@StateObject", nodeState.StateObject); //value

                    if (nodeState.Tag != null)
                        cmd.Parameters.AddWithValue("@Tag", nodeState.Tag); //value
                    else
                        cmd.Parameters.AddWithValue("@Tag", System.DBNull.Value);

                    // An empty correlation id is stored as NULL rather than as an all-zero Guid.
                    if (nodeState.CorrelatedId.Equals(Guid.Empty))
                        cmd.Parameters.AddWithValue("@CorrelatedID", System.DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@CorrelatedID", nodeState.CorrelatedId); //value

                    cmd.Parameters.AddWithValue("@Alerted", nodeState.Alerted);

                    // TimesOutTime is optional; without a value the column receives NULL.
                    if (nodeState.TimesOutTime.HasValue)
                        cmd.Parameters.AddWithValue("@TimesOutTime", nodeState.TimesOutTime.Value);
                    else
                        cmd.Parameters.AddWithValue("@TimesOutTime", System.DBNull.Value);
                    
                    //statement executed !
                    con.Open();
                    SqlDataReader reader = null;

                    // Every row is read, so if the procedure returns several, the values of the
                    // last one are used. Columns that are not int make the casts throw, which the
                    // catch below logs, leaving the defaults.
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        isChanged = (int)reader["IsChanged"];
                        logId = (int)reader["LogId"];
                    }                       

                    con.Close();
                }
                catch (Exception e)
                {
                    if (!String.IsNullOrEmpty(clientIP))
                    {
                        Logger.WriteError("Exception for node with IP address: {0} ", clientIP);
                    }

                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }
            
            // Notifications are sent only when the procedure reports a change. Alerted is reset
            // before the send, and whatever value it holds afterwards is written back to the row
            // the procedure returned.
            if (isChanged != 0)
            {
                nodeState.Alerted = false;
                SendStateNotifications(nodeState);

                try
                {
                    // Read after SendStateNotifications, which receives this same entry object, so
                    // the stored flag reflects the entry after sending.
                    bool tempAlerted = nodeState.Alerted;

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                    {
                        SqlCommand cmd = con.CreateCommand();
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@logId", logId);
                        cmd.Parameters.AddWithValue("@alerted", tempAlerted);

                        con.Open();

                        // Only the Alerted flag of the row identified by LogID changes; an error
                        // here is logged and does not undo the notification already sent.
                        cmd.CommandText = "UPDATE [NodeStates] SET [Alerted] = @alerted where [LogID] = @logId";
                        cmd.ExecuteScalar();
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e);
                }
            }
        }

        /// <summary>
        /// Update node state => if the severity changed then notifies the corresponding recipients
        /// </summary>
        public static void UpdateState(NodeStateEntry nodeState)
        {
            try
            {
                // Read before the update so the stored severity can be compared with the new one.
                // On a missing row or a query error this is an empty string, so any non-empty new
                // severity triggers a notification.
                string severity = GetOldSeverity(nodeState.Id);

                bool needNotification;
                using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                {
                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = @"UPDATE [NodeStates] SET 
										[ItemId] = @itemId, [MachineName] = @machineName, [Severity] = @severity, [Category] = @category,
										[Description] = @description, [TimeStamp] = @timestamp, [Property] = @property, [Instance] = @instance,
										[DefaultValue] = @defaultValue, [Value] = @value, [StateObject] = @stateObject, [RuleScript] = @ruleScript,
										[TagName] = @tag, [CorrelatedId] = @correlatedId, [Alerted] = @alerted WHERE [LogID] = @logId";
                    cmd.Parameters.AddWithValue("@logId", nodeState.Id);
                    cmd.Parameters.AddWithValue("@machineName", nodeState.MachineName);
                    cmd.Parameters.AddWithValue("@itemId", nodeState.ItemId);
                    cmd.Parameters.AddWithValue("@timestamp", nodeState.Timestamp);
                    cmd.Parameters.AddWithValue("@category", nodeState.Category);
                    cmd.Parameters.AddWithValue("@severity", nodeState.Severity);
                    cmd.Parameters.AddWithValue("@description", nodeState.Description);
                    cmd.Parameters.AddWithValue("@property", nodeState.MainPropertyName);
                    // The Instance test is against DBNull, the form GetServerRules stores for a
                    // NULL column. A null reference here reaches ToString and throws; the outer
                    // catch logs it and the row is not updated.
                    if (!(nodeState.Instance is DBNull))
                        cmd.Parameters.AddWithValue("@instance", nodeState.Instance.ToString());
                    else cmd.Parameters.AddWithValue("@instance", System.DBNull.Value);

                    // A null or empty rule script is stored as NULL, which drops the row from
                    // GetServerRules, since that query only returns rows with a script.
                    if (!String.IsNullOrEmpty(nodeState.RuleScript))
                        cmd.Parameters.AddWithValue("@ruleScript", nodeState.RuleScript);
                    else cmd.Parameters.AddWithValue("@ruleScript", System.DBNull.Value);

                    cmd.Parameters.AddWithValue("@defaultValue", "TODO");
                    if (nodeState.MainPropertyValue != null)
                        cmd.Parameters.AddWithValue("@value", nodeState.MainPropertyValue.ToString()); //value
                    else cmd.Parameters.AddWithValue("@value", System.DBNull.Value);

                    cmd.Parameters.AddWithValue("@stateObject", nodeState.StateObject);

                    if (nodeState.Tag != null)
                        cmd.Parameters.AddWithValue("@tag", nodeState.Tag);
                    else cmd.Parameters.AddWithValue("@tag", System.DBNull.Value);

                    if (nodeState.CorrelatedId.Equals(Guid.Empty)) cmd.Parameters.AddWithValue("@correlatedID", System.DBNull.Value);
                    else cmd.Parameters.AddWithValue("@correlatedID", nodeState.CorrelatedId);

                    cmd.Parameters.AddWithValue("@alerted", nodeState.Alerted);

                    con.Open();
                    cmd.ExecuteScalar();
                }

                // An ordinal, case-sensitive comparison, so "Warning" and "warning" count as a
                // change and send a notification.
                needNotification = severity != nodeState.Severity;

                if (needNotification)
                {
                    // Same sequence as the other state paths: reset Alerted, notify, then store
                    // whichever Alerted value the entry holds after sending.
                    nodeState.Alerted = false;
                    SendStateNotifications(nodeState);

                    bool tempAlerted = nodeState.Alerted;

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                    {
                        SqlCommand cmd = con.CreateCommand();
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@logId", nodeState.Id);
                        cmd.Parameters.AddWithValue("@alerted", tempAlerted);

                        cmd.CommandText = "UPDATE [NodeStates] SET [Alerted] = @alerted WHERE [LogID] = @logID";

                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }
        }

        /// <summary>
        /// Returns a list with all the node states containing a Rule Script
        /// </summary>
        public NodeStateEntry[] GetServerRules()
        {
            // Rows read before an error stay in this list, so a failing query returns a partial
            // result rather than none.
            List<NodeStateEntry> nodeStatesWithRules = new List<NodeStateEntry>();

            try
            {
                using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                {
                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT * FROM [NodeStates] WHERE [RuleScript] IS NOT NULL";

                    con.Open();
                    // CloseConnection ties the connection to the reader, so closing the reader
                    // also closes the connection.
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    while (reader.Read())
                    {
                        NodeStateEntry entry = new NodeStateEntry();
                        // ItemId, TimeStamp, Category, Severity, Property and StateObject are cast
                        // directly; a NULL in any of them throws, ends the loop, and only earlier
                        // rows are returned.
                        entry.Id = (int)reader["LogID"];
                        entry.MachineName = reader["MachineName"] is DBNull ? String.Empty : (string)reader["MachineName"];
                        entry.ItemId = (System.Guid)reader["ItemId"];
                        entry.Timestamp = (DateTime)reader["TimeStamp"];
                        entry.Category = (string)reader["Category"];
                        entry.Severity = (string)reader["Severity"];
                        entry.MainPropertyName = (string)reader["Property"];
                        // Instance and Value are kept as raw column values, so a NULL stays
                        // DBNull; UpdateState tests Instance for DBNull for that reason.
                        entry.Instance = reader["Instance"];
                        entry.MainPropertyValue = reader["Value"];
                        entry.DefaultValue = reader["DefaultValue"] is DBNull ? String.Empty : (string)reader["DefaultValue"];
                        entry.StateObject = (string)reader["StateObject"];
                        entry.RuleScript = (string)reader["RuleScript"];
                        entry.Description = reader["Description"] is DBNull ? String.Empty : (string)reader["Description"];

                        // The (string) cast means CorrelatedId must come back as text; a NULL
                        // becomes Guid.Empty, matching how the writers store an empty id as NULL.
                        if (reader["CorrelatedId"] is DBNull) entry.CorrelatedId = Guid.Empty;
                        else entry.CorrelatedId = new Guid((string)reader["CorrelatedId"]);

                        entry.Tag = reader["TagName"] is DBNull ? String.Empty : (string)reader["TagName"];
                        // A NULL Alerted flag is read as false.
                        entry.Alerted = !(reader["Alerted"] is DBNull) && (bool)reader["Alerted"];

                        nodeStatesWithRules.Add(entry);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }

            return nodeStatesWithRules.ToArray();
        }

        /// <summary>
        /// Updates the severity of the specified node state
        /// </summary>
        /// <param name="logId"></param>
        public void UpdateSeverity(int logId, string newSeverity)
        {
            try
            {
                // If no row has the given id, the severity comparison below uses whatever Severity
                // a newly created NodeStateEntry holds.
                NodeStateEntry nodeState = new NodeStateEntry();

                bool needNotification;
                using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                {
                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT * FROM [NodeStates] WHERE [LogId] = @logId";
                    cmd.Parameters.AddWithValue("@logId", logId);

                    con.Open();
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    while (reader.Read())
                    {
                        nodeState.Id = (int)reader["LogID"];
                        nodeState.MachineName = reader["MachineName"] is DBNull ? String.Empty : (string)reader["MachineName"];
                        nodeState.ItemId = (System.Guid)reader["ItemId"];
                        nodeState.Timestamp = (DateTime)reader["TimeStamp"];
                        nodeState.Category = (string)reader["Category"];
                        nodeState.Severity = (string)reader["Severity"];
                        nodeState.MainPropertyName = (string)reader["Property"];
                        nodeState.Instance = reader["Instance"];
                        nodeState.MainPropertyValue = reader["Value"];
                        nodeState.DefaultValue = reader["DefaultValue"] is DBNull ? String.Empty : (string)reader["DefaultValue"];
                        nodeState.StateObject = (string)reader["StateObject"];
                        // RuleScript is cast without a NULL check, so a row without a rule script
                        // throws here; the outer catch logs it and nothing is updated or sent.
                        nodeState.RuleScript = (string)reader["RuleScript"];
                        nodeState.Description = reader["Description"] is DBNull ? String.Empty : (string)reader["Description"];

                        if (reader["CorrelatedId"] is DBNull) nodeState.CorrelatedId = Guid.Empty;
                        else nodeState.CorrelatedId = new Guid((string)reader["CorrelatedId"]);

                        nodeState.Tag = reader["TagName"] is DBNull ? String.Empty : (string)reader["TagName"];
                        nodeState.Alerted = !(reader["Alerted"] is DBNull) && (bool)reader["Alerted"];
                    }
                }

                // Only a real change of severity notifies and writes; setting the same value again
                // does nothing.
                needNotification = nodeState.Severity != newSeverity;
                if (needNotification)
                {
                    nodeState.Severity = newSeverity;
                    nodeState.Alerted = false;
                    SendStateNotifications(nodeState);

                    bool tempAlerted = nodeState.Alerted;

                    using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                    {
                        SqlCommand cmd = con.CreateCommand();
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@logId", logId);
                        cmd.Parameters.AddWithValue("@alerted", tempAlerted);
                        cmd.Parameters.AddWithValue("@severity", newSeverity);

                        // Only Severity and Alerted are written; the other columns keep their
                        // stored values.
                        cmd.CommandText = "UPDATE [NodeStates] SET [Severity] = @severity, [Alerted] = @alerted WHERE [LogID] = @logID";

                        con.Open();
                        cmd.ExecuteNonQuery();
                        con.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }
        }

        /// <summary>
        /// Finds the old severity according to the specified log id
        /// </summary>
        private static string GetOldSeverity(int stateId)
        {
            // Stays empty when no row matches, when the column is NULL, or when the query fails.
            string severity = String.Empty;

            try
            {
                using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
                {
                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT [Severity] FROM [NodeStates] WHERE [LogID] = @logId";
                    cmd.Parameters.AddWithValue("@logId", stateId);

                    con.Open();
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    // LogID is expected to pick at most one row; if several came back, the last
                    // one read would win.
                    while (reader.Read())
                    {
                        severity = reader["Severity"] != DBNull.Value ? (string)reader["Severity"] : String.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }

            return severity;
        }

        public static NodeStateEntry GetOldStateInfo(Guid itemId, string category)
        {
            // Stays null when no row matches, so callers can tell a first-time state from an
            // existing one.
            NodeStateEntry nodeState = null;

            //Connection will be established
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {

                try
                {
                    SqlCommand cmd = con.CreateCommand();
                    SqlDataReader reader = null;

                    cmd.CommandType = CommandType.Text;
                    // Looks a state up by item and category, not by LogID; when several rows
                    // match, the last one read is returned.
                    cmd.CommandText = @"SELECT [Timestamp], [StateObject] FROM [NodeStates] WHERE [ItemId]=@ItemId
                                  AND [Category]=@Category";
                    cmd.Parameters.AddWithValue("@ItemId", itemId);
                    cmd.Parameters.AddWithValue("@Category", category);

                    con.Open();

                    reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    // Read all the records from the result set
                    while (reader.Read())
                    {
                        // Create the object and copy the details
                        nodeState = new NodeStateEntry();
                        // Only Timestamp and StateObject are filled; a NULL timestamp leaves the
                        // entry's default value.
                        if (reader["TimeStamp"] != DBNull.Value) nodeState.Timestamp = (DateTime)reader["TimeStamp"];
                        // The as cast gives null for a NULL column as well as for any non-string
                        // value.
                        nodeState.StateObject = reader["StateObject"] as string;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }

            return nodeState;
        }

        /// <summary>
        /// General error - receivers for all kind of events
        /// </summary>
        public static List<string> GetRecipientsEmails(MonitorEventEntry logEntry)
        {
            // The list may be partial: rows read before an error are kept and the error is only
            // logged.
            List<string> emails = new List<string>();

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {
                try
                {
                    SqlCommand cmd = con.CreateCommand();
                    SqlDataReader reader = null;

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "GetEmailAddressesForEvent";
                    cmd.Parameters.AddWithValue("@machineName", logEntry.MachineName);
                    // An empty correlation id or tag is passed as a null value, which ADO.NET does
                    // not send at all, so the procedure must supply its own default for that
                    // parameter or the call fails and the list comes back empty.
                    cmd.Parameters.AddWithValue("@correlatedId", logEntry.CorrelatedId == Guid.Empty ? null : logEntry.CorrelatedId.ToString());
                    cmd.Parameters.AddWithValue("@tagName", String.IsNullOrEmpty(logEntry.Tag) ? null : logEntry.Tag.ToString());

                    con.Open();

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // NULL and empty addresses are skipped.
                        if (reader["Email"] != System.DBNull.Value && !String.IsNullOrEmpty(reader["Email"].ToString()))
                            emails.Add((string)reader["Email"]);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }

            return emails;
        }

        /// <summary>
        /// General error - sms messages recievers
        /// </summary>
        public static List<string> GetRecipientsSms(MonitorEventEntry logEntry)
        {
            // Holds phone numbers despite its name; they are returned in the same list format the
            // email methods use.
            List<string> emails = new List<string>();

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {
                try
                {
                    SqlCommand cmd = con.CreateCommand();
                    SqlDataReader reader = null;

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "GetSmsForEvent";
                    cmd.Parameters.AddWithValue("@machineName", logEntry.MachineName);
                    cmd.Parameters.AddWithValue("@correlatedId", logEntry.CorrelatedId == Guid.Empty ? null : logEntry.CorrelatedId.ToString());
                    cmd.Parameters.AddWithValue("@tagName", String.IsNullOrEmpty(logEntry.Tag) ? null : logEntry.Tag.ToString());

                    con.Open();

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Each number gets an "sms:" prefix so it can share one recipient list
                        // with email addresses and still be told apart; for example 12345 becomes
                        // "sms:12345".
                        if (reader["Sms"] != System.DBNull.Value && !String.IsNullOrEmpty(reader["Sms"].ToString()))
                            emails.Add(String.Format("sms:{0}", (string)reader["Sms"]));
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }

            return emails;
        }

        /// <summary>
        /// Specific recipients (entity-related and general recipients)
        /// </summary>
        public static List<string> GetRecipientsProfiledEmails(MonitorEventEntry logEntry)
        {
            // Serves both channels: one row can contribute an email address, an SMS entry, both or
            // neither.
            List<string> emails = new List<string>();

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {
                try
                {
                    SqlCommand cmd = con.CreateCommand();
                    SqlDataReader reader = null;

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "GetProfiledEmails";
                    cmd.Parameters.AddWithValue("@machineName", logEntry.MachineName);
                    cmd.Parameters.AddWithValue("@correlatedId", logEntry.CorrelatedId == Guid.Empty ? null : logEntry.CorrelatedId.ToString());
                    cmd.Parameters.AddWithValue("@tagName", String.IsNullOrEmpty(logEntry.Tag) ? null : logEntry.Tag.ToString());
                    // Severity goes as the enum name, for example "Error", alongside the
                    // application domain, process and entity of the event.
                    cmd.Parameters.AddWithValue("@severity", logEntry.Severity.ToString());
                    cmd.Parameters.AddWithValue("@appDomainName", logEntry.AppDomainName);
                    cmd.Parameters.AddWithValue("@processName", logEntry.ProcessName);
                    cmd.Parameters.AddWithValue("@entity", logEntry.Entity);

                    con.Open();

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader["Email"] != System.DBNull.Value && !String.IsNullOrEmpty(reader["Email"].ToString()))
                            emails.Add((string)reader["Email"]);
                        if (reader["Sms"] != System.DBNull.Value && !String.IsNullOrEmpty(reader["Sms"].ToString()))
                            emails.Add(String.Format("sms:{0}", (string)reader["Sms"]));
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }

            return emails;
        }

        /// <summary>
        /// Specific recipients (entity-related and general recipients) for node states
        /// </summary>
        public static List<string> GetRecipientsStateProfiledEmails(NodeStateEntry logEntry)
        {
            List<string> emails = new List<string>();

            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString))
            {
                try
                {
                    SqlCommand cmd = con.CreateCommand();
                    SqlDataReader reader = null;

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "GetProfiledStateEmails";
                    cmd.Parameters.AddWithValue("@machineName", logEntry.MachineName);

                    cmd.Parameters.AddWithValue("@severity", logEntry.Severity.ToString());
                    cmd.Parameters.AddWithValue("@property", logEntry.MainPropertyName);
                    // Instance is passed as stored on the entry: DBNull is sent as NULL, while a
                    // null reference is not sent at all.
                    cmd.Parameters.AddWithValue("@instance", logEntry.Instance);

                    con.Open();

                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader["Email"] != System.DBNull.Value && !String.IsNullOrEmpty(reader["Email"].ToString()))
                            emails.Add((string)reader["Email"]);
                        // Builds the same "sms:" form as the other recipient methods.
                        if (reader["Sms"] != System.DBNull.Value && !String.IsNullOrEmpty(reader["Sms"].ToString()))
                            emails.Add("sms:" + (string)reader["Sms"]);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteError(e);
                }
                finally
                {
                    if (con != null) con.Dispose();
                }
            }

            return emails;
        }

        /// <summary>
        /// Gets the flow instance from the specified flow id
        /// </summary>
        public Guid? GetFlowInstanceId(string flowId)
        {
            Guid? retVal = null;
            // Not wrapped in using; the finally block below disposes it.
            SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["Monitor"].ConnectionString);

            SqlCommand cmd = con.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "GetFlowInstanceid";

            IDbDataParameter flowIdParameter = cmd.CreateParameter();
            flowIdParameter.ParameterName = "@flowId";
            flowIdParameter.DbType = DbType.Guid;
            // The flow id is parsed before the try, so a malformed or null id throws straight to
            // the caller.
            flowIdParameter.Value = new Guid(flowId);
            cmd.Parameters.Add(flowIdParameter);

            IDbDataParameter flowInstanceIdParameter = cmd.CreateParameter();
            flowInstanceIdParameter.ParameterName = "@flowInstanceId";
            flowInstanceIdParameter.DbType = DbType.Guid;
            // Declared InputOutput with no input value; the procedure fills it and the new value
            // is read back after the call.
            flowInstanceIdParameter.Value = null;
            flowInstanceIdParameter.Direction = ParameterDirection.InputOutput;
            cmd.Parameters.Add(flowInstanceIdParameter);

            try
            {
                if (con.State == ConnectionState.Closed)
                    con.Open();

                cmd.ExecuteNonQuery();

                // A NULL output arrives as DBNull, which is not null, but the as cast turns it
                // into a null Guid? all the same.
                if (flowInstanceIdParameter.Value != null)
                    retVal = flowInstanceIdParameter.Value as Guid?;
                else retVal = null;

            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }
            finally
            {
                if (con != null)
                {
                    con.Dispose();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs without syncObj, on the caller's thread. Each enabled source whose Id, used as a
        /// case-insensitive regular expression, matches the category gets an immediate check
        /// outside its countdown.
        /// </summary>
        public void RelaunchCheck(string category)
        {
            foreach (IEventSource evSource in m_eventSources)
            {
                if (evSource.Enabled &&
                    Regex.Match(category, evSource.Id, RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)
                {
                    // first build up an object of the same type as the original config
                    if (evSource is GenericEventSourceConfiguration)
                    {                        
                        // The source's configuration object is serialized to XML so a separate
                        // Windsor container can build a new source from it; the running source is
                        // neither used nor changed.
                        StringBuilder xml = new StringBuilder();
                        XmlSerializer serializer = new XmlSerializer(((evSource as GenericEventSourceConfiguration).Configuration.GetType()));
                        serializer.Serialize(new StringWriter(xml), (evSource as GenericEventSourceConfiguration).Configuration);

                        WindsorContainer container = new WindsorContainer(new XmlInterpreter(new StringResource(xml.ToString())));
                        // When the container has no IEventSource component, nothing is checked for
                        // this source.
                        IEventSource newEventSource = container.Kernel.HasComponent(typeof(IEventSource)) ? container.Resolve(typeof(IEventSource)) as IEventSource : null;

                        // then force a check
                        if (newEventSource != null)
                        {
                            ForceCheck(newEventSource);
                        }
                    }
                    else
                    {
                        ForceCheck(evSource);
                    }
                }
            }
        }

        /// <summary>
        /// BaseNodeCheck sources are checked on a thread-pool thread and the call returns at once;
        /// all others are checked synchronously, and their exceptions propagate to the caller of
        /// RelaunchCheck.
        /// </summary>
        private void ForceCheck(IEventSource evSource)
        {
            // some sources can only be called async in order to still return a status
            // this is a bit hacky, but it's a one off operation 
            if (evSource is BaseNodeCheck)
            {
                try
                {
                    Action<IEventSource> asyncTask = (IEventSource pes) => pes.Check();
                    Logger.Write("Relaunching check {0}", evSource.Id);
                    asyncTask.BeginInvoke(evSource, asyncTask.EndInvoke, null);
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged here, not the stack trace.
                    Logger.WriteError("Exception while relaunching check {0}:\r\n{1}", evSource.Id, ex.Message);
                }
            }
            else
            {
                evSource.Check();
            }
        }

    }
}
