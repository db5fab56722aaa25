/*
 * Path-change callbacks for directory creation and removal, file deletion and renaming, and
 * directory change, plus parameterless OnStart and OnComplete.
 */
namespace Ibe200.Database
{
    public interface IPathCommands
    {
        void OnError(int errorCode, string description);
        void OnDirectoryCreated(string path);
        void OnDirectoryRemoved(string path);
        void OnFileDeleted(string path);
        void OnFileRenamed(string path);
        void OnDirectoryChanged(string path);
        void OnStart();
        void OnComplete();
    }
}
