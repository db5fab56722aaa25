namespace Velderen.Common.FileSystem
{
    public enum FileAction
    {
        Rename,
        Append,
        Overwrite
    }

    /// <summary>
    /// Specifies a <see cref="FileChangedHandler"/> delegate.
    /// </summary>
    public delegate void FileChangedHandler(object sender, FileEventArgs args);
}
