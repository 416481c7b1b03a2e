/*
 * Draws the car-related panels of the debug menu with Unity's immediate-mode GUILayout, which
 * means these methods must run inside an OnGUI pass and rebuild every widget on each call. The
 * panels cover thumbnail generation, the AI car choice, buying cars, switching and inspecting the
 * player's cars, unlocks, user titles and profile stats. State that must outlive a single frame
 * sits in fields of the partial class: the _carThumbnailData table, the openCarConditionDetails
 * dictionary, the debugUnlock flag and two cached background textures. Server-side actions (saving
 * a car, the damage request) are wrapped with BlockingUiAction.Wrap under the ServerTransaction
 * flag, and their callbacks leave the result unused.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using EB;
using PerformanceUpgrades;

public partial class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Builds the thumbnail panel. On the first call it lazily fills _carThumbnailData, a Hashtable
    /// keyed by strings, and every later frame reads its toggles and messages back from that table.
    /// </summary>
    private void Draw_CarThumbnailGeneration()
    {
        // This block runs only while the table is null, so toggles and messages persist across
        // frames for as long as this component keeps the field.
        if (_carThumbnailData == null)
        {
            _carThumbnailData = new Hashtable();
            _carThumbnailData["camPrefabError"] = string.Empty;
            _carThumbnailData["windowProgress"] = string.Empty;
            _carThumbnailData["showThumbnailStates"] = false;
            // The per-state visibility dictionary is put in the table first and then filled by the
            // loop below, so every thumbnail state starts out shown.
            Dictionary<CarThumbnailManager.ThumbnailInfo.State, bool> dic = new Dictionary<CarThumbnailManager.ThumbnailInfo.State, bool>();
            _carThumbnailData["Enabled_ThumbnailInfo_States"] = dic;
            foreach(CarThumbnailManager.ThumbnailInfo.State e in EB.Util.GetEnumValues<CarThumbnailManager.ThumbnailInfo.State>())
            {
                SetThumbnailInfoStateDisplaying(e, true);
            }
        }
        GUI.color = Color.red;
        GUILayout.Label("Thumbnail Generation is intended for use in the EDITOR");
        GUI.color = Color.white;
        GUILayout.Space(10);
        if (GUILayout.Button("Open \"CarThumbnail_Screen\""))
        {
            if (WindowManager.Instance != null)
            {
                // The message is set before Open and cleared by the Opened listener, so "Loading
                // ..." stays on screen until the window reports it has opened.
                _carThumbnailData["windowProgress"] = "Loading ...";
                WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "CarThumbnail_Screen", null, null, false);
                // AddListenerOnce registers the clear for a single Opened event; if that event
                // never fires, the loading message remains.
                windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.Opened, (WindowManager.WindowInfo winInfo) =>
                   {
                       _carThumbnailData["windowProgress"] = string.Empty;
                   });
            }
            else
            {
                // This message stays until a later successful open clears it through the listener
                // above.
                _carThumbnailData["windowProgress"] = "No Window Manager!";
            }
        }

        GUILayout.Space(10);
        if (GUILayout.Button("Release All Thumbnails"))
        {
            CarThumbnailManager.Instance.ReleaseAll();
        }

        GUILayout.Space(10);
        // The as cast yields null for a non-string value, and IsNullOrEmpty then hides the label
        // just as it does for the empty default.
        string progress = (_carThumbnailData["windowProgress"] as string);
        if (string.IsNullOrEmpty(progress) == false)
        {
            GUI.color = Color.yellow;
            GUILayout.Label(progress);
            GUI.color = Color.white;
        }

        GUILayout.Space(10);
        // The flag was seeded as false during initialisation, so this unboxing cast finds a bool
        // on every frame.
        bool showThumbnailState = (bool)_carThumbnailData["showThumbnailStates"];
        bool showThumbnailStateOriginal = showThumbnailState;
        // ShowUiDebugBool edits a local copy by ref. Comparing against the original writes back to
        // the table only when the user actually flipped it.
        ShowUiDebugBool("Modify Displayed Thumbnail States", ref showThumbnailState, "SHOW", "HIDE", 0f);
        if (showThumbnailStateOriginal != showThumbnailState)
        {
            _carThumbnailData["showThumbnailStates"] = showThumbnailState;
        }
        if (showThumbnailState)
        {
            // each thumbnail state:
            //   - displaying is helpful when filtering out all the "Completed" states when finding the
            //     latest results of several images that make it to the "LoadFailed" or "Error" states
            foreach(CarThumbnailManager.ThumbnailInfo.State state in Util.GetEnumValues<CarThumbnailManager.ThumbnailInfo.State>())
            {
                // Same pattern per state: the setter is called only on a real change, and the
                // panel below then skips entries whose state is hidden.
                bool showing = GetThumbnailInfoStateDisplaying(state);
                bool original = showing;
                ShowUiDebugBool(state.ToString(), ref showing, "YES", "NO", 0f);
                if (showing != original)
                {
                    SetThumbnailInfoStateDisplaying(state, showing);
                }
            }
        }

        GUILayout.Space(10);
        GUI.color = Color.white;
        // Fixed 128x64 box used for every thumbnail and for the black placeholder, so textures of
        // any size take the same space in the list.
        GUIStyle guiBoxStyle = new GUIStyle();
        guiBoxStyle.fixedWidth = 128;
        guiBoxStyle.fixedHeight = 64;

        // The placeholder "<null>" is shown when no Profile instance exists yet.
        string carId = "<null>";
        if (Profile.Instance != null)
        {
            carId = Profile.Instance.ActiveCarId;
        }
        GUILayout.Label("Active Car ID: " + carId);

        // The timing block reads static timing fields of the generator and the manager, and it
        // stays hidden while the last camera move time is zero or negative.
        if (CarThumbnailGenerator._lastCameraMoveTime > 0f)
        {
            GUILayout.Label(string.Format("carCreatorInitializeTime: {0:0.000}s", CarThumbnailGenerator._carCreatorInitializeTime));
            GUILayout.Label(string.Format("carAssembleTime: {0:0.000}s", CarThumbnailGenerator._carAssembleTime));
            GUILayout.Label(string.Format("carBuildVUTime: {0:0.000}s", CarThumbnailGenerator._carBuildVUTime));
            GUILayout.Label(string.Format("cameraMoveTime: {0:0.000}s", CarThumbnailGenerator._lastCameraMoveTime));
            GUILayout.Label(string.Format("takeAlphaScreenshotTime: {0:0.000}s", CarThumbnailGenerator._takeAlphaScreenshotTime));
            GUILayout.Label(string.Format("downsampleTime: {0:0.000}s", CarThumbnailGenerator._downsampleTime));
            GUILayout.Label(string.Format("saveThumbnailTime: {0:0.000}s", CarThumbnailManager._saveThumbnailTime));
        }
        if (CarThumbnailManager.Instance != null)
        {
            GUI.color = Color.white;
            GUIStyle boxStyle = new GUIStyle();
            // The 1x1 textures are created once and kept in fields, so later frames reuse them
            // instead of making new textures.
            if (_uiGreyBgTexture == null)
            {
                _uiGreyBgTexture = MakeTex(1, 1, new Color(0.5f, 0.5f, 0.5f, 0.8f)); // grey background w/ alpha of 0.8
            }
            if (_uiBlackBgTexture == null)
            {
                _uiBlackBgTexture = MakeTex(1, 1, new Color(0f, 0f, 0f, 0.8f));     // black background w/ alpha of 0.8
            }
            boxStyle.normal.background = _uiGreyBgTexture;
            // Entries whose state is toggled off are skipped, which lets the list show only, for
            // example, the failed states.
            foreach (CarThumbnailManager.ThumbnailInfo info in CarThumbnailManager.Instance.GetDebugInfo())
            {
                bool display = GetThumbnailInfoStateDisplaying(info.state);
                if (display == false) continue;
                GUILayout.BeginVertical(boxStyle);
                GUILayout.BeginHorizontal();
                GUI.color = Color.white;
                string carIdDataRecord = info.carId;
                // The friendly name and PI keep their defaults (empty and 0) when the record, its
                // recipe or its metadata is missing, giving a label like " [0] State ".
                OwnedCarsManager.CarRecord carRec = OwnedCarsManager.Instance.GetCar(carIdDataRecord);
                string carFriendlyName = string.Empty;
                int carPi = 0;
                if (carRec != null)
                {
                    carPi = carRec.pi;
                    CarDB.Recipe carRecipe = carRec.recipe;
                    if (carRecipe != null)
                    {
                        CarDB.CarMetaData carMetadata = CarDB.GetCarMetaData(carRecipe.hash);
                        if (carMetadata != null)
                        {
                            carFriendlyName = carMetadata.friendlyName;
                        }
                    }
                }
                string imgDetails = string.Empty;
                Texture2D tex = info.tex;
                if (tex != null)
                {
                    // Produces text such as "256x128 (RGBA32)", built from the texture's width,
                    // height and format.
                    imgDetails = string.Format("{0}x{1} ({2})", tex.width, tex.height, tex.format.ToString());
                }
                GUILayout.Label(string.Format("{0} [{1}] {2} {3}", carFriendlyName, carPi, info.state.ToString(), imgDetails));
                if (tex != null)
                {
                    // A loaded texture is drawn in the fixed box; otherwise the black 0.8-alpha
                    // texture fills the same box as a placeholder.
                    GUILayout.Label(tex, guiBoxStyle);
                }
                else
                {
                    GUILayout.Label(_uiBlackBgTexture, guiBoxStyle);
                }
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                GUILayout.Space(8);
            }
        }
    }

    //-----------------------------------
    private void Draw_ChangeAICar()
    {
        // Draws one button per car in CarDB. The current AI car is matched by exact name against
        // DebugSettings.AICarPath and framed with asterisks; clicking it clears the choice to an
        // empty string, and clicking any other car selects that car's name.
        foreach (var carData in CarDB.GetCarMetaDataList())
        {
            bool active = carData.name.Equals(DebugSettings.AICarPath);
            string topAndBottom = string.Empty;
            if (active)
            {
                topAndBottom = "****************";
            }
            // GetFileNameWithoutExtension strips the folder and the extension from the stored name
            // so the caption is short.
            if (GUILayout.Button(topAndBottom + Path.GetFileNameWithoutExtension(carData.name) + topAndBottom))
            {
                if (active)
                {
                    DebugSettings.AICarPath = string.Empty;
                }
                else
                {
                    DebugSettings.AICarPath = carData.name;
                }
            }
        }
    }

    //-----------------------------------
    private void Draw_PurchaseCar()
    {
        // The background colour is saved and restored around the button, so only the reload button
        // is red.
        Color originalColor = GUI.backgroundColor;
        GUI.backgroundColor = Color.red;
        // Reload clears any pending jump-to-race, hides the menu, lifts the blocking UI and marks
        // the intro as done before LoadGarage, so the garage loads directly.
        if (GUILayout.Button("--- Reload Garage ---", GUILayout.MinWidth(100)))
        {
            DebugSettings.JumpToRaceId = String.Empty;
            Show = false;
            ToggleBlockingUI(false);
            Setup.Instance.introDone = true;
            LoadGarage();
        }
        GUI.backgroundColor = originalColor;
        // Saves a new record holding only the recipe for each car with zero owned copies. Each car
        // sends its own SaveCar call, and cars already owned are left alone.
        if (GUILayout.Button("--- Purchase All Cars ---", GUILayout.MinWidth(100)))
        {
            foreach (var carData in CarDB.GetCarMetaDataList())
            {
                if (OwnedCarsManager.Instance.GetCars(carData.hash).Count == 0)
                {
                    OwnedCarsManager.CarRecord carRecord = new OwnedCarsManager.CarRecord();
                    var recipe = CarDB.GetRecipe(carData.name);
                    carRecord.recipe = recipe;
                    OwnedCarsManager.Instance.SaveCar(carRecord, BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, (bool success) =>
                    {
                    }));
                }
            }
        }
        // One button per CAR_CLASS value; each applies the same buy-if-not-owned rule as above,
        // limited to cars of that class.
        CarDB.CAR_CLASS[] carClassList = Util.GetEnumValues<CarDB.CAR_CLASS>();
        foreach (var carClass in carClassList)
        {
            if (GUILayout.Button("Buy All of Class: " + CarDB.GetCarClassName(carClass), GUILayout.MinWidth(100)))
            {
                foreach (var carData in CarDB.GetCarMetaDataList())
                {
                    if (carData.CarClass == carClass)
                    {
                        if (OwnedCarsManager.Instance.GetCars(carData.hash).Count == 0)
                        {
                            OwnedCarsManager.CarRecord carRecord = new OwnedCarsManager.CarRecord();
                            var recipe = CarDB.GetRecipe(carData.name);
                            carRecord.recipe = recipe;
                            OwnedCarsManager.Instance.SaveCar(carRecord, BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, (bool success) =>
                            {
                            }));
                        }
                    }
                }
            }
        }
        // Per-car buttons differ from the bulk buttons: they have no owned check, so every click
        // saves another copy and increments the "xN" count.
        foreach (var carData in CarDB.GetCarMetaDataList())
        {
            string topAndBottom = string.Empty;
            int ownedCount = OwnedCarsManager.Instance.GetCars(carData.hash).Count;
            string unpurchasedCarName = Path.GetFileNameWithoutExtension(carData.name);
            // For a name like "cars/car_attribute_foo.prefab" the caption part becomes "foo",
            // which gives "foo (class: ...)  x0".
            if (unpurchasedCarName != null)
            {
                unpurchasedCarName = unpurchasedCarName.Replace("car_attribute_", string.Empty);
            }
            string buttonCaption = unpurchasedCarName + " (class: " + CarDB.GetCarClassName(carData.CarClass) + ")  x" + ownedCount;
            // The car whose hash matches the profile's active recipe is framed with asterisks.
            if (Profile.Instance.GetActiveRecipe().hash.Equals(carData.hash))
            {
                topAndBottom = "*********** " + buttonCaption + " ***********";
            }
            else
            {
                topAndBottom = buttonCaption;
            }
            if (ownedCount > 0)
            {
                GUI.color = Color.green;
            }
            if (GUILayout.Button(topAndBottom))
            {
                OwnedCarsManager.CarRecord carRecord = new OwnedCarsManager.CarRecord();
                var recipe = CarDB.GetRecipe(carData.name);
                carRecord.recipe = recipe;
                OwnedCarsManager.Instance.SaveCar(carRecord, BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, (bool success) =>
                {
                }));
            }
            // GUI.color is reset after every button, so the green used for owned cars does not
            // spill onto the next entry.
            GUI.color = Color.white;
        }
    }

    //-----------------------------------
    private void Draw_ChangePlayerCar()
    {
        Color originalColor = GUI.backgroundColor;
        GUI.backgroundColor = Color.red;
        if (GUILayout.Button("--- Reload Garage ---", GUILayout.MinWidth(100)))
        {
            DebugSettings.JumpToRaceId = String.Empty;
            Show = false;
            ToggleBlockingUI(false);
            Setup.Instance.introDone = true;
            LoadGarage();
        }
        GUI.backgroundColor = originalColor;
        // Draws one block per owned car: a select button, a PI and condition toggle, availability,
        // a damage request, salvage, and optional full details.
        foreach (var ownedCar in OwnedCarsManager.Instance.OwnedCars)
        {
            string topAndBottom = string.Empty;
            string carId = ownedCar.carId;
            // The active car is matched by car id, framed with asterisks, and tinted light blue
            // below.
            if (carId.Equals(Profile.Instance.ActiveCarId))
            {
                topAndBottom = "*********** " + ownedCar.recipe.Name + " ***********\nCarId: "+carId;
            }
            else
            {
                topAndBottom = ownedCar.recipe.Name + "\nCarId: " + ownedCar.carId;
            }
            GUILayout.BeginVertical();
            if (carId.Equals(Profile.Instance.ActiveCarId))
            {
                GUI.color = new Color(0.5f, 0.5f, 1.0f);
            }
            if (GUILayout.Button(topAndBottom))
            {
                // Clicking a car makes it the profile's active car; the highlight moves on the
                // next frame.
                Profile.Instance.SetActiveCarId(ownedCar.carId);
            }
            GUI.color = Color.white;

            // PI and Condition
            CarDB.CarMetaData carMetadata = CarDB.GetCarMetaData(ownedCar.carId);
            CarDB.Recipe carRecipe = ownedCar.recipe;
            OwnedCarsManager.CarCondition carCondition = ownedCar.condition;
            // The text stays "<null>" without a condition object; otherwise it reads, for example,
            // "75% (30/40)".
            string carDetails = "<null>";
            if (carCondition != null)
            {
                carDetails = string.Format("{0}% ({1}/{2})", 
                    carCondition.conditionPercentage.ToString(),
                    carCondition.currentCondition.ToString(),
                    carCondition.totalCarCondition.ToString());
            }
            GUILayout.BeginHorizontal();
            string piCond = string.Format("PI:{0} Cond:{1}", ownedCar != null ? ownedCar.pi.ToString() : "<null car record>", carDetails);
            // clicking on the details will toggle showing the full car record
            if (GUILayout.Button(piCond))
            {
                // openCarConditionDetails is keyed by car id and survives across frames. The first
                // click inserts true, and each later click inverts the stored value.
                if (openCarConditionDetails.ContainsKey(carId))
                {
                    openCarConditionDetails[carId] = !openCarConditionDetails[carId];
                }
                else
                {
                    openCarConditionDetails[carId] = true;
                }
            }
            // Availability state
            if (ownedCar != null)
            {
                GUI.color = ownedCar.IsAvailable ? Color.green : Color.red;
                GUILayout.Label(ownedCar.IsAvailable ? "AVAILABLE" : "UNAVAILABLE");
                GUI.color = Color.white;
                if (ownedCar.IsAvailable == false)
                {
                    // The remaining busy time is shown only for unavailable cars, formatted by
                    // Localizer.FormatTime.
                    GUILayout.Label("Busy for: " + Localizer.FormatTime(ownedCar.UnavailableDuration));
                }
            }
            // admin button for damaging the car on the server
            GUI.color = Color.yellow;
            // Because of short-circuit evaluation, the Damage button is not drawn at all while a
            // race-complete request is in progress.
            if (_raceCompleteRequestInProgress == false && 
                GUILayout.Button("Damage"))
            {
                var api = EB.Sparx.Hub.Instance.ApiEndPoint;
                // Posts to the server's damage endpoint with api 1, the car id and a freshly
                // generated nonce. numRetries is 0, so the request is sent only once.
                var request = api.Post("/performance_upgrades/unittest-damagecar");
                request.AddData("api", (int)1);
                request.AddData("carId", carId);
                request.AddData("nonce", (string)EB.Sparx.Nonce.Generate());
                request.numRetries = 0;
                api.Service(request, BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, (EB.Sparx.Response result) =>
                {
                }));
            }
            if (ownedCar != null)
            {
                // The salvage button is always drawn but acts only when IsSalvagable is true. A
                // null or empty err counts as success, and any other text is shown through
                // WindowManager.ShowError.
                GUI.color = ownedCar.IsSalvagable ? Color.red : new Color(0.5f, 0.5f, 0.5f, 0.5f);
                string text = ownedCar.IsSalvagable ? "Salvage" : "Unsalvageable";
                if (GUILayout.Button(text) && ownedCar.IsSalvagable)
                {
                    PerformanceUpgradeManager.Instance.SalvageCar(ownedCar.carId, (err) =>
                        {
                            if (string.IsNullOrEmpty(err) == false)
                            {
                                WindowManager.Instance.ShowError(err);
                            }
                        });
                }
                GUI.color = Color.white;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            // if toggled open then show the further details of this car's state
            if (openCarConditionDetails.ContainsKey(carId) && openCarConditionDetails[carId])
            {
                GUILayout.Label(ownedCar.ToString());
            }
            GUILayout.Space(6);
        }
    }

    //-----------------------------------
    private void Draw_Unlocks()
    {
        // Unlocks every CarDB car by name, then also calls the static UnlocksManager.UnlockAll.
        if (GUILayout.Button("Unlock All"))
        {
            List<CarDB.CarMetaData> completeList = CarDB.GetCarMetaDataList();
            foreach (var carMetadata in completeList)
            {
                UnlocksManager.Instance.Unlock(carMetadata.name);
            }
            UnlocksManager.UnlockAll();
        }
        // The button label flips with debugUnlock; each click only inverts the flag, which is
        // stored in a field of this class.
        if (debugUnlock)
        {
            if (GUILayout.Button("Hide all hidden visual upgrades and cars"))
            {
                debugUnlock = false;
            }
        }
        else
        {
            if (GUILayout.Button("Unlock all hidden visual upgrades and cars"))
            {
                debugUnlock = true;
            }
        }
        // One button per CAR_CLASS value; each one unlocks all cars returned by GetCarDataForClass
        // for that class.
        foreach (CarDB.CAR_CLASS carClass in Enum.GetValues(typeof(CarDB.CAR_CLASS)))
        {
            if (GUILayout.Button("Unlock Class " + carClass))
            {
                List<CarDB.CarMetaData> listCarMetadata = CarDB.GetCarDataForClass(carClass);
                foreach (var carMetadata in listCarMetadata)
                {
                    UnlocksManager.Instance.Unlock(carMetadata.name);
                }
            }
        }
        GUILayout.Label("Unlocked Tiers:");
        // Lists every class heading, but only locked cars get an "Unlock" button; cars already
        // unlocked are not listed.
        foreach (CarDB.CAR_CLASS carClass in Enum.GetValues(typeof(CarDB.CAR_CLASS)))
        {
            GUILayout.Label("Class " + carClass);
            List<CarDB.CarMetaData> listCarMetadata = CarDB.GetCarDataForClass(carClass);
            foreach (var carMetadata in listCarMetadata)
            {
                bool isUnlocked = UnlocksManager.Instance.IsUnlocked(carMetadata.name);
                if (isUnlocked == false)
                {
                    if (GUILayout.Button("Unlock " + carMetadata.name))
                    {
                        UnlocksManager.Instance.Unlock(carMetadata.name);
                    }
                }
            }
        }
    }
    
    //-----------------------------------
    public static void DeletePlayerPrefs()
    {
        // Deletes the stored identity, login and display keys. Language is removed as a key, while
        // music, SFX and the units option are set directly through EB.Options (full volume,
        // non-imperial).
        PlayerPrefs.DeleteKey("udid");

        PlayerPrefs.DeleteKey("Language");
        EB.Options.Music = 1f;
        EB.Options.SFX = 1f;
        EB.Options.UseImperial = false;

        PlayerPrefs.DeleteKey("IsFullScreen");
        PlayerPrefs.DeleteKey("IsAudioMuted");
        PlayerPrefs.DeleteKey("IsMusicMuted");
        PlayerPrefs.DeleteKey("user");
        PlayerPrefs.DeleteKey("guestlogin");
        PlayerPrefs.DeleteKey("credentials");
        PlayerPrefs.DeleteKey("facebooklogin");
    }

    //-----------------------------------
    private void Draw_UserTitle()
    {        
        // Titles are compared with == against LocalTitle. The current title and locked titles
        // appear as plain boxes, and only the other titles are clickable. The SetLocalTitle
        // callback leaves its arguments unused.
        for (int i = 0; i < UserTitleManager.Instance.Titles.Count; i++)
        {
            UserTitle t = UserTitleManager.Instance.Titles[i];
            if (t == UserTitleManager.Instance.LocalTitle)
            {
                GUILayout.Box(t.localized + " - Current Title");
            }
            else if (t.IsLocked())
            {
                GUILayout.Box(t.localized + " - Locked");
            }
            else
            {
                if (GUILayout.Button(t.localized))
                {
                    UserTitleManager.Instance.SetLocalTitle(t.id, delegate(string err, UserTitle title) { });
                }
            }
        }
    }

    //-----------------------------------
    private string buildDataString(System.Collections.Hashtable data)
    {
        // Builds text like "{ a:'1', b:'2' }", with entries in Hashtable enumeration order. The
        // counter i omits the comma after the last entry, and a null or empty table gives "{  }".
        string str = "{ ";
        int i=0;
        if (data != null)
        {
            foreach (System.Collections.DictionaryEntry kvp in data)
            {
                str += kvp.Key.ToString() + ":'" + kvp.Value.ToString() +"'";
                i++;
                if (i < data.Count)
                    str +=", ";
            }
        }
        str += " }";
        return str;
    }

    //-----------------------------------
    private void DrawUserProfile(EB.Sparx.UserProfile cachedProfile)
    {
        // Nothing is drawn for a null profile.
        if (cachedProfile != null)
        {
            // Missing stats fall back to defaults: highest rank 1, the counts 0, and reaction time
            // 0.0.
            int highestRank = cachedProfile.GetIntStat("hrk", 1);
            // The current rank comes from the "rp" level of levelRewards, or 1 when levelRewards
            // is null.
            int currentRank = cachedProfile.levelRewards != null ? cachedProfile.levelRewards.GetLevel("rp") : 1;
            int numCars = cachedProfile.GetIntStat("car", 0);
            int streetCred = cachedProfile.GetIntStat("stc", 0);
            int salvagedCars = cachedProfile.GetIntStat("sal", 0);
            int totalRacesWon = cachedProfile.GetIntStat("twn", 0);
            int rankedRacesWon = cachedProfile.GetIntStat("rwn", 0);
            // launch reaction time
            float bestLaunchReactionTime = cachedProfile.GetFloatStat("lrt", 0.0f);
            int totalRacesLost = cachedProfile.GetIntStat("tls", 0);
            int totalRaces = totalRacesWon+ totalRacesLost;
            // The ratio is a fraction from 0 to 1, guarded against zero races. For example, 3 won
            // and 1 lost gives 0.75, which the label shows as 75.
            float totalRaceWinPercentage = totalRaces > 0 ? ((float)totalRacesWon / (float)totalRaces) : 0;
            int rankedRacesLost = cachedProfile.GetIntStat("rls", 0);
            int rankedRaces = rankedRacesWon + rankedRacesLost;
            float rankedRaceWinPercentage = rankedRaces > 0 ? ((float)rankedRacesWon / (float)rankedRaces): 0;
            // title
            string title = cachedProfile.gameData.ContainsKey("title")?cachedProfile.gameData["title"] as string:string.Empty;
            // Each label is prefixed with ten spaces so the stats appear indented beneath whatever
            // the caller drew first.
            GUILayout.Label("          "+"Is Stale:"+cachedProfile.IsStale());
            GUILayout.Label("          "+"User Title:"+UserTitleManager.Instance.GetLocalizedTitle(title));
            GUILayout.Label("          "+"Highest Rank:"+ highestRank + " Current Rank:"+currentRank);
            GUILayout.Label("          "+"Street Cred:"+ streetCred+" Num Cars:"+numCars+" Cars Salvaged:"+salvagedCars);
            GUILayout.Label("          "+"Total Races Won:"+totalRacesWon+" (" + totalRaceWinPercentage*100 + "%)"+ " Ranked Races Won:"+rankedRacesWon+" (" + rankedRaceWinPercentage*100 + "%)");
            GUILayout.Label("          "+"Best Launch Reaction Time:"+bestLaunchReactionTime);
        }
    }

}
