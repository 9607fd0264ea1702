/*
 * Shows a findable item's sprite on the ManagedImage attached to this object, tints it black as a
 * silhouette when it has not been found, and passes taps to an optional parameterless callback.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

public class MapFindableCell : MonoBehaviour
{
    [SerializeField] private Image foundBadge;
    public delegate void SelectionDelegate();

    private SelectionDelegate selectionDelegate;

    public void Configure(ManagedSprite.ParameterWrapper spriteParameterWrapper, bool found = false)
    {
        var forceSizeContainer = GetComponent<ManagedImage>();

        if (forceSizeContainer != null)
        {
            forceSizeContainer.SetSprite(spriteParameterWrapper);
            forceSizeContainer.preserveAspect = true;
        }

        // The found badge is hidden whatever the found value is.
        foundBadge.gameObject.SetActive(false);

        if (!found)
        {
            // The black tint needs the ManagedImage component; only the sprite assignment above
            // checks for it.
            forceSizeContainer.color = Color.black;
        }
    }

    public void SetSelectionDelegate(SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
    }

    private void OnDestroy()
    {
        selectionDelegate = null;
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate();
        }
    }
}
