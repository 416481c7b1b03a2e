/*
 * Shows a level-up animation on a strip of six level numbers, then hands off to a reward popup.
 * SetupWindow reads the InitInfo passed to the window, labels the strip around the previous level,
 * picks a swipe direction from that level's parity and places the strip so the old level is in
 * view. When the intro transition ends, a coroutine fires the click handler after
 * forceAnimationTimer seconds unless the player has already clicked. The _isAnimating flag lets
 * only the first click play the transition. When the transition completes, the reward popup opens
 * and this window closes from that popup's open callback.
 */
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using EB;
using UnityEngine;

public class Levelup_Popup : Window 
{
    /// <summary>
    /// Data expected in windowInfo.initData.data; NewLevel is the level just reached and Rewards
    /// are passed on to the reward popup.
    /// </summary>
    public class InitInfo
    {
        public LevelUpNode levelUpData;
    }

    /// <summary>
    /// These strings must match transition names defined on the UITransition component.
    /// </summary>
    private const string TRANSITION_DOWN = "SwipeDown";
    private const string TRANSITION_UP = "SwipeUp";

    private InitInfo _initInfo;
    private TransitionType _transitionType;
    private UITransition _transition;
    /// <summary>
    /// Set before a transition plays, so later clicks, including the timed one, do nothing.
    /// </summary>
    private bool _isAnimating = false;
    private GameObject _glowSide;
    private GameObject _glowStraight;

    /// <summary>
    /// Horizontal shift applied to the strip in InitTransition to bring the old level into view.
    /// </summary>
    public float LevelDistanceX = 250f;
    public float DeadZone = 20f;
    /// <summary>
    /// Seconds to wait after the intro before the transition starts on its own.
    /// </summary>
    public float forceAnimationTimer = 2f;

    private enum TransitionType
    {
        SwipeDown,
        SwipeUp
    }

    public void OnLevelDisplayed()
    {
        UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in");
    }
    
    /// <summary>
    /// The base intro completes first, then the auto-play timer starts.
    /// </summary>
    protected override void OnIntroTransitionComplete()
    {
        base.OnIntroTransitionComplete();
        StartCoroutine(ForceAnimation());
    }

    protected override void SetupWindow()
    {
        _initInfo = windowInfo.initData.data as InitInfo;
        // The previous level drives both the labels and the transition setup.
        int oldLevel = _initInfo.levelUpData.NewLevel - 1;

        int pageLevel = InitLabels(oldLevel);

        InitTransition(oldLevel, pageLevel);
    }

    /// <summary>
    /// Calls the same handler as a player click, so the _isAnimating guard applies to both.
    /// </summary>
    IEnumerator ForceAnimation()
    {
        yield return new WaitForSeconds(forceAnimationTimer);
        OnClick(gameObject);
    }
    
    /// <summary>
    /// Stops the pending auto-play coroutine so it cannot fire on a torn-down window.
    /// </summary>
    protected override void TeardownWindow()
    {
        StopAllCoroutines();
        base.TeardownWindow();
    }

    /// <summary>
    /// This sets the left most label in the strip. It also returns the starting label
    /// So that we can decide which direction to slide to
    /// </summary>
    /// <param name="oldLevel">Old level.</param>
    private int InitLabels(int oldLevel)
    {
        // Integer division rounds down to a multiple of 4: old level 7 gives ((5)/4)*4+1 = 5, so
        // the strip shows 5 to 10; old level 1 gives (-1/4) = 0 in C#, so it starts at 1.
        int startingLevel = ((oldLevel - 2) / 4) * 4 + 1;

        // Initializes the numbers on the panels
        GameObject labelObject = EB.Util.GetObjectExactMatch(gameObject, "Labels");      
        // Labels LevelLabel1 to LevelLabel6 receive six consecutive levels from startingLevel.
        for(int i = 1; i <= 6; ++i)
        {
            EB.UIUtils.SetLabelContents(labelObject, "LevelLabel" + i, (startingLevel + i - 1).ToString(), true);
        }

        // Initializes the number on the "New Level"
        GameObject newLevelObject = EB.Util.GetObjectExactMatch(gameObject, "NewLevel");
        EB.UIUtils.SetLabelContents(newLevelObject, "NumLabel", (oldLevel + 1).ToString(), true);
        return startingLevel;
    }

