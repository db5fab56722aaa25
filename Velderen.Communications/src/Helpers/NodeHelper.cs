namespace Velderen.Communications.Helpers
{
    public static class NodeHelper
    {
        /// <summary>
        /// Replaces the [NODE] field of a configured path or name with this node's directory name.
        /// </summary>
        public static string HandleDynamicFields(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("[NODE]", Directory.Directory.NodeName);
        }
    }
}
