/*
 * Builds and queries a WinForms tree of configuration items. A root node is added with its
 * package, then its children are added recursively so the tree mirrors the configuration
 * hierarchy. The image list starts with four status icons used by the items, and each distinct
 * custom node image is appended once with its index cached. Lookups and the dirty test walk the
 * tree depth-first and stop at the first hit.
 */
namespace Velderen.Configuration.Windows.Core
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Velderen.Configuration.Windows;
    using Velderen.Configuration.Windows.Properties;

    /// <summary>
    /// The tree view for the configuration.
    /// </summary>
    internal sealed class ConfigurationTree : TreeView
    {
        #region Fields

        private Dictionary<Image, int> imageIndexes;
        private IContainer components = null;

        #endregion

        #region Construction

        internal ConfigurationTree()
        {
            InitializeComponent();

            // The status images are added first so they take indexes 0 to 3 (green, blue, green
            // arrow, blue arrow), matching the items' index arithmetic; custom images follow from
            // index 4.
            ImageList = new ImageList();
            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            ImageList.ImageSize = new Size(16, 16);
            ImageList.TransparentColor = Color.Transparent; // Fixes some weird gradient white issue with CLEARRTYPE.

            ImageList.Images.Add("green", Resources.nav_plain_green);
            ImageList.Images.Add("blue", Resources.nav_plain_blue);
            ImageList.Images.Add("green_arrow", Resources.nav_right_green);
            ImageList.Images.Add("blue_arrow", Resources.nav_right_blue);

            imageIndexes = new Dictionary<Image, int>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a <see cref="IConfigurationNode"/> to the tree.
        /// </summary>
        /// <param name="package">The package the node belongs to.</param>
        /// <param name="node">The configuration node to add.</param>
        internal void AddRootNode(IConfigurationPackage package, IConfigurationNode node)
        {
            // A custom image replaces the status icons; without one the item starts at index 0.
            Image image = node.DisplayImage;
            int imageIndex = image != null ? AddImage(image) : 0;

            ConfigurationNode confNode = new ConfigurationNode(package, node, imageIndex);
            Nodes.Add(confNode);

            // Children receive a null package and resolve it through this root.
            foreach (IConfigurationNode subnode in node.ChildNodes) {
                AddChildNode(confNode, subnode);
            }
        }

        internal void AddChildNode(TreeNode parentNode, IConfigurationNode node)
        {
            Image image = node.DisplayImage;
            int imageIndex = image != null ? AddImage(image) : 0;

            ConfigurationNode confNode = new ConfigurationNode(node, imageIndex);
            parentNode.Nodes.Add(confNode);

            foreach (IConfigurationNode subnode in node.ChildNodes) {
                AddChildNode(confNode, subnode);
            }
        }

        /// <summary>
        /// Returns the cached index for an image already added; otherwise appends it and records
        /// its position. Example: the first custom image lands at 4 (count 5 minus 1), the next
        /// distinct one at 5, and reusing the first returns 4 without growing the list.
        /// </summary>
        private int AddImage(Image image)
        {
            if (imageIndexes.ContainsKey(image)) return imageIndexes[image];
            if (image != null)
            {
                ImageList.Images.Add(image, Color.Transparent);
                int imageIndex = imageIndexes[image] = ImageList.Images.Count - 1;
                return imageIndex;
            }

            return -1;
        }

        internal ConfigurationNode GetConfigurationNode(IConfigurationNode node)
        {
            return GetConfigurationNode(Nodes, node);
        }

        /// <summary>
        /// Pre-order search by reference: a parent is checked before its children and the first
        /// match wins. Tree nodes of other types are not matched, but their children are still
        /// searched. Returns null when nothing matches.
        /// </summary>
        private ConfigurationNode GetConfigurationNode(TreeNodeCollection nodes, IConfigurationNode node)
        {
            foreach (TreeNode treeNode in nodes) {
                if (treeNode is ConfigurationNode) {
                    ConfigurationNode confNode = (ConfigurationNode)treeNode;
                    if (confNode.Configuration == node) return confNode;
                }

                ConfigurationNode childNode = GetConfigurationNode(treeNode.Nodes, node);
                if (childNode != null) return childNode;
            }

            return null;
        }

        /// <summary>
        /// Tests each <see cref="IConfigurationNode"/> in the underlying tree view.
        /// </summary>
        internal bool IsDirty
        {
            get { return TestDirty(Nodes); }
        }

        /// <summary>
        /// Reads the node's IsDirty rather than its icon, so items with custom images count too;
        /// returns false for an empty tree.
        /// </summary>
        private bool TestDirty(TreeNodeCollection nodes)
        {
            foreach (TreeNode treeNode in nodes) {
                if (treeNode is ConfigurationNode) {
                    if (((ConfigurationNode)treeNode).Configuration.IsDirty) return true;
                }

                if (TestDirty(treeNode.Nodes)) return true;
            }

            return false;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Disposes the designer container before the base class releases the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Generated Methods

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
