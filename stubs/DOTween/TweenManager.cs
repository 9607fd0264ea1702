// Stand-in for the tween bookkeeping of DOTween (DOTween by Demigiant), written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static T Register<T>(T tween) where T : Tween
        {
            DOTweenComponent.Ensure();
            tween.createdFrame = Time.frameCount;
            tweens.Add(tween);
            return tween;
        }

        internal static void Update()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active || tween.sequenceParent != null || tween.endReached || tween.createdFrame >= Time.frameCount)
                {
                    continue;
                }
                // Unlike DOTween, which plays a tween over its duration, this stub skips the
                // motion: on the first update after the frame it was created, a tween outside a
                // sequence jumps to its end value and completes.
                Complete(tween);
            }
        }

        internal static void Complete(Tween tween)
        {
            if (!tween.active || tween.endReached)
            {
                return;
            }
            if (tween.IsTargetDestroyed())
            {
                Kill(tween);
                return;
            }

            tween.endReached = true;
            tween.ApplyEndValue();
            if (tween.loops < 0)
            {
                return;
            }
            Kill(tween);
            if (tween.onComplete != null)
            {
                tween.onComplete();
            }
        }

        internal static void Kill(Tween tween)
        {
            tween.active = false;
            tweens.Remove(tween);
            Sequence sequence = tween as Sequence;
            if (sequence != null)
            {
                foreach (Tween child in sequence.children)
                {
                    child.active = false;
                    tweens.Remove(child);
                }
            }
        }

        internal static int KillByTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in FindByTarget(target))
            {
                if (complete)
                {
                    Complete(tween);
                }
                Kill(tween);
                count++;
            }
            return count;
        }

        internal static int CompleteByTarget(object target)
        {
            int count = 0;
            foreach (Tween tween in FindByTarget(target))
            {
                if (!tween.endReached)
                {
                    Complete(tween);
                    count++;
                }
            }
            return count;
        }

        internal static bool IsTweening(object target)
        {
            return FindByTarget(target).Count > 0;
        }

        internal static void Clear()
        {
            foreach (Tween tween in tweens)
            {
                tween.active = false;
            }
            tweens.Clear();
        }

        private static List<Tween> FindByTarget(object target)
        {
            List<Tween> found = new List<Tween>();
            if (target == null)
            {
                return found;
            }
            foreach (Tween tween in tweens)
            {
                if (tween.active && ReferenceEquals(tween.target, target))
                {
                    found.Add(tween);
                }
            }
            return found;
        }
    }
}
