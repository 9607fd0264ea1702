// Stand-in for the DG.Tweening enums Ease, LoopType and RotateMode (DOTween by Demigiant), written from the game's calls.
namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InOutExpo
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }
}
