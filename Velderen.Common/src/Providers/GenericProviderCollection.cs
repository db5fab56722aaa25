using System;
using System.Collections.Specialized;
using System.Configuration;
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

        /// <summary>
        /// Creates, initializes and adds each provider of a &lt;providers&gt; list. Done here and not
        /// through System.Web's ProvidersHelper, which on Mono puts the web configuration system in
        /// place of the program's.
        /// </summary>
        public void Instantiate(ProviderSettingsCollection providers)
        {
            foreach (ProviderSettings settings in providers)
            {
                T provider = (T)Activator.CreateInstance(Type.GetType(settings.Type, true));
                provider.Initialize(settings.Name, new NameValueCollection(settings.Parameters));
                Add(provider);
            }
        }
    }
}
