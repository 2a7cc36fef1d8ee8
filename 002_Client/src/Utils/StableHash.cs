namespace Client.Utils
{
    /// <summary>
    /// A string hash that is the same on every device and run (64-bit FNV-1a over the UTF-16
    /// code units), for seeds that all clients of a match must share.
    /// </summary>
    public static class StableHash
    {
        private const ulong OffsetBasis = 14695981039346656037UL;
        private const ulong Prime = 1099511628211UL;

        public static ulong Of(string text)
        {
            ulong hash = OffsetBasis;
            if (text == null)
            {
                return hash;
            }

            for (int i = 0; i < text.Length; i++)
            {
                hash ^= text[i];
                hash *= Prime;
            }

            return hash;
        }
    }
}
