// Stand-in of the Unity engine: UnityEngine.Transform, UnityEngine.RectTransform and RectTransformUtility.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField] Vector3 _localPosition;
        [SerializeField] Vector3 _localScale = new Vector3(1f, 1f, 1f);
        [SerializeField] Quaternion _localRotation;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        internal Transform() { }

        public Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        /// <summary>
        /// Only parent positions are added up here; Unity's world position also applies each
        /// parent's rotation and scale.
        /// </summary>
        public Vector3 position
        {
            get
            {
                if (_parent is null) return _localPosition;
                var p = _parent.position;
                return new Vector3(p.x + _localPosition.x, p.y + _localPosition.y, p.z + _localPosition.z);
            }
            set
            {
                var p = _parent is null ? Vector3.zero : _parent.position;
                _localPosition = new Vector3(value.x - p.x, value.y - p.y, value.z - p.z);
            }
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        /// <summary>
        /// Parent and local angles are summed per axis here, whereas Unity composes the rotations
        /// as quaternions, which differs once more than one axis turns.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                var e = _localRotation.eulerAngles;
                if (_parent is null) return e;
                var p = _parent.eulerAngles;
                return Quaternion.Euler(new Vector3(p.x + e.x, p.y + e.y, p.z + e.z)).eulerAngles;
            }
            set
            {
                var p = _parent is null ? Vector3.zero : _parent.eulerAngles;
                _localRotation = Quaternion.Euler(new Vector3(value.x - p.x, value.y - p.y, value.z - p.z));
            }
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (var t = parent; !(t is null); t = t._parent)
                if (ReferenceEquals(t, this)) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            var world = position;
            Attach(parent);
            if (worldPositionStays) position = world;
            if (was != go.activeInHierarchy) EngineHost.ActivationChanged(go, !was);
        }

        internal void Attach(Transform parent)
        {
            Siblings.Remove(this);
            _parent = parent;
            Siblings.Add(this);
        }

        List<Transform> Siblings => _parent is null ? EngineHost.Roots : _parent._children;

        public void SetAsFirstSibling()
        {
            Siblings.Remove(this);
            Siblings.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            Siblings.Remove(this);
            Siblings.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 _sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        /// <summary>
        /// The rect is always centred, with the pivot fixed at the middle and anchors ignored,
        /// unlike Unity, where pivot and anchors shape it.
        /// </summary>
        public Rect rect => new Rect(-_sizeDelta.x * 0.5f, -_sizeDelta.y * 0.5f, _sizeDelta.x, _sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        // A screen-space overlay canvas: the rect's world position is its screen position.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var p = rect.position;
            return rect.rect.Contains(new Vector2(screenPoint.x - p.x, screenPoint.y - p.y));
        }
    }
}
