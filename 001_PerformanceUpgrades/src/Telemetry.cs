using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Usage events (name, amount, details). They are kept in memory until Flush, which writes them to
/// the game's log; nothing leaves the program.
/// </summary>
public static class Telemetry
{
    static readonly List<string> _pending = new List<string>();

    public static void Event(string name)
    {
        Event(name, 1, null);
    }

    public static void Event(string name, int amount, Hashtable data)
    {
        lock (_pending)
        {
            _pending.Add(name + " " + amount + (data != null ? " " + EB.JSON.Stringify(data) : string.Empty));
        }
    }

    public static void Flush()
    {
        lock (_pending)
        {
            foreach (string line in _pending)
            {
                EB.Debug.Log("Telemetry: " + line);
            }
            _pending.Clear();
        }
    }
}
