/*
 * Draws the debug menu's immediate-mode panels for nitrous, windows, gacha tokens, log upload,
 * forced exceptions, resource editing and currency conversion. Each Draw_ method runs during a GUI
 * pass and acts in the pass in which a GUILayout.Button returns true. Resource and token changes
 * are sent as one-shot POST requests to server unittest endpoints, each carrying a fresh nonce and
 * no retries, and their results are only logged or ignored. State that outlives one GUI pass lives
 * in shared fields: the cached background textures, _logReason, _money and the
 * _currencyPurchaseOptions table. Every Begin call is paired with its End call.
 */
using UnityEngine;
using System.Collections;
using EB.Sparx;
using System.Collections.Generic;

public partial class DebugMenu : MonoBehaviour
{
    #region UI helpers

    /// <summary>
    /// Draws a label followed by two buttons that set the caller's flag through ref. The
    /// highlighted button shows the current value. The change reaches the caller as soon as the
    /// method returns.
    /// </summary>
    private void ShowUiDebugBool(string name, ref bool open, string trueName = "OPEN", string falseName = "CLOSE", float indent = 0.0f)
    {
        // Each button takes a fifth of half the width left after the indent. For example,
        // Screen.width 1080 with indent 40 gives maxWidth 520 and buttons 104 wide.
        float maxWidth = (Screen.width - indent) * 0.5f;
        float width = maxWidth / 5.0f;
        GUILayoutOption[] options = new GUILayoutOption[] { GUILayout.Width(width) };

        // The tint is saved here so it can be restored at the end, which keeps later controls in
        // the menu from inheriting green or grey.
        Color colTemp = GUI.color;

        GUILayout.BeginHorizontal();
        {
            GUI.color = Color.white;
            GUILayout.Space(indent);
            GUILayout.Label(name);

            // The button matching the current value is tinted green and the other grey.
            GUI.color = open ? Color.green : Color.grey;
            if (GUILayout.Button(trueName, options)) open = true;
            // The flag is read again after the first button, so a click on trueName turns
            // falseName grey in the same pass.
            GUI.color = !open ? Color.green : Color.grey;
            if (GUILayout.Button(falseName, options)) open = false;
        }
        GUILayout.EndHorizontal();

        GUI.color = colTemp;
    }

    #endregion

    // DRAW CALLS

    void Draw_NOS()
    {
        // The double-NOS switches write straight to the RaceManager singleton. The two
        // DebugSettings options below flip on each click, with their labels showing the current
        // state.
        if (GUILayout.Button("Enable Double NOS"))
            RaceManager.Instance.EnableDoubleNOS = true;

        if (GUILayout.Button("Disable Double NOS"))
            RaceManager.Instance.EnableDoubleNOS = false;

        if (GUILayout.Button("Enable Opponent Double NOS"))
            RaceManager.Instance.EnableOpponentDoubleNOS = true;

        if (GUILayout.Button("Disable Opponent Double NOS"))
            RaceManager.Instance.EnableOpponentDoubleNOS = false;

        if (GUILayout.Button("Unlimited NOS: " + (DebugSettings.UnlimitedNitrous ? "Enabled" : "Disabled")))
            DebugSettings.UnlimitedNitrous = !DebugSettings.UnlimitedNitrous;

        if (GUILayout.Button("Force Use Super NOS: " + (DebugSettings.ForceUseSuperNOS ? "Enabled" : "Disabled")))
            DebugSettings.ForceUseSuperNOS = !DebugSettings.ForceUseSuperNOS;

        if (GUILayout.Button("Use NOS"))
        {
            // The player's car is looked up by object name and its CarNOS is searched in children.
            // If either is missing the click does nothing.
            GameObject playerCar = GameObject.Find("LOCATOR_PLAYER");
            if (playerCar != null)
            {
                CarNOS playerNOS = playerCar.GetComponentInChildren<CarNOS>();
                if (playerNOS != null)
                    playerNOS.ApplyNOS();
            }
        }
    }

