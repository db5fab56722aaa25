/*
 * Logs into a Telnet host, sends commands one line at a time and stores the collected session text
 * in the context under "output". FireAction fills the properties from the context, with defaults
 * of port 23 and a 30-second timeout, then calls ExecuteTelnet. Errors from it are logged and not
 * rethrown.
 */
using System;
using System.Text;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;
using MinimalisticTelnet;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "ExecuteRemoteTelnetAction", Name = "Execute Telnet")]
    public class ExecuteRemoteTelnetAction : IActionHandler
    {

        [ActionProperty]
        public string Hostname { get; set; }
        [ActionProperty]
        public int Port { get; set; }
        [ActionProperty]
        public string User { get; set; }
        [ActionProperty]
        public string Password { get; set; }
        [ActionProperty]
        public int Timeout { get; set; }
        [ActionProperty]
        public string Commands { get; set; }

        public void FireAction(ActionContext context)
        {
            Velderen.Common.Logging.Logger.WriteInfo("Executing Telnet Action");
            // A Port or Timeout value that does not parse becomes 0, because TryParse overwrites
            // these defaults.
            var port = 23;
            var timeout = 30;
            // Absent or null values keep whatever the instance already holds.
            if (context.Properties.ContainsKey("Hostname") && context.Properties["Hostname"] != null)
                Hostname = context.Properties["Hostname"].ToString();

            if (context.Properties.ContainsKey("User") && context.Properties["User"] != null)
                User = context.Properties["User"].ToString();

            if (context.Properties.ContainsKey("Password") && context.Properties["Password"] != null)
                Password = context.Properties["Password"].ToString();

            if (context.Properties.ContainsKey("Commands") && context.Properties["Commands"] != null)
                Commands = context.Properties["Commands"].ToString();


            if (context.Properties.ContainsKey("Port") && context.Properties["Port"] != null)
                int.TryParse((string)context.Properties["Port"],out port);

            if (context.Properties.ContainsKey("Timeout") && context.Properties["Timeout"] != null)
                int.TryParse((string)context.Properties["Timeout"], out timeout);

            Timeout = timeout;
            Port = port;

            // The password is kept out of this log line.
            Velderen.Common.Logging.Logger.WriteInfo("Executing telnet {0}:{1}\r\nCommands:{2}", Hostname, Port, Commands);

            try
            {
                var output = ExecuteTelnet();
                context.Properties["output"] = output;
                Velderen.Common.Logging.Logger.WriteInfo("Ouput was: " + output);
            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError("Telnet commands error: ", ex);
            }
        }

        public string ExecuteTelnet()
        {
            StringBuilder retval = new StringBuilder();
            var objTelnetConnection = new TelnetConnection(this.Hostname, this.Port);


          // Timeout is in seconds and is converted to milliseconds for the login; the login text
          // opens the returned output.
          string copyoutput= objTelnetConnection.Login(this.User, this.Password,Timeout*1000);
            retval.AppendLine(copyoutput);

            // TimeOutMs is given the seconds value converted with the same *1000 used for Login.
            objTelnetConnection.TimeOutMs = this.Timeout * 1000;

            System.IO.StringReader reader = new System.IO.StringReader(this.Commands);

            // Commands are sent in order until the text ends or an empty line is met, so lines
            // after a blank line are never sent.
            while (true)
            {
                string command = reader.ReadLine();
                if (string.IsNullOrEmpty(command))
                    break;

                objTelnetConnection.WriteLine(command);
                // Each command gets a half-second pause before its response is read, with ">" and
                // "$" passed to Read as prompt markers; each response is appended on its own line.
                System.Threading.Thread.Sleep(500);
                string output = objTelnetConnection.Read(new[] { ">", "$" });

                retval.AppendLine(output);
            }

            objTelnetConnection.Disconnect();
            reader.Close();

            return retval.ToString();
        }

    }
}
