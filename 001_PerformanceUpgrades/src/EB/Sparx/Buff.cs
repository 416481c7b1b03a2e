using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// A time-limited boost on the player's resources, {name, value, valueType, type, scope, params,
    /// exp} on the wire; exp is the posix time it ends.
    /// </summary>
    public class Buff
    {
        public readonly string localizedName;
        public readonly float value;
        public readonly string valueType;
        public readonly string buffType;
        public readonly string scope;
        public readonly Hashtable buffParams;
        readonly int _expiry;

        public Buff(Hashtable data)
        {
            localizedName = Dot.Loc("name", data, string.Empty);
            value = Dot.Single("value", data, 0f);
            valueType = Dot.String("valueType", data, string.Empty);
            buffType = Dot.String("type", data, string.Empty);
            scope = Dot.String("scope", data, string.Empty);
            buffParams = Dot.Object("params", data, new Hashtable());
            _expiry = Dot.Integer("exp", data, 0);
        }

        public bool IsExpired()
        {
            return GetExpiryCountdown() <= 0;
        }

        /// <summary>Seconds until it ends.</summary>
        public int GetExpiryCountdown()
        {
            return _expiry - Time.Now;
        }
    }
}
