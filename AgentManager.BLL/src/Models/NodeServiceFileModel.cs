namespace AgentManager.BLL.Models
{
    /// <summary>
    /// Values read from service.config. recoveryOption is never null, so the RecoveryOptions section
    /// can be filled in place.
    /// </summary>
    public class NodeServiceFileModel
    {
        public NodeServiceFileModel()
        {
            recoveryOption = new RecoveryOptionModel();
        }

        public int port { get; set; }

        public string accountName { get; set; }

        public string password { get; set; }

        public RecoveryOptionModel recoveryOption { get; set; }
    }

    /// <summary>
    /// The RecoveryOptions section of service.config; the action types are kept as the text the file holds.
    /// </summary>
    public class RecoveryOptionModel
    {
        public string FirstFailureActionType { get; set; }

        public string SecondFailureActionType { get; set; }

        public string ThirdFailureActionType { get; set; }

        public int ResetCountAfterDays { get; set; }

        public int RestartAfterMinutes { get; set; }
    }
}
