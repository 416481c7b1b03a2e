using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens windows by name onto layers and keeps one stack of open windows per layer (top = last).
/// A window's object is built from its view (Resources, same name as the window) or, without a
/// view, from the Window class of that name. Open returns at once with the window built and
/// attached; its lifecycle (InitializeEndPointCalls, SetupWindow, WindowReady, intro) starts on
/// the next frame. On the Screen layer only the top window shows: a window opened above another
/// covers it (outro, hidden) and closing the top brings the one below back (WindowReEntry, intro).
/// </summary>
public class WindowManager : MonoBehaviour
{
    /// <summary>
    /// A named layer of windows; layers with a higher depth draw above lower ones.
    /// </summary>
    public class WindowLayer
    {
        public readonly string name;
        public readonly int depth;
        // Only the top window of an exclusive layer shows.
        internal readonly bool exclusive;
        // The back button goes to the top window of the topmost back layer that has one.
        internal readonly bool handlesBack;

        public WindowLayer(string name, int depth) : this(name, depth, false, false)
        {
        }

        internal WindowLayer(string name, int depth, bool exclusive, bool handlesBack)
        {
            this.name = name;
            this.depth = depth;
            this.exclusive = exclusive;
            this.handlesBack = handlesBack;
            EB.UI.WindowLayerManager.Instance.Register(this);
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Data handed to a window when it opens, and back from it when it closes. Windows subclass it
    /// for their own init data.
    /// </summary>
    public class WindowInitInfo
    {
        public object data;
        public string sourceName;
    }

    /// <summary>
    /// One opened window: its name, layer, object and data, its state, and listeners for its
    /// lifecycle events.
    /// </summary>
    public class WindowInfo
    {
        public enum State
        {
            Loading,
            Opening,
            Open,
            Opened = Open,
            ANIMATE_OUT,
            Closed
        }

        public enum Event
        {
            Loaded,
            INITIALIZED,
            WINDOW_READY,
            OPENED,
            Opened = OPENED,
            CLOSING,
            CLOSED,
            Closed = CLOSED,
            CLOSE = CLOSED,
            CLICKED_CLOSE_BUTTON
        }

        public string name;
        public WindowLayer layer;
        public Window window;
        public GameObject screenObject;
        public WindowInitInfo initData;
        public WindowInitInfo closingData;
        public State state;

        internal EB.Action<WindowInfo> _onClosed;
        internal bool _alwaysOnTop;
        readonly List<KeyValuePair<Event, EB.Action<WindowInfo>>> _listeners = new List<KeyValuePair<Event, EB.Action<WindowInfo>>>();

        public WindowInfo(string name, WindowLayer layer)
        {
            this.name = name;
            this.layer = layer;
        }

        /// <summary>
        /// Calls the listener the next time the event happens (not if it has happened already).
        /// </summary>
        public void AddListenerOnce(Event evt, EB.Action<WindowInfo> listener)
        {
            if (listener != null)
            {
                _listeners.Add(new KeyValuePair<Event, EB.Action<WindowInfo>>(evt, listener));
            }
        }

        internal void Fire(Event evt)
        {
            List<EB.Action<WindowInfo>> due = new List<EB.Action<WindowInfo>>();
            for (int i = _listeners.Count - 1; i >= 0; i--)
            {
                if (_listeners[i].Key == evt)
                {
                    due.Insert(0, _listeners[i].Value);
                    _listeners.RemoveAt(i);
                }
            }
            foreach (EB.Action<WindowInfo> listener in due)
            {
                listener(this);
            }
        }
    }

    /// <summary>
    /// Hooks set by whoever needs them.
    /// </summary>
    public static class Config
    {
        // Asked first on every back press; false stops the press there (the hook handled it).
        public static EB.Function<bool> AllowBackButtonPress;
    }

    // Layers that are not opened by the game's code with FastWindowLayer, but by name or by this manager.
    public static readonly WindowLayer BusyBlockerLayer = new WindowLayer("BusyBlocker", 700);
    public static readonly WindowLayer LoadingScreenLayer = new WindowLayer("LoadingScreen", 800);

    const string LoadingScreenName = "Loading_Screen";
    const string ErrorPopupName = "Error_Popup";

    public static WindowManager Instance { get; private set; }

    public event EB.Action<WindowLayer> StackChangeNotification;
    public event EB.Action<WindowInfo> WindowOpenNotification;

    readonly Dictionary<WindowLayer, EB.Collections.Stack<WindowInfo>> _stacks = new Dictionary<WindowLayer, EB.Collections.Stack<WindowInfo>>();
    readonly Dictionary<WindowLayer, GameObject> _layerRoots = new Dictionary<WindowLayer, GameObject>();
    readonly Dictionary<WindowLayer, List<string>> _layerDisablers = new Dictionary<WindowLayer, List<string>>();
    readonly List<WindowInfo> _preloaded = new List<WindowInfo>();
    readonly List<WindowInfo> _deferredScreens = new List<WindowInfo>();
    readonly List<WindowInfo> _closed = new List<WindowInfo>();
    readonly Dictionary<string, object> _windowData = new Dictionary<string, object>();
    readonly List<string> _loadingScreenReasons = new List<string>();
    WindowInfo _loadingScreen;
    GameObject _uiRoot;
    WindowInputBlocker _windowInputBlocker;

    public WindowInputBlocker windowInputBlocker
    {
        get { return _windowInputBlocker; }
    }

    void Awake()
    {
        Instance = this;
        // The UI root: NGUI's root and camera, and the UI-wide managers.
        _uiRoot = new GameObject("UI Root");
        _uiRoot.transform.SetParent(transform, false);
        _uiRoot.AddComponent<UIRoot>();
        _uiRoot.AddComponent<Camera>();
        _uiRoot.AddComponent<UICamera>();
        _uiRoot.AddComponent<UIResolutionManager>();
        _windowInputBlocker = _uiRoot.AddComponent<WindowInputBlocker>();
        _uiRoot.AddComponent<BusyBlockerManager>();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public GameObject GetUiRoot()
    {
        return _uiRoot;
    }

    #region Opening
    public WindowInfo Open(WindowLayer layer, string name, WindowInitInfo initData = null, EB.Action<WindowInfo> onClosed = null, bool alwaysOnTop = false)
    {
        WindowInfo info = TakePreloaded(layer, name);
        if (info == null)
        {
            info = new WindowInfo(name, layer);
            info.window = Build(layer, name);
        }
        info.initData = initData;
        info._onClosed = onClosed;
        info._alwaysOnTop = alwaysOnTop;
        if (info.window == null)
        {
            EB.Debug.LogError("WindowManager: window '{0}' has neither a view nor a class", name);
            info.state = WindowInfo.State.Closed;
            return info;
        }
        info.screenObject = info.window.gameObject;
        info.screenObject.SetActive(true);
        info.state = WindowInfo.State.Loading;

        EB.Collections.Stack<WindowInfo> stack = GetStack(layer);
        int index = stack.Count;
        while (!alwaysOnTop && index > 0 && stack[index - 1]._alwaysOnTop)
        {
            index--;
        }
        stack.Insert(index, info);
        info.window.Attach(info, this);
        info.Fire(WindowInfo.Event.Loaded);

        if (layer.exclusive)
        {
            if (index < stack.Count - 1)
            {
                info.window.Cover();
            }
            else if (index > 0)
            {
                stack[index - 1].window.Cover();
            }
        }

        if (WindowOpenNotification != null)
        {
            WindowOpenNotification(info);
        }
        NotifyStackChange(layer);
        StartCoroutine(BeginWindow(info));
        return info;
    }

    // The lifecycle starts on the next frame, so whoever opened the window can add its listeners first.
    System.Collections.IEnumerator BeginWindow(WindowInfo info)
    {
        yield return null;
        if (info.state == WindowInfo.State.Loading && info.window != null)
        {
            info.state = WindowInfo.State.Opening;
            info.window.Begin();
        }
    }

    /// <summary>
    /// The three-argument form with the close callback in third place.
    /// </summary>
    public WindowInfo Open<T>(WindowLayer layer, string name, EB.Action<T> onClosed) where T : WindowInfo
    {
        return Open(layer, name, null, onClosed == null ? null : (EB.Action<WindowInfo>)delegate(WindowInfo info) { onClosed((T)info); });
    }

    /// <summary>
    /// Closes the top window of the layer (the one below does not come back) and the window of that
    /// name if one is open on the layer, and opens the named window in their place.
    /// </summary>
    public WindowInfo Replace(WindowLayer layer, string name, WindowInitInfo initData = null, EB.Action<WindowInfo> onClosed = null, bool alwaysOnTop = false)
    {
        WindowInfo top = Peek(layer);
        if (top != null)
        {
            Close(top, false, null);
        }
        WindowInfo replaced = GetWindow(layer, name);
        if (replaced != null)
        {
            Close(replaced, false, null);
        }
        return Open(layer, name, initData, onClosed, alwaysOnTop);
    }

    /// <summary>
    /// Builds the window ahead of time (hidden, and OnPreloadComplete called); the next Open of it
    /// uses this object.
    /// </summary>
    public void PreloadWindow(WindowLayer layer, string name, EB.Action onLoaded = null)
    {
        if (GetWindow(layer, name) == null && FindPreloaded(layer, name) == null)
        {
            Window window = Build(layer, name);
            if (window != null)
            {
                window.gameObject.SetActive(false);
                WindowInfo info = new WindowInfo(name, layer);
                info.window = window;
                info.screenObject = window.gameObject;
                _preloaded.Add(info);
                window.OnPreloadComplete();
            }
        }
        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    WindowInfo FindPreloaded(WindowLayer layer, string name)
    {
        return _preloaded.Find(p => p.layer == layer && p.name == name);
    }

    WindowInfo TakePreloaded(WindowLayer layer, string name)
    {
        WindowInfo info = FindPreloaded(layer, name);
        if (info != null)
        {
            _preloaded.Remove(info);
            if (info.window == null)
            {
                return null;
            }
        }
        return info;
    }

    // The window's object under its layer: from its view if there is one, else a new object with
    // the Window class of that name.
    Window Build(WindowLayer layer, string name)
    {
        GameObject go = null;
        GameObject view = EB.Assets.Load<GameObject>(name);
        if (view != null)
        {
            go = (GameObject)Instantiate(view);
            go.name = name;
        }
        Window window = go != null ? go.GetComponent<Window>() : null;
        if (window == null)
        {
            Type type = FindWindowType(name);
            if (type == null)
            {
                if (go != null)
                {
                    DestroyImmediate(go);
                }
                return null;
            }
            if (go == null)
            {
                go = new GameObject(name);
            }
            window = (Window)go.AddComponent(type);
        }
        go.transform.SetParent(GetLayerRoot(layer).transform, false);
        return window;
    }

    static Type FindWindowType(string name)
    {
        foreach (Type type in typeof(Window).Assembly.GetTypes())
        {
            if (type.Name == name && typeof(Window).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return type;
            }
        }
        return null;
    }

    GameObject GetLayerRoot(WindowLayer layer)
    {
        GameObject root;
        if (!_layerRoots.TryGetValue(layer, out root))
        {
            root = new GameObject(layer.name);
            root.transform.SetParent(_uiRoot.transform, false);
            _layerRoots[layer] = root;
            // Layer objects are kept in depth order under the UI root.
            int sibling = 0;
            foreach (KeyValuePair<WindowLayer, GameObject> other in _layerRoots)
            {
                if (other.Key.depth < layer.depth)
                {
                    sibling++;
                }
            }
            root.transform.SetSiblingIndex(sibling);
        }
        return root;
    }
    #endregion

    #region Closing
    public void Close(WindowLayer layer, string name, EB.Action<WindowInfo> onClosed = null)
    {
        WindowInfo info = GetWindow(layer, name);
        if (info == null)
        {
            WindowInfo preloaded = TakePreloaded(layer, name);
            if (preloaded != null)
            {
                Destroy(preloaded.screenObject);
            }
            return;
        }
        Close(info, true, onClosed);
    }

    public void CloseTop(WindowLayer layer)
    {
        WindowInfo top = Peek(layer);
        if (top != null)
        {
            Close(top, true, null);
        }
    }

    /// <summary>
    /// Closes every window on the layer, top first (none of them comes back), then calls onAllClosed.
    /// </summary>
    public void CloseAll(WindowLayer layer, EB.Action onAllClosed = null)
    {
        List<WindowInfo> open = new List<WindowInfo>(GetStack(layer));
        int pending = open.Count + 1;
        EB.Action<WindowInfo> closed = delegate(WindowInfo info)
        {
            pending--;
            if (pending == 0 && onAllClosed != null)
            {
                onAllClosed();
            }
        };
        for (int i = open.Count - 1; i >= 0; i--)
        {
            if (open[i].state == WindowInfo.State.ANIMATE_OUT)
            {
                open[i].AddListenerOnce(WindowInfo.Event.CLOSED, closed);
            }
            else
            {
                Close(open[i], false, closed);
            }
        }
        closed(null);
    }

    /// <summary>
    /// Closes the windows of every layer but the loading screen's.
    /// </summary>
    public void CloseAll()
    {
        List<WindowLayer> layers = new List<WindowLayer>(_stacks.Keys);
        layers.Sort((a, b) => b.depth.CompareTo(a.depth));
        foreach (WindowLayer layer in layers)
        {
            if (layer != LoadingScreenLayer)
            {
                CloseAll(layer);
            }
        }
    }

    // Outro, TeardownWindow, then the close callbacks; if it was the top of an exclusive layer and
    // reEnter is set, the window below comes back. CLOSED fires in the next Update (ahead of the
    // coroutines), and the object is destroyed at the end of that frame: whoever closed the window
    // can add its listener first and, waiting a frame, still finds the window when it sees CLOSED.
    internal void Close(WindowInfo info, bool reEnter, EB.Action<WindowInfo> onClosed)
    {
        if (info.state == WindowInfo.State.ANIMATE_OUT || info.state == WindowInfo.State.Closed)
        {
            return;
        }
        info.state = WindowInfo.State.ANIMATE_OUT;
        info.Fire(WindowInfo.Event.CLOSING);
        info.window.Close(delegate()
        {
            EB.Collections.Stack<WindowInfo> stack = GetStack(info.layer);
            bool wasTop = stack.Count > 0 && stack[stack.Count - 1] == info;
            stack.Remove(info);
            if (info.screenObject != null)
            {
                info.screenObject.SetActive(false);
            }
            info.state = WindowInfo.State.Closed;
            _closed.Add(info);
            if (info._onClosed != null)
            {
                info._onClosed(info);
            }
            if (onClosed != null)
            {
                onClosed(info);
            }
            NotifyStackChange(info.layer);
            if (reEnter && wasTop && info.layer.exclusive && stack.Count > 0)
            {
                stack[stack.Count - 1].window.Uncover();
            }
        });
    }

    void Update()
    {
        WindowInfo[] closed = _closed.ToArray();
        _closed.Clear();
        foreach (WindowInfo info in closed)
        {
            if (info.screenObject != null)
            {
                Destroy(info.screenObject);
            }
            info.Fire(WindowInfo.Event.CLOSED);
        }
    }
    #endregion

    #region Stacks
    public EB.Collections.Stack<WindowInfo> GetStack(WindowLayer layer)
    {
        EB.Collections.Stack<WindowInfo> stack;
        if (!_stacks.TryGetValue(layer, out stack))
        {
            stack = new EB.Collections.Stack<WindowInfo>();
            _stacks[layer] = stack;
        }
        return stack;
    }

    public WindowInfo Peek(WindowLayer layer)
    {
        EB.Collections.Stack<WindowInfo> stack = GetStack(layer);
        return stack.Count > 0 ? stack.Peek() : null;
    }

    /// <summary>
    /// The topmost open window of that name on the layer, or null.
    /// </summary>
    public WindowInfo GetWindow(WindowLayer layer, string name)
    {
        EB.Collections.Stack<WindowInfo> stack = GetStack(layer);
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            if (stack[i].name == name)
            {
                return stack[i];
            }
        }
        return null;
    }

    public bool IsInStack(WindowLayer layer, string name)
    {
        return GetWindow(layer, name) != null;
    }

    public void NotifyStackChange(WindowLayer layer)
    {
        if (StackChangeNotification != null)
        {
            StackChangeNotification(layer);
        }
    }

    /// <summary>
    /// Hands the event to every open window on every layer, lowest layer first.
    /// </summary>
    public void BroadcastToWindows(string eventName, object parameter = null)
    {
        List<WindowLayer> layers = new List<WindowLayer>(_stacks.Keys);
        layers.Sort((a, b) => a.depth.CompareTo(b.depth));
        foreach (WindowLayer layer in layers)
        {
            foreach (WindowInfo info in GetStack(layer).ToArray())
            {
                if (info.window != null && info.state != WindowInfo.State.Closed)
                {
                    info.window.HandleBroadcastEvent(eventName, parameter);
                }
            }
        }
    }

    /// <summary>
    /// A layer shows only while no requester has switched it off.
    /// </summary>
    public void SetLayerEnabled(WindowLayer layer, bool enabled, string requesterName)
    {
        List<string> disablers;
        if (!_layerDisablers.TryGetValue(layer, out disablers))
        {
            disablers = new List<string>();
            _layerDisablers[layer] = disablers;
        }
        disablers.Remove(requesterName);
        if (!enabled)
        {
            disablers.Add(requesterName);
        }
        GetLayerRoot(layer).SetActive(disablers.Count == 0);
    }

    // Data a window keeps from one opening to the next (Window.windowData), by window name.
    internal object GetWindowData(string name)
    {
        object data;
        return name != null && _windowData.TryGetValue(name, out data) ? data : null;
    }

    internal void SetWindowData(string name, object data)
    {
        if (name != null)
        {
            _windowData[name] = data;
        }
    }
    #endregion

    #region Deferred screens
    /// <summary>
    /// Queues a Screen-layer window for the next OpenDeferredScreens, in order (first queued is lowest).
    /// </summary>
    public void AddDeferredScreen(string name, WindowInitInfo initData = null)
    {
        WindowInfo info = new WindowInfo(name, FastWindowLayer.Screen);
        info.initData = initData;
        _deferredScreens.Add(info);
    }

    public void OpenDeferredScreens(EB.Action onOpened = null)
    {
        List<WindowInfo> screens = new List<WindowInfo>(_deferredScreens);
        _deferredScreens.Clear();
        foreach (WindowInfo screen in screens)
        {
            Open(FastWindowLayer.Screen, screen.name, screen.initData);
        }
        if (onOpened != null)
        {
            onOpened();
        }
    }

    /// <summary>
    /// Queues the current Screen stack (without its top window unless includeTop) to be opened again
    /// by OpenDeferredScreens.
    /// </summary>
    public void StoreScreensAsDeferred(bool includeTop)
    {
        EB.Collections.Stack<WindowInfo> stack = GetStack(FastWindowLayer.Screen);
        int count = includeTop ? stack.Count : stack.Count - 1;
        for (int i = 0; i < count; i++)
        {
            AddDeferredScreen(stack[i].name, stack[i].initData);
        }
    }
    #endregion

    #region Back button
    // The top window of the topmost back-handling layer that has a window.
    WindowInfo GetBackTarget()
    {
        WindowInfo target = null;
        foreach (KeyValuePair<WindowLayer, EB.Collections.Stack<WindowInfo>> pair in _stacks)
        {
            if (!pair.Key.handlesBack || pair.Value.Count == 0)
            {
                continue;
            }
            if (target == null || pair.Key.depth > target.layer.depth)
            {
                target = pair.Value.Peek();
            }
        }
        return target;
    }

    /// <summary>
    /// Whether a back press would reach a window now: the back hook lets it through, nothing blocks
    /// input, and the target window can go back.
    /// </summary>
    public bool CanPressBackButton()
    {
        if (Config.AllowBackButtonPress != null && !Config.AllowBackButtonPress())
        {
            return false;
        }
        if (IsLoadingScreenOpen() || _windowInputBlocker.IsBlocking
            || (BusyBlockerManager.Instance != null && BusyBlockerManager.Instance.IsBlockingInput))
        {
            return false;
        }
        WindowInfo target = GetBackTarget();
        return target != null && target.window != null && target.state != WindowInfo.State.ANIMATE_OUT && target.window.CanGoBack();
    }

    public void HandleBackButton()
    {
        if (CanPressBackButton())
        {
            GetBackTarget().window.OnBackClicked();
        }
    }
    #endregion

    #region Errors and loading screen
    public WindowInfo ShowError(string message)
    {
        return ShowError(message, (EB.Action<WindowInfo>)null);
    }

    /// <summary>
    /// Opens the error popup with the message; onClosed runs when the player has closed it.
    /// </summary>
    public WindowInfo ShowError<T>(string message, EB.Action<T> onClosed) where T : WindowInfo
    {
        WindowInitInfo init = new WindowInitInfo();
        init.data = message;
        init.sourceName = "WindowManager.ShowError";
        return Open(FastWindowLayer.OverPopup, ErrorPopupName, init, onClosed == null ? null : (EB.Action<WindowInfo>)delegate(WindowInfo info) { onClosed((T)info); });
    }

    /// <summary>
    /// The error popup shows one text: the body, or the title when there is no body.
    /// </summary>
    public WindowInfo ShowError(string title, string body)
    {
        return ShowError(string.IsNullOrEmpty(body) ? title : body, (EB.Action<WindowInfo>)null);
    }

    /// <summary>
    /// Takes (show) or releases a reason for the loading screen: it opens with the first reason and
    /// closes when the last is released. Returns the loading screen's window.
    /// </summary>
    public WindowInfo ShowLoadingScreen(bool show, string reason)
    {
        WindowInfo info = _loadingScreen;
        if (show)
        {
            if (!_loadingScreenReasons.Contains(reason))
            {
                _loadingScreenReasons.Add(reason);
            }
            if (_loadingScreen == null)
            {
                _loadingScreen = Open(LoadingScreenLayer, LoadingScreenName);
                info = _loadingScreen;
            }
        }
        else
        {
            _loadingScreenReasons.Remove(reason);
            if (_loadingScreenReasons.Count == 0 && _loadingScreen != null)
            {
                _loadingScreen = null;
                Close(info, false, null);
            }
        }
        return info;
    }

    public List<string> GetLoadingScreenReasons()
    {
        return new List<string>(_loadingScreenReasons);
    }

    public bool IsLoadingScreenOpen()
    {
        return _loadingScreen != null;
    }
    #endregion
}
