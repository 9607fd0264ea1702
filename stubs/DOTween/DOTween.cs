// Stand-in for DG.Tweening.DOTween (DOTween by Demigiant), written from the game's calls.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static void Init()
        {
            DOTweenComponent.Ensure();
        }

        public static Sequence Sequence()
        {
            return TweenManager.Register(new Sequence());
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return TweenManager.Register(new Tweener(null, () =>
            {
                Color color = getter();
                color.a = endValue;
                setter(color);
            }));
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.KillByTarget(targetOrId, complete);
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            return TweenManager.IsTweening(targetOrId);
        }
    }
}
