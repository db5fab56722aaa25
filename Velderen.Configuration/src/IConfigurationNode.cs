using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velderen.Configuration
{
    /// <summary>
    /// A node of a package's tree. Changes of IsDirty and IsWorking are raised through
    /// PropertyChanged under those names.
    /// </summary>
    public interface IConfigurationNode : INotifyPropertyChanged
    {
        string DisplayText { get; }
        string Description { get; }
        /// <summary>
        /// A custom tree image, or null for the Configurator's state images.
        /// </summary>
        Image DisplayImage { get; }
        IEnumerable<IConfigurationNode> ChildNodes { get; }

        bool HasView { get; }
        Control View { get; }

        bool IsInitialized { get; }
        bool IsDirty { get; }
        bool IsWorking { get; }

        void Initialize();
        void Reset();
        void Save();
    }
}
