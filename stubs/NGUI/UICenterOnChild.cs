// Stand-in for the NGUI toolkit: UICenterOnChild, springs the scroll view above it so that one of
// this object's children sits in the middle of the view.
using UnityEngine;

/// <summary>
/// Springs the nearest active child, or a given one, to the middle of the parent scroll view along
/// the axes it scrolls on. This stub recenters only in Start or when called, unlike NGUI, which
/// also recenters when a drag ends.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
    private GameObject _centeredObject;

    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    public GameObject centeredObject { get { return _centeredObject; } }

    void Start()
    {
        Recenter();
    }

    // Centres on the active child nearest to the middle of the view.
    public void Recenter()
    {
        UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = scrollView != null ? scrollView.panel : null;
        if (panel == null)
        {
            return;
        }
        Vector3 center = ViewCenter(panel);
        Transform closest = null;
        float min = float.MaxValue;
        Transform t = transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
            {
                continue;
            }
            float sqr = (child.position - center).sqrMagnitude;
            if (sqr < min)
            {
                min = sqr;
                closest = child;
            }
        }
        if (closest != null)
        {
            CenterOn(scrollView, panel, closest, center);
        }
    }

    public void CenterOn(Transform target)
    {
        UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = scrollView != null ? scrollView.panel : null;
        if (panel == null || target == null)
        {
            return;
        }
        CenterOn(scrollView, panel, target, ViewCenter(panel));
    }

    // The middle of the panel's view, in world space.
    private static Vector3 ViewCenter(UIPanel panel)
    {
        Vector4 clip = panel.finalClipRegion;
        return panel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0f));
    }

    private void CenterOn(UIScrollView scrollView, UIPanel panel, Transform target, Vector3 center)
    {
        _centeredObject = target.gameObject;
        Transform panelTrans = panel.transform;
        Vector3 offset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(center);
        if (!scrollView.canMoveHorizontally) offset.x = 0f;
        if (!scrollView.canMoveVertically) offset.y = 0f;
        offset.z = 0f;
        SpringPanel.Begin(panel.gameObject, panelTrans.localPosition - offset, springStrength).onFinished = onFinished;
    }
}
