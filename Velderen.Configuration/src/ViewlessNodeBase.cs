using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velderen.Configuration
{
    /// <summary>
    /// A heading in the tree with no page of its own; selecting it opens its first child page.
    /// </summary>
    public abstract class ViewlessNodeBase : IConfigurationNode
    {
        /// <summary>
        /// Nothing in this class raises PropertyChanged, even when a derived class sets DisplayText
        /// or DisplayImage.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayText { get; protected set; }

        public virtual string Description
        {
            get { return null; }
        }

        public Image DisplayImage { get; protected set; }

        public virtual IEnumerable<IConfigurationNode> ChildNodes
        {
            get { yield break; }
        }

        public bool HasView
        {
            get { return false; }
        }

        public Control View
        {
            get { return null; }
        }

        /// <summary>
        /// Always initialized, never dirty or working. Initialize, Reset and Save are empty and not
        /// virtual.
        /// </summary>
        public bool IsInitialized
        {
            get { return true; }
        }

        public bool IsDirty
        {
            get { return false; }
        }

        public bool IsWorking
        {
            get { return false; }
        }

        public void Initialize()
        {
        }

        public void Reset()
        {
        }

        public void Save()
        {
        }
    }
}
