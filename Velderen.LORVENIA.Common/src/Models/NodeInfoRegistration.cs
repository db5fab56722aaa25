/*
 * Describes a node's registration: file name, VAT number, identity and license, plus input and
 * output folder lists. The constructor creates both lists empty, so callers can add to them
 * without null checks.
 */
using System.Collections.Generic;

namespace Velderen.LORVENIA.Common.Models
{
    public class NodeInfoRegistration
    {
        public NodeInfoRegistration()
        {
            this.FoldersIn = new List<FoldersIn>();
            this.FoldersOut = new List<FoldersOut>();
        }

        public string FileName { get; set; }
        public string PartitaIva { get; set; }
        public List<FoldersIn> FoldersIn { get; set; }
        public List<FoldersOut> FoldersOut { get; set; }
        public string NodeGuid { get; set; }
        public string NodeName { get; set; }
        public string NodeLicense { get; set; }
    }
}
