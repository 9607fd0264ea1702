// Stand-in for DG.Tweening.DOTweenModuleUI (DOTween by Demigiant), written from the game's calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return TweenManager.Register(new Tweener(target, () =>
            {
                Color color = target.color;
                color.a = endValue;
                target.color = color;
            }));
        }
    }
}
