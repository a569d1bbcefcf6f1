// Stand-in of the Unity engine: animation, audio, camera, collider and renderer components as state holders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly HashSet<string> _triggers = new HashSet<string>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetTrigger(string name) => _triggers.Add(name);
        public void ResetTrigger(string name) => _triggers.Remove(name);
        public bool IsTriggerSet(string name) => _triggers.Contains(name);
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip _clip;
        [SerializeField] float _volume = 1f;
        [SerializeField] bool _loop;

        public AudioClip clip { get => _clip; set => _clip = value; }
        public float volume { get => _volume; set => _volume = value; }
        public bool loop { get => _loop; set => _loop = value; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, even for a clip that does not loop, whereas Unity
        /// clears it when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        [SerializeField] float _orthographicSize = 5f;

        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }

        /// <summary>
        /// Falls back to any enabled camera when none is tagged MainCamera, where Unity returns
        /// null.
        /// </summary>
        public static Camera main
        {
            get
            {
                var cameras = FindObjectsOfType<Camera>();
                foreach (var camera in cameras)
                    if (camera.enabled && camera.tag == "MainCamera") return camera;
                foreach (var camera in cameras)
                    if (camera.enabled) return camera;
                return null;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float _alpha = 1f;

        public float alpha { get => _alpha; set => _alpha = value; }
    }

    public class Collider : Component
    {
        [SerializeField] bool _enabled = true;

        public bool enabled { get => _enabled; set => _enabled = value; }
    }

    public class BoxCollider : Collider { }

    public class MeshCollider : Collider
    {
        [SerializeField] bool _convex;

        public bool convex { get => _convex; set => _convex = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] int _sortingOrder;

        public int sortingOrder { get => _sortingOrder; set => _sortingOrder = value; }
    }

    public class ParticleSystem : Component { }
}
