/*
 * Pairs a folder type with a client folder and a standard folder.
 */
namespace Velderen.LORVENIA.Common.Models
{
    public class FoldersIn
    {
        public FeFolderType Type { get; set; }
        public string ClientFolder { get; set; }
        public string StandardFolder { get; set; }
    }
}
