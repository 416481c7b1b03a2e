/*
 * Keeps a static, de-duplicated registry of pausable objects and pauses or resumes them together.
 * Each broadcast first informs PerformanceManager and sets DirectorInformation.Paused. It then
 * calls every registered object in registration order and finally raises OnPause with true or
 * false.
 */
using UnityEngine;
using System.Collections.Generic;

public class PauseManager
{
    public static List<IPausable> _pausableObjects = new List<IPausable>();
    /// <summary>
    /// Raised after all registered objects have been paused or resumed.
    /// </summary>
    public static event EB.Action<bool> OnPause;

    public static void Register (IPausable pausableObject)
    {
        if (!_pausableObjects.Contains(pausableObject))
        {
            _pausableObjects.Add(pausableObject);
        }
    }

    public static void Unregister (IPausable pausableObject)
    {
        if (_pausableObjects.Contains(pausableObject))
        {
            _pausableObjects.Remove(pausableObject);
        }
    }

    public static void PauseAll ()
    {
        PerformanceManager.Instance.LevelPaused();

        DirectorInformation.Paused = true;
        foreach (IPausable pausableObject in _pausableObjects)
        {
            pausableObject.Pause();
        }

        if (OnPause != null)
            OnPause(true);
    }

    public static void ResumeAll ()
    {
        PerformanceManager.Instance.LevelUnPaused();

        DirectorInformation.Paused = false;
        foreach (IPausable pausableObject in _pausableObjects)
        {
            pausableObject.Resume();
        }

        if (OnPause != null)
            OnPause(false);
    }
}
