// Stands in for DOTween's Ease: the curves in use (Tween.Evaluate computes them); Linear is the default here.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InBack,
        OutBack,
        InCubic,
        OutSine
    }
}
