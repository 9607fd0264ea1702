// Stand-in for DG.Tweening.Tweener (DOTween by Demigiant), written from the game's calls.
using System;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        private readonly Action applyEndValue;

        internal Tweener(object target, Action applyEndValue)
        {
            this.target = target;
            this.applyEndValue = applyEndValue;
        }

        internal override void ApplyEndValue()
        {
            if (applyEndValue != null)
            {
                applyEndValue();
            }
        }
    }
}
