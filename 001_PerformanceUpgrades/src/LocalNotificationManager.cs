/// <summary>
/// The device's local notifications. The game schedules none on this machine, so Reset (cancel
/// every scheduled one) has nothing to cancel.
/// </summary>
public class LocalNotificationManager
{
    static readonly LocalNotificationManager _instance = new LocalNotificationManager();

    public static LocalNotificationManager Instance { get { return _instance; } }

    public void Reset()
    {
    }
}