    /// <summary>
    /// Shows a window name and layer with buttons that forward that same pair to WindowManager to
    /// preload, open or close the window.
    /// </summary>
    private void ShowOpenWindow(string windowName, WindowManager.WindowLayer layer)
    {
        float maxWidth = Screen.width * 0.5f;
        // Buttons are a seventh of half the screen width, so Screen.width 1400 gives 100-pixel
        // buttons.
        float width = maxWidth / 7.0f;
        GUILayoutOption[] options = new GUILayoutOption[] { GUILayout.Width(width) };

        GUILayout.BeginHorizontal();
        GUILayout.Label(string.Format("{0} ({1})", windowName, layer.ToString()));
        if (GUILayout.Button("PRELOAD", options)) WindowManager.Instance.PreloadWindow(layer, windowName);
        if (GUILayout.Button("OPEN", options)) WindowManager.Instance.Open(layer, windowName);
        if (GUILayout.Button("CLOSE", options)) WindowManager.Instance.Close(layer, windowName);
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Lists one gacha group's set, its boxes, each box's token count and its possible prizes.
    /// Every box gets a button that asks the server to grant that box's token.
    /// </summary>
    private void DrawGachaBoxToken(string group, GUIStyle style)
    {
        GUILayout.Label(string.Format("Gacha Group: '{0}'", group));

        GachaSet set = Hub.Instance.GachaManager.GetGachaSet(group);
        // When no set exists for the group, only the group label and trailing space are drawn.
        if (set != null)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(10);
            GUILayout.Label(string.Format("Gacha Set: '{0}'", set.Name));
            GUILayout.EndHorizontal();

            List<GachaBox> boxes = set.Boxes;
            foreach (var box in boxes)
            {
                GUILayout.BeginVertical(style);
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(deviceOffset);
                    GUILayout.Label(string.Format("Gacha Box: '{0}'", box.Name));
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    GUILayout.Space(deviceOffset);
                    // The owned count is read from GachaManager on every pass, so the label
                    // reflects whatever GachaManager holds at draw time.
                    int tokCount = Hub.Instance.GachaManager.GetTokenCount(box.Token);
                    GUILayout.Label(string.Format("Token: '{0}' Owned: '{1}'", box.Token, tokCount));
                    if (GUILayout.Button("Add Token"))
                    {
                        // The token is sent as the upgradePart field of the unittest add-part
                        // request, with a new nonce per click.
                        EB.Sparx.Request req = Hub.Instance.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
                        req.AddData("api", 1);
                        req.AddData("upgradePart",box.Token);
                        req.AddData("nonce", Nonce.Generate());
                        // With zero retries, a failed request is not resent.
                        req.numRetries = 0;
                        // The request is wrapped in BlockingUiAction with the ServerTransaction
                        // flag, and its result callback is empty.
                        Hub.Instance.ApiEndPoint.Service(req, BlockingUiAction.Wrap<EB.Sparx.Response>(this, FastBlockerFlag.ServerTransaction, delegate(EB.Sparx.Response result)
                        {
                            
                        }));
                    }
                    GUILayout.EndHorizontal();

                    // Prizes are indented 30 pixels under their box.
                    foreach (var prize in box.PossiblePrizes)
                    {
                        GUILayout.BeginHorizontal();
                        GUILayout.Space(30);
                        GUILayout.Label(string.Format("Gacha Prize: '{0}'", prize.Data));
                        GUILayout.EndHorizontal();
                    }
                }
                GUILayout.EndVertical();

                GUILayout.Space(5);
            }

            GUILayout.Space(10);
        }

