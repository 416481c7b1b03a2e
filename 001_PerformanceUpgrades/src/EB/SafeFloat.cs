using System;

namespace EB
{
    /// <summary>
    /// A float kept masked in memory, so it cannot be found and changed by a plain memory search.
    /// It reads and writes like a float.
    /// </summary>
    public struct SafeFloat
    {
        static int _seed;

        readonly int _key;
        readonly int _masked;

        public SafeFloat(float value)
        {
            _key = unchecked(++_seed * -1640531535);
            _masked = BitConverter.SingleToInt32Bits(value) ^ _key;
        }

        public float Value { get { return BitConverter.Int32BitsToSingle(_masked ^ _key); } }

        public static implicit operator SafeFloat(float value)
        {
            return new SafeFloat(value);
        }

        public static implicit operator float(SafeFloat value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
