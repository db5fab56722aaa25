using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velderen.Configuration
{
    /// <summary>
    /// A configuration page: the node is its own view.
    /// </summary>
    public class ConfigurationNodeBase : UserControl, IConfigurationNode
    {
        /// <summary>
        /// Nothing here changes displayText or displayImage after construction.
        /// </summary>
        private string displayText;
        private Image displayImage;
        private bool isInitialized;
        private bool isDirty;
        private bool isWorking;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConfigurationNodeBase(string displayText, Image image)
        {
            this.displayText = displayText;
            this.displayImage = image;
        }

        public string DisplayText
        {
            get { return displayText; }
        }

        public virtual string Description
        {
            get { return null; }
        }

        public Image DisplayImage
        {
            get { return displayImage; }
        }

        public virtual IEnumerable<IConfigurationNode> ChildNodes
        {
            // No children by default: an empty sequence, never null.
            get { yield break; }
        }

        public bool HasView
        {
            get { return true; }
        }

        public Control View
        {
            get { return this; }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            // Raises IsDirty only on an actual change, so setting the same value twice notifies
            // once.
            protected set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        public bool IsWorking
        {
            get { return isWorking; }
            protected set
            {
                if (isWorking != value)
                {
                    isWorking = value;
                    OnPropertyChanged("IsWorking");
                }
            }
        }

        /// <summary>
        /// Derived pages fill their controls from the settings after calling the base.
        /// </summary>
        public virtual void Initialize()
        {
            isInitialized = true;
        }

        /// <summary>
        /// Reads the settings into the page again and drops the edits.
        /// </summary>
        public virtual void Reset()
        {
            // Dirty is cleared after Initialize, so changes recorded while the controls are
            // refilled do not leave the page dirty.
            Initialize();
            IsDirty = false;
        }

        public virtual void Save()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed on another thread between the
            // check and the call cannot null it out.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
