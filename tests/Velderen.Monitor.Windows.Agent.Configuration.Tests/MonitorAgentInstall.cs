using System;
using System.Diagnostics;
using System.IO;
using Velderen.Tests;

namespace Velderen.Monitor.Windows.Agent.Configuration.Tests
{
    /// <summary>
    /// A monitor agent installed in a temp folder and listed in the installed-components map that
    /// stands in for the Windows Installer off Windows. Pages are WinForms controls, so an Xvfb
    /// display is started when none is set.
    /// </summary>
    public sealed class MonitorAgentInstall : IDisposable
    {
        /// <summary>
        /// The map file pairs this upgrade code and component code with the config path on one
        /// line.
        /// </summary>
        public const string UpgradeCode = "{C1359B99-ECFA-4115-AF03-72CCDD9EF14E}";
        public const string ComponentCode = "{0554D9D9-3F55-459E-94BE-25FA702F2E78}";
        /// <summary>
        /// The variable is process-wide, so the map chosen last applies to every test sharing this
        /// install until UseMap is called again.
        /// </summary>
        const string MapVariable = "VELDEREN_INSTALLED_COMPONENTS";

        const string AgentConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <applicationSettings>
    <Velderen.Communications.Properties.Settings>
      <setting name=""it_velderen_dicom_DirectoryWS_DirectoryWS"" serializeAs=""String"">
        <value>http://127.0.0.1/DirectoryWS/DirectoryWS.asmx</value>
      </setting>
      <setting name=""NodeName"" serializeAs=""String"">
        <value>MONITOR01</value>
      </setting>
    </Velderen.Communications.Properties.Settings>
  </applicationSettings>
  <system.runtime.remoting>
    <application>
      <client>
        <wellknown type=""Velderen.Monitor.Common.Remoting.IRemoteServer, Velderen.Monitor.Common"" url=""tcp://127.0.0.1:1980/RemoteServer"" />
      </client>
    </application>
  </system.runtime.remoting>
</configuration>";

        readonly string root;
        readonly Process xvfb;

        public MonitorAgentInstall()
        {
            // A GUID-named folder keeps fixtures and folders left by earlier runs from colliding.
            root = Path.Combine(Path.GetTempPath(), "monitor-agent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            ConfigPath = Path.Combine(root, "Agent.exe.config");
            File.WriteAllText(ConfigPath, AgentConfig);
            // Written empty; the config file beside it takes its name from it: "Agent.exe" +
            // ".config".
            File.WriteAllBytes(Path.Combine(root, "Agent.exe"), new byte[0]);

            InstalledMap = Path.Combine(root, "installed-components.txt");
            // Map line format: upgrade code, component code and config path, separated by single
            // spaces.
            File.WriteAllText(InstalledMap, UpgradeCode + " " + ComponentCode + " " + ConfigPath + Environment.NewLine);
            EmptyMap = Path.Combine(root, "nothing-installed.txt");
            // Holds only a comment line, so no component is listed.
            File.WriteAllText(EmptyMap, "# nothing installed" + Environment.NewLine);
            UseMap(InstalledMap);

            // Null when a display is already set; Dispose checks for that.
            xvfb = XvfbDisplay.StartWhenNoneIsSet();
        }

        public string ConfigPath { get; private set; }
        public string InstalledMap { get; private set; }
        public string EmptyMap { get; private set; }

        public void UseMap(string mapFile)
        {
            Environment.SetEnvironmentVariable(MapVariable, mapFile);
        }

        public void Dispose()
        {
            // Cleared before the folder is deleted, so later tests in the process never see a map
            // file that no longer exists.
            Environment.SetEnvironmentVariable(MapVariable, null);
            if (xvfb != null)
            {
                xvfb.Kill();
                xvfb.WaitForExit();
            }
            Directory.Delete(root, true);
        }
    }
}
