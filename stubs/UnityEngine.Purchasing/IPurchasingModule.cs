// Stand-in for UnityEngine.Purchasing.IPurchasingModule (Unity IAP), written from the game's calls.
namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule
    {
    }
}
