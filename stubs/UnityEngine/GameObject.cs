// Stand-in of the Unity engine: UnityEngine.GameObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        internal readonly List<Component> _components = new List<Component>();
        readonly Transform _transform;

        public GameObject(string name)
        {
            _name = name;
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects outside the UI.
            _transform = new RectTransform();
            _transform._gameObject = this;
            _components.Add(_transform);
            EngineHost.Objects.Add(this);
            EngineHost.Roots.Add(_transform);
        }

        public Transform transform => _transform;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) EngineHost.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour b)
            {
                EngineHost.Behaviours.Add(b);
                if (!EngineHost.Building) EngineHost.Wake(b);
            }
            return c;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (var child in go._transform._children.ToArray()) Collect(child.gameObject, includeInactive, found);
        }
    }
}
