/*
 * Each Add sends its request at once, with no queue and no retries. The Redeemable always hears
 * back, even on failure.
 */
namespace EB.Sparx
{
    /// <summary>Sends each Redeemable added to its url and tells it the outcome.</summary>
    public class RedeemablesManager : SubSystem
    {
        public void Add(Redeemable redeemable)
        {
            Request request = Hub.ApiEndPoint.Post(redeemable.urlPath);
            foreach (System.Collections.DictionaryEntry entry in redeemable.Data)
            {
                // Keys are cast to string, so a Data entry with a non-string key throws
                // InvalidCastException before anything is sent.
                request.AddData((string)entry.Key, entry.Value);
            }
            request.numRetries = 0;
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    EB.Debug.LogError("Redeem at {0} failed: {1}", redeemable.urlPath, response.error);
                }
                ResultRedeemerResult outcome = new ResultRedeemerResult();
                outcome.result = new RedeemerResult();
                // The redeemed flag is false on a failed request, and also on success when the
                // reply lacks "redeemed". For example, a successful reply {redeemed: true} gives
                // true.
                outcome.result.redeemed = response.sucessful && Dot.Bool("redeemed", response.hashtable, false);
                redeemable.OnRedeemed(outcome);
            });
        }

        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }
    }
}
