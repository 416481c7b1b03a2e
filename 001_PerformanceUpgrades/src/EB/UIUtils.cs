using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace EB
{
    /// <summary>
    /// Filling in and tinting the widgets of a view by child name (matched as in Util), and waiting
    /// for the parts of a view that get ready later.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// Sets the text of the label on (or under) the first object below root whose name matches
        /// name; does nothing when there is none.
        /// </summary>
        public static void SetLabelContents(this GameObject root, string name, object contents, bool exactMatch = false)
        {
            UILabel label = FindLabel(root, name, exactMatch);
            if (label != null)
            {
                label.text = contents != null ? contents.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// The text of the label found as in SetLabelContents, or an empty string.
        /// </summary>
        public static string GetLabelContents(GameObject root, string name)
        {
            UILabel label = FindLabel(root, name, false);
            return label != null ? label.text : string.Empty;
        }

        /// <summary>
        /// Points the first texture reference on or under root at the texture at path.
        /// </summary>
        public static void SetTextureRef(GameObject root, string path)
        {
            UITextureRef textureRef = Util.FindComponent<UITextureRef>(root);
            if (textureRef != null)
            {
                textureRef.baseTexturePath = path;
            }
        }

        /// <summary>
        /// Colours every widget on or under root whose object name contains name; an empty name
        /// colours them all.
        /// </summary>
        public static void ApplyTints(GameObject root, string name, Color color)
        {
            foreach (UIWidget widget in Util.FindAllComponents<UIWidget>(root))
            {
                if (string.IsNullOrEmpty(name) || widget.name.Contains(name))
                {
                    widget.color = color;
                }
            }
        }

        /// <summary>
        /// The object's path from its root, e.g. "UI Root/Garage_Screen/ButtonBar".
        /// </summary>
        public static string GetFullName(GameObject go)
        {
            if (go == null)
            {
                return "null";
            }
            StringBuilder name = new StringBuilder(go.name);
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                name.Insert(0, t.name + "/");
            }
            return name.ToString();
        }

        /// <summary>
        /// The parts on owner's object and below it, other than owner itself, that get ready later.
        /// </summary>
        public static List<UIDependency> GetUIDependencies(Component owner)
        {
            List<UIDependency> dependencies = new List<UIDependency>();
            foreach (MonoBehaviour behaviour in Util.FindAllComponents<MonoBehaviour>(owner.gameObject))
            {
                UIDependency dependency = behaviour as UIDependency;
                if (dependency != null && behaviour != owner)
                {
                    dependencies.Add(dependency);
                }
            }
            return dependencies;
        }

        /// <summary>
        /// Calls onReady once every dependency is ready: at once if they already are, otherwise
        /// when the last of them reports ready.
        /// </summary>
        public static void WaitForUIDependencies(EB.Action onReady, List<UIDependency> dependencies)
        {
            List<UIDependency> pending = dependencies.FindAll(d => !d.IsReady());
            if (pending.Count == 0)
            {
                onReady();
                return;
            }
            foreach (UIDependency dependency in pending.ToArray())
            {
                EB.Action ready = null;
                ready = delegate()
                {
                    dependency.onReadyCallback -= ready;
                    pending.Remove(dependency);
                    if (pending.Count == 0)
                    {
                        onReady();
                    }
                };
                dependency.onReadyCallback += ready;
            }
        }

        private static UILabel FindLabel(GameObject root, string name, bool exactMatch)
        {
            GameObject[] matches = exactMatch ? Util.GetObjectsExactMatch(root, name) : Util.GetObjects(root, name);
            foreach (GameObject match in matches)
            {
                UILabel label = Util.FindComponent<UILabel>(match);
                if (label != null)
                {
                    return label;
                }
            }
            return null;
        }
    }
}
