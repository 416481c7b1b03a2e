using System.Collections.Generic;
using System.Linq;
using EB.Sparx;
using UnityEngine;
using Xunit;

namespace EconomyTests
{
    /// <summary>The in-game-currency store: the GameStoreManager against the server stand-in's store rules.</summary>
    [Collection("FrameLoop")]
    public class StoreTests : EconomyFixture
    {
        GameStoreManager Store { get { return Hub.GameStoreManager; } }

        [Fact]
        public void BuyingATokenTakesItsPriceAndTheCurrencyDisplayShowsWhatIsLeft()
        {
            GameObject go = new GameObject("HardCurrency");
            // Unity runs a component's Awake and OnEnable only once its object is active, so the
            // display is configured first and then activated.
            go.SetActive(false);
            CurrencyDisplay display = go.AddComponent<CurrencyDisplay>();
            display.displayLabel = go.AddComponent<UILabel>();
            display.currencyType = CurrencyDisplay.CurrencyType.Hard;
            go.SetActive(true);
            // One frame lets the display fill its label from the resources.
            FrameLoop.Step(0.02f);
            Assert.Equal("50", display.displayLabel.text);

            GameStorePricing pricing = Store.GetItem("gacha_token_basic").Pricings[0];
            var bought = Wait(cb => Store.BuyItem(new GameStoreBuyOrder(pricing), cb));

            Assert.Null(bought.Item1);
            Assert.Contains(bought.Item2, r => r.Type == "gs" && r.Data == "gacha_token_basic" && r.Quantity == 1);
            Assert.Equal(1, Hub.GachaManager.GetTokenCount("gacha_token_basic"));
            // The token costs 20 hc, so 50 drops to 30.
            Assert.Equal(30, Hub.ResourcesManager.GetAmount("hc"));
            Assert.Equal("30", display.displayLabel.text);
        }

        [Fact]
        public void ABuyTheResourcesCannotPayForIsRefusedAndChangesNothing()
        {
            GameStorePricing pricing = Store.GetItem("gacha_token_basic").Pricings[0];
            // Three tokens at 20 hc each make 60, more than the 50 held.
            var refused = Wait(cb => Store.BuyItems(new[] { new GameStoreBuyOrder(pricing, 3) }, cb));

            Assert.Equal("nsf", refused.Item1);
            Assert.Empty(refused.Item2);
            // A refused order changes neither the currency nor the tokens.
            Assert.Equal(50, Hub.ResourcesManager.GetAmount("hc"));
            Assert.Equal(0, Hub.GachaManager.GetTokenCount("gacha_token_basic"));
        }

        [Fact]
        public void ABoughtStickerSetKeepsItsReceiptAndIsUsedOnceItsRewardIsUsedFromTheInventory()
        {
            GameStoreItem set = StickerUtils.GetStickerSets().Single();
            Assert.False(StickerUtils.IsStickerSetBought(set));
            // The start inventory is one sticker short of the set.
            Request request = Hub.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
            request.AddData("upgradePart", "stc_basalt_rs");
            Hub.ApiEndPoint.Service(request, null);
            // With the start inventory's other sticker, this makes the set complete.
            RunUntil(() => Hub.InventoryManager.GetCount("stc_basalt_rs") == 1);
            StickerUtils stickers = new GameObject("StickerUtils").AddComponent<StickerUtils>();
            // The sentinel differs from null, which is what success reports.
            string error = "none yet";
            stickers.BuyStickerSet(new List<GameStoreItem> { set }, stickers, (ok, err, redeemers) => error = err);
            RunUntil(() => error != "none yet");

            Assert.Null(error);
            Assert.True(StickerUtils.IsStickerSetBoughtAndNotUsed(set));
            // The set's stickers were consumed by the buy.
            Assert.Equal(0, Hub.InventoryManager.GetCount("stc_vireo_gt"));
            GameStoreItem reward = StickerUtils.GetStickerSetInventoryRewardItems(set).Single();

            error = "none yet";
            stickers.BuyStickerSet(new List<GameStoreItem> { set }, stickers, (ok, err, redeemers) => error = err);
            RunUntil(() => error != "none yet");
            // The receipt is kept, so the same set cannot be bought twice.
            Assert.StartsWith("already bought", error);

            var used = Wait(cb => Store.UseItem(reward, null, cb));
            Assert.Null(used.Item1);
            // Using the set's reward grants its car.
            Assert.Contains(used.Item2, r => r.Type == "car" && r.Data == "car_attribute_kestrel_s");
            Assert.True(StickerUtils.IsStickerSetBoughtAndUsed(set));
            // The reward was used up by the first use.
            Assert.StartsWith("not enough", Wait(cb => Store.UseItems(new[] { reward }, null, cb)).Item1);
        }

        [Fact]
        public void SellingGivesTheSellPriceBackForItemsInTheInventoryOnly()
        {
            GameStorePricing pricing = Store.GetItem("engine_c1_v1").Pricings[0];
            Assert.Null(Wait(cb => Store.BuyItem(new GameStoreBuyOrder(pricing), cb)).Item1);

            var sold = Wait(cb => Store.SellItems(new[] { new GameStoreSellOrder(pricing, 1) }, cb));

            Assert.Null(sold.Item1);
            // Bought for 800 coins and sold for 200, from 5000: 4400.
            Assert.Equal(5000 - 800 + 200, Hub.ResourcesManager.GetAmount("sc"));
            Assert.Equal(0, Hub.InventoryManager.GetCount("engine_c1_v1"));
            // The inventory no longer holds the part, so a second sale is refused.
            Assert.StartsWith("not enough", Wait(cb => Store.SellItems(new[] { new GameStoreSellOrder(pricing, 1) }, cb)).Item1);
        }
    }
}
