using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// One way to buy or sell a store item, {id, buy, sale, sell, bonus, exp} on the wire: Buy is what
    /// it costs, Sale the price it had before the sale (empty when not on sale), Bonus what comes with
    /// the purchase besides the item's own redeemers, Sell what selling one gives back. ExpiryTime is
    /// the posix time it ends, 0 for never. A pricing without data (or of no item) can't be used.
    /// </summary>
    public class GameStorePricing
    {
        public readonly List<GameStoreTag> Tags;
        public string PricingID { get; private set; }
        public List<RedeemerItem> Buy { get; private set; }
        public List<RedeemerItem> Sale { get; private set; }
        public List<RedeemerItem> Sell { get; private set; }
        public List<RedeemerItem> Bonus { get; private set; }
        public int ExpiryTime { get; private set; }

        /// <summary>The store item this pricing belongs to.</summary>
        internal string ItemName;

        public GameStorePricing(List<GameStoreTag> tags, Hashtable data)
        {
            Tags = tags;
            PricingID = Dot.String("id", data, null);
            Buy = Dot.List<RedeemerItem>("buy", data, new List<RedeemerItem>());
            Sale = Dot.List<RedeemerItem>("sale", data, new List<RedeemerItem>());
            Sell = Dot.List<RedeemerItem>("sell", data, new List<RedeemerItem>());
            Bonus = Dot.List<RedeemerItem>("bonus", data, new List<RedeemerItem>());
            ExpiryTime = Dot.Integer("exp", data, 0);
        }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(PricingID) && ItemName != null && (ExpiryTime == 0 || ExpiryTime > Time.Now); }
        }
    }
}
