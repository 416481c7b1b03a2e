using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A prize box of a gacha set, opened with its token (an inventory item; the token's store item
    /// sells it). On the wire {name, token, displayName, desc, banner, bg, openImage, closedImage,
    /// tokenImage, prizes, featured, visibleIfCantBuy, min, max, end, freePeriod, freeAt}: a pick
    /// draws min to max of the possible prizes; end is the posix time the box goes, 0 for never. A
    /// box with a free period gives a token free once per period; freeAt is when the next one may be
    /// claimed.
    /// </summary>
    public class GachaBox
    {
        public enum Free
        {
            No,
            Available,
            Waiting,
            WatchAd,
            WatchAgain,
            NORMAL = No,
            FREE_AVAILABLE = Available,
        }

        /// <summary>The hard currency price of one token.</summary>
        public class Price
        {
            public readonly int Cost;

            public Price(int cost)
            {
                Cost = cost;
            }
        }

        readonly int _freePeriod;

        public string Name { get; private set; }
        public string Token { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public string BannerText { get; private set; }
        public string BackgroundImage { get; private set; }
        public string OpenImage { get; private set; }
        public string ClosedImage { get; private set; }
        public string TokenImage { get; private set; }
        public List<RedeemerItem> PossiblePrizes { get; private set; }
        public List<RedeemerItem> BoxFeaturedPrizes { get; private set; }
        public bool VisibleIfCantBuy { get; private set; }
        public int MinItems { get; private set; }
        public int MaxItems { get; private set; }
        public int EndTime { get; private set; }
        public int FreeTime { get; internal set; }
        public GachaSet Set { get; private set; }
        public string Group { get { return Set.Name; } }

        public GachaBox(GachaSet set, Hashtable data)
        {
            Set = set;
            Name = Dot.String("name", data, string.Empty);
            Token = Dot.String("token", data, string.Empty);
            DisplayName = Dot.String("displayName", data, string.Empty);
            Description = Dot.String("desc", data, string.Empty);
            BannerText = Dot.String("banner", data, string.Empty);
            BackgroundImage = Dot.String("bg", data, string.Empty);
            OpenImage = Dot.String("openImage", data, string.Empty);
            ClosedImage = Dot.String("closedImage", data, string.Empty);
            TokenImage = Dot.String("tokenImage", data, string.Empty);
            PossiblePrizes = Dot.List<RedeemerItem>("prizes", data, new List<RedeemerItem>());
            BoxFeaturedPrizes = Dot.List<RedeemerItem>("featured", data, new List<RedeemerItem>());
            VisibleIfCantBuy = Dot.Bool("visibleIfCantBuy", data, false);
            MinItems = Dot.Integer("min", data, 1);
            MaxItems = Dot.Integer("max", data, MinItems);
            EndTime = Dot.Integer("end", data, 0);
            _freePeriod = Dot.Integer("freePeriod", data, 0);
            FreeTime = Dot.Integer("freeAt", data, 0);
        }

        public bool IsFreeBox
        {
            get { return _freePeriod > 0; }
        }

        public int FreeSecondsRemaining
        {
            get { return System.Math.Max(0, FreeTime - Time.Now); }
        }

        public Free FreeState
        {
            get { return !IsFreeBox ? Free.No : FreeSecondsRemaining > 0 ? Free.Waiting : Free.Available; }
        }

        /// <summary>From the token's store item: the cheapest hard currency pricing, 0 when there is none.</summary>
        public Price HardCurrency
        {
            get
            {
                int cost = 0;
                GameStoreItem item = Hub.Instance.GameStoreManager.GetItem(Token);
                if (item != null)
                {
                    foreach (GameStorePricing pricing in item.Pricings)
                    {
                        RedeemerItem hc = pricing.IsValid ? pricing.Buy.Find(r => r.Type == "res" && r.Data == "hc") : null;
                        if (hc != null && (cost == 0 || hc.Quantity < cost))
                        {
                            cost = hc.Quantity;
                        }
                    }
                }
                return new Price(cost);
            }
        }
    }
}
