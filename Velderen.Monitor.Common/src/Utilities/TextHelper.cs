namespace Velderen.Monitor.Common.Utilities
{
    public static class TextHelper
    {
        /// <summary>
        /// Returns the first text that is neither null nor empty, or null when there is none.
        /// </summary>
        public static string Coalesce(params string[] texts)
        {
            if (texts == null) return null;
            foreach (string text in texts)
            {
                if (!string.IsNullOrEmpty(text))
                    return text;
            }
            return null;
        }
    }
}
