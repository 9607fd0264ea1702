// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween by Demigiant), written from the game's calls.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null)
            {
                t.loops = loops == 0 ? 1 : loops;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            return SetLoops(t, loops);
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            // The delay is ignored, unlike DOTween, where the tween waits that long before it
            // starts; here it still completes on the next update.
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || t == null || !t.active || t.sequenceParent != null)
            {
                return s;
            }
            t.sequenceParent = s;
            s.children.Add(t);
            return s;
        }
    }
}
