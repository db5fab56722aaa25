/*
 * Builds companion tasks that switch a managed event trigger on at its start boundary and off at
 * its end boundary, each fired by a single time trigger. Each factory returns null when there is
 * nothing to schedule, so callers must check for null.
 */
namespace Velderen.TaskScheduler.Tasks
{
    using Velderen.TaskScheduler.Tasks.Internal;
    using Velderen.TaskScheduler.Triggers;
    using Velderen.TaskScheduler.Enumerations;

    internal static class TaskHelper
    {
        internal static Task CreateEnableTaskForManagerEventTrigger(ManagedEventTrigger trigger)
        {
            // A disabled trigger, or one without a start boundary, needs no enable task.
            if (!trigger.Enabled || !trigger.StartBoundarySpecified)
                return null;

            EventTriggerMentenanceTask enableTask = new EventTriggerMentenanceTask(trigger);
            enableTask.RegistrationInfo.Name = string.Format("Enable {0}", trigger.Id);
            enableTask.Enable = true;
            
            TimeTrigger timeTrigger = new TimeTrigger();
            timeTrigger.StartBoundary = trigger.StartBoundary;            
            enableTask.AddTrigger(timeTrigger);
            return enableTask;
        }

        internal static Task CreateDisableTaskForManagerEventTrigger(ManagedEventTrigger trigger)
        {
            if (!trigger.Enabled || !trigger.EndBoundarySpecified)
                return null;

            EventTriggerMentenanceTask disableTask = new EventTriggerMentenanceTask(trigger);
            disableTask.RegistrationInfo.Name = string.Format("Disable {0}", trigger.Id);
            disableTask.Enable = false;

            TimeTrigger timeTrigger = new TimeTrigger();
            // The end boundary becomes the start of the time trigger, so the disable task fires
            // when the event trigger should stop.
            timeTrigger.StartBoundary = trigger.EndBoundary;
            disableTask.AddTrigger(timeTrigger);
            return disableTask;
        }
    }
}
