// Stand-in for DG.Tweening.Tween (DOTween by Demigiant), written from the game's calls.
namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal int loops = 1;
        internal TweenCallback onComplete;
        internal Sequence sequenceParent;
        internal int createdFrame;
        internal bool active = true;
        internal bool endReached;

        internal abstract void ApplyEndValue();

        internal bool IsTargetDestroyed()
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            return !ReferenceEquals(unityTarget, null) && unityTarget == null;
        }
    }
}
