using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Windows that hold input to themselves (as the debug menu does while it shows): while any is
/// registered, the windows below get no back presses.
/// </summary>
public class WindowInputBlocker : MonoBehaviour
{
    readonly List<WindowManager.WindowInfo> _blocking = new List<WindowManager.WindowInfo>();

    public void BlockWindow(WindowManager.WindowInfo info, bool block)
    {
        _blocking.Remove(info);
        if (block)
        {
            _blocking.Add(info);
        }
    }

    internal bool IsBlocking
    {
        get { return _blocking.Count > 0; }
    }
}
