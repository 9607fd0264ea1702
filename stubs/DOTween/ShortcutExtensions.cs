// Stand-in for DG.Tweening.ShortcutExtensions (DOTween by Demigiant), written from the game's calls.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Register(new Tweener(target, () => target.localScale = endValue));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Register(new Tweener(target, () => target.position = endValue));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Register(new Tweener(target, () =>
            {
                Vector3 position = target.localPosition;
                position.x = endValue;
                target.localPosition = position;
            }));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return TweenManager.Register(new Tweener(target, () => target.eulerAngles = endValue));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return TweenManager.Register(new Tweener(target, null));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return TweenManager.Register(new Tweener(target, null));
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return TweenManager.Register(new Tweener(target, () => target.SetFloat(property, endValue)));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return TweenManager.CompleteByTarget(target);
        }

        public static int DOComplete(this Material target, bool withCallbacks = false)
        {
            return TweenManager.CompleteByTarget(target);
        }
    }
}
