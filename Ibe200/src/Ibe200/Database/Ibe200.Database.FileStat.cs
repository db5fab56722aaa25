/*
 * Holds one file's name, size, last-modified value and directory flag; the parameterless
 * constructor gives an empty name, zero size and time, and not a directory.
 */
namespace Ibe200.Database {
    internal class FileStat : CloneableBase {
        private string _name;
        private long _size;
        private long _lastModified;
        private bool _isDirectory;

        public FileStat(string name, long size, long lastModified, bool isDirectory) {
            _name = name;
            _size = size;
            _lastModified = lastModified;
            _isDirectory = isDirectory;
        }

        public FileStat() {
            _name = "";
            _size = 0L;
            _lastModified = 0L;
            _isDirectory = false;
        }

        public string GetName() {
            return _name;
        }

        public long GetSize() {
            return _size;
        }

        public long GetLastModified() {
            return _lastModified;
        }

        public bool IsDirectory() {
            return _isDirectory;
        }

        /// <summary>
        /// A shallow copy, which is enough since every field is a string or a value.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
