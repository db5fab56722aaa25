/*
 * Plain data holder for a service's three failure actions, its failure-count reset period in days
 * and its restart delay in minutes.
 */
namespace Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos
{
    public class FailureActionsDto
    {
        public ActionType FirstFailureActionType { get; set; }
        public ActionType SecondFailureActionType { get; set; }
        public ActionType ThirdFailureActionType { get; set; }
        public uint ResetCountAfterDays { get; set; }
        public uint RestartAfterMinutes { get; set; }
    }
}
