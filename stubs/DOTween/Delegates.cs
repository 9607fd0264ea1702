// Stand-in for the DG.Tweening delegates (DOTween by Demigiant), written from the game's calls.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
