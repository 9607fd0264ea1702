// Stand-in for UnityEngine.Purchasing.IAppleExtensions (Unity IAP), written from the game's calls.
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
