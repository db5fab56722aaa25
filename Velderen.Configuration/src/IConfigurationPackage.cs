namespace Velderen.Configuration
{
    /// <summary>
    /// A settings package the Configurator loads: a named product with a tree of configuration
    /// nodes.
    /// </summary>
    public interface IConfigurationPackage
    {
        string Name { get; }
        /// <summary>
        /// False when the product is not installed here; the Configurator then skips the package.
        /// </summary>
        bool CanBeConfigured { get; }
        IConfigurationNode RootNode { get; }
    }
}
