// Stand-in for the agent's auto-updater (Velderen.LORVENIA.DatumAgentAutoUpdater.exe, not in the repo), which
// UpdateAgentAction starts from <agent folder>/AgentAutoUpdater/ with the agent's folder as working directory and
// the arguments "<service name>" "<source folder>". It moves every file of the source folder (relative to the
// working directory, subfolders kept) into the agent's folder, replacing the older copies, and leaves the source
// folder empty so that the next UpdateAgentAction finds nothing to do. It does not stop or start the service named
// by the first argument: the agent takes the new files at its next start.
using System;
using System.IO;

namespace Velderen.Stubs.AutoUpdater
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Velderen.LORVENIA.DatumAgentAutoUpdater.exe <service name> <source folder>");
                return 2;
            }
            string agentFolder = Environment.CurrentDirectory;
            string source = Path.GetFullPath(Path.Combine(agentFolder, args[1]));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(agentFolder, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (File.Exists(target))
                    File.Delete(target);
                File.Move(file, target);
                Console.WriteLine("Updated {0}", target);
            }
            foreach (string folder in Directory.GetDirectories(source))
                Directory.Delete(folder, true);
            Console.WriteLine("Update of {0} done.", args[0]);
            return 0;
        }
    }
}
