using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A box of prizes waiting for the player to claim it, {id, from, items, exp} on the wire: From
    /// names what it came from (e.g. an event), exp is the posix time it goes, 0 for never.
    /// </summary>
    public class PrizeBox
    {
        readonly int _expiry;

        public string Id { get; private set; }
        public string From { get; private set; }
        public List<RedeemerItem> Items { get; private set; }
        public bool Claimed { get; internal set; }

        public PrizeBox(Hashtable data)
        {
            Id = Dot.String("id", data, null);
            From = Dot.String("from", data, string.Empty);
            Items = Dot.List<RedeemerItem>("items", data, new List<RedeemerItem>());
            _expiry = Dot.Integer("exp", data, 0);
        }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Id) && (_expiry == 0 || _expiry > Time.Now); }
        }

        public int SecondsRemainingUntilExpiry
        {
            get { return _expiry == 0 ? 0 : System.Math.Max(0, _expiry - Time.Now); }
        }

        public override string ToString()
        {
            return "PrizeBox " + Id + " from " + From + " (" + Items.Count + " items)";
        }
    }
}
