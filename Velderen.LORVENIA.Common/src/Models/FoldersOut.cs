/*
 * Pairs a client folder path with its folder type.
 */
namespace Velderen.LORVENIA.Common.Models
{
    public class FoldersOut
    {
        public string ClientFolder { get; set; }
        public FeFolderType Type { get; set; }
    }
}
