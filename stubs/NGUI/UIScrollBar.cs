// Stand-in for the NGUI toolkit: UIScrollBar, a slider that also keeps the share of the content in view.
using UnityEngine;

public class UIScrollBar : UISlider
{
    private float _barSize = 1f;

    public float barSize
    {
        get { return _barSize; }
        set { _barSize = Mathf.Clamp01(value); }
    }
}
