/*
 * Keeps the player's offers, read from the login data's "offers" table, and filters them by screen
 * and expiry for the caller. Connect rebuilds the dictionary from scratch, so offers from an
 * earlier session do not linger, while Disconnect leaves them in place.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>The promotions running for the player, by id, from the login data ("offers": {id: offer}).</summary>
    public class OffersManager : SubSystem
    {
        public Dictionary<string, Offer> Offers { get; private set; }

        public OffersManager()
        {
            Offers = new Dictionary<string, Offer>();
        }

        public override void Connect()
        {
            Offers = new Dictionary<string, Offer>();
            foreach (DictionaryEntry entry in Dot.Object("offers", Hub.LoginManager.LoginData, Dot.EmptyObject))
            {
                // Each key of the "offers" table becomes the offer's id; a value that is not a
                // table reaches Offer as null.
                Offers[(string)entry.Key] = new Offer(entry.Value as Hashtable);
            }
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        /// <summary>The running offers placed on the named screen.</summary>
        public List<Offer> GetOffers(string placement)
        {
            // A new list on every call, empty when nothing matches.
            List<Offer> offers = new List<Offer>();
            foreach (Offer offer in Offers.Values)
            {
                // An exp of 0 never expires; with exp 100 the offer is kept while Time.Now is 99
                // and dropped from 100 on.
                if (offer.Placement == placement && (offer.OfferExpireTime == 0 || offer.OfferExpireTime > Time.Now))
                {
                    offers.Add(offer);
                }
            }
            return offers;
        }
    }
}
