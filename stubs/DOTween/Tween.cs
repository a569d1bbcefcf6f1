// Stands in for DOTween's Tween: waits its delay, reads its start value, then applies the eased value every tick.
using System;

namespace DG.Tweening
{
    public class Tween
    {
        readonly UnityEngine.Object _target;
        readonly float _duration;
        readonly Func<Action<float>> _begin;
        Action<float> _apply;
        Action _onStart;
        Action _onComplete;
        /// <summary>
        /// Defaults to Linear in this stub, whereas DOTween's default ease is OutQuad unless
        /// changed in its settings.
        /// </summary>
        Ease _ease = Ease.Linear;
        float _delay;
        float _elapsed;

        internal UnityEngine.Object Target => _target;

        internal Tween(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            _target = target;
            _duration = duration;
            _begin = begin;
        }

        public Tween SetEase(Ease ease)
        {
            _ease = ease;
            return this;
        }

        public Tween SetDelay(float delay)
        {
            _delay = delay;
            return this;
        }

        public Tween OnStart(Action action)
        {
            _onStart = action;
            return this;
        }

        public Tween OnComplete(Action action)
        {
            _onComplete = action;
            return this;
        }

        // True once the tween is over: completed, or its target destroyed.
        internal bool Step(float dt)
        {
            if (_target is not null && _target == null)
            {
                return true;
            }
            _elapsed += dt;
            if (_apply == null)
            {
                if (_elapsed < _delay)
                {
                    return false;
                }
                _elapsed -= _delay;
                _apply = _begin();
                _onStart?.Invoke();
            }
            float t = _elapsed < _duration ? _elapsed / _duration : 1f;
            _apply(Evaluate(_ease, t));
            if (t < 1f)
            {
                return false;
            }
            _onComplete?.Invoke();
            return true;
        }

        static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InBack:
                    return t * t * ((s + 1) * t - s);
                case Ease.OutBack:
                    t -= 1;
                    return t * t * ((s + 1) * t + s) + 1;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                // Any other ease falls back to linear here, unlike DOTween, which computes every
                // Ease value.
                default:
                    return t;
            }
        }
    }
}
