using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button on a kitty that reports the choice and moves the camera to that kitty.
/// </summary>
public class HatMenu : MonoBehaviour
{
    [SerializeField] private KittyButton hatButton;
    [SerializeField] private ManagedImage hatImage;

    public SelectedDelegate selectedDelegate;

    void Start()
    {
        //Point the menu canvas at the world space UI camera and show the selected hat
        var specificCanvas = GetComponentInChildren<Canvas>();
        // The canvas is world space, so it needs the world-space UI camera to receive taps.
        specificCanvas.worldCamera = MasterCamera.Instance.WorldSpaceUICam;

        if (HatManager.Instance.SelectedHat != null)
        {
            hatImage.SetSprite(ManagedSprite.GetParameterWrapper(HatManager.Instance.SelectedHat, true));
        }
    }

    public void SetSelectedDelegate(SelectedDelegate selectedDelegate = null)
    {
        this.selectedDelegate = selectedDelegate;
    }

    public void OnHat()
    {
        if (selectedDelegate != null)
        {
            // The kitty is found from the parents, so this menu must sit under a KittyController.
            selectedDelegate(transform.GetComponentInParent<KittyController>());
        }

        //Enter kitty cam after choosing to play with it
        MasterCamera.Instance.EnterKittyCam(transform.GetComponentInParent<KittyController>(), false, false);

        //Prevents spamming on kitty to load configure after clicking play with it
        //Unfortunately, this also prevents spamming on other kitties as well
        PanelManager.Instance.GetPanel<SelectCatPanel>().BlockConfigureTap = true;

        // The callback is used once. Another selection needs a new SetSelectedDelegate call.
        selectedDelegate = null;
    }

    public delegate void SelectedDelegate(KittyController kitty);
}
