namespace Velderen.TaskScheduler.Triggers
{
    /// <summary>
    ///     Represents a trigger whose events are managed by the CLR
    /// </summary>
    public abstract class ManagedEventTrigger : TriggerBase
    {
        /// <summary>
        ///     Initializes a new ManagedEventTrigger object
        /// </summary>
        protected ManagedEventTrigger()
        {
        }

        /// <overloads>
        ///     Initialize this trigger
        /// </overloads>
        /// <summary>
        ///     Initialize this trigger
        /// </summary>
        protected override void Initialize(long ticks, Tasks.Task task)
        {
            // The base setup runs before the watcher is created, so InitializeEventWatcher can
            // rely on whatever the base initialization set.
            base.Initialize(ticks, task);
            InitializeEventWatcher();
        }

        /// <summary>
        ///     Initialize the EventWatcher for this trigger
        /// </summary>
        protected abstract void InitializeEventWatcher();

        /// <summary>
        /// Does nothing here; subclasses override it to switch event firing on or off.
        /// </summary>
        internal virtual void EnableFireEvents(bool enable)
        {
        }
    }
}
