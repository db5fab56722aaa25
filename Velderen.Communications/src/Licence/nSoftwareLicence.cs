using System.Configuration;

namespace Velderen.Licence
{
    /// <summary>
    /// Runtime licences of the nsoftware components, as the program's configuration gives them
    /// (appSettings "nSoftwareLicenceIPWorks" and "nSoftwareLicenceIPWorksSFTP"); empty when not configured.
    /// </summary>
    public static class nSoftwareLicence
    {
        public static string GetnSoftwareLicenceIPWorks()
        {
            return ConfigurationManager.AppSettings["nSoftwareLicenceIPWorks"] ?? string.Empty;
        }

        public static string GetnSoftwareLicenceIPWorksSFTP()
        {
            return ConfigurationManager.AppSettings["nSoftwareLicenceIPWorksSFTP"] ?? string.Empty;
        }
    }
}
