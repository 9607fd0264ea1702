// Stand-in for UnityEngine.Purchasing.IExtensionProvider and IStoreExtension (Unity IAP), written from the game's calls.
namespace UnityEngine.Purchasing
{
    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
}
