/*
 * Models a named endpoint of a node that holds its protocol bindings and picks one of them, either
 * the configured default or one found by protocol name. As a MarshalByRefObject it can be used
 * across remoting boundaries.
 */
using System;
using System.Collections.Generic;
using Velderen.Common.Logging;

namespace Velderen.Communications
{
    [Serializable]
    public class EndPoint : MarshalByRefObject
    {
        private string _name;
        private Node _node;
        private Binding _defaultBinding;        
        private List<Binding> _bindings = new List<Binding>();

        public Node Node { get { return _node; } set { _node = value; } }

        public Binding DefaultBinding { get { return _defaultBinding; } set { _defaultBinding = value; } }

        public List<Binding> Bindings { get { return _bindings; } set { _bindings = value; } }

        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// An explicit DefaultBinding wins. Without one, the sole binding is used only when exactly
        /// one exists, so zero or several bindings give null.
        /// </summary>
        public Binding GetDefaultBinding()
        {
            if (DefaultBinding != null)
            {
                return DefaultBinding;
            }
            else if (Bindings.Count == 1)
            {
                return Bindings[0];
            }
            else
                return null;
        }

        /// <summary>
        /// The name must not be null, because ToLower is called on it. Protocols match
        /// case-insensitively, so "TCP" finds "tcp". The first match is returned, or null when none
        /// matches.
        /// </summary>
        public Binding GetBinding(string name)
        {
            Binding bind = null;
            name = name.ToLower();
            bind = Bindings.Find(b => b.Protocol.ToLower() == name);
            return bind;
        }
    }
}
