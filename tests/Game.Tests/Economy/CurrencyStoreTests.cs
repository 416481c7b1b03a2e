/*
 * Opens the currency store in a full game session and taps the first pack's buy button. The answer
 * comes back unpaid. While the error popup is up the table is empty, the server-transaction
 * blocker is down and hc stays at 50. Dismissing the popup brings the tiles back.
 */
using System.Linq;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace EconomyTests
{
    [Collection("FrameLoop")]
    public class CurrencyStoreTests
    {
        /// <summary>
        /// Keeps only packages whose direct parent is named "Table", and returns an empty array
        /// while that table is cleared.
        /// </summary>
        static CurrencyPackage[] Tiles(WindowManager.WindowInfo store)
        {
            return store.window.GetComponentsInChildren<CurrencyPackage>().Where(p => p.transform.parent.name == "Table").ToArray();
        }

        [Fact]
        public void BuyingAPackIsAnsweredUnpaidAndTheStoreShowsTheFailure()
        {
            using (Session game = Session.StartGame())
            {
                WindowManager.WindowInfo store = WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
                Session.RunUntil(() => Session.IsOpen(store));
                CurrencyPackage tile = Tiles(store).First();
                Assert.Equal("0.99", EB.Util.FindComponent<UILabel>(tile.gameObject, "ProductCostLabel").text);

                UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(tile.gameObject, "BuyButton").gameObject);
                WindowManager.WindowInfo popup = null;
                // The assignment inside the condition leaves popup holding the window that was
                // found open.
                Session.RunUntil(() => Session.IsOpen(popup = WindowManager.Instance.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup")));

                // The tiles are gone while the failure is on screen.
                Assert.Empty(Tiles(store));
                Assert.False(BusyBlockerManager.Instance.CheckBlocker(FastBlockerFlag.ServerTransaction));
                Assert.Equal(50, game.Hub.ResourcesManager.GetAmount("hc"));

                // The tiles come back when the error is dismissed.
                UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(popup.window.gameObject, "Button0").gameObject);
                Session.RunUntil(() => Tiles(store).Length > 0);
            }
        }
    }
}
