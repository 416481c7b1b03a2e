/*
 * Declares the HUD's state enums and small helper types, and restores the HUD's state when the
 * component is enabled again. HudObject groups one container's widgets and colliders so they can
 * be shown or hidden together, with a force-disable that overrides the normal flag. PanelManager
 * and Feedback only hold data for other parts of HudUI. OnEnable does work only when _disabled is
 * set. It first finishes or restarts the controls animate-in for the current race type, then
 * starts again the coroutines that its flags mark. Last, it snaps tweens, the health bar,
 * particles and the opponent icon to the state those flags record.
 */
using System;
using UnityEngine;



    public partial class HudUI : Window
    {
        public enum HUD_OBJECT_TYPE
        {
            NONE,
            NOS,
            LAUNCH,
            SHIFT,
            PAUSE,
            OPPONENT_ICON,
        };

        private enum COUNTDOWN_STATE
        {
            NOT_STARTED,
            THREE,
            TWO,
            ONE,
            GO,
            COMPLETE
        };

        private enum TURNING
        {
            NONE,
            LEFT,
            RIGHT
        };

        /// <summary>
        /// COUNT comes after the eleven real contexts and NONE, so it equals 12 and can serve as
        /// the number of contexts.
        /// </summary>
        public enum FEEDBACK_CONTEXT
        {
            NONE,
            EARLY_LAUNCH,
            PERFECT_LAUNCH,
            LATE_LAUNCH,
            EARLY_SHIFT,
            PERFECT_SHIFT,
            LATE_SHIFT,
            DRAFT,
            JUMP,
            CLOSE_PASS,
            POLICE_PASS,
            TRADING_PAINT,
            COUNT
        };

        public enum FEEDBACK_TYPE
        {
            DISCRETE,
            CONTINUOUS,
            NO_REWARD
        };

        private enum PROMPT_MESSAGE
        {
            NONE,
            OPPONENT_ESCAPING,
            SMASH_OPPONENT
        };

        private enum DRIFT_CORNER_ARROW_TYPE
        {
            NINETY,
            ONE_EIGHTY,
            TWO_SEVENTY
        };

        public enum DRIFT_HINT_STATE
        {
            NONE,
            LEFT,
            RIGHT
        };       

        /// <summary>
        /// The values run from 0 for LEFT_RED to 4 for RIGHT_RED, with NONE at 2 in the middle, so
        /// the order follows the arrow's position from left to right.
        /// </summary>
        public enum DRIFT_ARROW_STATE
        {
            LEFT_RED,
            LEFT_YELLOW,
            NONE,
            RIGHT_YELLOW,
            RIGHT_RED
        };

        /// <summary>
        /// In each *_PANEL_UPDATES enum, COUNT equals the number of entries before it: 3 here, 4
        /// for bottom right, 5 for top center and 11 for center. This makes COUNT usable as an
        /// array length.
        /// </summary>
        public enum BOTTOM_LEFT_PANEL_UPDATES
        {
            LAUNCH_BUTTON,
            NITROUS_LEFT,
            STEERING_WHEEL,
            COUNT
        };

        public enum BOTTOM_RIGHT_PANEL_UPDATES
        {
            SHIFTER,
            GAS_PEDAL,
            NITROUS_RIGHT,
            STEERING_WHEEL,
            COUNT
        };

        public enum TOP_CENTER_PANEL_UPDATES
        {
            TOP_INFO,
            NITROUS_BAR,
            NITROUS_FILL,
            OVERCHARGE_FILL,
            NITROUS_BAR_DRIFT_UPDATE,
            COUNT
        };

        public enum CENTER_PANEL_UPDATES
        {
            FEEDBACK,
            NITROUS_BAR,
            DRIFT_FEEDBACK,
            DRIFT_FEEDBACK_LABEL,
            DRIFT_FEEDBACK_ARROW,
            COUNTDOWN,
            EMP_BAR,
            BALANCE_METER,
            PROMPT,
            RACE_COMPLETE,
            RE_ENTRY,
            COUNT
        };

        private enum DRIFT_WARNING_LEVEL
        {
            ZERO,
            ONE,
            TWO,
            THREE
        };

        private enum DRIFT_QUALITY
        {
            GOOD,
            GREAT,
            PERFECT,
            PERFECT_END
        };

        private enum DRIFT_STATE
        {
            OVERSTEER,
            UNDERSTEER,
            NONE,
            CROOKED
        };

        private enum DRIFT_OPPONENT_STATUS
        {
            NONE,
            READY,
            AHEAD,
            CLOSE,
            BEHIND
        };

        private enum NITROUS_STATE
        {
            ENABLED,
            DISABLED
        };

        private enum FEEDBACK_STATE
        {
            OUT,
            TRANSITIONING_IN,
            IN,
            TRANSITIONING_OUT
        };

        /// <summary>
        /// Wraps one container and caches its UIWidget and Collider components once, at
        /// construction. SetEnabled then works only on these cached arrays.
        /// </summary>
        public class HudObject
        {
            public HudObject(GameObject container)
            {
                this.container = container;
                widgets = EB.Util.FindAllComponents<UIWidget>(container);
                colliders = EB.Util.FindAllComponents<Collider>(container);
            }

            public GameObject container;
            public UIWidget[] widgets;
            public Collider[] colliders;
            /// <summary>
            /// When true, this overrides _enabled, so the object stays hidden whatever SetEnabled
            /// asks for.
            /// </summary>
            bool _forceDisabled;
            bool _enabled = true;

            public bool IsEnabled
            {
                get
                {
                    return _enabled && !_forceDisabled;
                }
            }

            /// <summary>
            /// Reapplies the last requested state, so clearing the force flag shows the object
            /// again only if SetEnabled(true) was the last request.
            /// </summary>
            public void SetForceDisabled(bool forceDisabled)
            {
                _forceDisabled = forceDisabled;
                SetEnabled(_enabled);
            }

            /// <summary>
            /// Stores the requested state before the force flag can override it. Example:
            /// SetEnabled(true), then SetForceDisabled(true), hides everything and IsEnabled
            /// returns false; SetForceDisabled(false) then shows everything again. Null entries,
            /// such as destroyed components, are skipped.
            /// </summary>
            public void SetEnabled(bool enabled)
            {
                _enabled = enabled;

                if (_forceDisabled)
                {
                    enabled = false;
                }

                for (int i = 0; i < widgets.Length; ++i)
                {
                    if (widgets[i] != null)
                    {
                        widgets[i].isRendering = enabled;
                    }
                }

                // Colliders follow the same state, so a hidden element also stops taking NGUI
                // touch input.
                for (int i = 0; i < colliders.Length; ++i)
                {
                    if (colliders[i] != null)
                    {
                        colliders[i].enabled = enabled;
                    }
                }
            }
        }

        /// <summary>
        /// Serializable, so Unity can show and save its fields in the inspector of the owning
        /// component.
        /// </summary>
        [System.Serializable] public class PanelManager
        {
            public UIPanel _panel = null;
            public int[] _panelUpdateStates = null;
            public bool _panelIsUpdating = true;
        }

        public class Feedback
        {
            public FEEDBACK_CONTEXT Context;
            public FEEDBACK_TYPE Type;

            public float FillToAdd;
            public int Level;
            public float FillSpeed = 1.0f;
        }

        public override void OnBackClicked()
        {
            _pauseButtonScript.ButtonHit();
        }

        /// <summary>
        /// Everything here runs only when _disabled is set, so the first enable does nothing. Unity
        /// stops a behaviour's coroutines when its GameObject is deactivated, so the flags checked
        /// below decide which coroutines start again.
        /// </summary>
        void OnEnable()
        {
            if (_disabled)
            {
                // Runs only if the animate-in was started before. If it was still running, the
                // controls jump to their finished state. Otherwise the animate-in coroutine for
                // the race type starts again. Race types not listed do nothing in either switch.
                if (_animateInCoroutineStarted)
                {
                    if (_animatingIn)
                    {
                        switch (RaceManager.Instance.RaceData.RaceType)
                        {
                            case RaceDB.RACE_TYPE.DRAG:
                                DragRaceControlsAnimationComplete(true);
                                break;

                            case RaceDB.RACE_TYPE.STREET:
                            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                                StreetRaceControlsAnimationComplete(true);
                                break;

                            case RaceDB.RACE_TYPE.DRIFT:
                                DriftRaceControlsAnimationComplete(true);
                                break;

                            case RaceDB.RACE_TYPE.TAKEDOWN:
                            case RaceDB.RACE_TYPE.GETAWAY:
                            case RaceDB.RACE_TYPE.STATHAM:
                                RollingStartControlsAnimationComplete(true);
                                break;
                        }
                    }
                    else
                    {
                        // GETAWAY, STATHAM and TAKEDOWN all start the same rolling-start
                        // animation.
                        switch (RaceManager.Instance.RaceData.RaceType)
                        {
                            case RaceDB.RACE_TYPE.GETAWAY:
                            case RaceDB.RACE_TYPE.STATHAM:
                                StartCoroutine(AnimateInRollingStartControls());
                                break;

                            case RaceDB.RACE_TYPE.TAKEDOWN:
                                StartCoroutine(AnimateInRollingStartControls());
                                break;

                            case RaceDB.RACE_TYPE.STREET:
                            case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
                                StartCoroutine(AnimateInStreetRaceControls());
                                break;

                            case RaceDB.RACE_TYPE.DRIFT:
                                StartCoroutine(AnimateInDriftControls());
                                break;

                            case RaceDB.RACE_TYPE.DRAG:
                                StartCoroutine(AnimateInDragControls());
                                break;
                        }
                    }
                }

                if (RaceManager.Instance.RaceData != null && RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
                {
                    SetDriftOpponentStatus(DRIFT_OPPONENT_STATUS.NONE);
                }

                // During the countdown, before the player has launched, the launch control is
                // snapped to the end of its show tween. The bottom-left panel gets a single-frame
                // update so the snapped state is drawn.
                if (_countdown && _playerLaunchController != null && !_playerLaunchController.Launched)
                {
                    _bottomLeftPanel.singleFrameUpdate = true;
                    _launch_IN.JumpToEnd(false);
                }

                if (_destroyingUnusedObjectsAsync)
                {
                    StartCoroutine(DestroyUnusedObjectsAsync());
                }

                if (_waitToShowGetawayHUD)
                {
                    StartCoroutine(WaitToShowGetawayHUD());
                }

                if (_waitToShowShifter)
                {
                    StartCoroutine(WaitToShowShifter());
                }

                if (_waitToShowNitrous)
                {
                    StartCoroutine(WaitToShowNitrous());
                }

                // Once the race has left NOT_STARTED, the tachometer is snapped to its hidden end
                // state. The flag is cleared so this happens once, and the drift opponent status
                // becomes READY.
                if (_waitForGripToHideTachometer && RaceManager.Instance.RaceState != RaceManager.RACE_STATE.NOT_STARTED)
                {
                    _tachometer_OUT.JumpToEnd(false);
                    
                    _waitForGripToHideTachometer = false;
                    
                    _driftOpponentStatus = DRIFT_OPPONENT_STATUS.READY;
                }

                if (_flickerHUD)
                {
                    StartCoroutine(FlickerHUD());
                }

                // Applies the target colour and fill at once, instead of waiting for a smooth
                // update to reach them.
                if (_updateHealthBarFillSmooth)
                {
                    _healthBarFill.color = _updateHealthBarTargetColor;
                    _healthBarFill.fillAmount = _updateHealthBarTargetFill;
                }

                // After the race has started, this restarts the NOS and overcharge fill particles,
                // enables the opponent icon and snaps the top info panel in. Null particle entries
                // are skipped.
                if (_raceStarted)
                {
                    for (int i = 0; i < _nosFillParticles.Count; ++i)
                    {
                        if (_nosFillParticles[i] != null)
                        {
                            _nosFillParticles[i].Play();
                        }
                    }

                    for (int i = 0; i < _overchargeFillParticles.Count; ++i)
                    {
                        if (_overchargeFillParticles[i] != null)
                        {
                            _overchargeFillParticles[i].Play();
                        }
                    }

                    _opponentCarIcon.SetEnabled(true);
                    _top_Info_IN.JumpToEnd(false);
                }
            }
        }

    }