        GUILayout.Space(10);
    }

    /// <summary>
    /// Draws the story-rewards and default gacha groups named in UITuning inside a dark panel, with
    /// each box on a grey panel.
    /// </summary>
    void Draw_Gacha()
    {
        GUIStyle bgBlack = new GUIStyle();
        // The 1x1 background textures are made once and kept in fields for later passes, while the
        // GUIStyle wrappers are rebuilt on each call.
        if (_uiBlackBgTexture == null)
            _uiBlackBgTexture = MakeTex(1, 1, new Color(0, 0, 0, 0.8f));
        bgBlack.normal.background = _uiBlackBgTexture;

        GUIStyle bgGrey = new GUIStyle();
        if (_uiGreyBgTexture == null)
            _uiGreyBgTexture = MakeTex(1, 1, new Color(0.3f, 0.3f, 0.3f, 0.8f));
        bgGrey.normal.background = _uiGreyBgTexture;

        GUILayout.BeginVertical(bgBlack);
        {
            var hub = Hub.Instance;

            string groupName = UITuning.Instance.GachaSetStoryRewards;
            DrawGachaBoxToken(groupName, bgGrey);

            groupName = UITuning.Instance.GachaSetDefault;
            DrawGachaBoxToken(groupName, bgGrey);
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Lets the tester type a short reason and upload the log with it, then returns the menu to its
    /// main mode.
    /// </summary>
    void Draw_SendLogToSparx()
    {
        GUILayout.Label("Short Reason");
        _logReason = GUILayout.TextField(_logReason.ToString());

        if (GUILayout.Button("Send Log To Sparx"))
        {
            // Reasons longer than 200 characters are cut to their first 200 before sending.
            if (!string.IsNullOrEmpty(_logReason) && _logReason.Length > 200)
            {
                _logReason = _logReason.Substring(0, 200);
            }

            EB.BugReport.SendLogToSparx(_logReason);

            SetDebugMode(DebugMenuMode.Main);
        }
    }

    /// <summary>
    /// Calls itself twice with no stopping case, so any call keeps recursing until the stack runs
    /// out. The Stack Overflow button relies on this.
    /// </summary>
    private int OverflowStack(int a, int b, int c)
    {
        return OverflowStack(c, b, a) + OverflowStack(b, c, a + 1);
    }

    void Draw_CauseExceptionCrash()
    {
        // Every button here raises or logs an error on purpose. Exceptions thrown inside this
        // block reach the catch below and are rethrown wrapped.
        try
        {
            GUILayout.Label("Cause Exception");
            _logReason = GUILayout.TextField(_logReason.ToString());

            if (!string.IsNullOrEmpty(_logReason) && _logReason.Length > 200)
            {
                _logReason = _logReason.Substring(0, 200);
            }

            if (GUILayout.Button("Unhandled Exception"))
            {
                // This exception is caught by the handler below and rethrown inside a new
                // FastDebugMenuException.
                throw new FastDebugMenuException(_logReason, null);
            }

            if (GUILayout.Button("Unity Exception"))
            {
                // Only logs the exception through Unity, so drawing continues.
                Debug.LogException(new FastDebugMenuException(_logReason, null));
            }

            if (GUILayout.Button("Null Exception"))
            {
                // Reading name through a null reference throws a NullReferenceException.
                GameObject obj = null;
                Debug.Log(obj.name);
            }

            if (GUILayout.Button("Divide by Zero Exception"))
            {
                // The divisor is a variable holding zero, so the integer division throws
                // DivideByZeroException at run time.
                int w = 42;
                int x = 0;
                int y = w / x;
                Debug.Log(y.ToString());
            }

            if (GUILayout.Button("Stack Overflow Exception"))
            {
                OverflowStack(1, 2, 3);
            }

            if (GUILayout.Button("Open Keyboard"))
            {
                // Opens the on-screen keyboard with fixed text. This is the only button here that
                // raises no error.
                TouchScreenKeyboard.Open("blahblah", TouchScreenKeyboardType.Default, false);
            }
        }
        catch (System.Exception e)
        {
            // The caught exception becomes the inner exception of the new one.
            throw new FastDebugMenuException("rethrow", e);
        }
    }

    /// <summary>
    /// Shows the user id and each resource's amount against its maximum. Buttons add, remove or
    /// zero resources through server unittest endpoints, and a currency conversion calculator
    /// follows.
    /// </summary>
    void Draw_Resources()
    {
        GUILayout.Label("Server UID: " + Hub.Instance.LoginManager.LocalUserId);
        GUILayout.Label("Value");
        // _money is the amount that the Add and Rmv buttons below send.
        _money = IntField(_money);
        // Maximums come from ResourcesManager by key. Soft, hard, upgrade and XP amounts come from
        // Profile, and the rest from ResourcesManager.
        GUILayout.Label("Soft Currency: " + Profile.Instance.SoftCurrency + " / " + Hub.Instance.ResourcesManager.GetResource("sc").Max);
        GUILayout.Label("Hard Currency: " + Profile.Instance.HardCurrency + " / " + Hub.Instance.ResourcesManager.GetResource("hc").Max);
        GUILayout.Label("Upgrade Points: " + Profile.Instance.UpgradePoints + " / " + Hub.Instance.ResourcesManager.GetResource("up").Max);
        GUILayout.Label("XP: " + Profile.Instance.XP + " / " + Hub.Instance.ResourcesManager.GetResource("xp").Max);
        GUILayout.Label("RP: " + Hub.Instance.ResourcesManager.GetAmount("rp") + " / " + Hub.Instance.ResourcesManager.GetResource("rp").Max);
        GUILayout.Label("MaxMechanics: " + Hub.Instance.ResourcesManager.GetAmount("maxmechanics") + " / " + Hub.Instance.ResourcesManager.GetResource("maxmechanics").Max);
        GUILayout.Label("MaxCars: " + Hub.Instance.ResourcesManager.GetAmount("maxcars") + " / " + Hub.Instance.ResourcesManager.GetResource("maxcars").Max);
        EndPoint api = Hub.Instance.ApiEndPoint;
        // Add and remove requests differ only in endpoint path, resource type key and amount.
        if (GUILayout.Button("Add Hard Currency"))
        {
            Request request = api.Post("/resources/unittest-add-resource");
            // Retries are off, so one click sends at most one request.
            request.numRetries = 0;
            request.AddData("type", "hc");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", _money);
            // The callback only logs whether the request succeeded.
            api.Service(request, delegate(Response result) {
                Debug.Log("result.sucessful:" + result.sucessful);
            });
        }
        if (GUILayout.Button("Rmv Hard Currency"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "hc");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", _money);
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        // Zeroing removes the Profile amount read at the moment of the click, not _money.
        if (GUILayout.Button("Zero Hard Currency"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "hc");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", Profile.Instance.HardCurrency);
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Add Soft Currency"))
        {
            Request request = api.Post("/resources/unittest-add-resource");
            request.numRetries = 0;
            request.AddData("type", "sc");
            request.AddData("amount", _money);
            request.AddData("nonce", Nonce.Generate());
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Rmv Soft Currency"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "sc");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", _money);
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Zero Soft Currency"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "sc");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", Profile.Instance.SoftCurrency);
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Add Upgrade Points"))
        {
            Request request = api.Post("/resources/unittest-add-resource");
            request.numRetries = 0;
            request.AddData("type", "up");
            request.AddData("amount", _money);
            request.AddData("nonce", Nonce.Generate());
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Rmv Upgrade Points"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "up");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", _money);
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Zero Upgrade Points"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "up");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", Profile.Instance.UpgradePoints);
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        if (GUILayout.Button("Add XP"))
        {
            Request request = api.Post("/resources/unittest-add-resource");
            request.numRetries = 0;
            request.AddData("type", "xp");
            request.AddData("amount", _money);
            request.AddData("nonce", Nonce.Generate());
			api.Service(request, delegate(Response result)
			{
				Debug.Log("result.sucessful:" + result.sucessful);
			});
        }
        // Sends just enough XP to reach the next threshold. For example, XP 1200 with threshold
        // 1500 sends 300.
        if (GUILayout.Button("Levelup!"))
        {
            long currentXP = Profile.Instance.XP;
            List<LevelRewardsType> levelTypes = Hub.Instance.LevelRewardsManager.Status.Types;
            long nextXpThreshhold = 0;
            // If several types are named xp, the last one wins.
            foreach (LevelRewardsType levelType in levelTypes)
            {
                if (levelType.Name == "xp")
                {
                    nextXpThreshhold = levelType.NextResourceThreshold;
                }
            }
            long xpToNextLevel = nextXpThreshhold - currentXP;
            // If no xp type is found the threshold stays 0, the difference is not positive, and
            // nothing is sent. The same holds when XP already meets the threshold.
            if (xpToNextLevel > 0)
            {
                Request request = api.Post("/resources/unittest-add-resource");
                request.numRetries = 0;
                request.AddData("type", "xp");
                request.AddData("amount", xpToNextLevel);
                request.AddData("nonce", Nonce.Generate());
				api.Service(request, delegate(Response result)
				{
					Debug.Log("result.sucessful:" + result.sucessful);
				});
            }
        }
        if (GUILayout.Button("Crazy Ivan"))
        {
            // Uses the same threshold search as Levelup. With XP 1200 and threshold 1500 it sends
            // 299, and it sends nothing when XP is already one short.
            long currentXP = Profile.Instance.XP;
            List<LevelRewardsType> levelTypes = Hub.Instance.LevelRewardsManager.Status.Types;
            long nextXpThreshhold = 0;
            foreach (LevelRewardsType levelType in levelTypes)
            {
                if (levelType.Name == "xp")
                {
                    nextXpThreshhold = levelType.NextResourceThreshold;
                }
            }
            long xpToNextLevel = nextXpThreshhold - currentXP - 1;  //Deliberately one away from levelling up to check the UI at one below next level.
            if (xpToNextLevel > 0)
            {
                Request request = api.Post("/resources/unittest-add-resource");
                request.numRetries = 0;
                request.AddData("type", "xp");
                request.AddData("amount", xpToNextLevel);
                request.AddData("nonce", Nonce.Generate());
                api.Service(request, delegate(Response result)
                {
                    Debug.Log("result.sucessful:" + result.sucessful);
                });
            }
        }
        if (GUILayout.Button("Add RP"))
        {
            Request request = api.Post("/resources/unittest-add-resource");
            request.numRetries = 0;
            request.AddData("type", "rp");
            request.AddData("amount", _money);
            request.AddData("nonce", Nonce.Generate());
            api.Service(request, delegate(Response result)
            {
                Debug.Log("result.sucessful:" + result.sucessful);
            });
        }
        if (GUILayout.Button("Rmv RP"))
        {
            Request request = api.Post("/resources/unittest-remove-resource");
            request.numRetries = 0;
            request.AddData("type", "rp");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", _money);
            api.Service(request, delegate(Response result)
            {
                Debug.Log("result.sucessful:" + result.sucessful);
            });
        }

        #region Credit Conversion

        GUILayout.Space(deviceOffset);
        GUILayout.Label("Currency Conversion");
        GUILayout.Space(10);

        // The table is filled on first use. Its three numeric entries start as boxed ints and res
        // starts as an empty string, which the casts below depend on.
        if (_currencyPurchaseOptions == null)
        {
            _currencyPurchaseOptions = new System.Collections.Hashtable();
            _currencyPurchaseOptions["sc"] = 0;
            _currencyPurchaseOptions["up"] = 0;
            _currencyPurchaseOptions["ts"] = 0;
            _currencyPurchaseOptions["res"] = string.Empty;
        }

        GUIStyle bgBlack = new GUIStyle();
        if (_uiBlackBgTexture == null)
            _uiBlackBgTexture = MakeTex(1, 1, new Color(0f, 0f, 0f, 0.8f));
        bgBlack.normal.background = _uiBlackBgTexture;

        GUILayout.BeginVertical(bgBlack);
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Soft Currency:", GUILayout.Width(Screen.width * 0.15f));
            // The value is unboxed as int and the edited int is stored back, so the entry stays an
            // int.
            _currencyPurchaseOptions["sc"] = IntField((int)_currencyPurchaseOptions["sc"]);
            GUILayout.EndHorizontal();
            long denominator;
            long numerator;
            // The rate is fetched on each pass and shown as the denominator in HC against the
            // numerator in the target resource.
            CurrencyUIUtils.GetConversionRate("sc", "hc", out numerator, out denominator);
            GUILayout.Label(string.Format("Conversion Rate: {0} x HC -> {1} x SC", denominator, numerator));
        }
        GUILayout.EndVertical();

        GUILayout.Space(15);

        GUILayout.BeginVertical(bgBlack);
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Upgrade Points:", GUILayout.Width(Screen.width * 0.15f));
            _currencyPurchaseOptions["up"] = IntField((int)_currencyPurchaseOptions["up"]);
            GUILayout.EndHorizontal();
            long denominator;
            long numerator;
            CurrencyUIUtils.GetConversionRate("up", "hc", out numerator, out denominator);
            GUILayout.Label(string.Format("Conversion Rate: {0} x HC -> {1} x UP", denominator, numerator));
        }
        GUILayout.EndVertical();

        GUILayout.Space(15);

        GUILayout.BeginVertical(bgBlack);
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Equivalent Time(s):", GUILayout.Width(Screen.width * 0.15f));
            _currencyPurchaseOptions["ts"] = IntField((int)_currencyPurchaseOptions["ts"]);
            GUILayout.EndHorizontal();
            long denominator;
            long numerator;
            CurrencyUIUtils.GetConversionRate("ts", "hc", out numerator, out denominator);
            GUILayout.Label(string.Format("Conversion Rate: {0} x HC -> {1} x time (seconds)", denominator, numerator));
        }
        GUILayout.EndVertical();

        GUILayout.Space(15);

        // These are the entered amounts, which feed both the price label and the CONVERT request.
        int soft = (int)_currencyPurchaseOptions["sc"];
        int upgrade = (int)_currencyPurchaseOptions["up"];
        int timeSeconds = (int)_currencyPurchaseOptions["ts"];

        // The hard-currency price is recalculated on every pass from the three entered amounts.
        GUILayout.Label("Price (HC): " + CurrencyUIUtils.CalculateHardCurrencyCost(soft, upgrade, timeSeconds));
        
        if (GUILayout.Button("CONVERT"))
        {
            // Result shows this text until the purchase callback replaces it.
            _currencyPurchaseOptions["res"] = "Waiting for server ...";
            CurrencyUIUtils.CurrencyPurchase(soft, upgrade, timeSeconds, res =>
            {
                // A null result is stored as an empty string so the Result label keeps a string.
                _currencyPurchaseOptions["res"] = res ?? string.Empty;
            });
        }
        GUILayout.Label("Result:" + (string)_currencyPurchaseOptions["res"]);

        #endregion

        GUILayout.Space(deviceOffset);
        // Adds _money to maxcars through the same add-resource endpoint used above.
        if (GUILayout.Button("Add MaxCars"))
        {
            Request request = api.Post("/resources/unittest-add-resource");
            request.numRetries = 0;
            request.AddData("type", "maxcars");
            request.AddData("nonce", Nonce.Generate());
            request.AddData("amount", _money);
            api.Service(request, delegate(Response result)
            {
                Debug.Log("result.sucessful:" + result.sucessful);
            });
        }
    }
}
