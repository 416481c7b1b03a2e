/*
 * Keeps a list of unclaimed boxes. Connect assigns it a new list from the login reply without
 * raising DataChanged, and Async appends to it. Both ClaimBox overloads and ClaimAll go through
 * Claim, which posts the ids and matches the reply's "claimed" entries back to boxes by id. Only
 * boxes still in the list are marked, removed and reported. BoxesClaimed fires before the caller's
 * callback, and on a failed request the callback gets null in place of a list.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The player's unclaimed prize boxes: from the login data ("prizes": [boxes]) and the server's
    /// "added" pushes ({box}), each raising DataChanged. Claiming (POST /prizes/claim {ids}) grants
    /// the boxes' items on the server; the boxes claimed leave UnclaimedBoxes and BoxesClaimed
    /// reports them.
    /// </summary>
    public class PrizesManager : SubSystem
    {
        public List<PrizeBox> UnclaimedBoxes { get; private set; }

        public event EB.Action DataChanged;
        public event EB.Action<List<PrizeClaimUpdate>> BoxesClaimed;

        public PrizesManager()
        {
            UnclaimedBoxes = new List<PrizeBox>();
        }

        public override void Connect()
        {
            // Boxes from an earlier session are dropped here, since the list is assigned anew
            // rather than merged.
            UnclaimedBoxes = Dot.List<PrizeBox>("prizes", Hub.LoginManager.LoginData, new List<PrizeBox>());
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
            if (message == "added")
            {
                // A push without "box" still adds a box, built from an empty table.
                UnclaimedBoxes.Add(new PrizeBox(Dot.Object("box", payload, Dot.EmptyObject)));
                if (DataChanged != null)
                {
                    DataChanged();
                }
            }
        }

        /// <summary>The callback gets the prizes, or null when the claim failed.</summary>
        public void ClaimBox(PrizeBox box, EB.Action<List<Prize>> callback)
        {
            ClaimBox(box.Id, callback);
        }

        public void ClaimBox(string id, EB.Action<List<Prize>> callback)
        {
            // Null stays null on failure. The result is an empty list when the reply matched no
            // box still held here, and otherwise the first update's prizes.
            Claim(new ArrayList { id }, updates => callback(updates == null ? null : updates.Count > 0 ? updates[0].Prizes : new List<Prize>()));
        }

        /// <summary>The callback gets how many boxes were claimed.</summary>
        public void ClaimAll(EB.Action<int> callback)
        {
            // The ids are taken from the list as it is now. Boxes pushed while the request is out
            // are not part of this claim, and an empty list still sends a request with no ids.
            ArrayList ids = new ArrayList();
            foreach (PrizeBox box in UnclaimedBoxes)
            {
                ids.Add(box.Id);
            }
            // The count is boxes matched and removed, so it is 0 both on failure and when no
            // claimed id matched a held box.
            Claim(ids, updates => callback(updates == null ? 0 : updates.Count));
        }

        void Claim(ArrayList ids, EB.Action<List<PrizeClaimUpdate>> done)
        {
            Request request = Hub.ApiEndPoint.Post("/prizes/claim");
            request.AddData("ids", ids);
            request.AddData("nonce", Nonce.Generate());
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    EB.Debug.LogError("Prize claim failed: {0}", response.error);
                    done(null);
                    return;
                }
                List<PrizeClaimUpdate> updates = new List<PrizeClaimUpdate>();
                foreach (object claimed in Dot.Array("claimed", response.hashtable, Dot.EmptyArray))
                {
                    string id = Dot.String("id", claimed, null);
                    // Claimed entries whose id is no longer in the list are skipped and appear in
                    // no update.
                    PrizeBox box = UnclaimedBoxes.Find(b => b.Id == id);
                    if (box != null)
                    {
                        // The box is flagged, not only removed, so code still holding the object
                        // (such as a ClaimBox(box) caller) sees that it was claimed.
                        box.Claimed = true;
                        UnclaimedBoxes.Remove(box);
                        updates.Add(new PrizeClaimUpdate(box, Dot.List<Prize>("items", claimed, new List<Prize>())));
                    }
                }
                if (BoxesClaimed != null)
                {
                    BoxesClaimed(updates);
                }
                done(updates);
            });
        }
    }
}
