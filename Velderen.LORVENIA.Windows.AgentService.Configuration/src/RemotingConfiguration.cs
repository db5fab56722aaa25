using System;
using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// The agent's remoting.config: the port its remoting channel listens on. The agent's own
    /// channel is the first one in the file; the client channel that Package may append comes
    /// after it and is left alone.
    /// </summary>
    public class RemotingConfiguration
    {
        IProperty port;

        public RemotingConfiguration()
        {
            port = new XmlNodeProperty("Port", "/configuration/system.runtime.remoting/application/channels/channel/@port");
        }

        public void ReadConfiguration(XmlDocument doc)
        {
            port.ReadConfig(doc);
        }

        public void WriteConfiguration(XmlDocument doc)
        {
            port.WriteConfig(doc);
        }

        public String Port
        {
            get { return port.Value; }
            set { port.Value = value; }
        }
    }
}
