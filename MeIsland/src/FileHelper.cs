using System.IO;

namespace MeIsland
{
    public static class FileHelper
    {
        public static string CleanPath(string path)
        {
            // Turns both kinds of slash into this system's separator, so mixed separators work anywhere.
            return path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
