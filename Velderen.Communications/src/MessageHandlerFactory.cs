/*
 * Creates message handlers by protocol name from the "MessageHandlers" configuration section,
 * which maps each protocol to a handler type name. Create looks up the type name, resolves it
 * through Type.GetType and then, only if that fails, through BuildManager, builds an instance with
 * its parameterless constructor, and hands the binding's config data to Initialize when there is
 * any. The section is read on first use and cached in a static field shared by every call.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Runtime.CompilerServices;
using System.Web.Compilation;


namespace Velderen.Communications
{
        public class MessageHandlerFactory
    {
                /// <summary>
                /// Holds the section once it has been read; stays null until a read succeeds.
                /// </summary>
                private static Hashtable _handlers;

                public static IMessageHandler Create(Binding binding)
                {
                        IMessageHandler handler = null;
                        if (Handlers != null)
                        {
                                if (!Handlers.ContainsKey(binding.Protocol))
                                {
                                        throw new ApplicationException(String.Format("Unable to find handler definition for protocol {0}", binding.Protocol));
                                }
                                string typename = Handlers[binding.Protocol.ToLower()].ToString();
                                // With throwOnError false, Type.GetType returns null instead of
                                // throwing, which is what lets the ?? fall through to the
                                // BuildManager lookup.
                                Type type = Type.GetType(typename, false) ?? GetBuildManagerType(typename);
                                if (type != null)
                                {
                                        // Activator throws if the type has no public parameterless
                                        // constructor; 'as' yields null if the type does not
                                        // implement IMessageHandler, in which case Initialize is
                                        // skipped and null is returned.
                                        handler = Activator.CreateInstance(type) as IMessageHandler;
                                }
                                else
                                {
                                        throw new ApplicationException(String.Format("Unable to find type: {0} for protocol {1}", typename, binding.Protocol));
                                }
                        }
                        else
                        {
                                throw new ApplicationException("No Message Handlers Available!");
                        }
                        // With null or empty config data the handler is returned without
                        // Initialize being called.
                        if (handler != null && binding.ConfigData != null && binding.ConfigData.Count > 0)
                        {
                                handler.Initialize(binding.ConfigData);
                        }
                        return handler;
                }

                /// <summary>
                /// Kept apart so that BuildManager is only touched when Type.GetType fails: on Mono it
                /// puts the web configuration system in place of the program's.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
                static Type GetBuildManagerType(string typename)
                {
                        // Also returns null rather than throwing when the name is not found.
                        return BuildManager.GetType(typename, false);
                }

                static Hashtable Handlers
                {
                        get
                        {
                                // If the section is missing, the field stays null, so every later
                                // access reads the configuration again and throws again.
                                if (_handlers == null)
                                        _handlers = ConfigurationManager.GetSection("MessageHandlers") as Hashtable;
                                if (_handlers == null)
                                {
                                        throw new ApplicationException("Configuration Section 'MessageHandlers' Not Found");
                                }
                                return _handlers;
                        }
                }
    }
}
