/*
 * Drives an NGUI dial that shows engine RPM, a redline band, a launch window, a wheelspin icon and
 * small shift prompts. SetUpTachometer(CarEngine) reads the car's torque data and picks full or
 * small mode from the race type. In full mode it places the teeth, the redline and the launch
 * zone. Its coroutines then wait each frame until AnimateInTachometer sets _animateInTachometer.
 * After that, writing RPM passes its guards, adjusts the value at race start, and moves the fill
 * and needle through SetTachometerFill. Shift prompts go from ToggleShiftFeedback to
 * SetFeedbackSmall, which shows or hides them by scaling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

    public class Tachometer : MonoBehaviour
    {
        public UIPanel _fgStatic;
        public UIPanel _fgNonStatic;
        public UIPanel _bgStatic;
        public UIPanel _bgNonStatic;

        public UISprite _tachBG;
        public UISprite _redLineFill;
        public UISprite _whiteLineFill;
        public UISprite _speedNeedle;
        public GameObject _speedNeedleGO;
        public GameObject _speedNeedleGhost;
        public UIAtlas _hudAtlas;
        public FontSelector _rpmNumberFontBase;
        public int _rpmNumberSize;

        public UILabel _gearLabel;
        public UISprite _wheelspin;

        public UISprite _launchZoneFill;
        public Transform _launchZoneLeftParent;
        public UISprite _launchZoneLeft;
        public Transform _launchZoneRightParent;
        public UISprite _launchZoneRight;
        public Transform _launchLabelParent;
        public Transform _launchLabelChild;
        public UILabel _launchLabel;
        float _launchZoneLabelHeightDiff;

        public GameObject[] _teeth;

        List<UISprite> _toothSprites = new List<UISprite>();
        List<UILabel> _toothNumbers = new List<UILabel>();

        HudUI _hudUI;
        CarEngine _playerCarEngine;
        float MIN_SPEED_NEEDLE_ANGLE = 90.0f;
        float MAX_SPEED_NEEDLE_ANGLE = -90.0f;
        float SPEED_NEEDLE_ANIMATION_SPEED = 550.0f;
        float MIN_DELTA_RPM_TO_ANIMATE = 20.0f;
        /// <summary>
        /// This default is replaced by the car's MaxDisplayedRPM in SetUpTachometer(CarEngine),
        /// before any fill is computed from it.
        /// </summary>
        float MAX_TACH_RPM = 8000.0f;
        float _animationSpeed = 1.0f;
        float _speedNeedleAngleMultiplier;
        Vector3 _speedNeedleOrigAngle;
        float _prevSpeedNeedleAngle;
        float _curSpeedNeedleAngle;
        bool _speedNeedleAnimating;
        /// <summary>
        /// Holds the last prompt code applied: 0 clear, 1 get ready, 2 shift now, 3 late.
        /// </summary>
        int _feedbackState;
        /// <summary>
        /// Race types outside the setup switch keep the current value, which starts as true.
        /// </summary>
        bool _usesFullTachometer = true;

        HudUI.HudObject _launchZone;
        Color _launchZoneOriginalColor;
        /// <summary>
        /// Records whether the launch zone is currently shown in its perfect colour, so widgets are
        /// recoloured only when RPM crosses into or out of the window.
        /// </summary>
        bool _launchZoneInPerfect;

        public UILabel _feedbackText_Small;
        public UISprite _feedbackGreyBar_Small;
        public UISprite _feedbackColorBar_Small;

        Vector3 _feedbackTextOrigScale_Small;
        Vector3 _feedbackGreyBarOrigScale_Small;
        Vector3 _feedbackColorBarOrigScale_Small;

        public bool Initialized;

        Color _speedLabelColor;
        Color _gearLabelColor;

        bool _animateInTachometer;
        float _displayedRPM;

        /// <summary>
        /// The last value accepted by the RPM setter, after any start-of-race adjustment. It keeps
        /// its old value while the setter's guards return early.
        /// </summary>
        public float DisplayedRPM
        {
            get
            {
                return _displayedRPM;
            }
        }


        /// <summary>
        /// Finds the HudUI above this object and wraps the "LaunchZone" child. It then paints all
        /// launch-zone widgets white, which is the not-perfect look.
        /// </summary>
        void Awake()
        {
            _hudUI = EB.Util.FindComponentUpwards<HudUI>(gameObject);
            _launchZone = new HudUI.HudObject(EB.Util.GetObjectExactMatch(gameObject, "LaunchZone"));

            // The fill colour must be saved before the loop below turns it white; otherwise the
            // perfect colour could not be restored.
            _launchZoneOriginalColor = _launchZoneFill.color;
            _launchZoneInPerfect = false;

            foreach (UIWidget widget in _launchZone.widgets)
            {
                widget.color = Color.white;
            }
        }

        /// <summary>
        /// The order matters here. MAX_TACH_RPM and the needle's original rotation must be set
        /// before SetUpTachometer(bool) calls SetTachometerFill, which uses both.
        /// </summary>
        public void SetUpTachometer(CarEngine playerCarEngine)
        {
            _playerCarEngine = playerCarEngine;
            MAX_TACH_RPM = _playerCarEngine.CarTorque.MaxDisplayedRPM;
            _speedNeedleOrigAngle = _speedNeedle.transform.localEulerAngles;
            
            ToggleClearShiftPrompts();

            switch (RaceManager.Instance.RaceData.RaceType)
            {
                case RaceDB.RACE_TYPE.DRAG:
                case RaceDB.RACE_TYPE.DRIFT:
                case RaceDB.RACE_TYPE.STREET:
                case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                    _usesFullTachometer = true;
                    break;

                case RaceDB.RACE_TYPE.TAKEDOWN:
                case RaceDB.RACE_TYPE.GETAWAY:
                case RaceDB.RACE_TYPE.STATHAM:
                    _usesFullTachometer = false;
                    break;
            }

            // acquire the small tach
            GameObject tachSmallGO = EB.Util.GetObjectExactMatch( _hudUI.gameObject, "TachSmall" );
            // _tachBG is pointed at the small tachometer's icon and made transparent;
            // SetUpSmallTachometer fades it in later.
            _tachBG = EB.Util.GetObjectExactMatch( tachSmallGO, "TachIcon" ).GetComponent<UISprite>();
            _tachBG.alpha = 0f;

            SetUpTachometer(_usesFullTachometer);
        }

        /// <summary>
        /// Makes all four panels transparent. Nothing in this class sets their alpha back.
        /// </summary>
        public void Hide()
        {
            _fgStatic.alpha = 0f;
            _fgStatic.singleFrameUpdate = true;
            _fgNonStatic.alpha = 0f;
            _fgNonStatic.singleFrameUpdate = true;
            _bgStatic.alpha = 0f;
            _bgStatic.singleFrameUpdate = true;
            _bgNonStatic.alpha = 0f;
            _bgNonStatic.singleFrameUpdate = true;
        }

        /// <summary>
        /// Returns early without torque data. Small mode only starts the small tachometer fade-in.
        /// Full mode also lays out the teeth, redline, starting fill and launch zone, and starts
        /// the coroutine that marks the static panels.
        /// </summary>
        private void SetUpTachometer(bool fullTachometer)
        {
            if (_playerCarEngine == null || _playerCarEngine.CarTorque == null)
            {
                return;
            }

            if (fullTachometer)
            {
                _tachBG.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
                _speedNeedle.color = Color.white;
                _redLineFill.fillAmount = 0.0f;
                _redLineFill.depth = 0;

                _feedbackTextOrigScale_Small = _feedbackText_Small.gameObject.transform.localScale;
                _feedbackGreyBarOrigScale_Small = _feedbackGreyBar_Small.gameObject.transform.localScale;
                _feedbackColorBarOrigScale_Small = _feedbackColorBar_Small.gameObject.transform.localScale;

                // One tooth is made per thousand RPM, including zero. Example: MaxDisplayedRPM
                // 8000 gives 8, so the loop builds 9 teeth and _teeth needs at least 9 entries.
                int maxGearNumberToShow = (int)(_playerCarEngine.CarTorque.MaxDisplayedRPM / 1000.0f);
                _toothSprites = new List<UISprite>();
                _toothNumbers = new List<UILabel>();

                for (int i = 0; i <= maxGearNumberToShow; i++)
                {
                    float angle = 0;
                    // Spreads the teeth from +100° to -100°. With 8 steps, i = 0 gives 100, i = 4
                    // gives 0 and i = 8 gives -100.
                    angle = 100.0f - (((float)i / (float)maxGearNumberToShow) * 200.0f);

                    UILabel numberLabel = _teeth[i].GetComponentInChildren<UILabel>();
                    UISprite toothSprite = _teeth[i].GetComponentInChildren<UISprite>();

                    _toothNumbers.Add(numberLabel);
                    _toothSprites.Add(toothSprite);

                    TachometerColorChanger numberTCC = numberLabel.gameObject.AddComponent<TachometerColorChanger>();
                    numberTCC.Angle = angle;
                    TachometerColorChanger teethTCC = toothSprite.gameObject.AddComponent<TachometerColorChanger>();
                    teethTCC.Angle = angle;

                    _teeth[i].transform.localPosition = Vector3.zero;
                    // Adding 360 gives the same rotation as the angle alone; each tooth pivots
                    // from the dial centre.
                    _teeth[i].transform.localEulerAngles = new Vector3(0, 0, 360 + angle);
                    // Zero world rotation keeps the numbers upright even though their parent tooth
                    // is rotated.
                    numberLabel.transform.eulerAngles = Vector3.zero;
                }

                foreach (UILabel number in _toothNumbers)
                {
                    if (number != null)
                    {
                        number.transform.eulerAngles = Vector3.zero;
                    }
                }

                // The redline fill grows as the red zone starts earlier. Example: UpgradedRedZone
                // 7000 of 8000 gives 0.083 + 0.64 × 0.125 = 0.163.
                float startPercentFullRedline = 0.083f + (0.64f * (1.0f - (_playerCarEngine.CarTorque.UpgradedRedZone / _playerCarEngine.CarTorque.MaxDisplayedRPM)));
                _redLineFill.fillAmount = startPercentFullRedline;
                SetTachometerFill(_playerCarEngine.CarTorque.MinRPM / MAX_TACH_RPM);

                SetupLaunchZone();
                StartCoroutine(SetUpTachometerAnimation());
            }

            StartCoroutine(SetUpSmallTachometer());
        }
        
        /// <summary>
        /// Places the launch window arc, its two edge markers and its label around the RPM range
        /// counted as a perfect launch. It does nothing if any required reference or the torque
        /// data is missing.
        /// </summary>
        private void SetupLaunchZone()
        {
            if (_playerCarEngine == null || _playerCarEngine.CarTorque == null || _launchLabelParent == null || _launchLabelChild == null || _launchZoneFill == null || _launchZoneLeftParent == null || _launchZoneRightParent == null)
            {
                return;
            }

            // The window is centred on the first-gear perfect shift RPM P and spans P × (1 ± w/2).
            // Example: P = 4000 and w = 0.1 give 3800 to 4200 RPM.
            float minPerfectRPM = _playerCarEngine.CarTorque.PerfectShiftRPM(0) * (1.0f - GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT * 0.5f);
            float maxPerfectRPM = _playerCarEngine.CarTorque.PerfectShiftRPM(0) * (1.0f + GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT * 0.5f);
            
            float minLaunchAngle = RPMToAngle(minPerfectRPM);
            float maxLaunchAngle = RPMToAngle(maxPerfectRPM);

            // Higher RPM gives a smaller angle, so this range is negative. Example: 3800 and 4200
            // of 8000 map to 5.95° and -3.95°, so the range is -9.9°.
            float launchRangeAngle = maxLaunchAngle - minLaunchAngle;

            float perfectZoneAngle = (minLaunchAngle + maxLaunchAngle) * 0.5f;
            _launchLabelParent.transform.localEulerAngles = new Vector3(0, 0, perfectZoneAngle);

            if (_launchLabel == null)
            {
                _launchLabel = _launchLabelChild.GetComponent<UILabel>();
            }

            if (_launchLabel != null)
            {
				// Within ±15° of the top, the label is centred. Below -15° it is left-pivoted and
				// left-aligned; above 15° it is right-pivoted and right-aligned.
				if (Mathf.Abs(perfectZoneAngle) < 15.0f)
				{
                    _launchLabel.pivot = UIWidget.Pivot.Bottom;
                    _launchLabel.alignment = NGUIText.Alignment.Center;
				}
				else if (perfectZoneAngle < 0)
				{
					_launchLabel.pivot = UIWidget.Pivot.BottomLeft;
					_launchLabel.alignment = NGUIText.Alignment.Left;
				}
				else
				{
					_launchLabel.pivot = UIWidget.Pivot.BottomRight;
					_launchLabel.alignment = NGUIText.Alignment.Right;
				}

                _launchLabel.transform.localPosition = new Vector3(0, 160, 0);
            }

            _launchLabelParent.transform.localEulerAngles = new Vector3(0, 0, (minLaunchAngle + maxLaunchAngle) * 0.5f);
            _launchLabelChild.transform.eulerAngles = Vector3.zero;
            _launchZoneFill.transform.localEulerAngles = new Vector3(0, 0, minLaunchAngle);
            // A radial fill covers a fraction of a full turn, so the angle is divided by 360.
            // Example: 9.9° gives 0.0275.
            _launchZoneFill.fillAmount = Mathf.Abs(launchRangeAngle / 360.0f);

            _launchZoneLeftParent.transform.localEulerAngles = new Vector3(0, 0, minLaunchAngle);
            _launchZoneRightParent.transform.localEulerAngles = new Vector3(0, 0, maxLaunchAngle);
        }

        /// <summary>
        /// Maps RPM to a dial angle that falls 198° from +100 across MaxDisplayedRPM. Example: 4000
        /// of 8000 gives 100 − 99 = 1°.
        /// </summary>
        float RPMToAngle(float rpm)
        {
            float angle = 100.0f - (rpm / _playerCarEngine.CarTorque.MaxDisplayedRPM) * 198.0f;

            return angle;
        }

        /// <summary>
        /// Marks the tachometer ready and sets _animateInTachometer, releasing the coroutines
        /// waiting on that flag.
        /// </summary>
        public void AnimateInTachometer(float speed = 1.0f)
        {
            Initialized = true;
            _animationSpeed = speed;
            _animateInTachometer = true;
        }

        /// <summary>
        /// Polls each frame until AnimateInTachometer sets the flag, then marks both static panels
        /// so NGUI can treat their widgets as not moving.
        /// </summary>
        IEnumerator SetUpTachometerAnimation()
        {
            while (_animateInTachometer == false)
            {
                yield return null;
            }

            Initialized = true;
            _fgStatic.widgetsAreStatic = true;
            _bgStatic.widgetsAreStatic = true;
        }

        IEnumerator SetUpSmallTachometer()
        {
            while (_animateInTachometer == false)
            {
                yield return null;
            }

            // The animation speed multiplies the duration. Speed 2 fades over 0.2 seconds; speed
            // 0.5 fades over 0.05 seconds.
            TweenAlpha.Begin(_tachBG.gameObject, 0.1f * _animationSpeed, 1.0f);

            yield return new WaitForSeconds(0.1f * _animationSpeed);
        }

        /// <summary>
        /// Ignores writes until the tachometer is initialized, in full mode, and the HUD, engine
        /// and local launch controller are active. Before launch the value is adjusted. Then the
        /// wheelspin icon, fill and needle are updated.
        /// </summary>
        public float RPM
        {
            set
            {
                if (_hudUI == null
                    || Initialized == false
                    || _usesFullTachometer == false
                    || _hudUI.enabled == false
                    || _playerCarEngine == null
                    || _playerCarEngine.EngineOn == false
                    || RaceManager.Instance.LocalLaunchController == null)
                {
                    return;
                }

                _displayedRPM = value;

                //if this is the start of a race, set RPM display low
                if (RaceManager.Instance.LocalLaunchController.LaunchStatus == LaunchController.LAUNCH_STATUS.NOT_LAUNCHED && RaceManager.Instance.HudUI != null)
                {
                    if (RaceManager.Instance.HudUI.CountdownRunning == false)
                    {
                        _displayedRPM = _playerCarEngine.CarTorque.MinRPM;
                    }

                    else
                    {
                        float perfectLaunchRPM = _playerCarEngine.CarTorque.PerfectShiftRPM(0);
                        if (RaceManager.Instance.LocalLaunchController.Launched == false)
                        {
                            // Both bounds are strict. With the 3800 to 4200 window, exactly 4200
                            // RPM counts as outside.
                            if (_displayedRPM > perfectLaunchRPM * (1.0f - GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT * 0.5f)
                                && _displayedRPM < perfectLaunchRPM * (1.0f + GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT * 0.5f))
                            {
                                if (_launchZoneInPerfect == false)
                                {
                                    _launchZoneInPerfect = true;
                                    foreach (UIWidget widget in _launchZone.widgets)
                                    {
                                        widget.color = _launchZoneOriginalColor;
                                    }
                                }
                            }

                            else if (_launchZoneInPerfect)
                            {
                                _launchZoneInPerfect = false;
                                foreach (UIWidget widget in _launchZone.widgets)
                                {
                                    widget.color = Color.white;
                                }
                            }
                        }
                    }
                }

                UpdateWheelSpin();
                SetTachometerFill(_displayedRPM / MAX_TACH_RPM);
            }
        }

        /// <summary>
        /// Maps a 0 to 1 RPM fraction onto the white fill, from 0.083 up to 0.64. Example: 0.5
        /// gives 0.3615.
        /// </summary>
        void SetTachometerFill(float tachPercentFull)
        {
            _whiteLineFill.fillAmount = 0.083f + (tachPercentFull * 0.557f);

            // The sprite turns red once the white fill passes the start of the redline band.
            // Example: with redline fill 0.163, this limit is 0.557, reached at about 0.851 of
            // max, or 6808 RPM of 8000.
            if (_whiteLineFill.fillAmount > (0.72f - _redLineFill.fillAmount))
            {
                _whiteLineFill.spriteName = "tachometerRed";
            }

            else
            {
                _whiteLineFill.spriteName = "tachometerBlue";
            }

            // The needle sweeps from 460° at zero (the same as 100°) to 260° at max (the same as
            // -100°). Half of max gives 360°, pointing straight up.
            _curSpeedNeedleAngle = 100.0f - tachPercentFull * 200.0f + 360.0f;
            _speedNeedleGO.transform.eulerAngles = new Vector3(_speedNeedleOrigAngle.x, _speedNeedleOrigAngle.y, _curSpeedNeedleAngle);
        }

        private void UpdateWheelSpin()
        {
            if (_playerCarEngine.TiresSkidding)
            {
                _wheelspin.spriteName = "wheelIcon_Glow";
            }

            else
            {
                _wheelspin.spriteName = "wheelIcon";
            }
        }

        /// <summary>
        /// Ignores a repeated state. In top gear it clears the prompt without storing the state, so
        /// every call there clears again. Codes other than 0 to 3 are stored but change nothing on
        /// screen.
        /// </summary>
        public void ToggleShiftFeedback(int state)
        {
            if (state == _feedbackState)
            {
                return;
            }

            if (_playerCarEngine.Gear == _playerCarEngine.CarGear.GetTotalGears())
            {
                ToggleClearShiftPrompts();
                return;
            }

            _feedbackState = state;

            if (_feedbackState == 0)
            {
                ToggleClearShiftPrompts();
            }

            else if (_feedbackState == 1)
            {
                ToggleGetReady();
            }

            else if (_feedbackState == 2)
            {
                ToggleShiftNow();
            }

            else if (_feedbackState == 3)
            {
                ToggleLate();
            }
        }

        public void ToggleClearShiftPrompts()
        {
            SetFeedbackSmall(string.Empty, Color.clear);
        }

        public void ToggleGetReady()
        {
            SetFeedbackSmall("ID_UI_HUD_FEEDBACK_SHIFT_GET_READY", _hudUI._getReady);
        }

        public void ToggleShiftNow()
        {
            SetFeedbackSmall("ID_UI_HUD_FEEDBACK_SHIFT_NOW", _hudUI._perfect);
        }

        public void ToggleLate()
        {
            // Shows the same text key as ToggleShiftNow and differs only by using the _miss
            // colour.
            SetFeedbackSmall("ID_UI_HUD_FEEDBACK_SHIFT_NOW", _hudUI._miss);
        }

        public void SetFeedbackSmall(string message, Color color)
        {
            AnimateFeedbackSmallLbl(message, color);
        }

        /// <summary>
        /// Does nothing unless the text, grey bar and colour bar all exist. An empty message hides
        /// the three widgets by scaling them to zero; any other message scales them back to one.
        /// </summary>
        void AnimateFeedbackSmallLbl(string message, Color color)
        {
            if (_feedbackColorBar_Small == null || _feedbackText_Small == null || _feedbackGreyBar_Small == null)
            {
                return;
            }

            if (message == string.Empty)
            {
                _feedbackColorBar_Small.transform.localScale = Vector3.zero;
                _feedbackText_Small.transform.localScale = Vector3.zero;
                _feedbackGreyBar_Small.transform.localScale = Vector3.zero;
            }

            else
            {
                // The label text is replaced only when it differs and
                // DebugSettings.UpdateHUDLabels is set; colour and scale still update either way.
                if (_feedbackText_Small.text != message && DebugSettings.UpdateHUDLabels)
                {
                    _feedbackText_Small.text = message;
                }

                _feedbackText_Small.color = Color.white;
                _feedbackColorBar_Small.color = color;

                _feedbackColorBar_Small.transform.localScale = Vector3.one;
                _feedbackText_Small.transform.localScale = Vector3.one;
                _feedbackGreyBar_Small.transform.localScale = Vector3.one;
            }
        }
    }