    /// <summary>
    /// This sets the transition
    /// The panels can either shift upwards or downwards
    /// It also sets the starting position of the panels so that there is always a panel that takes up the entire label view
    /// </summary>
    /// <param name="oldLevel">Old level.</param>
    /// <param name="startLevel">Start level.</param>
    private void InitTransition(int oldLevel, int startLevel)
    {
        GameObject transitionObject = EB.Util.GetObjectExactMatch(gameObject, "TransitionContainer");
        _transition = EB.Util.FindComponent<UITransition>(transitionObject);

        _glowSide = EB.Util.GetObjectExactMatch(transitionObject, "GlowDirectionSide");
        _glowStraight = EB.Util.GetObjectExactMatch(transitionObject, "GlowDirectionStraight");

        // Even old levels swipe up and odd ones swipe down; exactly one of the two glow objects is
        // active to match.
        _transitionType = (oldLevel % 2 == 0) ? TransitionType.SwipeUp : TransitionType.SwipeDown;
        NGUITools.SetActive(_glowSide, _transitionType == TransitionType.SwipeUp);
        NGUITools.SetActive(_glowStraight, _transitionType == TransitionType.SwipeDown);

        // Jumping to the start pose now keeps the strip from showing the end state before the
        // click.
        if(_transitionType == TransitionType.SwipeUp)
        {
            UITransition.Transition tran = _transition.GetTransition(TRANSITION_UP);
            if(tran != null)
            {
                tran.JumpToStart();
            }
            else
            {
                EB.Debug.LogError("Cannot find transition SwipeUp");
            }
        }
        else
        {
            UITransition.Transition tran = _transition.GetTransition(TRANSITION_DOWN);
            if(tran != null)
            {
                tran.JumpToStart();
            }
            else
            {
                EB.Debug.LogError("Cannot find transition SwipeDown");
            }
        }

        // Picks the strip offset from the old level's place in the run: with old level 7 and start
        // 5 the difference is 2, so the strip sits at zero; a difference of 1 shifts it left and 4
        // shifts it right.
        if(oldLevel - startLevel < 2)
        {
            transitionObject.transform.localPosition = new Vector3(-LevelDistanceX, 0, 0);
        }
        else if(oldLevel - startLevel < 4)
        {
            transitionObject.transform.localPosition = Vector3.zero;
        }
        else
        {
            transitionObject.transform.localPosition = new Vector3(LevelDistanceX, 0, 0);
        }    


        // Setup a collider that covers the entire screen. This handles the input
        GameObject go = EB.Util.FindComponent<BoxCollider>(transitionObject).gameObject;

        // Assigning with "=" replaces any handler already on the listener.
        UIEventListener.Get(go).onClick = OnClick;
    }
    
    /// <summary>
    /// Plays the transition for the direction chosen in InitTransition, with OnAnimationComplete as
    /// its callback.
    /// </summary>
    private void OnClick(GameObject go)
    {
       if(!_isAnimating)
       {
            if(_transitionType == TransitionType.SwipeUp)
            {
                _isAnimating = true;
                _transition.PlayTransitionByName(TRANSITION_UP, OnAnimationComplete);
                UIAudioManager.Instance.PlayAudio("ff7_ui_level_up_shift_up");
            }
            else if(_transitionType == TransitionType.SwipeDown)
            {
                _isAnimating = true;
                _transition.PlayTransitionByName(TRANSITION_DOWN, OnAnimationComplete);
                UIAudioManager.Instance.PlayAudio("ff7_ui_level_up_shift_down");
            }                     
       }
    }

	private void OnAnimationComplete()
	{
        WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
        
        List<List<RedeemerItem>> levelUpRewards = new List<List<RedeemerItem>>();
        // The reward popup takes a list of reward lists, so this level's single list is wrapped in
        // an outer list.
        levelUpRewards.Add(_initInfo.levelUpData.Rewards);
        SecondaryReward_Popup.InitInfo reward = new SecondaryReward_Popup.InitInfo(levelUpRewards, SecondaryReward_Popup.RewardType.LevelUp, string.Empty, SecondaryReward_Popup.BackgroundType.Texture);
        info.data = reward;
        
        // This window closes only once the reward popup has opened, through the wrapped callback.
        WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", info, SafeAction.Wrap(this, delegate(WindowManager.WindowInfo obj) {
            CloseWindow();
        }));
	}
}
