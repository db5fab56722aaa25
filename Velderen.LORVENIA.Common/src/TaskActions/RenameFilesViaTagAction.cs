/*
 * Renames files by building a name from the Format template, copying each file to that name in its
 * own folder and then deleting the original. When CurrentDir is empty, the files come from the
 * FileNames of an earlier action; otherwise they come from CurrentDir filtered by Filter, with a
 * relative CurrentDir resolved against this assembly's folder. ApplyTags runs once per FireAction,
 * so every file in a run shares the same timestamp, and the new paths replace FileNames in the
 * context.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Communications;
using Velderen.Common.FileSystem;
using Velderen.Common.Logging;
using System.Xml;
using System.Reflection;
using Velderen.Communications.Directory;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "RenameFilesViaTagAction", Name = "Rename files by adding some tag ([NODE][DATE][FILENAME]).")]
    public class RenameFilesViaTagAction : IActionHandler
    {
        private string _currentDir;
        private string _filter;
        private string _format;
        /// <summary>
        /// Holds the incoming list only when CurrentDir is empty.
        /// </summary>
        private string[] _FileNames;

        [ActionProperty]
        public string CurrentDir
        {
            get { return _currentDir; }
            set { _currentDir = value; }
        }

        [ActionProperty]
        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        [ActionProperty]
        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public void FireAction(ActionContext context)
        {
            _currentDir = (string)context.Properties["CurrentDir"];
            _filter = (string)context.Properties["Filter"];
            _format = (string)context.Properties["Format"];


            FileInfo[] files = GetFiles(context);

            string taggedname = ApplyTags();

            List<string> newFileNames = RenameFiles(files,taggedname);

            context.Properties["FileNames"] = newFileNames.ToArray();

        }

        private FileInfo[] GetFiles(ActionContext context)
        {
            FileInfo[] files = null;
            if (string.IsNullOrEmpty(_currentDir))
            {
                _FileNames = (string[])context.Properties["FileNames"];
                List<FileInfo> fFiles = new List<FileInfo>();
                foreach (string file in _FileNames)
                {
                    FileInfo fFile = new FileInfo(file);
                    fFiles.Add(fFile);
                }
                files = fFiles.ToArray();
            }
            else
            {
                // If the path contains Disk S: or double \\ it is a absolute path, if it does not begin 
                // with C:\ for example then it is a relative path...
                if (!_currentDir.StartsWith(@"\\") && !_currentDir.Contains(":"))
                {
                    // It is a relative path, so get the FQN
                    string ffolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                    // A relative CurrentDir is combined with the folder of the module this
                    // assembly was loaded from, not the process working directory.
                    ffolder = Path.Combine(ffolder, _currentDir);
                    Logger.WriteInfo("Renaming relative folder: " + ffolder);
                    DirectoryInfo ddir = new DirectoryInfo(ffolder);
                    files = ddir.GetFiles(_filter);
                }
                else
                {
                    // It is a absolute path, so start the routine...
                    DirectoryInfo adir = new DirectoryInfo(_currentDir);
                    Logger.WriteInfo("Renaming absolute folder: " + _currentDir);
                    files = adir.GetFiles(_filter);
                }
            }
            return files;
        }

        private List<string> RenameFiles(FileInfo[] files, string taggedname)
        {
            List<string> newFileNames = new List<string>();
            string newFileName = string.Empty;
            foreach (FileInfo file in files)
            {
                // With [FILENAME], the tag takes the file's base name and the extension is
                // re-added: Format "[NODE][SEPARATOR][FILENAME]" on node N1 turns a.txt into
                // N1-a.txt. Without it, the template goes in front of the full name, so
                // "[NODE][SEPARATOR]" also gives N1-a.txt.
                if (_format.Contains("[FILENAME]"))
                {
                    newFileName = taggedname.Replace("[FILENAME]",
                        Path.GetFileNameWithoutExtension(file.Name));
                    newFileName = Path.Combine(file.DirectoryName, newFileName + file.Extension);
                }
                else
                {
                    newFileName = Path.Combine(file.DirectoryName, taggedname + file.Name);
                }
                newFileNames.Add(newFileName);

                // Copy, then delete: if the copy throws, the delete is skipped, the original stays
                // in place and later files are not renamed.
                FileSystemHelper.CopyFile(file.FullName, newFileName, FileAction.Safe, false);
                FileSystemHelper.DeleteFile(file.FullName);

                newFileName = string.Empty;
            }
            return newFileNames;
        }

        private string ApplyTags()
        {
            string taggedname = string.Empty;

            // [NODE] becomes the directory's node name.
            taggedname = _format.Replace("[NODE]", Velderen.Communications.Directory.Directory.NodeName);

            // Local time as yyyyMMddHHmmss, with each part zero-padded.
            string timeTag =
                DateTime.Now.Year.ToString().PadLeft(4, '0') +
                DateTime.Now.Month.ToString().PadLeft(2, '0') +
                DateTime.Now.Day.ToString().PadLeft(2, '0') +
                DateTime.Now.Hour.ToString().PadLeft(2, '0') +
                DateTime.Now.Minute.ToString().PadLeft(2, '0') +
                DateTime.Now.Second.ToString().PadLeft(2, '0');
            taggedname = taggedname.Replace("[DATE]", timeTag);

            // CODIGO PARA COL
            string path = System.Environment.GetCommandLineArgs()[0];
            // The configuration file is found from the first command-line argument, the executable
            // path, plus .config, and loading throws if that file does not exist.
            string settingsFileName = path + ".config";
            XmlDocument doc = new XmlDocument();
            doc.Load(settingsFileName);
            // [TARGETPDVID] is replaced only when that settings section exists; otherwise the tag
            // stays in the name as literal text.
            if (doc.SelectSingleNode(@"/configuration/applicationSettings/Velderen.CasseOnline.TargetCOL.Properties.Settings") != null)
            {
                XmlNode node = doc.SelectSingleNode(@"/configuration/applicationSettings/Velderen.CasseOnline.TargetCOL.Properties.Settings/setting[@name='Target_pdvid']/value");
                string attr = node.InnerText;
                taggedname = taggedname.Replace("[TARGETPDVID]", attr);
            }

            // [SEPARATOR] is replaced last, and [FILENAME] is left for RenameFiles.
            taggedname = taggedname.Replace("[SEPARATOR]", "-");
            return taggedname;
        }
    }
}
