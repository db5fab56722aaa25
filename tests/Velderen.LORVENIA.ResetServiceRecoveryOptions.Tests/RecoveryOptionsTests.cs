using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos;
using Xunit;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions.Tests
{
    public class RecoveryOptionsTests
    {
        /// <summary>
        /// Runs before each test, so every test starts with a new state file and no services from
        /// another test.
        /// </summary>
        public RecoveryOptionsTests()
        {
            Environment.SetEnvironmentVariable("SC_STATE_FILE", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml"));
            Environment.SetEnvironmentVariable("VELDEREN_SC_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sc.exe"));
        }

        // The commands the agent manager runs to register the service with recovery options.
        static void RegisterService(string name)
        {
            Sc("create " + name + " binPath= \"/opt/agent/Agent.exe\" DisplayName= \"DATUM Agent\"");
            // reset= is in seconds and the delays in milliseconds: 172800 s is 2 days and 120000
            // ms is 2 minutes, as the reads expect.
            Sc("failure " + name + " reset= 172800 actions= Restart/120000/Restart/0/Reboot/");
        }

        static void Sc(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("VELDEREN_SC_PATH"), arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read before WaitForExit so a full pipe cannot block the child.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void ReadsRecoveryOptionsFromServiceConfigCreatingItWithDefaultsAndWritesThemBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "service.config");
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // A missing file is created with defaults: Restart actions, 1 day and 1 minute.
            FailureActionsDto fa = Utility.GetRecoveryOptionsFromFile(path, "DATUMAgent");
            Assert.True(File.Exists(path));
            Assert.Equal(ActionType.Restart, fa.FirstFailureActionType);
            Assert.Equal(ActionType.Restart, fa.ThirdFailureActionType);
            Assert.Equal(1u, fa.ResetCountAfterDays);
            Assert.Equal(1u, fa.RestartAfterMinutes);

            // the installed service has recovery options, so the given ones are written
            RegisterService("DATUMAgent");
            // These changes show up in the file only because the service is installed.
            fa.ThirdFailureActionType = ActionType.None;
            fa.RestartAfterMinutes = 5;
            XDocument xDoc = XDocument.Load(path);
            Utility.AddOrUpdateRecoveryOptionsInXDoc(xDoc, "DATUMAgent", fa);
            Utility.SaveXDocumentInFile(xDoc, path);
            FailureActionsDto written = Utility.GetRecoveryOptionsFromFile(path, "DATUMAgent");
            Assert.Equal(ActionType.Restart, written.SecondFailureActionType);
            Assert.Equal(ActionType.None, written.ThirdFailureActionType);
            Assert.Equal(5u, written.RestartAfterMinutes);

            // a service that is not installed gets the defaults instead
            Utility.AddOrUpdateRecoveryOptionsInXDoc(xDoc, "OtherAgent", fa);
            Assert.Equal("Restart", xDoc.Root.Element("RecoveryOptions").Element("ThirdFailureActionType").Value);
            Assert.Equal("1", xDoc.Root.Element("RecoveryOptions").Element("RestartAfterMinutes").Value);
        }

        [Fact]
        public void ReadsTheRecoveryOptionsOfAnInstalledService()
        {
            // Before the service exists there are no options to read.
            Assert.Null(Utility.GetServiceRecoveryOptions("DATUMAgent"));

            RegisterService("DATUMAgent");
            FailureActionsDto fa = Utility.GetServiceRecoveryOptions("DATUMAgent");

            Assert.Equal(ActionType.Restart, fa.FirstFailureActionType);
            Assert.Equal(ActionType.Restart, fa.SecondFailureActionType);
            Assert.Equal(ActionType.Reboot, fa.ThirdFailureActionType);
            Assert.Equal(2u, fa.ResetCountAfterDays);
            Assert.Equal(2u, fa.RestartAfterMinutes);
            // A service that already has these recovery options needs no reset.
            Assert.False(Utility.IsRecoveryOptionToReset("DATUMAgent"));
        }

        [Fact]
        public void ReadsASingleRecoveryActionAsRepeatedForLaterFailures()
        {
            Sc("create DATUMAgent binPath= \"/opt/agent/Agent.exe\" DisplayName= \"DATUM Agent\"");
            // 86400 s is 1 day; a single Restart after 60000 ms is read back for the second and
            // third failures as well.
            Sc("failure DATUMAgent reset= 86400 actions= Restart/60000");
            FailureActionsDto fa = Utility.GetServiceRecoveryOptions("DATUMAgent");

            Assert.Equal(ActionType.Restart, fa.SecondFailureActionType);
            Assert.Equal(ActionType.Restart, fa.ThirdFailureActionType);
        }
    }
}
