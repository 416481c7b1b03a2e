/*
 * Calls RunSufficientFundsChecks with hard, soft and up amounts and reads its result callback.
 * Each test runs inside a Session, so Hub.Instance and its ResourcesManager reflect the seeded
 * balances, and adds its own WindowManager for the popup. Button0 accepts the Generic_Popup offer
 * and Button1 turns it down.
 */
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;
using Results = CurrencyUIUtils.SufficientFundsCheckResults;

namespace WidgetsTests
{
    /// <summary>
    /// CurrencyUIUtils.RunSufficientFundsChecks against the server stand-in (the seed's player starts with 50 hc,
    /// 5000 sc and 100 up; 1 hc buys 100 sc), answering its Generic_Popup offers as the player would.
    /// </summary>
    [Collection("FrameLoop")]
    public class CurrencyUIUtilsTests
    {
        /// <summary>
        /// Finds the named button inside the Generic_Popup on the OverPopup layer and calls its
        /// UIEventListener onClick with the BoxCollider's object. The popup must already be open.
        /// </summary>
        static void Press(WindowManager windows, string button)
        {
            WindowManager.WindowInfo popup = windows.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup");
            GameObject collider = EB.Util.FindComponent<BoxCollider>(EB.Util.GetObjectExactMatch(popup.window.gameObject, button)).gameObject;
            UIEventListener.Get(collider).onClick(collider);
        }

        /// <summary>
        /// Steps frames until the popup exists, has a window and reaches Window.State.Open, so that
        /// Press has a button to find.
        /// </summary>
        static void RunUntilPopupIsOpen(WindowManager windows)
        {
            Session.RunUntil(() =>
            {
                WindowManager.WindowInfo popup = windows.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup");
                return popup != null && popup.window != null && popup.window.state == Window.State.Open;
            });
        }

        [Fact]
        public void GoesAheadAtOnceWhenThePlayerHasTheFunds()
        {
            using (new Session())
            {
                WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
                Results? result = null;
                // The amounts equal the seeded balances, so the result is set during the call
                // itself and no popup is opened.
                CurrencyUIUtils.RunSufficientFundsChecks(50, 5000, 100, r => result = r);
                Assert.Equal(Results.COMPLETED, result);
                Assert.False(windows.IsInStack(FastWindowLayer.OverPopup, "Generic_Popup"));
            }
        }

        [Fact]
        public void BuysTheMissingSoftCurrencyWhenThePlayerAgrees()
        {
            using (new Session())
            {
                WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
                Results? result = null;
                // 150 sc short: 2 hc (rounded up) are offered for it.
                CurrencyUIUtils.RunSufficientFundsChecks(0, 5150, 0, r => result = r);
                RunUntilPopupIsOpen(windows);
                // The check waits on the player's answer, so there is no result yet.
                Assert.Null(result);

                Press(windows, "Button0");
                Session.RunUntil(() => result != null);

                Assert.Equal(Results.COMPLETED, result);
                // 150 sc short at 100 sc per hc is 1.5 hc, rounded up to 2. So hc falls from 50 to
                // 48, and sc ends at the 5150 asked for.
                Assert.Equal(48, Hub.Instance.ResourcesManager.GetAmount("hc"));
                Assert.Equal(5150, Hub.Instance.ResourcesManager.GetAmount("sc"));
            }
        }

        [Fact]
        public void FailsWhenThePlayerTurnsTheOfferDown()
        {
            using (new Session())
            {
                WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
                Results? result = null;
                // 101 up against the seeded 100 leaves the player 1 up short, which opens an
                // offer.
                CurrencyUIUtils.RunSufficientFundsChecks(0, 0, 101, r => result = r);
                RunUntilPopupIsOpen(windows);

                Press(windows, "Button1");
                Session.RunUntil(() => result != null);

                Assert.Equal(Results.FAILED, result);
                // Declining leaves the hard currency untouched at 50.
                Assert.Equal(50, Hub.Instance.ResourcesManager.GetAmount("hc"));
            }
        }

        [Fact]
        public void OffersTheStoreWhenTheHardCurrencyIsShort()
        {
            using (new Session())
            {
                WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
                Results? result = null;
                // 49 hc plus 2 hc for the 150 sc short is more than the 50 held.
                CurrencyUIUtils.RunSufficientFundsChecks(49, 5150, 0, r => result = r);
                RunUntilPopupIsOpen(windows);

                Press(windows, "Button0");
                Session.RunUntil(() => result != null);

                // Accepting here sends the player to the store instead of completing the check.
                Assert.Equal(Results.SENT_TO_STORE, result);
            }
        }
    }
}
