namespace Bismuth.Framework.Net
{
    public static class NetworkUtil
    {
        /// <summary>
        /// FNV-1a over the UTF-16 chars: unlike string.GetHashCode, the same in every process.
        /// </summary>
        public static int GetSafeHashCode(string value)
        {
            uint hash = 2166136261;
            for (int i = 0; i < value.Length; i++)
            {
                hash = (hash ^ value[i]) * 16777619;
            }
            return (int)hash;
        }
    }
}
