// Stand-in for DG.Tweening.TweenExtensions (DOTween by Demigiant), written from the game's calls.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete)
            {
                TweenManager.Complete(t);
            }
            TweenManager.Kill(t);
        }

        public static void Complete(this Tween t)
        {
            if (t == null)
            {
                return;
            }
            TweenManager.Complete(t);
        }
    }
}
