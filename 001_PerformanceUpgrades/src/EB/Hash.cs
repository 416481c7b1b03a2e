namespace EB
{
    public static class Hash
    {
        /// <summary>
        /// 32-bit FNV-1a over the string's UTF-16 code units: the same name always gives the same
        /// number on every run and machine (the data and the server compare these). Null gives 0.
        /// </summary>
        public static int StringHash(string s)
        {
            if (s == null)
            {
                return 0;
            }

            uint hash = 2166136261;
            foreach (char c in s)
            {
                hash = (hash ^ (c & 0xffu)) * 16777619;
                hash = (hash ^ (uint)(c >> 8)) * 16777619;
            }
            return (int)hash;
        }
    }
}
