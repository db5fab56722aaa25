// Stand-in for the DATUM updater service (not in the repo) that ForceUpdateAction reaches over .NET remoting at
// tcp://localhost:1985/UpdaterInterface. RunUpdate fetches the update: it copies the files of the update source
// (--source, standing in for where the real service downloads updates from) into the agent's update folder
// (--target, the agent's "files" folder, where UpdateAgentAction looks for them and hands them to the
// auto-updater). The properties of the calling task are written to the console with the files copied.
//     UpdaterService.exe --source DIR --target DIR [--port 1985]
// Runs until Enter is pressed (or until killed when it has no console input).
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Velderen.LORVENIA.Common;

namespace Velderen.Stubs.UpdaterService
{
    public class UpdaterService : MarshalByRefObject, IUpdaterService
    {
        readonly string source;
        readonly string target;

        public UpdaterService(string source, string target)
        {
            this.source = source;
            this.target = target;
        }

        public void RunUpdate(Hashtable props)
        {
            if (props != null)
                foreach (DictionaryEntry entry in props)
                    Console.WriteLine("Update property {0} = {1}", entry.Key, entry.Value);
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
                Console.WriteLine("Fetched {0}", copy);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        static int Main(string[] args)
        {
            string source = Argument(args, "--source", null);
            string target = Argument(args, "--target", null);
            if (source == null || target == null)
            {
                Console.Error.WriteLine("usage: UpdaterService.exe --source DIR --target DIR [--port 1985]");
                return 2;
            }
            ChannelServices.RegisterChannel(new TcpChannel(int.Parse(Argument(args, "--port", "1985"))), false);
            RemotingServices.Marshal(new UpdaterService(Path.GetFullPath(source), Path.GetFullPath(target)), "UpdaterInterface");
            Console.WriteLine("Updater service started.");
            if (Console.In.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static string Argument(string[] args, string name, string fallback)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
        }
    }
}
