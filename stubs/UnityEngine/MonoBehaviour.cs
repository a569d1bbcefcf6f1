// Stand-in of the Unity engine: UnityEngine.MonoBehaviour, its Invoke timers and coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _live, _started;

        public void Invoke(string methodName, float time) => AddTimer(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddTimer(methodName, time, repeatRate);

        void AddTimer(string methodName, float time, float repeatRate)
        {
            if (EngineHost.Method(GetType(), methodName, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            EngineHost.Timers.Add(new EngineHost.Timer { Owner = this, Method = methodName, Due = Time.time + time, Repeat = repeatRate });
        }

        public void CancelInvoke(string methodName) => EngineHost.Timers.RemoveAll(t => t.Owner == (object)this && t.Method == methodName);

        public void CancelInvoke() => EngineHost.Timers.RemoveAll(t => t.Owner == (object)this);

        public bool IsInvoking(string methodName) => EngineHost.Timers.Any(t => t.Owner == (object)this && t.Method == methodName);

        /// <summary>
        /// StartCoroutine returns nothing here, whereas Unity returns a Coroutine that can be
        /// yielded or passed to StopCoroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Begin(routine, null);

        public void StartCoroutine(string methodName)
        {
            var m = EngineHost.Method(GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return;
            }
            Begin((IEnumerator)m.Invoke(this, null), methodName);
        }

        void Begin(IEnumerator routine, string methodName)
        {
            if (_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return;
            }
            var r = new EngineHost.Routine { Owner = this, Name = methodName };
            r.Stack.Push(routine);
            EngineHost.Routines.Add(r);
            EngineHost.Step(r);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var r in EngineHost.Routines.Where(r => r.Owner == (object)this && r.Name == methodName).ToArray()) EngineHost.Stop(r);
        }

        public void StopAllCoroutines()
        {
            foreach (var r in EngineHost.Routines.Where(r => r.Owner == (object)this).ToArray()) EngineHost.Stop(r);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }
}
