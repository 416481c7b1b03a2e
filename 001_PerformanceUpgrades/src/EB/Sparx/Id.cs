using System;
using System.Globalization;

namespace EB.Sparx
{
    /// <summary>
    /// A user's (or crew's) id on the server. Two Ids are equal when their values are, so an Id
    /// works as a dictionary key and with ==.
    /// </summary>
    public class Id
    {
        /// <summary>No user.</summary>
        public static readonly Id Null = new Id(0L);
        /// <summary>The player while not logged in.</summary>
        public static readonly Id Offline = new Id(-1L);

        public long Value { get; private set; }

        /// <summary>A real user's id (not Null or Offline).</summary>
        public bool IsValid { get { return Value > 0; } }

        /// <summary>From a server value: a number, or its text (as in a saved table's keys).</summary>
        public Id(object value)
        {
            if (value is string)
            {
                long parsed;
                Value = long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : 0L;
            }
            else
            {
                Value = value != null ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : 0L;
            }
        }

        public override bool Equals(object obj)
        {
            Id other = obj as Id;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(Id a, Id b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Id a, Id b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
