namespace Velderen.Common.Configuration
{
    /// <summary>
    /// This attributes is apposed to an interface
    /// that should be presented to a user during
    /// type discovery.
    /// </summary>
    public class ComponentInterfaceAttribute : System.Attribute
    {
        /// <summary>
        /// Gets or sets the display name to be presented to
        /// a user.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description of the interface to be
        /// presented to a user during type discovery.
        /// </summary>
        /// <value>The description of the interface.</value>
        public string Description { get; set; }
    }
}
