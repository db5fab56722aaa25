/*
 * Carries the name of a file along with an event, read-only through FileName once constructed.
 */
using System;

namespace Velderen.Common.FileSystem
{
    public class FileEventArgs : EventArgs
    {
        private string fileName;

        public FileEventArgs(string fileName)
        {
            this.fileName = fileName;
        }

        public string FileName
        {
            get { return this.fileName; }
        }

    }
}
