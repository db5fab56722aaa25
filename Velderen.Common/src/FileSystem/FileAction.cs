namespace Velderen.Common.FileSystem
{
    public enum FileAction
    {
        Rename,
        Append,
        Overwrite,
        None,
        AddOnly,
        Move,
        Copy,
        Delete,
        Safe,
        AddExtension,
        Skip,
        AppendCurrentTime,
        CreateTimestamp,
        AppendToExisting = Append
    }

    /// <summary>
    /// Specifies a <see cref="FileChangedHandler"/> delegate.
    /// </summary>
    public delegate void FileChangedHandler(object sender, FileEventArgs args);
}
