using UnityEngine;
using EB.Sparx;

/// <summary>
/// Race select event banner. The base class for the event banners of the race select screen.
/// Subclasses that override Awake should call the base implementation so the references get cached.
/// </summary>
public abstract class RaceSelect_Event_Banner : RaceSelect_Banner
{
    private AnalogCounter _counterSeconds;
    private AnalogCounter _counterMinutes;
    private AnalogCounter _counterHours;
    private AnalogCounter _counterDays;

    private UILabel _eventTitleLabel;
    private UILabel _eventShortDescLabel;
    private UILabel _eventLongDescLabel;
    private UILabel _timerDescLabel;
    private GameObject _eventStateContainer;

    private EventsEvent _currentEvent;

    protected bool _shouldUpdateTimer;

    protected abstract void InitializeEvent();
    protected abstract void SetEventState(EventsEvent.EventState state);

    /// <summary>
    /// Gets or sets the current event.
    /// </summary>
    /// <value>
    /// The current event.
    /// </value>
    protected EventsEvent CurrentEvent {
        get { return _currentEvent; }
        set {
            if(_currentEvent != value) {
                _currentEvent = value;
                // The timer flag changes only when a different event is assigned. Assigning the
                // same event again leaves the flag as it is, even if the timer has already
                // stopped.
                _shouldUpdateTimer = _currentEvent != null;
            }
            // These run on every assignment, including reassigning the same event or null, so the
            // state and labels are refreshed each time.
            SetupEventState();
            SetupEventData();
        }
    }

    /// <summary>
    /// Caches the references.
    /// </summary>
    private void CacheReferences()
    {
        // Any element not found stays null, and every later use of these fields checks for null
        // except OnTimerComplete.
        _eventStateContainer = EB.Util.GetObjectExactMatch(gameObject, "EventStateContainer");

        GameObject longDescObj = EB.Util.GetObjectExactMatch(gameObject, "LongDescriptionLabel");
        if (longDescObj != null) {
            _eventLongDescLabel = EB.Util.FindComponent<UILabel>(longDescObj);
        }

        GameObject shortDescObj = EB.Util.GetObjectExactMatch(gameObject, "ShortDescriptionLabel");
        if (shortDescObj != null) {
            _eventShortDescLabel = EB.Util.FindComponent<UILabel>(shortDescObj);
        }

        GameObject titleObj = EB.Util.GetObjectExactMatch(gameObject, "TitleLabel");
        if (titleObj != null) {
            _eventTitleLabel = EB.Util.FindComponent<UILabel>(titleObj);
        }

        GameObject seconds = EB.Util.GetObjectExactMatch(gameObject, "AnalogCounterWidget_Seconds");
        if (seconds != null) {
            _counterSeconds = EB.Util.FindComponent<AnalogCounter>(seconds);
        }

        GameObject minutes = EB.Util.GetObjectExactMatch(gameObject, "AnalogCounterWidget_Minutes");
        if (minutes != null) {
            _counterMinutes = EB.Util.FindComponent<AnalogCounter>(minutes);
        }

        GameObject hours = EB.Util.GetObjectExactMatch(gameObject, "AnalogCounterWidget_Hours");
        if (hours != null) {
            _counterHours = EB.Util.FindComponent<AnalogCounter>(hours);
        }

        GameObject days = EB.Util.GetObjectExactMatch(gameObject, "AnalogCounterWidget_Days");
        if (days != null) {
            _counterDays = EB.Util.FindComponent<AnalogCounter>(days);
        }

        GameObject TimerDescLabel = EB.Util.GetObjectExactMatch(gameObject, "TimerDescLabel");
        if (TimerDescLabel != null) {
            _timerDescLabel = EB.Util.FindComponent<UILabel>(TimerDescLabel);
        }

    }

