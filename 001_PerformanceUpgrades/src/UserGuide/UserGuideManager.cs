using System;
using System.Collections.Generic;
using EB.Sparx;

namespace UserGuide
{
    /// <summary>
    /// The user guide: what to recommend to the player next, of each kind, worked out from the
    /// managers' state when a toast asks. The first recommendation of a kind is its toast's top one.
    /// </summary>
    public static class UserGuideManager
    {
        public static List<Recommendation> GetRecommendations(RecommendationType type)
        {
            List<Recommendation> recommendations = new List<Recommendation>();
            switch (type)
            {
                case RecommendationType.GACHA:
                    AddGachaRecommendations(recommendations);
                    break;
                case RecommendationType.CURRENCY_STORE:
                    AddCurrencyStoreRecommendations(recommendations);
                    break;
                case RecommendationType.RACE:
                    AddRaceRecommendations(recommendations);
                    break;
                case RecommendationType.MISSION:
                    AddMission(recommendations, FastRecommendationData.MissionType.SOLO);
                    AddMission(recommendations, FastRecommendationData.MissionType.CREW);
                    break;
            }
            return recommendations;
        }

        /// <summary>
        /// A free box that can be claimed now (in a set the gacha screen lists), then a story reward
        /// box the player holds tokens for, then the event set's box while it runs for a limited time.
        /// </summary>
        static void AddGachaRecommendations(List<Recommendation> recommendations)
        {
            UITuning tuning = UITuning.Instance;
            foreach (string setName in new string[] { tuning.GachaSetStoryRewards, tuning.GachaBriefcaseSet, tuning.GachaEventSet, tuning.GachaSetDefault })
            {
                GachaSet set = Hub.Instance.GachaManager.GetGachaSet(setName);
                GachaBox freeBox = set != null ? set.Boxes.Find(box => box.FreeState == GachaBox.Free.Available) : null;
                if (freeBox != null)
                {
                    AddGacha(recommendations, GachaRecommendationData.GachaType.DAILY, setName, freeBox);
                }
            }

            GachaSet storySet = Hub.Instance.GachaManager.GetGachaSet(tuning.GachaSetStoryRewards);
            if (storySet != null && storySet.Boxes.Count > 0 && Gacha.Util.GetGachaTokenCount(storySet.Name) > 0)
            {
                AddGacha(recommendations, GachaRecommendationData.GachaType.STORY, storySet.Name, storySet.Boxes[0]);
            }

            GachaSet eventSet = Hub.Instance.GachaManager.GetGachaSet(tuning.GachaEventSet);
            if (eventSet != null && eventSet.Boxes.Count > 0 && eventSet.Boxes[0].EndTime > EB.Time.Now)
            {
                AddGacha(recommendations, GachaRecommendationData.GachaType.SPECIAL, eventSet.Name, eventSet.Boxes[0]);
            }
        }

        static void AddGacha(List<Recommendation> recommendations, GachaRecommendationData.GachaType gachaType, string setName, GachaBox box)
        {
            GachaRecommendationData data = new GachaRecommendationData();
            data.gachaType = gachaType;
            data.GachaSetName = setName;
            ShowGachaAction action = new ShowGachaAction();
            action.BoxName = box.Name;
            Add(recommendations, data, action, gachaType + " box " + box.Name + " of set " + setName);
        }

        /// <summary>An offer that runs out (the toast cycles through the offers), and a sale on the currency packs while one has time left.</summary>
        static void AddCurrencyStoreRecommendations(List<Recommendation> recommendations)
        {
            foreach (Offer offer in Hub.Instance.OffersManager.Offers.Values)
            {
                if (offer.OfferExpireTime > EB.Time.Now)
                {
                    AddCurrencyStore(recommendations, CurrencyStoreRecommendationData.CurrencyRecommendationType.OFFER, new ShowOfferAction(), "offer " + offer.OfferTitle);
                    break;
                }
            }

            if (Hub.Instance.PaymentsManager.Sale != null && Hub.Instance.PaymentsManager.Payouts.Exists(item => item.SecondsRemaining > 0))
            {
                AddCurrencyStore(recommendations, CurrencyStoreRecommendationData.CurrencyRecommendationType.SALE, new ShowCurrencyStoreAction(), "sale " + Hub.Instance.PaymentsManager.Sale.Banner.Title);
            }
        }

        static void AddCurrencyStore(List<Recommendation> recommendations, CurrencyStoreRecommendationData.CurrencyRecommendationType offerType, RecommendationAction action, string what)
        {
            CurrencyStoreRecommendationData data = new CurrencyStoreRecommendationData();
            data.offerType = offerType;
            Add(recommendations, data, action, what);
        }

        /// <summary>
        /// The next race of each race category that has one open, story first; a ranked (ladder)
        /// race only while an elite event is shown.
        /// </summary>
        static void AddRaceRecommendations(List<Recommendation> recommendations)
        {
            foreach (RaceDB.RACE_CATEGORY category in Enum.GetValues(typeof(RaceDB.RACE_CATEGORY)))
            {
                List<string> races = RaceDB.GetNextAvailableRaceIDList(category);
                if (races.Count == 0 || (category == RaceDB.RACE_CATEGORY.LADDER && RankedRacesManager.Instance.GetDisplayingEliteEvent() == null))
                {
                    continue;
                }
                RaceDB.RaceData race = RaceDB.GetRaceData(races[0]);
                FastRecommendationData data = new FastRecommendationData();
                data.TitleString = race.Title;
                data.DescString = race.Description;
                data.RaceCategory = category;
                Add(recommendations, data, new ShowRaceSelectAction(), category + " race " + race.Title);
            }
        }

        /// <summary>The players' or the crews' mission-points event while it runs.</summary>
        static void AddMission(List<Recommendation> recommendations, FastRecommendationData.MissionType mission)
        {
            TagMultiplierEvent missionEvent = TagMultiplierEvent.GetActiveEvent(mission == FastRecommendationData.MissionType.CREW);
            if (missionEvent != null)
            {
                FastRecommendationData data = new FastRecommendationData();
                data.TitleString = missionEvent.Description.Name;
                data.Mission = mission;
                Add(recommendations, data, new ShowRaceSelectAction(), mission + " mission " + missionEvent.Id);
            }
        }

        static void Add(List<Recommendation> recommendations, object data, RecommendationAction action, string what)
        {
            EB.Debug.Log("UserGuide: recommending the " + what);
            recommendations.Add(new Recommendation(data, action));
        }
    }
}
