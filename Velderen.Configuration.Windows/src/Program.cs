using System;
using System.Windows.Forms;

namespace Velderen.Configuration.Windows
{
    internal static class Program
    {
        /// <summary>
        /// The command line, read by PackageLoader: --path|-p DIR or --assembly|-a FILE.
        /// </summary>
        internal static string[] Args;

        [STAThread]
        static void Main(string[] args)
        {
            Args = args;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
