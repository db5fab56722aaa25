/*
 * Runs a scheduled task's actions in order on a pool thread. Perform prepares per-thread
 * correlation data and the shared ActionContext, then Execute resolves each managed handler type
 * by name, creates it and calls FireAction with a context cloned from the task context. The
 * properties the handler leaves behind replace the task context's, so each action sees the outputs
 * of the ones before it. Failures are logged and reported as instrumentation events; in
 * synchronous mode they are stored in the context and a waiting caller is pulsed at the end,
 * otherwise they end the run.
 */
namespace Velderen.TaskScheduler.Tasks {
    using System;
    using System.Threading;
    using System.Management.Instrumentation;
    using System.Web.Compilation;

    using Velderen.TaskScheduler.Actions;
    using Velderen.TaskScheduler.Enumerations;
    using Velderen.TaskScheduler.Interfaces;
    using Velderen.TaskScheduler.ThreadPool;
    using Velderen.Common.Logging;
    using Velderen.Common.Instrumentation;
    using System.Diagnostics;

    public class TaskWorker : WorkItem {
        private Task task;
        private ActionBase currentAction;
        private ActionContext taskContext;
        /// <summary>
        /// Computed once at construction from the current time and passed to every action as
        /// NextRunningTime; it stays null when GetNextRunTime returns 0 or less.
        /// </summary>
        private Nullable<DateTime> nextRunningTime;

        public TaskWorker(Task task) {
            this.task = task;
            long ticks = this.task.GetNextRunTime(DateTime.Now.Ticks);
            if (ticks > 0) {
                nextRunningTime = new DateTime(ticks);
            }
        }

        public TaskWorker(Task task,
            ActionContext context) : this(task) {
            taskContext = context;

            // The thread data slot is static and shared by all workers, so it is allocated once,
            // by the first worker built with this constructor while the slot is still null.
            if (InstrumentationUtils.dataSlot == null) {
                InstrumentationUtils.dataSlot = System.Threading.Thread.AllocateDataSlot();
            }
        }

        public Task Task {
            get {
                return task;
            }
        }

        public override void Perform() {
            if (taskContext == null) {
                taskContext = new ActionContext();
            }

            ThreadData threadData = new ThreadData();
            threadData.Tag = this.task.Tag;

            // Correlation id order: the ActivityId property from the context, else the task's
            // FlowId (also copied into the context as FlowId if missing), else a fresh GUID.
            if (taskContext.Properties["ActivityId"] != null) {
                threadData.CorrelatedId = taskContext.Properties["ActivityId"].ToString();
            } else {
                if (!string.IsNullOrEmpty(this.task.FlowId)) {
                    threadData.CorrelatedId = this.task.FlowId;
                    if (taskContext.Properties["FlowId"] == null) {
                        taskContext.Properties.Add
                            ("FlowId", task.FlowId);
                    }
                } else {
                    threadData.CorrelatedId = Guid.NewGuid().ToString();
                }
            }

            // Stored in a thread-local data slot, so it applies to whatever pool thread runs this
            // worker.
            this.WorkerData = threadData;

            Execute();
        }

        public Velderen.Common.Instrumentation.ThreadData WorkerData {
            set {
                Thread.SetData(InstrumentationUtils.dataSlot, value);
            }

            get { return Thread.GetData(InstrumentationUtils.dataSlot) as ThreadData; }
        }

