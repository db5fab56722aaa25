/*
 * Defines the abstract base for actions run against a monitor event entry. The XmlInclude list
 * lets the XML serializer read and write each listed subclass through a base-typed reference.
 */
using System;
using System.Xml.Serialization;

using Velderen.Monitor.Common;
using System.Web;
using System.Net.Mail;
using Velderen.Common;
using Velderen.Monitor.Model.Collections;
using Velderen.Monitor.Common.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Velderen.Common.Logging;

namespace Velderen.Monitor.Model.Actions
{
    [XmlInclude(typeof(LogAction))]
    [XmlInclude(typeof(SendRemoteAction))]
    [XmlInclude(typeof(ResolveCOLPdvAction))]
    [XmlInclude(typeof(UpdateStateAction))]
    [XmlInclude(typeof(EmailAction))]
    [XmlInclude(typeof(UpdateRemoteStateAction))]
    [XmlInclude(typeof(AddComputedProperty))]
    [XmlInclude(typeof(ExecuteScript))]
    public abstract class Action
    {
        #region Abstract Methods

        /// <summary>
        /// Each subclass returns whether it handled the entry. AddComputedProperty, for example,
        /// returns false when the target is not event data or evaluation fails.
        /// </summary>
        public abstract bool Execute(MonitorEventEntry args);

        #endregion
    }
}
