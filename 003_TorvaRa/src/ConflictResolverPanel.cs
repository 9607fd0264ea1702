/*
 * Shows local and remote save summaries side by side and resolves the conflict with the side the
 * player picks after a confirmation prompt.
 */
using TorvaRa.Networking;
using UnityEngine;
using TorvaRa.Networking.UserData;

public class ConflictResolverPanel : Panel
{
    [SerializeField] private DataSummaryDisplay dataDisplay;

    private DataSummaryDisplay remoteDisplay = null;

    private MKUserData.ConflictResolutionCallback resolveCallback;
    
    public void HandleConflict(MKUserDataCollection localData, MKUserDataCollection remoteData, MKUserData.ConflictResolutionCallback callback)
    {
        // Without a display prefab, the panel does nothing and the callback is neither stored nor
        // called.
        if (dataDisplay != null)
        {
            if (remoteDisplay == null)
            {
                // The remote card is cloned once from the local card under the same parent and
                // reused on later conflicts.
                remoteDisplay = Instantiate(dataDisplay, dataDisplay.transform.parent);
            }

            resolveCallback = callback;

            dataDisplay.Display(true, localData, () =>
            {
                HandleResolution(ConflictResolutionType.Local);
            });

            remoteDisplay.Display(false, remoteData, () =>
            {
                HandleResolution(ConflictResolutionType.Remote);
            });

            Show();
            // Moving the panel to the last sibling draws it above the other UI under the same
            // parent.
            transform.SetAsLastSibling();
        }
    }

    private void HandleResolution(ConflictResolutionType type)
    {
        var areYouSure = MessagePanel.ShowMessage(MessagePanel.MessageType.AreYouSure, "MKNet/UserData/ResolveWarning");

        areYouSure.SetMessageDelegate(() =>
        {
            if (type == ConflictResolutionType.Local)
            {
                resolveCallback(ConflictResolutionType.Local);
                Hide();
            }
            else
            {
                // For the remote choice, the panel is not hidden here; RemoteDataReplace receives
                // the callback and completes the resolution.
                RemoteDataReplace.ResolveWithRemoteData(resolveCallback);
            }
        });
    }
}
