using System.Collections.Generic;

/// <summary>
/// What the player has unlocked in this session (cars by name), as the debug menu grants it;
/// UnlockAll unlocks everything.
/// </summary>
public class UnlocksManager
{
    private static readonly UnlocksManager _instance = new UnlocksManager();

    private readonly HashSet<string> _unlocked = new HashSet<string>();
    private bool _allUnlocked;

    public static UnlocksManager Instance
    {
        get { return _instance; }
    }

    public static void UnlockAll()
    {
        _instance._allUnlocked = true;
    }

    public void Unlock(string name)
    {
        _unlocked.Add(name);
    }

    public bool IsUnlocked(string name)
    {
        return _allUnlocked || _unlocked.Contains(name);
    }
}
