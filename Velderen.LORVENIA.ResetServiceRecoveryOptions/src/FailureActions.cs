using System.Collections.Generic;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// A service's failure actions in the service manager's units: reset period in seconds and
    /// delays in milliseconds, one entry per failure in order.
    /// </summary>
    public class FailureActions
    {
        public uint ResetPeriodSeconds { get; set; }
        public List<FailureAction> Actions { get; set; } = new List<FailureAction>();

        /// <summary>
        /// Defaults for an agent service: restart on the first three failures after 1 minute, and
        /// reset the failure count after 1 day.
        /// </summary>
        public FailureActionsDto GetDefaultRecoveryOptions()
        {
            return new FailureActionsDto()
            {
                FirstFailureActionType = ActionType.Restart,
                SecondFailureActionType = ActionType.Restart,
                ThirdFailureActionType = ActionType.Restart,
                ResetCountAfterDays = 1,
                RestartAfterMinutes = 1
            };
        }
    }

    public class FailureAction
    {
        public ActionType ActionType { get; set; }
        public uint DelayMilliseconds { get; set; }
    }
}
