using UnityEngine;

/// <summary>
/// Sizes this object's widget to the measured size of a container (target, or by default the
/// parent's EBGWidgetContainer) plus padding.
/// </summary>
public class MatchWidgetSize : MonoBehaviour
{
    public EBGWidgetContainer target;
    public int paddingX;
    public int paddingY;

    public void Resize()
    {
        UIWidget widget = GetComponent<UIWidget>();
        EBGWidgetContainer container = target != null ? target : (transform.parent != null ? transform.parent.GetComponent<EBGWidgetContainer>() : null);
        if (widget == null || container == null)
        {
            return;
        }
        // This widget is part of what the container measures, so it is left out while measuring.
        bool rendering = widget.isRendering;
        widget.isRendering = false;
        container.widgetsCheckIsVisible = true;
        container.ForceFullUpdate();
        widget.isRendering = rendering;
        widget.SetDimensions(container.width + paddingX, container.height + paddingY);
    }
}