    /// <summary>
    /// Checks the name of the player. If the player has not enetered a custom name they need to be prompted for one before starting an event
    /// </summary>
    protected void CheckName()
    {
        // Play goes on only once the player has a non-default name. Otherwise the EnterName popup
        // opens, and its close callback decides what happens next.
        if(Setup.Instance.IsDefaultUserName) {
            // Then open the EnterName window so the player can set their name
            EB.Action<WindowManager.WindowInfo> onClosed = EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo obj) 
            { 
                // Check if the player still has a default name after the window closes. If so, keep this popup open, else continue
                if(Setup.Instance.IsDefaultUserName) {
                    WindowManager.Instance.BroadcastToWindows("noname", null);

                } else {
                    WindowManager.Instance.BroadcastToWindows("hasname", null);
                    // The same continuation as the else branch below, plus the OnHasName hook,
                    // which only runs after the popup.
                    OnTransitionInComplete();
                    OnHasName();                    
                }
            });
            WindowManager.Instance.Open(FastWindowLayer.OverPopup, "EnterName_RefAtlas_Popup", null, onClosed, false);
            
        } else {
            OnTransitionInComplete();
        }
    }

    /// <summary>
    /// Events to occur once the banner has transitioned into the scene.
    /// </summary>
    protected override void TransitionInComplete()
    {
        // Check if the player has a name
        CheckName();        
    }

    /// <summary>
    /// Overrideable Init(). If the base class behaviour is not sufficient the subclass can override this function to extend the base class implementation
    /// </summary>
    /// <param name='parent'>
    /// Parent.
    /// </param>
    /// <param name='onRaceSelectedCB'>
    /// On race selected callback.
    /// </param>
    public override void Init(Window parent, EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB, RaceSelect_Screen.SelectionType selectionType, EB.Action onTransitionInCompleteCB)
    {        
        // The counters are cached in Awake, so Init must run after Awake or the counters stay null
        // and are left uninitialised. They are set up before base.Init so they are ready before
        // any base behaviour runs.
        InitTimerValues();
        // continue base implementation
        base.Init(parent, onRaceSelectedCB, selectionType, onTransitionInCompleteCB);
    }


	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update () {
		// The flag is true only while an event is set and the countdown has not reached zero.
		if(_shouldUpdateTimer) {
		    UpdateTimer();
		}
	}

    /// <summary>
    /// Sets the timer label.
    /// </summary>
    protected void SetTimerLabel()
    {
        if(_timerDescLabel != null) {
            if(CurrentEvent != null && IsCurrentEventRunning()) {
                _timerDescLabel.text = EB.Localizer.GetString("ID_UI_RACE_SELECT_ENDS_IN");
            } else if (CurrentEvent != null && IsCurrentEventPending()) {
                _timerDescLabel.text = EB.Localizer.GetString("ID_UI_CREW_BATTLE_EVENT_STARTS_IN");
            } else {
                _timerDescLabel.text = EB.Localizer.GetString(TimerCompleteText);
            }
        }
    }

    /// <summary>
    /// Gets the timer running text.
    /// </summary>
    /// <value>
    /// The timer running text.
    /// </value>
    protected virtual string TimerRunningText { get { return "ID_UI_RACE_SELECT_ENDS_IN"; } }

    /// <summary>
    /// Gets the timer pending text.
    /// </summary>
    /// <value>
    /// The timer pending text.
    /// </value>
    protected virtual string TimerPendingText { get { return "ID_UI_CREW_BATTLE_EVENT_STARTS_IN"; } }

    /// <summary>
    /// Gets the timer complete text.
    /// </summary>
    /// <value>
    /// The timer complete text.
    /// </value>
    protected virtual string TimerCompleteText { get { return ""; } }

    /// <summary>
    /// Override the notification when a player has entered a name
    /// </summary>
    protected virtual void OnHasName() { }


    /// <summary>
    /// Overrideable OnTimerComplete(). If the base class behaviour is not sufficient the subclass can override this function to extend the base class implementation
    /// </summary>
    protected virtual void OnTimerComplete()
    {
        _counterSeconds.SetDigit(0);
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected virtual void Awake()
    {
        // Subclasses that override Awake must call this, or every cached reference stays null.
        CacheReferences();
    }

    /// <summary>
    /// Setups the event data.
    /// </summary>
    protected virtual void SetupEventData()
    {
        if(_eventTitleLabel != null) {
            _eventTitleLabel.text = this._currentEvent != null ? this._currentEvent.Description.Name.ToUpper() : "";
        }

        if(_eventShortDescLabel != null) {
            _eventShortDescLabel.text = this._currentEvent != null ? this._currentEvent.Description.ShortDescription.ToUpper() : "";
        }

        if(_eventLongDescLabel != null) {
            _eventLongDescLabel.text =this._currentEvent != null ? this._currentEvent.Description.LongDescription.ToUpper() : "";
        }

        // When the event has no banner path, the texture is left untouched and keeps whatever it
        // showed before.
        if(CurrentEvent != null && !string.IsNullOrEmpty(CurrentEvent.Description.Banner)) {
            GameObject texObj = EB.Util.GetObjectExactMatch(gameObject, "MissionTex");          
            if(texObj != null) {
                UITextureRef texRef = EB.Util.FindComponent<UITextureRef>(texObj);
                // When a CDN value is present, the path is used as given, without a postfix.
                if(texRef != null && !string.IsNullOrEmpty(CurrentEvent.Description.CDN)) {
                    texRef.bypassPostfix = true;
                }
                if(texRef != null) {
                    texRef.baseTexturePath = CurrentEvent.Description.Banner;
                }
            }
        }

    }

    /// <summary>
    /// Setups the event state.
    /// </summary>
    private void SetupEventState()
    {
        // With no event, the state is Error and the container is hidden, but the labels are still
        // cleared by SetupEventData.
        if(_currentEvent == null) {
            EB.Debug.Log("SetupEventState::Null event");
            SetEventState(EventsEvent.EventState.Error);
            NGUITools.SetActive(_eventStateContainer, false);
            return;
        }        
        bool isCurrentEventComplete = IsCurrentEventComplete();
        bool isCurrentEventPending = IsCurrentEventPending();
        bool isCurrentEventRunning = IsCurrentEventRunning();

        EB.Debug.Log("SetupEventState {0}. State: {1}. End time: {2} Start Time {3}. Now {4}. Complete {5}. Pending {6}. Running {7}", _currentEvent.Description.Name, _currentEvent.State.ToString(), _currentEvent.End, _currentEvent.Start, EB.Time.Now, isCurrentEventComplete, isCurrentEventPending, isCurrentEventRunning);

        // The order matters. Any event whose end has passed counts as complete, even if its start
        // is still in the future.
        if(isCurrentEventComplete) {
            SetEventState(EventsEvent.EventState.Complete);
        } else if(isCurrentEventPending)  {
            SetEventState(EventsEvent.EventState.Pending);
        } else if(isCurrentEventRunning) {
            SetEventState(EventsEvent.EventState.Active);
        } else {
            // This branch is reached only when none of the three time checks holds.
            SetEventState(EventsEvent.EventState.Error);
        }

        if(_eventStateContainer != null) {
            // The state container is shown only for complete or pending events and is hidden while
            // the event is running.
            NGUITools.SetActive(_eventStateContainer, isCurrentEventComplete || isCurrentEventPending);
            UISprite sprite = EB.Util.FindComponent<UISprite>(_eventStateContainer, "EventStateSprite");
            if(sprite != null) {
                // Any state that is not complete, including pending, gets the pending colour.
                sprite.color = isCurrentEventComplete ? UITuning.Instance.EventCompleteBannerColor : UITuning.Instance.EventPendingBannerColor;
            }
            string sideText = isCurrentEventComplete ? "ID_UI_COMMON_COMPLETE" : "ID_UI_RACE_SELECT_EVENT_PENDING";
            EB.UIUtils.SetLabelContents(_eventStateContainer, "EventStateLabel", sideText, true);
        }
    }

    /// <summary>
    /// Initialises the timer values. Sets the values to be 2 digit. 
    /// </summary>
    private void InitTimerValues()
    {
        if(_counterSeconds != null) {
            // Each counter is set to two digits with a starting value of 0.
            _counterSeconds.Init(2, 0);
        }
        if(_counterMinutes != null) {
            _counterMinutes.Init(2, 0);
        }
        if(_counterHours != null) {
            _counterHours.Init(2, 0);
        }
        if(_counterDays != null) {
            _counterDays.Init(2, 0);
        }
    }

    /// <summary>
    /// Updates the timer. Calling timer will update the days, hours, minutes and seconds.
    /// </summary>
    protected void UpdateTimer()
    {
        // A Closed or Complete event returns before any digit is written, so the counters keep
        // their last values. The timer flag also stays set, so this check repeats every frame.
        if(_currentEvent == null || _currentEvent.State == EventsEvent.EventState.Closed || _currentEvent.State == EventsEvent.EventState.Complete) {
            return;
        }

        System.DateTime now = EB.Time.FromPosixTime(EB.Time.Now);
        System.DateTime startTime = EB.Time.FromPosixTime(_currentEvent.Start);

        System.TimeSpan remainingTime;
        remainingTime = new System.TimeSpan();

        // The boundary is inclusive here but not in IsCurrentEventPending. At now == start the
        // banner counts as running, while this count still reads zero toward the start.
        if(now <= startTime) {
            remainingTime = startTime - now;
        } else {
            // use end timer
            System.DateTime endTime = EB.Time.FromPosixTime(_currentEvent.End);
            // Once both the start and the end have passed, remainingTime stays a zero TimeSpan, so
            // every counter shows 0.
            if (now <= endTime)
            {
                remainingTime = endTime - now;
            }
            else
            {
                EB.Debug.Log("event has completed: started: " + startTime + " finished: " + endTime);
            }
        }

        // Each counter gets one component, not a total. With 1 day, 2 h, 3 min and 4 s left, the
        // counters show 01, 02, 03 and 04; the hours never exceed 23.
        if(_counterDays != null) {
            _counterDays.SetDigit(remainingTime.Days);
        }
        if(_counterHours != null) {
            _counterHours.SetDigit(remainingTime.Hours);
        }
        if(_counterMinutes != null) {
            _counterMinutes.SetDigit(remainingTime.Minutes);
        }
        if(_counterSeconds != null) {
            _counterSeconds.SetDigit(remainingTime.Seconds);
        }

        // The flag is cleared first so Update starts no further coroutines. The completion
        // callback then runs one second later.
        if (remainingTime.TotalSeconds == 0f) {
			_shouldUpdateTimer = false;
			StartCoroutine(DelayAction(1.0f, delegate() {
				OnTimerComplete();
			}));
        }

    }

	System.Collections.IEnumerator DelayAction(float time, EB.Action cb)
	{
		yield return new WaitForSeconds(time);
		// A null callback is allowed and simply skipped after the wait.
		if (cb != null) {
			cb();
		}
	}

    /// <summary>
    /// Determines whether the current event is complete.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the current event is complete; otherwise, <c>false</c>.
    /// </returns>
    protected bool IsCurrentEventComplete()
    {
        if(this.CurrentEvent != null) {
            // The end is exclusive: at now == End the event already counts as complete.
            return this.CurrentEvent.End <= EB.Time.Now;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Determines whether the current event is the current running.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the current event is the current running; otherwise, <c>false</c>.
    /// </returns>
    protected bool IsCurrentEventRunning()
    {
        if(this.CurrentEvent != null) {
            // The start is inclusive and the end exclusive, so at any moment at most one of
            // running, pending or complete holds.
            return this.CurrentEvent.Start <= EB.Time.Now && this.CurrentEvent.End > EB.Time.Now;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Determines whether the current event is pending.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the current event is pending; otherwise, <c>false</c>.
    /// </returns>
    protected bool IsCurrentEventPending()
    {
        if(this.CurrentEvent != null) {
            // The start is exclusive: at now == Start the event is no longer pending.
            return this.CurrentEvent.Start > EB.Time.Now;
        } else {
            return false;
        }
    }

}
