using System;
using System.Runtime.Remoting;

namespace Velderen.Monitor.Common.Remoting
{
    public static class RemotingHelper
    {
        /// <summary>
        /// A proxy to the well-known object registered for T in the remoting client configuration
        /// (&lt;wellknown type="..." url="..."/&gt;).
        /// </summary>
        public static T GetWellKnownObject<T>()
        {
            foreach (WellKnownClientTypeEntry entry in RemotingConfiguration.GetRegisteredWellKnownClientTypes())
            {
                if (entry.ObjectType == typeof(T))
                    return (T)Activator.GetObject(typeof(T), entry.ObjectUrl);
            }
            throw new RemotingException(string.Format("No well-known client entry is configured for {0}.", typeof(T).FullName));
        }
    }
}
