/*
 * Replaces the event's categories with the configured list, passes the event to Dashboard
 * notifications and then writes it to the log, returning false after logging any exception.
 */
using System;
using System.Xml.Serialization;

using System.Collections.Generic;
using Velderen.Monitor.Common;

namespace Velderen.Monitor.Model.Actions
{
    [Serializable]
    public class LogAction : Action
    {
        List<string> m_categories = new List<string>();

        [XmlArray(ElementName = "Categories", Order = 0)]
        [XmlArrayItem(ElementName = "Category")]
        public List<string> Categories
        {
            get { return m_categories; }
            set { m_categories = value; }
        }

        public override bool Execute(MonitorEventEntry args)
        {
            bool returnValue = false;

            try
            {
                // This changes the caller's entry, so categories it carried before are lost for
                // anything that handles it afterwards.
                args.Categories.Clear();
                foreach (string category in m_categories) args.Categories.Add(category);

                // Runs before Logger.Write, so if Dashboard notification throws, the entry is not
                // logged.
                Dashboard.SendNotifications(args);

                Velderen.Common.Logging.Logger.Write(args);

                returnValue = true;
            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError(ex);
                returnValue = false;
            }

            return returnValue;
        }
    }
}
