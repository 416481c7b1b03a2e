/// <summary>
/// The game's busy-blocker flags.
/// </summary>
public static class FastBlockerFlag
{
    /// <summary>
    /// Each flag's name string repeats its field name. FastUtils' friend and crew calls (AddFriend,
    /// RemoveFriend, InviteToCrew) pass this flag to BlockingUiAction.Wrap around their server
    /// requests.
    /// </summary>
    public static readonly BusyBlockerManager.BlockerFlag ServerCommunication = new BusyBlockerManager.BlockerFlag("ServerCommunication", true);
    public static readonly BusyBlockerManager.BlockerFlag ServerTransaction = new BusyBlockerManager.BlockerFlag("ServerTransaction", true);
    public static readonly BusyBlockerManager.BlockerFlag DelayedServerCommunication = new BusyBlockerManager.BlockerFlag("DelayedServerCommunication", true);
    /// <summary>
    /// Unlike the other ten flags in this class, it is created with false as its second constructor
    /// argument; all the rest pass true.
    /// </summary>
    public static readonly BusyBlockerManager.BlockerFlag NonBlockingCommunication = new BusyBlockerManager.BlockerFlag("NonBlockingCommunication", false);
    public static readonly BusyBlockerManager.BlockerFlag Transitions = new BusyBlockerManager.BlockerFlag("Transitions", true);
    public static readonly BusyBlockerManager.BlockerFlag UiAnimation = new BusyBlockerManager.BlockerFlag("UiAnimation", true);
    public static readonly BusyBlockerManager.BlockerFlag SpawnCar = new BusyBlockerManager.BlockerFlag("SpawnCar", true);
    public static readonly BusyBlockerManager.BlockerFlag GachaInProgress = new BusyBlockerManager.BlockerFlag("GachaInProgress", true);
    /// <summary>
    /// GachaSpawnCar and SpawnCar are two separate instances, each with its own name string.
    /// </summary>
    public static readonly BusyBlockerManager.BlockerFlag GachaSpawnCar = new BusyBlockerManager.BlockerFlag("GachaSpawnCar", true);
    public static readonly BusyBlockerManager.BlockerFlag RebuildVisualUpgrades = new BusyBlockerManager.BlockerFlag("RebuildVisualUpgrades", true);
    public static readonly BusyBlockerManager.BlockerFlag RefreshScrollView = new BusyBlockerManager.BlockerFlag("RefreshScrollView", true);
}
