using System;
using System.Diagnostics;
using System.IO;
using Velderen.Tests;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Tests
{
    /// <summary>
    /// A DATUM Agent with the checkout component installed in a temp folder and listed in the
    /// installed-components map that stands in for the Windows Installer off Windows. Pages are
    /// WinForms controls, so an Xvfb display is started when none is set.
    /// </summary>
    public sealed class AgentInstall : IDisposable
    {
        /// <summary>
        /// Every component line in the map starts with this upgrade code, so all four entries
        /// belong to one product.
        /// </summary>
        const string UpgradeCode = "{8DFBEC27-3507-4518-A4B0-9E6B119A41ED}";
        const string MapVariable = "VELDEREN_INSTALLED_COMPONENTS";

        const string AgentConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""applicationSettings"" type=""System.Configuration.ApplicationSettingsGroup, System"">
      <section name=""Velderen.Communications.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System"" />
    </sectionGroup>
  </configSections>
  <applicationSettings>
    <Velderen.Communications.Properties.Settings>
      <setting name=""NodeName"" serializeAs=""String"">
        <value>NODE01</value>
      </setting>
    </Velderen.Communications.Properties.Settings>
  </applicationSettings>
  <FrontOffice folder=""in"">
    <provider name=""files"" />
  </FrontOffice>
</configuration>";

        const string RemotingConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <system.runtime.remoting>
    <application>
      <channels>
        <channel ref=""tcp"" port=""1971"" />
      </channels>
    </application>
  </system.runtime.remoting>
</configuration>";

        const string ServiceConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ServiceConfig>
  <WebServer>
    <Port>8076</Port>
  </WebServer>
  <ServiceAccount>
    <AccountName>LocalSystem</AccountName>
  </ServiceAccount>
</ServiceConfig>";

        readonly string root;
        readonly Process xvfb;

        public AgentInstall()
        {
            // A new folder per fixture, so separate runs never share config files.
            root = Path.Combine(Path.GetTempPath(), "datum-agent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            AgentConfigPath = Install("Agent.exe.config", AgentConfig);
            RemotingConfigPath = Install("remoting.config", RemotingConfig);
            ServiceConfigPath = Install("service.config", ServiceConfig);
            // Agent.exe and the checkout DLL only need to exist; their content is never read here.
            Install("Agent.exe", "");
            string checkout = Install("Velderen.CasseOnline.TargetCOL.dll", "");

            string map = Path.Combine(root, "installed-components.txt");
            // One entry per line, as "upgrade code, component code, path" separated by spaces.
            File.WriteAllLines(map, new[]
            {
                UpgradeCode + " {F4B7E6C8-B172-49ED-831F-304156F4E691} " + AgentConfigPath,
                UpgradeCode + " {04F1D34F-2F22-491B-8938-3CAF0023DCAB} " + RemotingConfigPath,
                UpgradeCode + " {f154fabf-8ad7-4e96-905c-cb4298315040} " + ServiceConfigPath,
                UpgradeCode + " {BA06FBAB-C523-4337-ADEC-30D9526FDB7A} " + checkout
            });
            // The variable is process-wide, so Dispose clears it again.
            Environment.SetEnvironmentVariable(MapVariable, map);

            xvfb = XvfbDisplay.StartWhenNoneIsSet();
        }

        public string AgentConfigPath { get; private set; }
        public string RemotingConfigPath { get; private set; }
        public string ServiceConfigPath { get; private set; }

        string Install(string name, string content)
        {
            string path = Path.Combine(root, name);
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // Cleared before the folder goes, so nothing later in the process follows the map to
            // deleted files.
            Environment.SetEnvironmentVariable(MapVariable, null);
            // Null when a display was already set and none was started.
            if (xvfb != null)
            {
                xvfb.Kill();
                // Waits so the display process has exited before Dispose returns.
                xvfb.WaitForExit();
            }
            // Recursive, so the configs the pages saved go with the folder.
            Directory.Delete(root, true);
        }
    }
}
