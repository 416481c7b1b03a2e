namespace EB
{
    /// <summary>
    /// An int kept masked in memory, so it cannot be found and changed by a plain memory search.
    /// It reads and writes like an int.
    /// </summary>
    public struct SafeInt
    {
        static int _seed;

        readonly int _key;
        readonly int _masked;

        public SafeInt(int value)
        {
            _key = unchecked(++_seed * -1640531535);
            _masked = value ^ _key;
        }

        public int Value { get { return _masked ^ _key; } }

        public static implicit operator SafeInt(int value)
        {
            return new SafeInt(value);
        }

        public static implicit operator int(SafeInt value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
