using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Velderen.Configuration.Windows;
using Velderen.Tests;
using Xunit;

namespace Configurator.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartedWithTheAgentPackage_ListsItsPagesAndApplyWritesTheAgentConfig()
        {
            // The DATUM Agent's shipped files, installed in a temp folder and named by the installed-components map.
            string root = Path.Combine(Path.GetTempPath(), "configurator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent");
            foreach (string file in Directory.GetFiles(shipped))
                File.Copy(file, Path.Combine(root, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(root, "Agent.exe"), "");
            string config = Path.Combine(root, "Agent.exe.config");
            string map = Path.Combine(root, "installed-components.txt");
            string code = "{8DFBEC27-3507-4518-A4B0-9E6B119A41ED} ";
            File.WriteAllLines(map, new[]
            {
                code + "{F4B7E6C8-B172-49ED-831F-304156F4E691} " + config,
                code + "{04F1D34F-2F22-491B-8938-3CAF0023DCAB} " + Path.Combine(root, "remoting.config"),
                code + "{f154fabf-8ad7-4e96-905c-cb4298315040} " + Path.Combine(root, "service.config")
            });
            Environment.SetEnvironmentVariable("VELDEREN_INSTALLED_COMPONENTS", map);
            Process xvfb = XvfbDisplay.StartWhenNoneIsSet();

            string[] pages = null;
            Exception error = null;
            EventHandler drive = null;
            drive = (sender, e) =>
            {
                // Once the window is up: read the tree, type a Dicom server on the Dicom page, Apply, close.
                Application.Idle -= drive;
                Form form = Application.OpenForms.OfType<MainForm>().Single();
                try
                {
                    TreeView tree = (TreeView)form.Controls.Find("tree", true).Single();
                    TreeNode agent = tree.Nodes.Cast<TreeNode>().Single();
                    pages = agent.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                    tree.SelectedNode = agent.Nodes.Cast<TreeNode>().Single(n => n.Text == "Dicom Configuration");
                    form.Controls.Find("txtDicomServer", true).Single().Text = "dicom.example.org";
                    ((Button)form.Controls.Find("btnApply", true).Single()).PerformClick();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // The form is closed even after an error, so Main returns and the UI thread ends.
                // Otherwise Join would wait out its full minute.
                form.Close();
            };
            // Program.Main is static and non-public, so it can only be reached by reflection.
            MethodInfo main = typeof(MainForm).Assembly.GetType("Velderen.Configuration.Windows.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            string package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Velderen.LORVENIA.Windows.AgentService.Configuration.dll");
            Thread ui = new Thread(() =>
            {
                Application.Idle += drive;
                main.Invoke(null, new object[] { new[] { "-a", package } });
            });
            // Windows Forms needs a single-threaded apartment for its UI thread.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // If the form never closes, closed stays false and the test fails at the first assert
            // instead of hanging.
            bool closed = ui.Join(TimeSpan.FromMinutes(1));

            // The config is loaded before the temp folder is deleted. The asserts come after the
            // cleanup, so a failing assert still leaves no display process or folder behind.
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            // StartWhenNoneIsSet can return null, and then there is no process to stop.
            if (xvfb != null)
            {
                xvfb.Kill();
                xvfb.WaitForExit();
            }
            Directory.Delete(root, true);

            Assert.True(closed);
            Assert.Null(error);
            Assert.Equal(new[] { "DATUM Agent Service", "Dicom Configuration", "Web API Protocol", "Remoting Configuration", "Service Configuration" }, pages);
            const string setting = "/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting[@name='{0}']/value";
            // The null-conditional makes a missing setting fail this comparison as null, instead
            // of throwing.
            Assert.Equal("dicom.example.org", doc.SelectSingleNode(string.Format(setting, "DicomServer"))?.InnerText);
            Assert.Equal("NODE1", doc.SelectSingleNode(string.Format(setting, "NodeName")).InnerText);
        }
    }
}
