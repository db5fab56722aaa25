namespace AgentManager.BLL
{
    /// <summary>
    /// An agent installation made by Duplicator.NewAgent: its folder name, its path and its index.
    /// </summary>
    public class AgentInfo
    {
        public string Header { get; set; }

        public string PathInstallation { get; set; }

        public int Index { get; set; }
    }
}
