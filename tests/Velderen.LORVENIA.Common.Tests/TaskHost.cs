using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velderen.TaskScheduler.Providers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velderen.LORVENIA.Common.Tests
{
    /// <summary>
    /// Runs tasks the way the agent does, in a process of its own: the task file is read by 015's
    /// XmlTaskServiceProvider, handed to DicomService.ConfigureTasks, and each named task is run by
    /// DicomService.StartTaskSynch (015's TaskService) with the given properties. The test assembly
    /// is that program, so NodeInfoRegistration.json and the .config lie beside it as beside the agent.
    /// </summary>
    public static class TaskHost
    {
        public const string Assembly = ", Velderen.LORVENIA.Common";

        static string Exe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Velderen.LORVENIA.Common.Tests.exe");

        public static string NodeInfoRegistrationPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NodeInfoRegistration.json");

        /// <summary>
        /// args: work folder (holds tasks.xml and props.json), timeout in seconds, task names.
        /// Each task runs by StartTaskSynch, or by StartTask when its name starts with "&amp;" (the
        /// host then waits for it to end). Writes result-&lt;task&gt;.json (the properties the task
        /// hands back) and tasks.json (the tasks registered at the end); the log goes to agent.log.
        /// </summary>
        public static int Main(string[] args)
        {
            string dir = args[0];
            int timeout = int.Parse(args[1]);
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(dir, "agent.log")));
            Trace.AutoFlush = true;

            var provider = new XmlTaskServiceProvider { FileName = Path.Combine(dir, "tasks.xml") };
            DicomService.Instance.StartService();
            DicomService.Instance.ConfigureTasks(provider.LoadTasks());
            var service = DicomService.Instance.TaskService;
            foreach (string task in args.Skip(2))
            {
                Hashtable props = ToHashtable(JObject.Parse(File.ReadAllText(Path.Combine(dir, "props.json"))));
                if (task.StartsWith("&"))
                {
                    int ended = service.WorkItemsCompleted + service.WorkItemsFailed;
                    DicomService.Instance.StartTask(task.Substring(1), props);
                    SpinWait.SpinUntil(() => service.WorkItemsCompleted + service.WorkItemsFailed > ended, timeout * 1000);
                    continue;
                }
                Hashtable result = DicomService.Instance.StartTaskSynch(task, props, timeout);
                File.WriteAllText(Path.Combine(dir, "result-" + task + ".json"), JsonConvert.SerializeObject(ToJson(result)));
            }
            File.WriteAllText(Path.Combine(dir, "tasks.json"),
                JsonConvert.SerializeObject(DicomService.Instance.GetTasks().Select(t => t.TaskId).ToArray()));
            DicomService.Instance.StopService();
            return 0;
        }

        /// <summary>
        /// Writes the task file and properties into dir, runs the host on them and returns the
        /// properties each task handed back, by task name.
        /// </summary>
        public static Dictionary<string, Hashtable> Run(string dir, string tasksXml, Hashtable props, int timeout, params string[] tasks)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "tasks.xml"), tasksXml);
            File.WriteAllText(Path.Combine(dir, "props.json"), JsonConvert.SerializeObject(ToJson(props ?? new Hashtable())));
            var start = new ProcessStartInfo("mono", "--debug \"" + Exe + "\" \"" + dir + "\" " + timeout + " " + string.Join(" ", tasks))
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["VELDEREN_SCHEDULED_TASKS_DIR"] = Path.Combine(dir, "scheduled");
            using (Process host = Process.Start(start))
            {
                var stdout = host.StandardOutput.ReadToEndAsync();
                string stderr = host.StandardError.ReadToEnd();
                Assert.True(host.WaitForExit(120000), "task host did not end");
                Assert.True(host.ExitCode == 0, "task host failed: " + stderr + stdout.Result);
            }
            var results = new Dictionary<string, Hashtable>();
            foreach (string task in tasks.Where(t => !t.StartsWith("&")))
                results[task] = ToHashtable(JObject.Parse(File.ReadAllText(Path.Combine(dir, "result-" + task + ".json"))));
            return results;
        }

        public static Hashtable RunOne(string dir, string tasksXml, string task, Hashtable props = null, int timeout = 60)
        {
            return Run(dir, tasksXml, props, timeout, task)[task];
        }

        public static string[] RegisteredTasks(string dir)
        {
            return JsonConvert.DeserializeObject<string[]>(File.ReadAllText(Path.Combine(dir, "tasks.json")));
        }

        /// <summary>
        /// A task file (the Task Scheduler 2.0 form 015 reads) holding the given tasks.
        /// </summary>
        public static string TaskFile(params string[] tasks)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfTask>\n" + string.Concat(tasks) + "</ArrayOfTask>";
        }

        public static string Task(string name, params string[] actions)
        {
            const string ns = " xmlns=\"http://schemas.microsoft.com/windows/2004/02/mit/task\"";
            return "<Task version=\"1.2\"><RegistrationInfo" + ns + "><Name>" + name + "</Name></RegistrationInfo>"
                + "<Actions" + ns + ">" + string.Concat(actions) + "</Actions></Task>\n";
        }

        /// <summary>
        /// A ManagedHandler naming the action by its assembly-qualified type (TaskActions namespace
        /// unless the name holds a dot), with name/value pairs as its properties.
        /// </summary>
        public static string Action(string type, params string[] properties)
        {
            string typeName = (type.Contains(".") ? type : "Velderen.LORVENIA.Common.TaskActions." + type) + Assembly;
            var values = new StringBuilder();
            for (int i = 0; i < properties.Length; i += 2)
                values.Append("<Value name=\"" + properties[i] + "\">" + System.Security.SecurityElement.Escape(properties[i + 1]) + "</Value>");
            return "<ManagedHandler id=\"" + type + "\"><Name>" + type + "</Name><TypeName>" + typeName + "</TypeName>"
                + "<Properties>" + values + "</Properties></ManagedHandler>";
        }

        public static string TaskFile1(string type, params string[] properties)
        {
            return TaskFile(Task("T", Action(type, properties)));
        }

        /// <summary>
        /// Writes NodeInfoRegistration.json beside the host.
        /// </summary>
        public static void WriteNodeInfoRegistration(object nodeInfoRegistration)
        {
            File.WriteAllText(NodeInfoRegistrationPath, JsonConvert.SerializeObject(nodeInfoRegistration));
        }

        public static string NewWorkFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "velderen-018-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static JObject ToJson(Hashtable table)
        {
            var json = new JObject();
            foreach (DictionaryEntry entry in table)
            {
                if (entry.Value == null)
                    json[(string)entry.Key] = JValue.CreateNull();
                else if (entry.Value is string[])
                    json[(string)entry.Key] = new JArray((string[])entry.Value);
                else
                    json[(string)entry.Key] = entry.Value is Exception ? entry.Value.GetType().FullName + ": " + entry.Value : entry.Value.ToString();
            }
            return json;
        }

        static Hashtable ToHashtable(JObject json)
        {
            var table = new Hashtable();
            foreach (var property in json.Properties())
            {
                if (property.Value.Type == JTokenType.Array)
                    table[property.Name] = property.Value.Select(v => (string)v).ToArray();
                else
                    table[property.Name] = (string)property.Value;
            }
            return table;
        }
    }
}
