/*
 * Keeps one shared, lazily created table of window layers by name. Layers add themselves through
 * Register and are looked up with GetByName.
 */
using System.Collections.Generic;

namespace EB.UI
{
    /// <summary>
    /// Every window layer by name; layers register themselves when they are made.
    /// </summary>
    public class WindowLayerManager
    {
        static WindowLayerManager _instance;

        readonly Dictionary<string, WindowManager.WindowLayer> _layers = new Dictionary<string, WindowManager.WindowLayer>();

        public static WindowLayerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WindowLayerManager();
                }
                return _instance;
            }
        }

        public void Register(WindowManager.WindowLayer layer)
        {
            // A second layer with the same name replaces the first.
            _layers[layer.name] = layer;
        }

        public WindowManager.WindowLayer GetByName(string name)
        {
            WindowManager.WindowLayer layer;
            // Returns null for a name that was never registered.
            return _layers.TryGetValue(name, out layer) ? layer : null;
        }
    }
}
