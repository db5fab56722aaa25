/*
 * Uses the value stored under PdvPath (default "PdvId") in an event's EventData to find a
 * directory node, and renames the event's MachineName to that node's name. Events without
 * EventData, empty values and unknown ids leave the event unchanged. Lookup errors are logged as
 * warnings and Execute still returns true, so the action never fails the event.
 */
using Velderen.Common.Logging;
using Velderen.Communications.Directory;
using Velderen.Monitor.Common;
using System;

namespace Velderen.Monitor.Model.Actions
{
    public class ResolveCOLPdvAction : Action
    {
        private string _pdvPath = "PdvId";
        public string PdvPath
        {
            get { return _pdvPath; }
            set { _pdvPath = value; }
        }

        public override bool Execute(MonitorEventEntry args)
        {
            Velderen.Monitor.Common.EventData.EventData evData = args.TargetObject as Velderen.Monitor.Common.EventData.EventData;

            if (evData != null)
            {
                try
                {
                    ResolvePdvID(args, evData);

                }
                catch (Exception e)
                {
                    Logger.WriteWarning("Unable to resolve {0} parameters into DATUM node\r\n{1}", PdvPath, e);
                }
            }

            return true;
        }

        private void ResolvePdvID(MonitorEventEntry args, Velderen.Monitor.Common.EventData.EventData evData)
        {
            Logger.Write("Resolving pdvid");
            // The value is trimmed before lookup, so " 042 " is looked up as "042";
            // whitespace-only values reach GetNode as an empty string.
            if (evData[PdvPath] != null)
            {
                string pdvId = evData[PdvPath].ToString();
                if (!string.IsNullOrEmpty(pdvId))
                {
                    var node = Directory.GetNode(pdvId.Trim());
  
                    if (node != null)
                    {
                        args.MachineName = node.Name;
                    }
                }

            }
        }
    }
}
