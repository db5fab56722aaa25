namespace AgentManager.BLL.Tools
{
    /// <summary>
    /// Folder types of NodeInfoRegistration.json. The file stores the numbers, and 018 reads them as
    /// Velderen.LORVENIA.Common.Models.FeFolderType, so names and values follow that enum. Its
    /// obsolete aliases are left out: Enum.GetName must give these names back, which
    /// NodeInfoRegistrationManager.SaveInOutFolders matches against.
    /// </summary>
    public enum TypeFolder
    {
        In_Standard = 0,
        Out_Notification = 1,
        Out_Export = 2,
        In_NoSdi = 3,
        In_PassiveCassettoFiscale = 4,
        In_OrdiniNsoCassettoFiscale = 5,
        In_ErpPack = 6,
        ErpPackConservation = 7,
        ErpPackNotification = 8,
        In_Analogici = 9,
        Out_Analogici = 10,
        In_PassiveNoMetadato = 11,
        In_InterStandard = 12,
        Out_ExportInter = 13,
        Out_NotificationInter = 14
    }
}
