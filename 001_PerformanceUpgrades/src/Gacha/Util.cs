/*
 * Static helpers for the gacha screens. Box prices and sale state are looked up in the game store
 * by the box token. Car name and id are read from a pick result's item data, and container texture
 * paths are built from a box's numeric background image. Car prizes are detected by prize type,
 * and token counts and free claims are totalled across the sets that UITuning names for story,
 * briefcase, tutorial, event and default. The totals depend on whether a sequential tutorial is
 * running.
 */
using System;
using System.Collections;
using EB;
using EB.Sparx;
using Gacha;
using System.Linq;

namespace Gacha
{
    public static class Util
    {
        public static string BriefcaseSet = "briefcase";

        public static int GetHcCost(GachaBox gachaBox)
        {
            int hcCost = 0;
            GameStoreItem item = Hub.Instance.GameStoreManager.GetItem(gachaBox.Token);
            if (item != null)
            {
                // Below zero when the item has no hc price; 0 when the item is missing.
                FastUtils.GetCheapestGameStorePricing(item, "hc", out hcCost);
            }
            else
            {
                EB.Debug.LogError("no Game Store item " + gachaBox.Token);
            }

            return hcCost;
        }

        /// <summary>
        /// Same lookup as GetHcCost but for "sc" pricing. It returns 0 and logs an error when the
        /// store has no item for the token.
        /// </summary>
        public static int GetScCost(GachaBox gachaBox)
        {
            int scCost = 0;
            GameStoreItem item = Hub.Instance.GameStoreManager.GetItem(gachaBox.Token);
            if (item != null)
            {
                FastUtils.GetCheapestGameStorePricing(item, "sc", out scCost);
            }
            else
            {
                EB.Debug.LogError("no Game Store item " + gachaBox.Token);
            }

            return scCost;
        }

