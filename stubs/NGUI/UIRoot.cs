// Stand-in for the NGUI toolkit: UIRoot, the top of the UI with its virtual screen height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        Flexible,
        Constrained,
    }

    public Scaling scalingStyle = Scaling.Constrained;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    // The height of the UI in its own units: the set height, or the screen's (within limits) when flexible.
    public int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.Flexible)
            {
                return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
            }
            return manualHeight;
        }
    }
}
