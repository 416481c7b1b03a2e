using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A promotion shown to the player, {title, item_desc, featured, offered, display, small_img, exp,
    /// placement} on the wire: FeaturedItems are the redeemers it shows (the first is the headline),
    /// OfferedItems what it includes; exp is the posix time it ends, 0 for never; placement names the
    /// screen it is shown on.
    /// </summary>
    public class Offer
    {
        public string OfferTitle { get; private set; }
        public string OfferDesc { get; private set; }
        public List<RedeemerItem> FeaturedItems { get; private set; }
        public List<RedeemerItem> OfferedItems { get; private set; }
        public bool DisplayOffer { get; private set; }
        public string SmallImgPath { get; private set; }
        public int OfferExpireTime { get; private set; }

        internal readonly string Placement;

        public Offer(Hashtable data)
        {
            OfferTitle = Dot.String("title", data, string.Empty);
            OfferDesc = Dot.String("item_desc", data, string.Empty);
            FeaturedItems = Dot.List<RedeemerItem>("featured", data, new List<RedeemerItem>());
            OfferedItems = Dot.List<RedeemerItem>("offered", data, null);
            DisplayOffer = Dot.Bool("display", data, false);
            SmallImgPath = Dot.String("small_img", data, string.Empty);
            OfferExpireTime = Dot.Integer("exp", data, 0);
            Placement = Dot.String("placement", data, string.Empty);
        }
    }
}
