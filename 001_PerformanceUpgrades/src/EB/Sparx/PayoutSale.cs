/*
 * Holds the banner of a currency-pack sale; PaymentsManager builds one only when its payments data
 * has a "sale" table.
 */
using System.Collections;

namespace EB.Sparx
{
    /// <summary>A sale on the currency packs, {banner: {title, image}} on the wire.</summary>
    public class PayoutSale
    {
        public class SaleBanner
        {
            public readonly string Title;
            public readonly string Image;

            public SaleBanner(Hashtable data)
            {
                Title = Dot.String("title", data, string.Empty);
                Image = Dot.String("image", data, string.Empty);
            }
        }

        public readonly SaleBanner Banner;

        public PayoutSale(Hashtable data)
        {
            // A missing banner still yields a SaleBanner with empty title and image, so Banner is
            // never null.
            Banner = new SaleBanner(Dot.Object("banner", data, new Hashtable()));
        }
    }
}
