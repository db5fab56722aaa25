/*
 * Runs a network check against one or more directory nodes, and leaves the probing and reporting
 * to subclasses through CheckNode. Check first resolves ItemIdOrName as a single node. Only if
 * none is found does it resolve the item's descendant nodes. It then calls CheckNode once for each
 * node that is not null and not disabled. When ItemIdOrName is null or empty, CheckNode is called
 * once with null instead. An error on one node is logged and does not stop the rest.
 */
using System;
using System.Collections.Generic;
using Velderen.Communications;
using Velderen.Communications.Directory;
using Castle.Core;
using Velderen.Common.Logging;
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace  Velderen.Monitor.Model.Events.Network
{
    public abstract class BaseNodeCheck : EventSource
    {
        #region Properties
        private string _itemIdOrName;
        public string ItemIdOrName
        {
            get { return _itemIdOrName; }
            set { _itemIdOrName = value; }
        }
        #endregion Properties
      
        protected abstract void CheckNode(Node node);

        public override void Check()
        {
            List<Node> nodes = new List<Node>();

            // Each subclass in these files returns at once on a null node, so an empty target does
            // nothing beyond this call.
            if (string.IsNullOrEmpty(ItemIdOrName))
            {
                try
                {
                    this.CheckNode(null);
                }

                catch (Exception ex)
                {
                    Logger.WriteError(ex.Message);
                }
                return;
            }

            
            try
            {
                Node node = Velderen.Communications.Directory.Directory.GetNode(ItemIdOrName);
                if (node != null)
                    nodes.Add(node);
                else
                {
                    // A name that matches no single node is treated as a group, and its
                    // descendants are checked instead.
                    Node[] childNodes = Velderen.Communications.Directory.Directory.GetDescendantNodes(ItemIdOrName);
                    if (childNodes != null)
                        nodes.AddRange(childNodes);
                }

                

                foreach (Node n in nodes)
                {
                    if (n != null && !n.IsDisabled)
                    {
                        try
                        {
                            this.CheckNode(n);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteError("Error checking node {0}:\r\n{1}", n.Name, ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError("Error checking node: {0}", ex.ToString());
            }
        }

    }    
}
