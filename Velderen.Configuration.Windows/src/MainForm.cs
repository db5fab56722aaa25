using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using Velderen.Configuration.Windows.Core;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace Velderen.Configuration.Windows
{
    public partial class MainForm : Form
    {
        private IConfigurationNode currentNode;
        private ConfigurationNode currentTreeNode;

        /// <summary>
        /// Both config files are rewritten here, before any package is loaded in OnLoad. A missing
        /// or malformed config file makes XmlDocument.Load throw out of this constructor.
        /// </summary>
        public MainForm()
        {
            GenerateConfigurationForAgent();
            GenerateConfigurationForDispatcher();

            // The designer code adds this.tree to the split panel and sets its properties but
            // never creates it, so it must exist before InitializeComponent runs.
            tree = new ConfigurationTree();
            
            InitializeComponent();
            currentNode = null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // A package whose root node throws is written to debug output and skipped, so the
            // other packages still load.
            foreach (IConfigurationPackage package in PackageLoader.LoadPackages())
            {
                try
                {
                    if (package.CanBeConfigured == false)
                    {
                        continue;
                    }

                    tree.AddRootNode(package, package.RootNode);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(String.Format("Error creating root node for package: '{0}'.",
                        package.ToString()));
                    Debug.WriteLine(ex.ToString());
                }
            }

            tree.ExpandAll();
            // With no page selected yet, Reset Page stays disabled and the other buttons follow
            // tree.IsDirty.
            UpdateResetButtons();
        }

        private void OnSelectedNodeChanged(object sender, TreeViewEventArgs e)
        {
            ConfigurationNode configurationNode = e.Node as ConfigurationNode;

            if (configurationNode == null)
                return;

            try
            {
                // DoEvents lets the wait cursor show before the page view is built.
                Application.UseWaitCursor = true;
                Application.DoEvents();

                // A node without a view of its own is replaced by the next node that has one, so
                // clicking a heading opens its first real page.
                configurationNode = FindViewableNode(configurationNode);
                if (configurationNode == null)
                    return;

                // Reselecting the page already shown returns early and keeps the current view and
                // subscription.
                if (currentTreeNode != null && !ReferenceEquals(currentTreeNode, configurationNode))
                    currentTreeNode.Selected = false;
                else if (ReferenceEquals(currentTreeNode, configurationNode))
                    return;

                currentTreeNode = configurationNode;
                currentTreeNode.Selected = true;

                IConfigurationPackage package = currentTreeNode.Package;
                IConfigurationNode node = currentTreeNode.Configuration;

                banner.Title = package != null ? package.Name : "[Unknown Package]";
                banner.Description = string.IsNullOrEmpty(node.Description) ? node.DisplayText : node.Description;

                container.Panel2.Controls.Clear();
                // Only the shown page's events should drive the buttons, so the old page is
                // unsubscribed before the new one is subscribed.
                if (currentNode != null)
                    currentNode.PropertyChanged -= OnNodePropertyChanged;

                currentNode = node;
                currentNode.PropertyChanged += OnNodePropertyChanged;

                Control view = currentTreeNode.View;
                view.Dock = DockStyle.Fill;
                container.Panel2.Controls.Add(view);

                UpdateResetButtons();
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Walks forward in tree order until it reaches a node whose configuration has a view:
        /// first child, then next sibling, then the parent's next sibling. It climbs only one
        /// level. A node with a null Configuration is returned as it is, and null is returned when
        /// the walk runs off the end.
        /// </summary>
        private ConfigurationNode FindViewableNode(ConfigurationNode node)
        {
            while (node != null && node.Configuration != null && !node.Configuration.HasView)
            {
                TreeNode candidate = node;
                do
                {
                    if (candidate.Nodes.Count > 0)
                    {
                        candidate = candidate.Nodes[0] as ConfigurationNode;
                    }
                    else if (candidate.NextNode != null)
                    {
                        candidate = candidate.NextNode;
                    }
                    else if (candidate.Parent != null)
                    {
                        candidate = candidate.Parent.NextNode;
                    }
                    else
                        candidate = null;
                } while (candidate != null && (candidate is ConfigurationNode) == false);

                node = candidate as ConfigurationNode;
            }

            return node;
        }

        /// <summary>
        /// Events from pages other than the one shown are ignored.
        /// </summary>
        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (sender != currentNode)
                return;

            if (args.PropertyName == "IsWorking")
            {
                // While a page is working, the tree and every button are disabled, so nothing can
                // navigate, save or close until it finishes.
                tree.Enabled =
                    btnResetPage.Enabled =
                    btnResetAll.Enabled =
                    btnApply.Enabled =
                    btnSave.Enabled =
                    btnClose.Enabled = !currentNode.IsWorking;

                if (currentNode.IsWorking == false)
                    UpdateResetButtons();
            }
            else if (args.PropertyName == "IsDirty")
            {
                UpdateResetButtons();
            }
        }

        /// <summary>
        /// While the page is working this leaves the buttons alone, because OnNodePropertyChanged
        /// has just disabled them. Otherwise a dirty page enables everything, and a clean page
        /// falls back to whether any page in the tree is dirty.
        /// </summary>
        private void UpdateResetButtons()
        {
            if (currentNode != null && currentNode.IsWorking)
                return;

            btnResetPage.Enabled = currentNode != null && currentNode.IsDirty;

            if (currentNode != null && currentNode.IsDirty)
            {
                btnResetAll.Enabled = btnSave.Enabled = btnApply.Enabled = true;
            }
            else
            {
                btnApply.Enabled = btnResetAll.Enabled = btnSave.Enabled = tree.IsDirty;
            }
        }

        private void OnResetPageButtonClick(object sender, EventArgs e)
        {
            if (currentTreeNode != null)
                currentTreeNode.Configuration.Reset();
        }

        /// <summary>
        /// Breadth-first over every node in the tree. Only configurations that report IsInitialized
        /// are reset.
        /// </summary>
        private void OnResetAllPagesButtonClick(object sender, EventArgs e)
        {
            Queue<ConfigurationNode> queue = new Queue<ConfigurationNode>();
            foreach (TreeNode node in tree.Nodes)
            {
                if (node is ConfigurationNode)
                    queue.Enqueue((ConfigurationNode)node);
            }

            while (queue.Count > 0)
            {
                ConfigurationNode node = queue.Dequeue();
                if (node.Configuration != null && node.Configuration.IsInitialized)
                    node.Configuration.Reset();

                foreach (TreeNode child in node.Nodes)
                {
                    if (child is ConfigurationNode)
                        queue.Enqueue((ConfigurationNode)child);
                }
            }
        }

        /// <summary>
        /// Breadth-first save of every dirty configuration. Children are visited even when their
        /// parent is clean.
        /// </summary>
        private bool ApplySettings()
        {
            Queue<ConfigurationNode> queue = new Queue<ConfigurationNode>();
            foreach (TreeNode node in tree.Nodes)
            {
                if (node is ConfigurationNode)
                    queue.Enqueue((ConfigurationNode)node);
            }

            bool rv = true;
            while (queue.Count > 0)
            {
                ConfigurationNode node = queue.Dequeue();
                if (node.Configuration.IsDirty)
                {
                    bool result = true;
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            node.Configuration.Save();
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            DialogResult dr = MessageBox.Show(this, ex.Message, "Error",
                                MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
                            // Abort returns false at once. Nodes saved before this point stay
                            // saved, and the rest are not tried.
                            if (dr == DialogResult.Abort)
                                return false;
                            else if (dr == DialogResult.Retry)
                            {
                                // Retry calls Save on the same node again.
                                retry = true;
                                result = false;
                            }
                        }
                    } while (retry);

                    rv &= result;
                }

                foreach (TreeNode child in node.Nodes)
                {
                    if (child is ConfigurationNode)
                        queue.Enqueue((ConfigurationNode)child);
                }
            }

            return rv;
        }

        private void OnApplyChangesButtonClick(object sender, EventArgs e)
        {
            // Nothing is saved when no page is dirty.
            if (tree.IsDirty == false)
                return;

            ApplySettings();
            UpdateResetButtons();
        }

        private void OnSaveChangesButtonClick(object sender, EventArgs e)
        {
            if (tree.IsDirty)
            {
                bool result = ApplySettings();
                UpdateResetButtons();
                // The form stays open when the apply was aborted or failed, so the user can see
                // what is still dirty.
                if (result == false)
                    return;
            }

            this.Close();
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call runs the Closing handlers first, and a cancel from them skips the
            // prompt. Close, Save and the title bar all end up here.
            base.OnClosing(e);

            if (e.Cancel)
                return;

            if (tree.IsDirty)
            {
                if (DialogResult.No == MessageBox.Show(this,
                        "Are you sure you want to exit without saving your changes?", "Confirm",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    e.Cancel = true;
                }
            }
        }

        #region GenerateConfigurationForAgent
        /// <summary>
        /// Adds only the settings that are missing, leaving existing values untouched, so running
        /// it again adds nothing. The file is written even when nothing was added.
        /// </summary>
        private void GenerateConfigurationForAgent()
        {
            string agentConfigurationFilePath = GetDicomAgentConfigurationFilePath();
            if (string.IsNullOrEmpty(agentConfigurationFilePath))
                return;

            XmlDocument document = new XmlDocument();
            document.Load(agentConfigurationFilePath);

            XmlNode root = document.SelectSingleNode("/configuration/applicationSettings/Velderen.Communications.Properties.Settings");

            if (!IsExistsNode(document, "NodePassword"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "NodePassword", "String");
            }

            if (!IsExistsNode(document, "RegisterIdentityServerUrl"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "RegisterIdentityServerUrl", "String");
            }

            if (!IsExistsNode(document, "AuthorityIdentityServerUrl"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "AuthorityIdentityServerUrl", "String");
            }

            if (!IsExistsNode(document, "WebApiProtocolServerUrl"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "WebApiProtocolServerUrl", "String", "http://localhost");
            }

            if (!IsExistsNode(document, "WebApiProtocolTimeoutMillisec"))
            {
                // 10 * 1000 * 60 = 600000 milliseconds, which is ten minutes.
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "WebApiProtocolTimeoutMillisec", "String", (10 * 1000 * 60).ToString());
            }

            if (!IsExistsNode(document, "WebApiProtocolMaxConcurrentDownloads"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "WebApiProtocolMaxConcurrentDownloads", "String", 5.ToString());
            }

            if (!IsExistsNode(document, "WebApiProtocolMaxGettingFiles"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "WebApiProtocolMaxGettingFiles", "String", 5.ToString());
            }

            if (!IsExistsNode(document, "WebApiProtocolEnabled"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "WebApiProtocolEnabled", "String", bool.TrueString);
            }

            SaveConfiguration(document, agentConfigurationFilePath);
        }

        /// <summary>
        /// The dispatcher gets only the identity-server URLs and the web-API server URL.
        /// </summary>
        private void GenerateConfigurationForDispatcher()
        {
            string dispatcherConfigurationFilePath = GetDispatcherServiceConfigurationFilePath();
            if (string.IsNullOrEmpty(dispatcherConfigurationFilePath))
                return;

            XmlDocument document = new XmlDocument();
            document.Load(dispatcherConfigurationFilePath);

            XmlNode root = document.SelectSingleNode("/configuration/applicationSettings/Velderen.Communications.Properties.Settings");

            if (!IsExistsNode(document, "RegisterIdentityServerUrl"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "RegisterIdentityServerUrl", "String");
            }

            if (!IsExistsNode(document, "AuthorityIdentityServerUrl"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "AuthorityIdentityServerUrl", "String");
            }

            if (!IsExistsNode(document, "WebApiProtocolServerUrl"))
            {
                AddNew_VelderenCommunicationsPropertiesSettings(document, root, "WebApiProtocolServerUrl", "String", "http://localhost");
            }

            SaveConfiguration(document, dispatcherConfigurationFilePath);
        }

        private static string GetDicomAgentConfigurationFilePath()
        {
            return GetGenericProductConfigurationFilePath("Dicom Agent", "Agent.exe.config");
        }

        private static string GetDispatcherServiceConfigurationFilePath()
        {
            return GetGenericProductConfigurationFilePath("DATUM Dispatcher", "Dispatcher.exe.config");
        }

        /// <summary>
        /// The Wow6432Node path is tried only when the first key does not open at all. An empty
        /// string means the product key, its Configuration subkey or a usable value was not found,
        /// and callers then skip that product.
        /// </summary>
        private static string GetGenericProductConfigurationFilePath(string product_Name, string product_FileNameConfiguration)
        {
            string productsKeyName = @"SOFTWARE\Velderen\Products";
            string wow64ProductsKeyName = @"SOFTWARE\Wow6432Node\Velderen\Products";

            RegistryKey productsSubKey = Registry.LocalMachine.OpenSubKey(productsKeyName, false);
            if (productsSubKey == null)
            {
                productsSubKey = Registry.LocalMachine.OpenSubKey(wow64ProductsKeyName, false);
            }

            string result = string.Empty;
            if (productsSubKey != null)
            {
                string[] productsSubKeyNames = productsSubKey.GetSubKeyNames();
                foreach (string subKeyName in productsSubKeyNames)
                {
                    if (string.Equals(subKeyName, product_Name, StringComparison.OrdinalIgnoreCase))
                    {
                        RegistryKey ConfigurationSubKey = productsSubKey.OpenSubKey($@"{subKeyName}\Configuration", false);
                        if (ConfigurationSubKey == null)
                            break;
                        
                        string[] valueNames = ConfigurationSubKey.GetValueNames();
                        foreach (string valueName in valueNames)
                        {
                            RegistryValueKind kind = ConfigurationSubKey.GetValueKind(valueName);
                            if (kind != RegistryValueKind.ExpandString && kind != RegistryValueKind.String)
                            {
                                continue;
                            }
                            
                            // GetValue expands environment variables in ExpandString values by
                            // default, so the path is checked after expansion.
                            string value = ConfigurationSubKey.GetValue(valueName) as string;
                            if (string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            
                            FileInfo fileInfo = new FileInfo(value);
                            // Every string value that names an existing file overwrites result, so
                            // the last one in enumeration order wins. For example,
                            // C:\Prog\Agent.exe gives C:\Prog\Agent.exe.config.
                            if (fileInfo.Exists)
                                result = System.IO.Path.Combine(fileInfo.DirectoryName, product_FileNameConfiguration);
                        }
                        break;
                    }
                }
            }

            return result;
        }

        private static bool IsExistsNode(XmlDocument document, string name)
        {
            // Uses the same settings section that the callers pass as root, so a setting found
            // here is never appended twice.
            string nodePath = $"/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting[@name='{name}']";
            var node = document.SelectSingleNode(nodePath);
            if (node == null)
                return false;

            return true;
        }

        private static void AddNew_VelderenCommunicationsPropertiesSettings(XmlDocument document, XmlNode root, string nameAttribute, string serializeAsAttribute, string defaultValue = "")
        {
            // With no default value the new setting gets an empty value element. The new setting
            // is appended after the existing ones.
            XmlElement setting = document.CreateElement("setting");
            setting.SetAttribute("name", nameAttribute);
            setting.SetAttribute("serializeAs", serializeAsAttribute);
            XmlElement value = document.CreateElement("value");
            setting.AppendChild(value);

            if (!string.IsNullOrEmpty(defaultValue))
            {
                value.InnerText = defaultValue;
            }
            
            root.AppendChild(setting);
        }

        private static void SaveConfiguration(XmlDocument doc, string fileName)
        {
            // Indent reformats the whole file, not only the added settings. NewLineHandling.None
            // writes newlines inside values unchanged.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.None,
                CloseOutput = true,
                Indent = true
            };

            // CloseOutput makes writer.Close also close the underlying file.
            XmlWriter writer = XmlWriter.Create(fileName, settings);
            doc.Save(writer);
            writer.Close();
        }
        #endregion
    }
}
