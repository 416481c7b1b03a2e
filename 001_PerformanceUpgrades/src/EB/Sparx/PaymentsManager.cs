using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// Billing: the currency packs sold for real money, the bonus items every pack comes with and the
    /// running sale, from the login data ("payments": {payouts, bonusItems, sale}). PurchaseOffer asks
    /// the server to charge for a pack (POST /payments/purchase {id}); the outcome goes to the open
    /// windows as the broadcast "OnOfferPurchaseSuceeded" (the pack) or "OnOfferPurchaseFailed" (the
    /// error).
    /// </summary>
    public class PaymentsManager : SubSystem
    {
        public List<EB.IAP.Item> Payouts { get; private set; }
        public List<RedeemerItem> BonusItems { get; private set; }
        public PayoutSale Sale { get; private set; }

        public PaymentsManager()
        {
            Payouts = new List<EB.IAP.Item>();
        }

        public override void Connect()
        {
            Hashtable payments = Dot.Object("payments", Hub.LoginManager.LoginData, Dot.EmptyObject);
            Payouts = Dot.List<EB.IAP.Item>("payouts", payments, new List<EB.IAP.Item>());
            BonusItems = Dot.List<RedeemerItem>("bonusItems", payments, null);
            Hashtable sale = Dot.Object("sale", payments, null);
            Sale = sale != null ? new PayoutSale(sale) : null;
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public void PurchaseOffer(EB.IAP.Item item)
        {
            Request request = Hub.ApiEndPoint.Post("/payments/purchase");
            request.AddData("id", item.id);
            request.AddData("nonce", Nonce.Generate());
            request.numRetries = 0;
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (WindowManager.Instance == null)
                {
                    return;
                }
                if (response.sucessful)
                {
                    WindowManager.Instance.BroadcastToWindows("OnOfferPurchaseSuceeded", item);
                }
                else
                {
                    WindowManager.Instance.BroadcastToWindows("OnOfferPurchaseFailed", response.error.ToString());
                }
            });
        }
    }
}