        public void Execute() {
            ActivityEvent ae;
            ae = new ActivityEvent(); ;
            ae.Message = string.Format("Starting task [{0}]", task.Name);
            ae.TraceEventType = TraceEventType.Start;
            InstrumentationUtils.FireManagementInstrumentation(ae);

            foreach (ActionBase action in task.Actions.Actions) {
                // Only ManagedHandlerDefinition actions can be run; any other action is skipped
                // without logging.
                ManagedHandlerDefinition actionDef = action as ManagedHandlerDefinition;
                if (actionDef == null) {
                    continue;
                }

                Logger.Write(string.Format("Starting action [{0}].", actionDef.Name));
                IActionHandler actionHandler = null;
                ActionResult ar = null;

                if (this.WorkerData != null) {
                    ThreadData td = this.WorkerData;
                    // For the duration of the action, the thread tag becomes the task tag plus the
                    // action name, e.g. Import.Load; with no task tag it is empty.
                    td.Tag = !string.IsNullOrEmpty(this.task.Tag) ? this.task.Tag + "." + actionDef.Name : string.Empty;
                    this.WorkerData = td;
                }

                if (!string.IsNullOrEmpty(this.task.FlowId)) {
                    ae = new ActivityEvent(); ;
                    ae.Message = string.Format("Starting action [{0}]", actionDef.Name);
                    ae.TraceEventType = TraceEventType.Start;
                    InstrumentationUtils.FireManagementInstrumentation(ae);
                }
                lock (this) {
                    currentAction = action;

                    try {
                        // Type.GetType is tried first without throwing; if it finds nothing,
                        // BuildManager searches the web application's assemblies and throws when
                        // the type is still unknown.
                        System.Type actionType = System.Type.GetType(actionDef.TypeName, false) ?? BuildManager.GetType(actionDef.TypeName, true);
                        // The handler needs a public parameterless constructor, and the created
                        // object must implement IActionHandler or the cast throws.
                        actionHandler = (IActionHandler)actionType.Assembly.CreateInstance(actionType.FullName);

                        ar = new ActionResult(action);
                        ar.SetActionStatus(ActionStatus.Executing);

                        ActionContext actionContext = new ActionContext();
                        if (taskContext != null) {
                            // Each action gets its own clone, so its changes reach the task
                            // context only through the assignment after FireAction.
                            actionContext = taskContext.Clone();
                        }

                        actionContext.Subscription = actionDef.Subscription;
                        actionContext.ApplyProperties(actionDef.Properties);

                        actionContext.Properties["NextRunningTime"] = this.nextRunningTime;
                        actionContext.Properties["FlowId"] = !string.IsNullOrEmpty(this.task.FlowId) ? this.task.FlowId : null;
                        actionContext.Properties["DatumTaskName"] = !string.IsNullOrEmpty(this.task.Name) ? this.task.Name : null;
                        if (task.Data?.Any != null) {
                            actionContext.Properties["TaskData"] = task.Data.Any;
                        }

                        actionHandler.FireAction(actionContext);

                        // Copying the properties back is what hands one action's outputs to the
                        // next action's clone.
                        taskContext.Properties = actionContext.Properties;

                        ar.SetActionStatus(ActionStatus.Completed);
                    } catch (ThreadAbortException) {
                        Logger.WriteWarning("Action [{0}] was canceled", actionDef.Name);
                        ae = new ActivityEvent(); ;
                        ae.Message = string.Format("Action [{0}] was canceled", actionDef.Name);
                        ae.TraceEventType = TraceEventType.Suspend;
                        InstrumentationUtils.FireManagementInstrumentation(ae);
                    } catch (Exception ex) {
                        Logger.WriteError("Action [{0}] has errors:\r\n{1}", actionDef.Name, ex.ToString());
                        if (ar == null) {
                            ar = new ActionResult(action);
                        }
                        ar.SetActionStatus(ActionStatus.Error);
                        ar.SetException(ex);
                        ActionComplete(action, ar);

                        ActivityEvent aef = new ActivityErrorEvent(ex.StackTrace);
                        aef.Message = string.Format("Action [{0}] has errors:\r\n{1}", actionDef.Name, ex.ToString());
                        InstrumentationUtils.FireManagementInstrumentation(aef);
                    } finally {
                        currentAction = null;
                    }

                    ActionComplete(action, ar);
                    Logger.Write(string.Format("Action [{0}] completed.", actionDef.Name));
                    if (!string.IsNullOrEmpty(this.task.FlowId)) {
                        ae = new ActivityEvent(); ;
                        ae.Message = string.Format("Completing action [{0}]", actionDef.Name);
                        ae.TraceEventType = TraceEventType.Stop;
                        InstrumentationUtils.FireManagementInstrumentation(ae);
                    }

                    // In synchronous mode the error is left in the context under Exception and the
                    // next action still runs; otherwise it is rethrown, which stops the remaining
                    // actions and skips the completion event and the pulse below.
                    if (ar.Exception != null) {                        
                        if (taskContext.CurrentTaskExecutionType
                            == TaskExecution.Synchronous) {
                            taskContext.Properties["Exception"] = ar.Exception;
                        } else {
                            throw ar.Exception;
                        }
                    }

                }
            }

             ae = new ActivityEvent(); ;
            ae.Message = string.Format("Completing task [{0}]", task.Name);
            ae.TraceEventType = TraceEventType.Stop;

            if (this.WorkerData != null) {
                ThreadData td = this.WorkerData;
                td.Tag = !string.IsNullOrEmpty(this.task.Tag) ? this.task.Tag : string.Empty;
                this.WorkerData = td;
            }

            InstrumentationUtils.FireManagementInstrumentation(ae);

            // Wakes one thread waiting on SyncObject with Monitor.Wait, which lets a synchronous
            // caller resume once all actions have run.
            if (taskContext.SyncObject != null
                && taskContext.CurrentTaskExecutionType 
                    == TaskExecution.Synchronous) {
                lock (taskContext.SyncObject) {
                    System.Threading.Monitor.Pulse(taskContext.SyncObject);
                }
            }
        }

        /// <summary>
        /// Override point for reacting to each action's result; the base version ignores a null
        /// result and logs only results whose status is Error.
        /// </summary>
        protected virtual void ActionComplete(ActionBase action, ActionResult ar) {
            if (ar == null) return;
            lock (this) {
                if (ar.Status == ActionStatus.Error) {
                    Logger.WriteError("Action [{0}] has errors: {1}", action.Id, ar.Exception);
                }
            }
        }
    }
}
