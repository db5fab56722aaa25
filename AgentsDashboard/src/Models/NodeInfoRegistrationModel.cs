/*
 * Describes the node registration record kept as JSON. The constructor gives every property except
 * NodeLicense a non-null default, so a fresh record can be saved, and its folder lists filled,
 * without null checks.
 */
using AgentsDashboard.EventAggregator;
using AgentManager.BLL.Tools;
using Serilog;
using System;
using System.Collections.Generic;

namespace AgentsDashboard.Models
{
    public class NodeInfoRegistrationModel
    {
        public NodeInfoRegistrationModel()
        {
            FileName = string.Empty;
            NodeGuid = Guid.Empty.ToString();
            NodeName = string.Empty;
            FoldersIn = new List<LinkedFolders>();
            FoldersOut = new List<LinkedFolders>();
            PartitaIva = "0";
        }

        public string FileName { get; set; }

        public string PartitaIva { get; set; }

        public List<LinkedFolders> FoldersIn { get; set; }

        public List<LinkedFolders> FoldersOut { get; set; }

        public string NodeGuid { get; set; }

        public string NodeName { get; set; }

        public string NodeLicense { get; set; }
    }

    /// <summary>
    /// Uses public fields, which Json.NET serializes just as it does properties, so they appear in
    /// the saved record beside the model's properties.
    /// </summary>
    public class LinkedFolders
    {
        public TypeFolder Type;
        public string ClientFolder;
        public string StandardFolder;
    }
}
