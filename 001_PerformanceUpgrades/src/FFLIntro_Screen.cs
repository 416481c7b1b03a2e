/*
 * Intro window that stays up for at least ShowForSeconds after its intro transition. It then waits
 * until race results are reported and a sequential tutorial other than group 1 is running. After
 * that it plays an optional Outro transition, loads the garage and closes.
 */
using System.Collections;
using EB;
using UnityEngine;

public class FFLIntro_Screen : Window
{
    public float ShowForSeconds = 0.0f;

    private UITransition.Transition _outro = null;

    protected override void WindowReady()
    {
        UITransition transition = Util.FindComponent<UITransition>(this.gameObject);
        if (transition != null)
        {
            _outro = transition.GetTransition("Outro");
        }

        base.WindowReady();
    }

    protected override void OnIntroTransitionComplete()
    {
        StartCoroutine(WaitForHide());
        base.OnIntroTransitionComplete();
    }

    /// <summary>
    /// Back input is ignored, so the window closes only through WaitForHide.
    /// </summary>
    public override void OnBackClicked()
    {
        // intentionally blank
    }

    IEnumerator WaitForHide()
    {
        yield return new WaitForSeconds(ShowForSeconds);
        // Polls once per frame; having no sequential tutorial running also keeps it waiting.
        while (!RaceManager.Instance.ResultsReportedToTheServer || (TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL) == null || TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL).TutorialGroupId == 1))
        {
            yield return 1;
        }
        
        if (_outro != null)
        {
            _outro.Play(SafeAction.Wrap(this, HideWindow));
        }
        else
        {
            HideWindow();
        }
    }

    /// <summary>
    /// Garage loading is started before CloseWindow is called.
    /// </summary>
    void HideWindow()
    {
        // Load Garage here after race, but before animation starts
        RaceManager.Instance.QuitAndLoadGarage();

        CloseWindow();
    }
}
