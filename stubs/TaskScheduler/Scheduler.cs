// Stand-in for the Windows Task Scheduler 1.0 wrapper library (global namespace TaskScheduler) that
// 018 ExecuteProcessWithSchedulerAction calls; only the members it uses. The Windows scheduler is not
// here: a saved task is an XML file in the folder named by the environment variable
// VELDEREN_SCHEDULED_TASKS_DIR (else "velderen-scheduled-tasks" in the temp folder). Run starts the
// task's program on this machine as the current user; a RunOnceTrigger starts it at its time while
// the process that saved the task is alive. Account, flags, idle and priority values are kept only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace TaskScheduler
{
    public class Scheduler
    {
        private readonly TaskList tasks = new TaskList();

        public TaskList Tasks
        {
            get { return tasks; }
        }

        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("VELDEREN_SCHEDULED_TASKS_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Path.GetTempPath(), "velderen-scheduled-tasks");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }

    public class TaskList
    {
        /// <summary>
        /// The saved task of that name, or null when there is none.
        /// </summary>
        public Task this[string name]
        {
            get
            {
                string path = Task.PathOf(name);
                if (!File.Exists(path))
                    return null;
                using (FileStream stream = File.OpenRead(path))
                    return (Task)new XmlSerializer(typeof(Task)).Deserialize(stream);
            }
        }

        public Task NewTask(string name)
        {
            return new Task { Name = name };
        }

        public bool Delete(string name)
        {
            string path = Task.PathOf(name);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }
    }

    [Flags]
    public enum TaskFlags
    {
        Interactive = 0x1,
        DeleteWhenDone = 0x2,
        Disabled = 0x4,
        RunOnlyIfLoggedOn = 0x2000
    }

    [XmlInclude(typeof(RunOnceTrigger))]
    public abstract class Trigger
    {
    }

    public class RunOnceTrigger : Trigger
    {
        public RunOnceTrigger()
        {
        }

        public RunOnceTrigger(DateTime runTime)
        {
            RunTime = runTime;
        }

        public DateTime RunTime { get; set; }
    }

    public class TriggerList : List<Trigger>
    {
    }

    public class Task
    {
        private static readonly List<Timer> pending = new List<Timer>();

        public string Name { get; set; }
        public string ApplicationName { get; set; }
        public string Parameters { get; set; }
        public string WorkingDirectory { get; set; }
        public string Comment { get; set; }
        public string Creator { get; set; }
        public TaskFlags Flags { get; set; }
        public bool Hidden { get; set; }
        public short IdleWaitDeadlineMinutes { get; set; }
        public short IdleWaitMinutes { get; set; }
        public ProcessPriorityClass Priority { get; set; }
        public string AccountName { get; set; }
        public TriggerList Triggers { get; set; } = new TriggerList();

        [XmlIgnore]
        public TimeSpan MaxRunTime { get; set; }

        public void SetAccountInformation(string accountName, string password)
        {
            AccountName = accountName;
        }

        public void Save()
        {
            using (FileStream stream = File.Create(PathOf(Name)))
                new XmlSerializer(typeof(Task)).Serialize(stream, this);

            foreach (RunOnceTrigger trigger in Triggers.FindAll(t => t is RunOnceTrigger))
            {
                TimeSpan due = trigger.RunTime - DateTime.Now;
                string name = Name;
                lock (pending)
                    pending.Add(new Timer(state =>
                    {
                        Task saved = new Scheduler().Tasks[name];
                        if (saved != null)
                            saved.Run();
                    }, null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan));
            }
        }

        /// <summary>
        /// Starts the program and returns without waiting, as the scheduler service does.
        /// </summary>
        public void Run()
        {
            var startInfo = new ProcessStartInfo(ApplicationName, Parameters ?? string.Empty) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(WorkingDirectory))
                startInfo.WorkingDirectory = WorkingDirectory;
            Process.Start(startInfo);
        }

        internal static string PathOf(string name)
        {
            return Path.Combine(Scheduler.Folder, name + ".xml");
        }
    }
}
