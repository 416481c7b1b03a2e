// Stand-in for the NGUI toolkit: UICamera, the UI event source. Nothing reads a screen or a mouse here;
// the host sends clicks, presses and drags to an object through the static entries below, and they
// reach the object's components as NGUI's messages (OnClick, OnPress, OnDragStart, OnDrag, OnDragEnd),
// which is how UIEventListener, UIButtonOffset and the game's own OnClick handlers get them.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    private static readonly List<UICamera> _cameras = new List<UICamera>();

    // The camera of the UI event being handled (the first UI camera when the host sends one).
    public static Camera currentCamera;

    // The object the current event goes to.
    public static GameObject currentObject;

    public bool allowMultiTouch = true;

    private Camera _camera;

    public Camera cachedCamera
    {
        get
        {
            if (_camera == null)
            {
                _camera = GetComponent<Camera>();
            }
            return _camera;
        }
    }

    // The camera of the first enabled UI camera.
    public static Camera mainCamera
    {
        get
        {
            UICamera first = _cameras.Count > 0 ? _cameras[0] : null;
            return first != null ? first.cachedCamera : null;
        }
    }

    void Awake()
    {
        if (currentCamera == null)
        {
            currentCamera = cachedCamera;
        }
    }

    void OnEnable()
    {
        if (!_cameras.Contains(this))
        {
            _cameras.Add(this);
        }
    }

    void OnDisable()
    {
        _cameras.Remove(this);
    }

    public static void Click(GameObject go)
    {
        Notify(go, "OnClick", null);
    }

    public static void Press(GameObject go, bool isPressed)
    {
        Notify(go, "OnPress", isPressed);
    }

    public static void DragStart(GameObject go)
    {
        Notify(go, "OnDragStart", null);
    }

    public static void Drag(GameObject go, Vector2 delta)
    {
        Notify(go, "OnDrag", delta);
    }

    public static void DragEnd(GameObject go)
    {
        Notify(go, "OnDragEnd", null);
    }

    // Sends one UI event to an active object, as NGUI does.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return;
        }
        GameObject previous = currentObject;
        currentObject = go;
        if (mainCamera != null)
        {
            currentCamera = mainCamera;
        }
        if (obj == null)
        {
            go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
        currentObject = previous;
    }
}
