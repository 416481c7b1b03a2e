using UnityEngine;

/// <summary>
/// A full-screen cover of one colour over all windows (it blocks input while it shows). Show fades
/// it in and Hide fades it out over the given seconds, then call back; the fade runs in the frame
/// loop on unscaled time. A fade that is cut short by the next Show or Hide calls its callback then.
/// </summary>
public class FullScreenBlocker : MonoBehaviour
{
    const float DefaultFadeTime = 0.1f;

    static FullScreenBlocker _instance;

    Color _color = Color.black;
    float _alpha;
    float _targetAlpha;
    float _speed;
    EB.Action _onFaded;

    static FullScreenBlocker Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("FullScreenBlocker");
                if (WindowManager.Instance != null)
                {
                    go.transform.SetParent(WindowManager.Instance.GetUiRoot().transform, false);
                }
                _instance = go.AddComponent<FullScreenBlocker>();
                go.SetActive(false);
            }
            return _instance;
        }
    }

    public static void SetColor(Color color)
    {
        Instance._color = color;
    }

    public static void Show(float duration, EB.Action onShown = null)
    {
        Instance.FadeTo(1f, duration, onShown);
    }

    public static void Show(EB.Action onShown)
    {
        Show(DefaultFadeTime, onShown);
    }

    public static void Hide()
    {
        Hide(DefaultFadeTime, null);
    }

    public static void Hide(EB.Action onHidden)
    {
        Hide(DefaultFadeTime, onHidden);
    }

    public static void Hide(float duration, EB.Action onHidden = null)
    {
        Instance.FadeTo(0f, duration, onHidden);
    }

    void FadeTo(float alpha, float duration, EB.Action onFaded)
    {
        EB.Action cutShort = _onFaded;
        _onFaded = null;
        if (cutShort != null)
        {
            cutShort();
        }
        _targetAlpha = alpha;
        _speed = duration > 0f ? 1f / duration : 0f;
        _onFaded = onFaded;
        gameObject.SetActive(true);
        if (duration <= 0f || _alpha == alpha)
        {
            _alpha = alpha;
            Finish();
        }
    }

    void Update()
    {
        float step = _speed * Time.unscaledDeltaTime;
        _alpha = _alpha < _targetAlpha ? Mathf.Min(_alpha + step, _targetAlpha) : Mathf.Max(_alpha - step, _targetAlpha);
        if (_alpha == _targetAlpha)
        {
            Finish();
        }
    }

    void Finish()
    {
        if (_alpha <= 0f)
        {
            gameObject.SetActive(false);
        }
        EB.Action onFaded = _onFaded;
        _onFaded = null;
        if (onFaded != null)
        {
            onFaded();
        }
    }
}
