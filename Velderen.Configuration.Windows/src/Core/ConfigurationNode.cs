/*
 * Shows one configuration node as a WinForms tree item whose icon tracks the node's dirty state
 * and whether this item is selected, unless the node supplies its own image. It subscribes to the
 * node's property-change notifications when built and refreshes the icon when IsDirty changes.
 * Only root items hold the package; descendants find it through their parents. The node's view is
 * built on first request.
 */
namespace Velderen.Configuration.Windows.Core
{
    using System.ComponentModel;
    using System.Windows.Forms;

    using Velderen.Configuration.Windows;

    /// <summary>
    /// Wraps the <see cref="IConfigurationNode"/> interface type as a <see cref="TreeNode"/>.
    /// </summary>
    internal sealed class ConfigurationNode : TreeNode
    {
        #region Fields

        private IConfigurationPackage configurationPackage;
        private IConfigurationNode configurationNode;
        private int imageIndex;
        private bool selected;

        #endregion

        #region Construction

        internal ConfigurationNode(IConfigurationNode node, int imageIndex)
            : this(null, node, imageIndex)
        {
        }

        /// <summary>
        /// The node must be non-null and implement INotifyPropertyChanged, or construction throws.
        /// The given index is shown until the first icon refresh; it is 0 (plain green, not dirty)
        /// when the node has no custom image.
        /// </summary>
        internal ConfigurationNode(IConfigurationPackage package, IConfigurationNode node, int imageIndex)
        {
            configurationPackage = package;
            configurationNode = node;

            Text = node.DisplayText;
            SelectedImageIndex = ImageIndex = this.imageIndex = imageIndex;

            ((INotifyPropertyChanged)configurationNode).PropertyChanged += OnConfigurationPropertyChanged;
        }

        #endregion

        #region Events
        
        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications from any other object are ignored, so only this item's own node
            // changes its icon.
            if (sender != configurationNode) return;

            if (e.PropertyName == "IsDirty") {
                UpdateImage();
            }
        }

        #endregion

        #region Properties

        internal Control View
        {
            get 
            {
                if (configurationNode == null) return null;
                // Initialization happens only when the node reports it is not yet initialized,
                // which defers building the view until it is asked for.
                if(!configurationNode.IsInitialized) configurationNode.Initialize();

                return configurationNode.View;
            }
        }

        internal IConfigurationNode Configuration
        {
            get { return configurationNode; }
        }

        internal IConfigurationPackage Package
        {
            get
            {
                if (configurationPackage != null) return configurationPackage;

                // Child items are built with a null package, so this walks up the ancestors and
                // returns the first package found, or null if none carries one.
                for (TreeNode node = Parent; node != null; node = node.Parent) 
                {
                    ConfigurationNode confNode = node as ConfigurationNode;
                    if (confNode != null && confNode.Package !=null) 
                    {
                        return confNode.Package;
                    }
                }

                return null;
            }
        }

        internal bool Selected
        {
            get { return selected; }
            set
            {
                // The icon is refreshed only on a real change.
                if (selected != value) {
                    selected = value;
                    UpdateImage();
                }
            }
        }

        #endregion

        #region Methods

        private void UpdateImage()
        {
            // If using a custom image then don't update the image index.
            if (configurationNode != null && configurationNode.DisplayImage != null) return;

            // Total possible combinations:
            // ---------------------------
            // 0 = Not Dirty
            // 1 = Dirty
            // 2 = Not Dirty, Selected
            // 3 = Dirty, Selected

            // Show blue image if node is dirty, green if not.
            // Show 'arrow' image if node is currently selected.

            int index = configurationNode == null || !configurationNode.IsDirty ? 0 : 1;
            // Example: a dirty, selected node gives 1 + 2 = 3, the blue arrow in the tree's image
            // list, so those four entries must keep their order.
            if (selected) index += 2;
            SelectedImageIndex = ImageIndex = index;
        }

        #endregion
    }
}
