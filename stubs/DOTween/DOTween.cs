// Stands in for DOTween's DOTween class: keeps the live tweens and runs them on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            EngineHost.Ticked += Update;
            EngineHost.Resetting += _tweens.Clear;
        }

        public static Tween To(Action<float> setter, float startValue, float endValue, float duration)
        {
            return Play(null, duration, () => e => setter(Lerp(startValue, endValue, e)));
        }

        // begin runs when the tween starts: it reads the start value and returns what applies an eased fraction.
        internal static Tween Play(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            var tween = new Tween(target, duration, begin);
            _tweens.Add(tween);
            return tween;
        }

        // Removes the live tweens on target; a removed tween steps no more.
        internal static int Kill(UnityEngine.Object target)
        {
            return _tweens.RemoveAll(t => ReferenceEquals(t.Target, target));
        }

        internal static float Lerp(float from, float to, float e)
        {
            return from + (to - from) * e;
        }

        static void Update(float dt)
        {
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!_tweens.Contains(tween))
                {
                    continue;
                }
                bool over;
                try
                {
                    over = tween.Step(dt);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    over = true;
                }
                if (over)
                {
                    _tweens.Remove(tween);
                }
            }
        }
    }
}
