// Stand-in for DG.Tweening.Sequence (DOTween by Demigiant), written from the game's calls.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> children = new List<Tween>();

        internal Sequence()
        {
        }

        internal override void ApplyEndValue()
        {
            foreach (Tween child in children.ToArray())
            {
                if (!child.active || child.IsTargetDestroyed())
                {
                    continue;
                }
                child.ApplyEndValue();
                if (child.onComplete != null)
                {
                    child.onComplete();
                }
            }
        }
    }
}
