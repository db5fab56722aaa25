/*
 * Holds one file-system entry: its name, directory, physical and virtual paths, an optional link
 * target, an attribute bit set and an optional EntryProvider. The flag tests read single bits of
 * the attributes, and two methods turn them into ls-style permission strings for files and for
 * directories.
 */
using Core;

namespace Ibe200.Database {
    internal class FileEntry {
        public const int ExecuteFlag = 1;
        public const int WriteFlag = 2;
        /// <summary>
        /// Flags are bits of _attributes; the default 65535 (AllPermissions) sets all low 16 bits,
        /// so each flag test is true until SetAttributes changes it.
        /// </summary>
        public const int ReadOnlyFlag = 256;
        public const int HiddenFlag = 512;
        public const int ArchiveFlag = 1024;
        public const int AllPermissions = 65535;
        private EntryProvider _provider;
        private string _name = "";
        private string _directoryPath = "";
        private string _physicalPath = "";
        private string _virtualPath = "";
        private string _linkTarget = "";
        private int _attributes = 65535;

        public FileEntry() {
        }

        public FileEntry(string name, string directoryPath, string physicalPath, string virtualPath, int attributes) {
            _name = name;
            _directoryPath = directoryPath;
            _physicalPath = physicalPath;
            _virtualPath = virtualPath;
            _attributes = attributes;
            _linkTarget = "";
        }

        public string GetName() {
            return _name;
        }

        public string GetDirectoryPath() {
            return _directoryPath;
        }

        public string GetPhysicalPath() {
            return _physicalPath;
        }

        public string GetVirtualPath() {
            // A null or empty virtual path is reported as the root "/".
            return !StringUtil.IsNullOrEmpty(_virtualPath) ? _virtualPath : "/";
        }

        public string GetLinkTarget() {
            return _linkTarget;
        }

        public int GetAttributes() {
            return _attributes;
        }

        public string GetDisplayName() {
            return _name;
        }

        public bool HasProvider() {
            // True only when a provider is set and its Resolve returns an object for this entry.
            return _provider?.Resolve(this) != null;
        }

        public void SetName(string name) {
            _name = name;
        }

        public void SetDirectoryPath(string directoryPath) {
            _directoryPath = directoryPath;
        }

        public void SetPhysicalPath(string physicalPath) {
            _physicalPath = physicalPath;
        }

        public void SetVirtualPath(string virtualPath) {
            _virtualPath = virtualPath;
        }

        public void SetLinkTarget(string linkTarget) {
            _linkTarget = linkTarget;
        }

        public void SetAttributes(int attributes) {
            _attributes = attributes;
        }

        public FileEntry Copy() {
            // The copy shares the same provider object.
            return new FileEntry(_name, _directoryPath, _physicalPath, _virtualPath, _attributes) { _linkTarget = _linkTarget, _provider = _provider };
        }

        public bool HasExecuteFlag() {
            return (_attributes & ExecuteFlag) == ExecuteFlag;
        }

        public bool HasWriteFlag() {
            return (_attributes & WriteFlag) == WriteFlag;
        }

        public bool IsReadOnly() {
            return (_attributes & ReadOnlyFlag) == ReadOnlyFlag;
        }

        public bool IsHidden() {
            return (_attributes & HiddenFlag) == HiddenFlag;
        }

        public bool IsArchived() {
            return (_attributes & ArchiveFlag) == ArchiveFlag;
        }

        public string GetFilePermissionString() {
            // Returns -rw-r--r-- when any of the read-only, archive or hidden bits is set, and
            // -r--r--r-- otherwise.
            return !IsReadOnly() && !IsArchived() && !IsHidden() ? "-r--r--r--" : "-rw-r--r--";
        }

        public string GetDirectoryPermissionString() {
            // A directory shows write permission when either the execute or the write bit is set.
            return !HasExecuteFlag() && !HasWriteFlag() ? "dr-xr-xr-x" : "drwxr-xr-x";
        }

        public EntryProvider GetProvider() {
            return _provider;
        }

        public void SetProvider(EntryProvider provider) {
            _provider = provider;
        }
    }
}
