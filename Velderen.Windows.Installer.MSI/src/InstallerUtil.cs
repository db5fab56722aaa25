using System;
using System.Text;
using Velderen.Windows.Installer.MSI;

namespace Velderen.Windows.Installer
{
    public static class InstallerUtil
    {
        /// <summary>
        /// Returns the path of a component installed by any product of the given upgrade code, or
        /// null when no related product has it installed. On Windows the installer is asked
        /// through msi.dll; elsewhere the installed-components map stands in for it.
        /// </summary>
        public static string GetComponentPathByUpgradeCode(string upgradeCode, string componentCode)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return InstalledComponentsMap.GetComponentPath(upgradeCode, componentCode);

            StringBuilder productCode = new StringBuilder(39);
            for (int index = 0; MsiInterop.MsiEnumRelatedProducts(upgradeCode, 0, index, productCode) == MsiError.Success; index++)
            {
                int size = 260;
                StringBuilder path = new StringBuilder(size);
                MsiInstallState state = MsiInterop.MsiGetComponentPath(productCode.ToString(), componentCode, path, ref size);
                if (state == MsiInstallState.MoreData)
                {
                    path = new StringBuilder(++size);
                    state = MsiInterop.MsiGetComponentPath(productCode.ToString(), componentCode, path, ref size);
                }

                if (state == MsiInstallState.Local || state == MsiInstallState.Source)
                    return path.ToString();
            }

            return null;
        }
    }
}
