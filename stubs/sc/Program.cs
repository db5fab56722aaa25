// Stand-in for the Windows service control manager and its command-line tool sc.exe, which can't be
// had off Windows. It keeps the installed services in an XML state file (SC_STATE_FILE, default
// sc-services.xml beside sc.exe) and answers the sub-commands that the agent manager and the
// configuration updaters run: create, config, description, failure, delete, qfailure, qdescription
// and getdisplayname. Output lines end in CRLF and errors use sc's "[SC] <Call> FAILED <code>:" shape
// with the Win32 error code as exit code (off Windows a caller sees only its low 8 bits, e.g. 1060
// as 36).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ScStandIn
{
    static class Program
    {
        const int ErrorInvalidParameter = 87;
        const int ErrorServiceDoesNotExist = 1060;
        const int ErrorServiceExists = 1073;

        static readonly Dictionary<int, string> Messages = new Dictionary<int, string>()
        {
            { ErrorInvalidParameter, "The parameter is incorrect." },
            { ErrorServiceDoesNotExist, "The specified service does not exist as an installed service." },
            { ErrorServiceExists, "The specified service already exists." }
        };

        // sc's start= words.
        static readonly string[] StartTypes = { "boot", "system", "auto", "delayed-auto", "demand", "disabled" };

        // sc's actions= words and the names that qfailure prints.
        static readonly Dictionary<string, string> ActionNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "NONE" }, { "none", "NONE" }, { "restart", "RESTART" }, { "reboot", "REBOOT" }, { "run", "RUN PROCESS" }
        };

        static readonly StringBuilder Output = new StringBuilder();

        static int Main(string[] args)
        {
            int exitCode;
            string statePath = Environment.GetEnvironmentVariable("SC_STATE_FILE");
            if (string.IsNullOrEmpty(statePath))
                statePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sc-services.xml");

            string lockPath = statePath + ".lock";
            FileStream lockFile = LockState(lockPath);
            try
            {
                XDocument state = File.Exists(statePath) ? XDocument.Load(statePath) : new XDocument(new XElement("Services"));
                exitCode = Run(state.Root, args);
                if (exitCode == 0)
                    state.Save(statePath);
            }
            finally
            {
                lockFile.Dispose();
                File.Delete(lockPath);
            }
            Console.Out.Write(Output.ToString());
            return exitCode;
        }

        /// <summary>
        /// Serializes sc runs on one state file with a lock file created exclusively; a lock left
        /// behind by a run that died is taken over after 10 seconds.
        /// </summary>
        static FileStream LockState(string lockPath)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write);
                }
                catch (IOException) when (attempt < 200)
                {
                    Thread.Sleep(50);
                }
                catch (IOException)
                {
                    File.Delete(lockPath);
                    attempt = 0;
                }
            }
        }

        static int Run(XElement services, string[] args)
        {
            if (args.Length < 2)
                return Usage();

            // Here args[0] must be the command. sc.exe also takes an optional \\server name before
            // it, which this stub would read as an unknown command and answer with usage.
            string command = args[0].ToLowerInvariant();
            string name = args[1];
            XElement service = services.Elements("Service").FirstOrDefault(s => string.Equals((string)s.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            Dictionary<string, string> options;
            if (!TryReadOptions(args, out options))
                return Usage();

            switch (command)
            {
                case "create": return Create(services, service, name, options);
                case "config": return Config(service, options);
                case "description": return Description(service, args);
                case "failure": return Failure(service, options);
                case "delete": return Delete(service);
                case "qfailure": return QueryFailure(service);
                case "qdescription": return QueryDescription(service);
                case "getdisplayname": return GetDisplayName(service);
                default: return Usage();
            }
        }

        /// <summary>
        /// Reads "option= value" pairs after the service name; option names are case-insensitive.
        /// description takes its text as a plain argument instead.
        /// </summary>
        static bool TryReadOptions(string[] args, out Dictionary<string, string> options)
        {
            options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (args[0].Equals("description", StringComparison.OrdinalIgnoreCase))
                return true;
            for (int i = 2; i < args.Length; i += 2)
            {
                if (!args[i].EndsWith("=") || i + 1 >= args.Length)
                    return false;
                options[args[i].TrimEnd('=')] = args[i + 1];
            }
            return true;
        }

        static int Create(XElement services, XElement service, string name, Dictionary<string, string> options)
        {
            if (service != null)
                return Fail("CreateService", ErrorServiceExists);
            if (!options.ContainsKey("binPath"))
                return Usage();

            service = new XElement("Service",
                new XAttribute("Name", name),
                new XAttribute("DisplayName", name),
                new XAttribute("StartType", "demand"),
                new XAttribute("StartName", "LocalSystem"));
            if (!ApplyConfig(service, options))
                return Fail("CreateService", ErrorInvalidParameter);
            services.Add(service);
            return Success("CreateService");
        }

        static int Config(XElement service, Dictionary<string, string> options)
        {
            if (service == null)
                return Fail("OpenService", ErrorServiceDoesNotExist);
            if (!ApplyConfig(service, options))
                return Fail("ChangeServiceConfig", ErrorInvalidParameter);
            return Success("ChangeServiceConfig");
        }

        /// <summary>
        /// Sets binPath, DisplayName, start and obj; an empty obj means LocalSystem. The password is
        /// not kept.
        /// </summary>
        static bool ApplyConfig(XElement service, Dictionary<string, string> options)
        {
            foreach (var option in options)
            {
                switch (option.Key.ToLowerInvariant())
                {
                    case "binpath": service.SetAttributeValue("BinaryPath", option.Value); break;
                    case "displayname": service.SetAttributeValue("DisplayName", option.Value); break;
                    case "obj": service.SetAttributeValue("StartName", option.Value == string.Empty ? "LocalSystem" : option.Value); break;
                    case "password": break;
                    case "start":
                        string startType = option.Value.ToLowerInvariant();
                        if (!StartTypes.Contains(startType))
                            return false;
                        service.SetAttributeValue("StartType", startType);
                        break;
                    // sc also accepts options such as type=, error=, group= and depend=. Here any
                    // of them makes create and config fail with error 87.
                    default: return false;
                }
            }
            return true;
        }

        static int Description(XElement service, string[] args)
        {
            if (service == null)
                return Fail("OpenService", ErrorServiceDoesNotExist);
            service.SetAttributeValue("Description", string.Join(" ", args.Skip(2)));
            return Success("ChangeServiceConfig2");
        }

        /// <summary>
        /// reset= is in seconds; actions= is action/delay pairs separated by '/', where an empty
        /// delay counts as 0 and an empty action as none.
        /// </summary>
        static int Failure(XElement service, Dictionary<string, string> options)
        {
            if (service == null)
                return Fail("OpenService", ErrorServiceDoesNotExist);

            XElement failure = service.Element("Failure") ?? new XElement("Failure", new XAttribute("Reset", 0));
            foreach (var option in options)
            {
                uint number;
                switch (option.Key.ToLowerInvariant())
                {
                    case "reset":
                        if (!uint.TryParse(option.Value, out number))
                            return Fail("ChangeServiceConfig2", ErrorInvalidParameter);
                        failure.SetAttributeValue("Reset", number);
                        break;
                    case "actions":
                        string[] parts = option.Value.Split('/');
                        var actions = new List<XElement>();
                        for (int i = 0; i < parts.Length; i += 2)
                        {
                            string delay = i + 1 < parts.Length ? parts[i + 1] : string.Empty;
                            if (parts[i] == string.Empty && delay == string.Empty && i + 2 >= parts.Length)
                                break;
                            if (!ActionNames.ContainsKey(parts[i]) || !(delay == string.Empty || uint.TryParse(delay, out number)))
                                return Fail("ChangeServiceConfig2", ErrorInvalidParameter);
                            actions.Add(new XElement("Action", new XAttribute("Type", ActionNames[parts[i]]), new XAttribute("Delay", delay == string.Empty ? "0" : delay)));
                        }
                        failure.Elements("Action").Remove();
                        failure.Add(actions);
                        break;
                    default: return Usage();
                }
            }
            if (failure.Parent == null)
                service.Add(failure);
            return Success("ChangeServiceConfig2");
        }

        static int Delete(XElement service)
        {
            if (service == null)
                return Fail("OpenService", ErrorServiceDoesNotExist);
            // The entry goes at once. Windows only marks a service for deletion and removes it
            // once it has stopped and its handles are closed.
            service.Remove();
            return Success("DeleteService");
        }

        static int QueryFailure(XElement service)
        {
            if (service == null)
                return Fail("OpenService", ErrorServiceDoesNotExist);
            XElement failure = service.Element("Failure");
            Line("[SC] QueryServiceConfig2 SUCCESS");
            Line("");
            Line("SERVICE_NAME: " + (string)service.Attribute("Name"));
            Line("RESET_PERIOD (in seconds)    : " + (failure == null ? "0" : (string)failure.Attribute("Reset")), 8);
            Line("REBOOT_MESSAGE               : ", 8);
            Line("COMMAND_LINE                 : ", 8);
            bool first = true;
            foreach (XElement action in failure?.Elements("Action") ?? Enumerable.Empty<XElement>())
            {
                string text = (string)action.Attribute("Type") + " -- Delay = " + (string)action.Attribute("Delay") + " milliseconds.";
                Line(first ? "FAILURE_ACTIONS              : " + text : text, first ? 8 : 39);
                first = false;
            }
            return 0;
        }

        static int QueryDescription(XElement service)
        {
            if (service == null)
                return Fail("OpenService", ErrorServiceDoesNotExist);
            Line("[SC] QueryServiceConfig2 SUCCESS");
            Line("");
            Line("SERVICE_NAME: " + (string)service.Attribute("Name"));
            Line("DESCRIPTION:  " + (string)service.Attribute("Description"));
            return 0;
        }

        static int GetDisplayName(XElement service)
        {
            if (service == null)
                return Fail("GetServiceDisplayName", ErrorServiceDoesNotExist);
            Line("[SC] GetServiceDisplayName SUCCESS  Name = " + (string)service.Attribute("DisplayName"));
            return 0;
        }

        static int Success(string call)
        {
            Line("[SC] " + call + " SUCCESS");
            return 0;
        }

        static int Fail(string call, int code)
        {
            Line("[SC] " + call + " FAILED " + code + ":");
            Line("");
            Line(Messages[code]);
            Line("");
            return code;
        }

        static int Usage()
        {
            Line("DESCRIPTION:");
            Line("SC is a command line program used for communicating with the Service Control Manager and services.", 8);
            Line("USAGE:");
            Line("sc <server> [command] [service name] <option1> <option2>...", 8);
            return ErrorInvalidParameter;
        }

        static void Line(string text, int indent = 0)
        {
            Output.Append(' ', indent).Append(text).Append("\r\n");
        }
    }
}
