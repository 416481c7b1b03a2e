using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public partial class TutorialManager
{
    /// <summary>
    /// After login: each tutorial group takes the state the server keeps for it, progress the old
    /// tutorial service kept is converted, and groups left half-run are reset
    /// (CleanupUserTutorialData). UpdatingUserTutorialData is set meanwhile.
    /// </summary>
    private IEnumerator UpdateUserTutorialDataCoroutine()
    {
        _updatingUserTutorialData = true;

        foreach (List<TutorialGroup> tutorialGroups in _tutorials.Values)
        {
            foreach (TutorialGroup tutorialGroup in tutorialGroups)
            {
                TutorialUserData userData = null;
                if (EB.Sparx.TutorialManager.Instance.UserData.TryGetValue(tutorialGroup.SparxGroupId, out userData))
                {
                    tutorialGroup.Status = userData.State;
                }
            }
        }

        bool converted = false;
        ConvertOldSequentialTutorialData(EB.SafeAction.Wrap(this, (bool conversionRan) => { converted = true; }));
        while (!converted)
        {
            yield return null;
        }

        CleanupUserTutorialData();
        _updatingUserTutorialData = false;
    }
}
