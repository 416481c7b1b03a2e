using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// An item of the in-game-currency store, {name, category, title, desc, image, enabled, redeemers,
    /// pricings} on the wire. Redeemers are what the item is worth: buying it, or using one from the
    /// inventory, grants them.
    /// </summary>
    public class GameStoreItem
    {
        public string Name { get; private set; }
        public string Category { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Image { get; private set; }
        public bool Enabled { get; private set; }
        public List<RedeemerItem> Redeemers { get; private set; }
        public List<GameStorePricing> Pricings { get; private set; }

        public GameStoreItem(Hashtable data)
        {
            Name = Dot.String("name", data, null);
            Category = Dot.String("category", data, string.Empty);
            Title = Dot.String("title", data, string.Empty);
            Description = Dot.String("desc", data, string.Empty);
            Image = Dot.String("image", data, string.Empty);
            Enabled = Dot.Bool("enabled", data, true);
            Redeemers = Dot.List<RedeemerItem>("redeemers", data, new List<RedeemerItem>());
            Pricings = new List<GameStorePricing>();
            foreach (object entry in Dot.Array("pricings", data, Dot.EmptyArray))
            {
                GameStorePricing pricing = new GameStorePricing(Dot.List<GameStoreTag>("tags", entry, new List<GameStoreTag>()), entry as Hashtable);
                pricing.ItemName = Name;
                Pricings.Add(pricing);
            }
        }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Name); }
        }
    }
}
