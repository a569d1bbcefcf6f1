// Stand-in of the Unity engine: UnityEngine.EventSystems, raycasting the UI objects under a point.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public bool dragging { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }

        void OnEnable() => current = this;

        void OnDisable()
        {
            if (ReferenceEquals(current, this)) current = null;
        }

        /// <summary>
        /// Unlike Unity, no raycaster, canvas order or raycastTarget is consulted: any enabled
        /// Graphic whose rect holds the point counts, and the reversal puts children and later
        /// siblings first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var root in EngineHost.Roots.ToArray()) Hit(root, eventData.position, raycastResults);
            raycastResults.Reverse();
        }

        static void Hit(Transform t, Vector2 point, List<RaycastResult> results)
        {
            var go = t.gameObject;
            if (!go.activeInHierarchy) return;
            var graphic = go.GetComponent<Graphic>();
            if (!(graphic is null) && graphic.enabled)
            {
                var position = t.position;
                if (((RectTransform)t).rect.Contains(new Vector2(point.x - position.x, point.y - position.y)))
                    results.Add(new RaycastResult { gameObject = go });
            }
            foreach (var child in t._children.ToArray()) Hit(child, point, results);
        }
    }
}
