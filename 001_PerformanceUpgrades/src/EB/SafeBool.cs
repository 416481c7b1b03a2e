namespace EB
{
    /// <summary>
    /// A bool kept masked in memory, so it cannot be found and flipped by a plain memory search.
    /// It reads and writes like a bool.
    /// </summary>
    public struct SafeBool
    {
        static int _seed;

        readonly int _key;
        readonly int _masked;

        public SafeBool(bool value)
        {
            _key = unchecked(++_seed * -1640531535);
            _masked = (value ? 1 : 0) ^ _key;
        }

        public bool Value { get { return ((_masked ^ _key) & 1) != 0; } }

        public static implicit operator SafeBool(bool value)
        {
            return new SafeBool(value);
        }

        public static implicit operator bool(SafeBool value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
