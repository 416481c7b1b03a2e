// Stand-in for the NGUI toolkit: SpringPanel, springs a panel's object to a target position frame by
// frame (moving its clip offset back, as a scroll view does) and calls onFinished when it arrives.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    // The spring panel whose onFinished is running.
    public static SpringPanel current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.deltaTime);
        bool arrived = (after - target).sqrMagnitude < 0.01f;
        if (arrived)
        {
            after = target;
            enabled = false;
        }
        transform.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 moved = after - before;
            Vector2 offset = panel.clipOffset;
            offset.x -= moved.x;
            offset.y -= moved.y;
            panel.clipOffset = offset;
        }
        UIScrollView scrollView = GetComponent<UIScrollView>();
        if (scrollView != null)
        {
            scrollView.UpdateScrollbars(false);
        }
        if (arrived && onFinished != null)
        {
            current = this;
            onFinished();
            current = null;
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
