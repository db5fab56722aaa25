/*
 * Callbacks for remote file and directory work: entries, filtering, overwrite decisions,
 * completion, directory and file changes, locks, copies, moves and properties. OnFilter,
 * OnOverwrite and OnLockToken take arrays the handler can write into, so the caller reads its
 * answer.
 */
namespace Ibe200.Database
{
    public interface IExtendedCommands
    {
        void OnEntry(byte[] data, string name, long size, int type);
        void OnFilter(string[] paths, bool[] accept);
        void OnOverwrite(int index, bool[] accept);
        void OnComplete(int count);
        void OnError(int errorCode, string description);
        void OnDirectoryCreated(string path);
        void OnDirectoryRemoved(string path);
        void OnListEntry(string path, string name, string value, bool isDirectory);
        void OnFileDeleted(string path);
        void OnLockToken(string path, string[] lockToken);
        void OnFileLocked(string path);
        void OnFileUnlocked(string path);
        void OnFileCopied(string path);
        void OnFileMoved(string oldPath, string newPath);
        void OnProperty(string path, string name, string value, bool isSet);
        void OnPropertyStatus(string name, string status);
    }
}
