// Stand-in of the Unity engine: UnityEngine.Object and the serialization attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public class Object
    {
        internal string _name = "";
        internal bool _destroyed;

        public string name
        {
            get => this is Component c && !(c._gameObject is null) ? c._gameObject._name : _name;
            set { if (this is Component c && !(c._gameObject is null)) c._gameObject._name = value; else _name = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Same(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn) return true;
            if (bn) return a._destroyed;
            if (an) return b._destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => !Same(o, null);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Same(this, other as Object);
        }

        public override int GetHashCode() => base.GetHashCode();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in EngineHost.Objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go._components)
                    if (c is T t && !c._destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy._destroyed = false;
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            if (!(parent is null)) root.transform.SetParent(parent, false);
            if (source.activeSelf) root.SetActive(true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone._activeSelf = false;
            clone.tag = source.tag;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var c in source._components)
                if (!(c is Transform)) map[c] = clone.AddComponent(c.GetType());
            foreach (var child in source.transform._children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.Attach(clone.transform);
                childClone._activeSelf = child.gameObject.activeSelf;
            }
            return clone;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));
        }

        /// <summary>
        /// Only Object references, arrays and lists are rebuilt here. An instance of any other
        /// [Serializable] class, including one held inside an array or list, is handed back as the
        /// same reference, so the clone shares it with the original. Unity's Instantiate gives the
        /// clone its own copy of such fields.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList items)
            {
                var list = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in items) list.Add(Remap(item, map));
                return list;
            }
            return value;
        }

        public static void Destroy(Object obj, float t = 0f) => EngineHost.Destroy(obj, t);

        /// <summary>
        /// This stub sets the flag on any GameObject, nested or not, while Unity only accepts root
        /// GameObjects or components on root GameObjects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!(go is null)) go._dontDestroyOnLoad = true;
        }
    }
}
