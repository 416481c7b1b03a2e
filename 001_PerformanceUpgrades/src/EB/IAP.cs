using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

namespace EB
{
    /// <summary>Real-money purchases (in-app purchase).</summary>
    public static class IAP
    {
        /// <summary>
        /// A pack of hard currency sold for real money (a payout), {id, value, bonus, redeemers, cost,
        /// loc: {title, desc, …}, metadata, image, detailsImage, end, show, valid} on the wire: value is
        /// the hard currency it gives, bonus the part of it that is extra, redeemers what else comes with
        /// it, cost the price text of the platform's store; end is the posix time it is sold until, 0 for
        /// always.
        /// </summary>
        public class Item
        {
            public readonly string id;
            public readonly int value;
            public readonly int bonusCurrency;
            public readonly List<RedeemerItem> redeemers;
            public readonly string localizedCost;
            public readonly Hashtable locStrings;
            public readonly string localizedTitle;
            public readonly string localizedDesc;
            public readonly Hashtable metadata;
            public readonly string image;
            public readonly string detailsImage;
            public readonly bool show;
            public readonly bool valid;
            readonly int _end;

            public Item(Hashtable data)
            {
                id = Dot.String("id", data, null);
                value = Dot.Integer("value", data, 0);
                bonusCurrency = Dot.Integer("bonus", data, 0);
                redeemers = Dot.List<RedeemerItem>("redeemers", data, new List<RedeemerItem>());
                localizedCost = Dot.String("cost", data, string.Empty);
                locStrings = Dot.Object("loc", data, new Hashtable());
                localizedTitle = Dot.String("title", locStrings, string.Empty);
                localizedDesc = Dot.String("desc", locStrings, string.Empty);
                metadata = Dot.Object("metadata", data, new Hashtable());
                image = Dot.String("image", data, string.Empty);
                detailsImage = Dot.String("detailsImage", data, string.Empty);
                show = Dot.Bool("show", data, true);
                valid = Dot.Bool("valid", data, true);
                _end = Dot.Integer("end", data, 0);
            }

            public bool Expires
            {
                get { return _end > 0; }
            }

            public int SecondsRemaining
            {
                get { return Expires ? System.Math.Max(0, _end - Time.Now) : 0; }
            }
        }
    }
}
