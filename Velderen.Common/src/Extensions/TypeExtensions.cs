namespace Velderen.Common.Extensions
{
    public static class TypeExtensions
    {
        public static string GetSimpleName(this System.Type type)
        {
            string aqn = type.AssemblyQualifiedName;
            return GetSimpleName(aqn);
        }

        public static string GetSimpleName(string assemblyQualifiedName)
        {
            // Remove the version, culture, and public key token, if they exist
            int i = IndexOfTopLevelComma(assemblyQualifiedName);
            // A name without a comma outside brackets is returned unchanged.
            if (i < 0)
                return assemblyQualifiedName;
            i = assemblyQualifiedName.IndexOf(',', i + 1);
            return i < 0 ? assemblyQualifiedName : assemblyQualifiedName.Substring(0, i);
        }

        private static int IndexOfTopLevelComma(string s)
        {
            int depth = 0;
            for (int j = 0; j < s.Length; j++)
            {
                char c = s[j];
                // The bracket depth rises and falls around generic arguments, so only a comma at
                // depth zero counts.
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == ',' && depth == 0) return j;
            }
            return -1;
        }
    }
}