        /// <summary>
        /// expiryTime comes from the cheapest hc pricing whether or not a sale exists. It stays 0
        /// when no pricing is found. The result is true only when that pricing has at least one
        /// sale entry.
        /// </summary>
        public static bool HasSale(GachaBox gachaBox, out int expiryTime)
        {
            expiryTime = 0;
            GameStoreItem item = Hub.Instance.GameStoreManager.GetItem(gachaBox.Token);
            int cost;
            GameStorePricing pricing = FastUtils.GetCheapestGameStorePricing(item, "hc", out cost);

            if (pricing != null)
            {
                expiryTime = pricing.ExpiryTime;
                if (pricing.Sale.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static void ToggleCarLensflare(bool show)
        {
            // Finds the player car by the scene object name "LOCATOR_PLAYER".
            ToggleCarLensflare(show, UnityEngine.GameObject.Find("LOCATOR_PLAYER"));
        }
        
        public static void ToggleCarLensflare(bool show, UnityEngine.GameObject playerGameObject)
        {
            // Returns without effect when there is no player object or no CarCreator under it.
            if (playerGameObject == null) return;

            CarCreator car = playerGameObject.GetComponentInChildren<CarCreator>();
            if (car == null) return;

            ToggleLensflares(show, car.GetBodyPartObjects(CarDB.PART_CATEGORY.LENS_FLARE_LEFT));
            ToggleLensflares(show, car.GetBodyPartObjects(CarDB.PART_CATEGORY.LENS_FLARE_RIGHT));
        }

        /// <summary>
        /// Sets each flare active or inactive, then queues two scale animations. The first grows it
        /// to six times its current local scale and the second returns it to that scale, offset by
        /// 0.25. Null entries in the list are skipped.
        /// </summary>
        private static void ToggleLensflares(bool show, System.Collections.Generic.List<UnityEngine.GameObject> lensflares)
        {
            foreach (var lensflare in lensflares)
            {
                if (lensflare != null)
                {
                    lensflare.SetActive(show);
                    UnityEngine.Vector3 originalScale = lensflare.transform.localScale;
                    AnimateScale.Do(lensflare, EZAnimation.ANIM_MODE.To, originalScale * 6, EZAnimation.linear, 0.25f, 0.0f);
                    AnimateScale.Do(lensflare, EZAnimation.ANIM_MODE.To, originalScale, EZAnimation.linear, 0.25f, 0.25f);
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty "name" found under an item's "data" table. It returns an
        /// empty string when the result is null or has no items.
        /// </summary>
        public static string GetCarNameFromResult(GachaPickResult result)
        {
            string carName = string.Empty;

            if (result != null && result.Items != null && result.Items.Count > 0)
            {
                foreach (var item in result.Items)
                {
                    Hashtable data = EB.Dot.Object("data", item.Source, new Hashtable());
                    carName = EB.Dot.String("name", data, null);
                    if (!string.IsNullOrEmpty(carName))
                    {
                        break;
                    }
                }
            }

            return carName;
        }

        public static string GetCarIdFromResult(GachaPickResult result)
        {
            string carId = string.Empty;

            if (result != null && result.Items != null && result.Items.Count > 0)
            {
                foreach (var item in result.Items)
                {
                    Hashtable data = EB.Dot.Object("data", item.Source, new Hashtable());
                    ArrayList arr = EB.Dot.Array("ids", data, new ArrayList());
                    // Only the first entry of "ids" is used. An entry that is not a string becomes
                    // null, and the loop moves on to the next item.
                    carId = arr.Count > 0 ? arr[0] as string : string.Empty;
                    if (!string.IsNullOrEmpty(carId))
                    {
                        break;
                    }
                }
            }

            return carId;
        }

        /// <summary>
        /// A non-numeric BackgroundImage falls back to index 0. For example, "3" with suffix
        /// "_open" gives "Bundles/UITextures/Gacha/container_3_open"; a null box gives an empty
        /// string.
        /// </summary>
        public static string GetGachaContainerTexturePath(GachaBox box, string suffix)
        {
            string path = string.Empty;
            if (box != null)
            {
                int index = 0;
                int.TryParse(box.BackgroundImage, out index);
                path = "Bundles/UITextures/Gacha/container_" + index + suffix;
            }

            return path;
        }

        /// <summary>
        /// A prize type containing "car" counts, except "repairallcars". GachaScrollItem.ItemData
        /// applies the same rule when flagging classes.
        /// </summary>
        public static bool ContainsCar(GachaBox box)
        {
            System.Collections.Generic.List<RedeemerItem> items = box.PossiblePrizes;
            foreach (var item in items)
            {
                if (item.Type.ToLower().Contains("car") && item.Type.ToLower() != "repairallcars")
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ContainsCar(GachaPickResult result)
        {
            System.Collections.Generic.List<RedeemerItem> items = result.Items;
            foreach (var item in items)
            {
                if (item.Type.ToLower().Contains("car") && item.Type.ToLower() != "repairallcars")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Differs from ContainsCar: any type containing "car", including "repairallcars", is
        /// excluded. Items whose Data is "maxcars" are excluded as well.
        /// </summary>
        public static System.Collections.Generic.List<RedeemerItem> GetNonCarPrizes(GachaPickResult pickResult)
        {
            System.Collections.Generic.List<RedeemerItem> nonCarPrizes = new System.Collections.Generic.List<RedeemerItem>();
            if (pickResult != null)
            {
                foreach (var carPrize in pickResult.Items)
                {
                    if (!carPrize.Type.ToLower().Contains("car") && carPrize.Data.ToLower() != "maxcars")
                    {
                        nonCarPrizes.Add(carPrize);
                    }
                }
            }

            return nonCarPrizes;
        }

        /// <summary>
        /// Always sums the story and briefcase sets. With a sequential tutorial running it adds
        /// only the tutorial's set; otherwise it adds both the event and default sets. If two
        /// configured names are equal, that set is counted twice.
        /// </summary>
        public static int GetGachaTokenCount()
        {
            string currentSet = UITuning.Instance.GachaSetStoryRewards;
            int gachaCount = GetGachaTokenCount(currentSet);

            currentSet = UITuning.Instance.GachaBriefcaseSet;
            gachaCount += GetGachaTokenCount(currentSet);

            TutorialManager.Tutorial runningTut = TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
            if (runningTut != null)
            {
                currentSet = UITuning.Instance.GetGachaSet(runningTut.TutorialName);
                gachaCount += GetGachaTokenCount(currentSet);
            }
            else
            {
                // when there is no running tutorial
                currentSet = UITuning.Instance.GachaEventSet;
                gachaCount += GetGachaTokenCount(currentSet);
                currentSet = UITuning.Instance.GachaSetDefault;
                gachaCount += GetGachaTokenCount(currentSet);
            }

            return gachaCount;
        }

        /// <summary>
        /// Sums held tokens over every box in the named set. An unknown set name yields 0.
        /// </summary>
        public static int GetGachaTokenCount(string setName)
        {
            Hub hub = Hub.Instance;

            int gachaCount = 0;
            GachaSet set = hub.GachaManager.GetGachaSet(setName);
            if (set != null)
            {
                System.Collections.Generic.List<GachaBox> boxes = set.Boxes;
                foreach (var box in boxes)
                {
                    gachaCount += hub.GachaManager.GetTokenCount(box.Token);
                }
            }

            return gachaCount;
        }

        /// <summary>
        /// Unlike GetGachaTokenCount, this never includes the event set. The default set is
        /// replaced by the tutorial's set while a sequential tutorial runs.
        /// </summary>
        public static int GetFreeClaimableCount()
        {
            string currentSet = UITuning.Instance.GachaSetStoryRewards;
            int gachaCount = GetFreeClaimableCount(currentSet);       

            currentSet = UITuning.Instance.GachaBriefcaseSet;
            gachaCount += GetFreeClaimableCount(currentSet);

            currentSet = UITuning.Instance.GachaSetDefault;
            TutorialManager.Tutorial runningTut = TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
            if (runningTut != null)
            {
                currentSet = UITuning.Instance.GetGachaSet(runningTut.TutorialName);
            }

            gachaCount += GetFreeClaimableCount(currentSet);

            return gachaCount;
        }

        /// <summary>
        /// Counts boxes whose free claim is available now. An unknown set name yields 0.
        /// </summary>
        public static int GetFreeClaimableCount(string setName)
        {
            Hub hub = Hub.Instance;

            int gachaCount = 0;
            GachaSet set = hub.GachaManager.GetGachaSet(setName);
            if (set != null)
            {
                System.Collections.Generic.List<GachaBox> boxes = set.Boxes;
                foreach (var box in boxes)
                {
                    if (box.FreeState == GachaBox.Free.FREE_AVAILABLE)
                    {
                        gachaCount++;
                    }
                }
            }

            return gachaCount;
        }
    }
}
