using System.Configuration.Provider;

namespace Velderen.Common.Providers
{
    /// <summary>
    /// A provider collection looked up by name with the provider's own type.
    /// </summary>
    public class GenericProviderCollection<T> : ProviderCollection where T : ProviderBase
    {
        public new T this[string name]
        {
            get { return (T)base[name]; }
        }
    }
}
