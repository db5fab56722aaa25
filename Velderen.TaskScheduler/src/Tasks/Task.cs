/*
 * Holds a scheduled task's XML-serializable definition (registration info, triggers, settings,
 * data, principals, actions) and runs it through a TaskService. The owner sets TaskService, calls
 * Initialize to prepare every trigger, and asks GetNextRunTime for the earliest upcoming
 * time-trigger tick. Run queues a new TaskWorker on the service's thread pool, while RunSync
 * performs it on the calling thread. Both first apply the multiple-instances policy in
 * ShouldRunTask against workers already running under the same name. Collection edits and the
 * next-run calculation share syncObject, while the Run methods are synchronized on the instance
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Enumerations;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Triggers;

namespace Velderen.TaskScheduler.Tasks
{
    /// <summary>
    /// Task is the root element; the properties below map to its attributes and child elements in
    /// the SchemaVersion namespace.
    /// </summary>
    [XmlRoot(ElementName = "Task", Namespace = Task.SchemaVersion, IsNullable = false)]
    [Serializable]
	public class Task
	{
        public const string SchemaVersion = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        /// <summary>
        /// Runtime-only fields are marked NonSerialized so binary serialization of this
        /// Serializable type skips them; syncObject guards the action and trigger collections.
        /// </summary>
        [NonSerialized]
        private object syncObject; //used for thread synchronization

        [NonSerialized]
        private TaskService taskService;
        /// <summary>
        /// Volatile so threads that read State without the lock see the value most recently written
        /// by Initialize.
        /// </summary>
        [NonSerialized]
        private volatile TaskState state;
        /// <summary>
        /// Replaced by every Run or RunSync call, so it refers only to the most recently started
        /// worker; ResetWorker clears it.
        /// </summary>
        [NonSerialized]
        private TaskWorker worker;

        private string version;
        private string flowId;
        private string flowName;
        private string itemId;

        private ActionCollection actions;
        private TaskData data;
        private Principals principals;
        private RegistrationInfo registrationInfo;
        private TriggerCollection triggers;
        private TaskSettings settings;

		/// <summary>
		/// The action collection is created eagerly here, although the Actions getter would also
		/// create it on first use.
		/// </summary>
		public Task()
		{
            syncObject = new object(); //used for thread synchronization
            actions = new ActionCollection();
        }

		public Task(string taskName)
			: this()
		{
			// Assigning Name creates RegistrationInfo on demand through its lazy getter, so this
			// never dereferences null.
			this.Name = taskName;
		}

        /// <summary>
        /// The name of the task
        /// </summary>
        [XmlIgnore]
        public string Name
		{
			// Backed by RegistrationInfo.Name; because that getter is lazy, reading Name on a
			// fresh task never fails for a missing registration.
			get { return this.RegistrationInfo.Name; }
			set { this.RegistrationInfo.Name = value; }
		}

        /// <summary>
        /// How to handle multiple instances of this task being started
        /// </summary>
        [XmlIgnore]
        public MultipleInstancesPolicy MultipleInstancesPolicy
        {
            // Stored in Settings, which ShouldRunTask reads when a run would overlap workers that
            // are already running.
            get { return this.Settings.MultipleInstancesPolicy; }
            set { this.Settings.MultipleInstancesPolicy = value; }
        }

        /// <summary>
        /// Current state of the task
        /// </summary>
        [XmlIgnore]
        public TaskState State
        {
            get { return state; }
        }

        /// <summary>
        /// The flow name and the task name joined by a dot; empty when the task has no flow name
        /// </summary>
        [XmlIgnore]
        public string Tag
        {
            get
            {
                // Example: FlowName "Billing" and Name "Export" give "Billing.Export"; a null or
                // empty FlowName gives an empty string even when Name is set.
                return !String.IsNullOrEmpty(FlowName) ? FlowName + "." + Name : String.Empty;
            }
        }

        internal TaskWorker Worker
        {
            get { return worker; }
        }

        internal TaskService TaskService
        {
            get { return taskService; }
            set { taskService = value; }
        }

        /// <summary>
        /// Add an action to the Task
        /// </summary>
        public void AddAction(ActionBase action)
        {
            lock(syncObject)
            {
                Actions.Actions.Add(action);
            }
        }

        /// <summary>
        /// The object goes through ReflectionUtil.GetActionBase; when that yields null the call
        /// does nothing and reports nothing.
        /// </summary>
        public void AddAction(object action)
        {
            ActionBase handler = ReflectionUtil.GetActionBase(action);
            if (handler != null)
                AddAction(handler);
        }

        /// <summary>
        /// Added under syncObject so it does not interleave with ResetTriggers or GetNextRunTime
        /// enumerating the same list.
        /// </summary>
        public void AddTrigger(TriggerBase trigger)
        {
            lock(syncObject)
            {
                Triggers.Triggers.Add(trigger);
            }
        }

        /// <summary>
        /// Clears only the worker reference; it does not stop or wait for that worker.
        /// </summary>
        public void ResetWorker()
        {
            worker = null;
        }

        public void ResetTriggers()
        {
            lock(syncObject)
            {
                // Each trigger that implements IDisposable is disposed before the list is cleared;
                // the lock keeps AddTrigger and GetNextRunTime from touching the list meanwhile.
                foreach (TriggerBase trigger in Triggers.Triggers)
                {
                    if (typeof(IDisposable).IsAssignableFrom(trigger.GetType()))
                    {
                        ((IDisposable)trigger).Dispose();
                    }
                }

                Triggers.Triggers.Clear();
            }
        }

        /// <summary>
        /// Removes an action from the internal action collection.  The purpose of this method 
        /// is to remove dynamically added actions at runtime (like subtasks) as they complete.
        /// </summary>
        public bool RemoveAction(ActionBase action)
        {
            bool bRemoved = false;

            // Contains and Remove run under one lock, so no other locked edit can change the list
            // between the check and the removal.
            lock(syncObject)
            {
                bRemoved = Actions.Actions.Contains(action);
                if (bRemoved)
                    Actions.Actions.Remove(action);
            }

            return bRemoved;
        }

        /// <summary>
        /// Must run after TaskService is set when any ManagedEventTrigger is present, since each
        /// one registers two helper tasks on that service.
        /// </summary>
        public void Initialize(long ticks)
        {
            try
            {
                // The loop holds no lock; if a trigger throws partway, triggers before it stay
                // initialized and helper tasks already registered stay registered.
                foreach (ITrigger trigger in Triggers.Triggers)
                {
                    trigger.Initialize(ticks, this);

                    //if it's a managed event trigger, then we must 
                    //create two tasks that can Enable and Disable it.
                    if (trigger is ManagedEventTrigger)
                    {
                        TaskService.RegisterInternalTask(TaskHelper.CreateEnableTaskForManagerEventTrigger((ManagedEventTrigger)trigger));
                        TaskService.RegisterInternalTask(TaskHelper.CreateDisableTaskForManagerEventTrigger((ManagedEventTrigger)trigger)); 
                    }
                }

                state = TaskState.Initialized;
            }
            catch (Exception innerEx)
            {
                // Any failure, including a null TaskService reached above, leaves the task
                // Uninitialized and is only logged, not rethrown.
                state = TaskState.Uninitialized;
                Logger.WriteError( "Initialization for task [{0}] has errors: {1}", RegistrationInfo.Name, innerEx);
            }
        }

        public long GetNextRunTime(long ticks)
        {
            lock (syncObject)
            {

                long nextRunTime = -1;

                List<long> ticksList = new List<long>();

                // Only triggers implementing ITimeTrigger take part; other triggers add nothing,
                // and with none the method returns -1.
                foreach (TriggerBase trigger in Triggers.Triggers)
                {
                    ITimeTrigger iTimeTrigger = trigger as ITimeTrigger;
                    if (iTimeTrigger != null)
                    {
                        long triggerTicks = iTimeTrigger.CalcNextTriggerTime(ticks);
                        ticksList.Add(triggerTicks);
                    }
                }

                //sort the ticks list so that we can easily find the smallest tick value 
                // that is not -1
                ticksList.Sort();

                //find the smallest trigger time that's not -1
                for (int i=0;i<ticksList.Count;i++)
                {
                    // Example: values 500, -1, 300 sort to -1, 300, 500; -1 is skipped and 300 is
                    // returned. A list holding only -1 leaves nextRunTime at -1.
                    if (ticksList[i] == -1)
                        continue;
                    else
                    {
                        //i found the smallest trigger time that's not -1
                        nextRunTime = ticksList[i];
                        break;
                    }
                }

                return nextRunTime;
            }
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so runs of one Task are
        /// serialized with each other but not with the syncObject-guarded members.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability",
            "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void Run()
        {
            // Passes a null context; the monitor is reentrant, so calling the synchronized
            // overload while already holding the lock does not block.
            Run(null);
        }

        [SuppressMessage("Microsoft.Reliability",
            "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void Run(ActionContext context, string triggerTypeName)
        {
            // Logs which trigger type started the run, then leaves everything else to
            // Run(context).
            Logger.WriteInfo("[{0}] started because of the [{1}].", this.RegistrationInfo.Name, triggerTypeName);
            Run(context);
        }

        /// <summary>
        /// Execute the Task
        /// </summary>
        [SuppressMessage("Microsoft.Reliability",
            "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void Run(ActionContext context)
        {
            // Without a TaskService there is no thread pool or running-worker list, so the run is
            // logged as an error and dropped.
            if (this.TaskService == null)
            {
                Logger.WriteError("Cannot run task [{0}]. There is no TaskService that can control this task.", Name);
                return;
            }

            //Check for multiple instances policy.
            //If we are not suppose to run this task, then simply return
            if (!ShouldRunTask(this))
            {
                return;
            }

			// The worker is queued, not performed, so Run returns before the task body executes.
			this.worker = new TaskWorker( this , context );
			taskService.ThreadPool.Add( worker );
		}

        [SuppressMessage("Microsoft.Reliability",
            "CA2002:DoNotLockOnObjectsWithWeakIdentity")]
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void RunSync(ActionContext context)
        {
            if (this.TaskService == null)
            {
                Logger.WriteError(String.Format("Cannot run task [{0}]. There is no TaskService that can control this task.", Name));
                return;
            }

            //Check for multiple instances policy.
            //If we are not suppose to run this task, then simply return
            if (!ShouldRunTask(this))
            {
                return;
            }

            Logger.WriteInfo(String.Format("Starting task [{0}].", Name));

            // Unlike Run, the worker performs on the calling thread, and RunSync returns only
            // after Perform does.
            this.worker = new TaskWorker(this, context);
            worker.Perform();
        }

        /// <summary>
        /// Should run a task?
        /// </summary>
        internal static bool ShouldRunTask(Task task)
        {
            bool bShouldRunTask = true;

            //Check for multiple instances policy.
            //If we are not suppose to run this task, then simply return
            List<TaskWorker> existingWorkersForTask = task.TaskService.GetRunningWorkItemForTask(task.Name);
            // With nothing running, the policy is not consulted at all.
            if (existingWorkersForTask.Count == 0)
            {
                return true; //no currently running instances of the job. simply start it.
            }

            switch (task.Settings.MultipleInstancesPolicy)
            {
                case MultipleInstancesPolicy.IgnoreNew:
                    Logger.WriteWarning("Task [{0}] has {1} instance(s) running. Applying {2} policy.", task.RegistrationInfo.Name, existingWorkersForTask.Count, MultipleInstancesPolicy.IgnoreNew);
                    bShouldRunTask = false;
                    break;
                case MultipleInstancesPolicy.IgnoreNewWithTimeOut:
                    Logger.WriteWarning("Task [{0}] has {1} instance(s) running. Applying {2} policy.", task.RegistrationInfo.Name, existingWorkersForTask.Count, MultipleInstancesPolicy.IgnoreNewWithTimeOut);
                    // Besides refusing the run, this passes the task name to AddTimoutAbleTask on
                    // the service.
                    task.TaskService.AddTimoutAbleTask(task.RegistrationInfo.Name);
                    bShouldRunTask = false;
                    break;
                case MultipleInstancesPolicy.StopExisting:
                    Logger.WriteWarning("Task [{0}] has {1} instance(s) running. Applying {2} policy.", task.RegistrationInfo.Name, existingWorkersForTask.Count, MultipleInstancesPolicy.StopExisting);
                    // Each running worker is asked to stop through the pool, and bShouldRunTask
                    // stays true, so the new run still proceeds.
                    existingWorkersForTask.ForEach( 
                        delegate(TaskWorker worker)
                        {
                            task.TaskService.ThreadPool.WorkerPool.StopWorker( worker );
                        });
                    break;
                // Any other policy value lets the new run proceed alongside the existing ones
                // after logging their count.
                default: //run in parallel
                    Logger.Write("Task [{0}] has {1} instance(s) running.", task.RegistrationInfo.Name, existingWorkersForTask.Count );
                    break;
            }

            return bShouldRunTask;
        }

        #region Equality Members

        public override int GetHashCode()
        {
            // A nameless task falls back to the default object hash.
            if (Name == null)
                return base.GetHashCode();

            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != this.GetType())
                return false;

            // Equality is decided by hash codes alone: objects of the same runtime type whose
            // names are equal compare equal.
            return this.GetHashCode().Equals(obj.GetHashCode());
        }

        #endregion

        #region Serialized Properties
        /// <summary>
        /// Gets/sets the Version element of task
        /// </summary>
        [XmlAttribute(AttributeName = "version", DataType = "string")]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        /// <summary>
        /// FlowId, FlowName and ItemId are written as attributes of the Task element; FlowName also
        /// feeds Tag.
        /// </summary>
        [XmlAttribute(AttributeName = "FlowId", DataType = "string")]
        public string FlowId
        {
            get { return flowId; }
            set { flowId = value; }
        }

        [XmlAttribute(AttributeName = "FlowName", DataType = "string")]
        public string FlowName
        {
            get { return flowName; }
            set { flowName = value; }
        }

        [XmlAttribute(AttributeName = "ItemId", DataType = "string")]
        public string ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }

        /// <summary>
        /// Gets/Sets the RegistrationInfo element of task
        /// </summary>
        [XmlElement(Type = typeof(RegistrationInfo),
            ElementName = "RegistrationInfo", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Namespace = Task.SchemaVersion)]
        public RegistrationInfo RegistrationInfo
        {
            // This and the other element getters create an empty instance on first read, so
            // callers and the serializer never get null; setting null only lasts until the next
            // read.
            get
            {
                if (registrationInfo == null)
                    registrationInfo = new RegistrationInfo();

                return this.registrationInfo;
            }
            set { this.registrationInfo = value; }
        }

        /// <summary>
        /// Gets/Sets the Triggers element of task
        /// </summary>
        [XmlElement(ElementName = "Triggers", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Namespace = Task.SchemaVersion)]
        public TriggerCollection Triggers
        {
            get
            {
                if (triggers == null)
                    triggers = new TriggerCollection();

                return this.triggers;
            }
            set { this.triggers = value; }
        }

        /// <summary>
        /// Gets/Sets the Settings element of task
        /// </summary>
        [XmlElement(Type = typeof(TaskSettings),
            ElementName = "Settings", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Namespace = Task.SchemaVersion)]
        public TaskSettings Settings
        {
            get
            {
                if (settings == null)
                    settings = new TaskSettings();

                return this.settings;
            }
            set { this.settings = value; }
        }

        /// <summary>
        /// Gets/Sets the Data element of task
        /// </summary>
        [XmlElement(Type = typeof(TaskData),
            ElementName = "Data", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Namespace = Task.SchemaVersion)]
        public TaskData Data
        {
            get
            {
                if (data == null)
                    data = new TaskData();

                return this.data;
            }
            set { this.data = value; }
        }

        /// <summary>
        /// Gets/Sets the Principals element of task
        /// </summary>
        [XmlElement(Type = typeof(Principals),
            ElementName = "Principals", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Namespace = Task.SchemaVersion)]
        public Principals Principals
        {
            get
            {
                if (principals == null)
                    principals = new Principals();

                return this.principals;
            }
            set { this.principals = value; }
        }

        /// <summary>
        /// Gets/Sets the Actions element of task
        /// </summary>
        [XmlElement(Type = typeof(ActionCollection),
            ElementName = "Actions", IsNullable = false, Form = XmlSchemaForm.Qualified,
            Namespace = Task.SchemaVersion)]
        public ActionCollection Actions
        {
            get
            {
                if (actions == null)
                    actions = new ActionCollection();

                return this.actions;
            }
            set { this.actions = value; }
        }

        [XmlIgnore]
        public string XmlText
        {
            get
            {
                // A new XmlSerializer for the runtime type is built on every read; since the
                // getters fill in empty elements, the output includes them even when they were
                // never set.
                StringBuilder xmlText = new StringBuilder();
                XmlSerializer sr = new XmlSerializer(this.GetType());
                sr.Serialize(new StringWriter(xmlText), this);
                return xmlText.ToString();
            }
        }

        #endregion
    }
}
