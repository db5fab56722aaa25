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
            int i = assemblyQualifiedName.IndexOf(',', 0);
            i = assemblyQualifiedName.IndexOf(',', i + 1);
            return assemblyQualifiedName.Substring(0, i);
        }
    }
}
