namespace MeIsland
{
    public static class FileHelper
    {
        public static string CleanPath(string path)
        {
            // Turns forward slashes into backslashes, so mixed separators become backslash-only.
            return path.Replace('/', '\\');
        }
    }
}
