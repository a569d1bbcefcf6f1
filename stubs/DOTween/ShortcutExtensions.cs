// Stands in for DOTween's ShortcutExtensions: tweens on engine components that read their start value when they start.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Takes no complete flag here, unlike DOTween's DOKill, which can first jump the killed
        /// tweens to their end values; so there is no way to complete tweens on kill.
        /// </summary>
        public static int DOKill(this Component target)
        {
            return DOTween.Kill(target);
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Play(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return e => target.localScale = new Vector3(DOTween.Lerp(from.x, endValue.x, e), DOTween.Lerp(from.y, endValue.y, e), DOTween.Lerp(from.z, endValue.z, e));
            });
        }

        public static Tween DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.Play(target, duration, () =>
            {
                float from = target.localScale.y;
                return e =>
                {
                    Vector3 scale = target.localScale;
                    scale.y = DOTween.Lerp(from, endValue, e);
                    target.localScale = scale;
                };
            });
        }

        public static Tween DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Play(target, duration, () =>
            {
                float from = target.color.a;
                return e =>
                {
                    Color color = target.color;
                    color.a = DOTween.Lerp(from, endValue, e);
                    target.color = color;
                };
            });
        }

        public static Tween DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Play(target, duration, () =>
            {
                Color from = target.color;
                return e => target.color = new Color(DOTween.Lerp(from.r, endValue.r, e), DOTween.Lerp(from.g, endValue.g, e), DOTween.Lerp(from.b, endValue.b, e), DOTween.Lerp(from.a, endValue.a, e));
            });
        }

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Play(target, duration, () =>
            {
                float from = target.alpha;
                return e => target.alpha = DOTween.Lerp(from, endValue, e);
            });
        }

        public static Tween DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.Play(target, duration, () =>
            {
                float from = target.volume;
                return e => target.volume = DOTween.Lerp(from, endValue, e);
            });
        }
    }
}
