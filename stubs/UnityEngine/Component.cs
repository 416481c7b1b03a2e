// Stand-in for the Unity engine: UnityEngine.Component, a part attached to a GameObject; its look-ups go to the
// GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }

        public Transform transform { get { return _gameObject.transform; } }

        internal override string GetName() { return _gameObject != null ? _gameObject.name : _name; }

        internal override void SetName(string value)
        {
            if (_gameObject != null) _gameObject.name = value; else _name = value;
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return _gameObject.CompareTag(tag); }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }

        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }

        public Component[] GetComponents(Type type) { return _gameObject.GetComponents(type); }

        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }

        public Component GetComponentInChildren(Type type) { return _gameObject.GetComponentInChildren(type); }

        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return _gameObject.GetComponentsInChildren(type, includeInactive); }

        public Component[] GetComponentsInChildren(Type type) { return _gameObject.GetComponentsInChildren(type); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }

        public Component GetComponentInParent(Type type) { return _gameObject.GetComponentInParent(type); }

        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }

        public T[] GetComponentsInParent<T>(bool includeInactive) { return _gameObject.GetComponentsInParent<T>(includeInactive); }

        public T[] GetComponentsInParent<T>() { return _gameObject.GetComponentsInParent<T>(); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }

        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }

        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }

        public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, parameter, options); }

        public void BroadcastMessage(string methodName, object parameter) { _gameObject.BroadcastMessage(methodName, parameter); }

        public void BroadcastMessage(string methodName) { _gameObject.BroadcastMessage(methodName); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, options); }
    }

    // A component with an on/off switch; switching a script calls its OnEnable/OnDisable.
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                FrameLoop.RefreshComponent(this);
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }
    }
}
