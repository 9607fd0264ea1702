/*
 * A story moment that focuses the camera on one kitty. Preparation resolves catId, enters kitty
 * camera on that kitty's controller and hides its cat menu at the end of the frame. Triggering
 * waits two seconds of scaled time and plays the configured dialogue, whose end completes the
 * moment. The kitty GameObject and its controller are looked up lazily and cached, and reminders
 * are disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New Moment View Cat.asset", menuName = "KittyKeeper/StoryMoments/MomentViewCat")]
public class StoryMomentViewNewCat : StoryMoment
{
    [SerializeField] private string catId;
    [SerializeField] private DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField] private DialogueComponent[] dialogue;

    private GameObject targetKitty;
    /// <summary>
    /// Searches the rooms for catId on first access, and again once the cached object is destroyed,
    /// because destroyed Unity objects compare equal to null.
    /// </summary>
    private GameObject TargetKitty
    {
        get
        {
            if (targetKitty == null)
            {
                targetKitty = HouseController.Instance.FindCatInRooms(catId);
            }
            return targetKitty;
        }
    }

    private KittyController kittyController;
    private KittyController KittyControllerRef
    {
        get
        {
            if (kittyController == null)
            {
                kittyController = TargetKitty.GetComponent<KittyController>();
            }
            return kittyController;
        }
    }
    
    public override bool IsUIMoment()
    {
        return false;
    }


    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    { 
        if (prepared)
        {
            return;
        }
        base.PrepareMoment(false);

        // Help prevent errors if the catId is not a moment the player has left the room in.
        // This moment is not intended to have this occur, merely this accounts for unforseen circumstances.
        KittyItem item = KittyManager.Instance.GetKittyItem(catId);
        // Only when neither a kitty item nor an owned kitty matches catId is it replaced with the
        // last kitty in the player's collection. Later lookups then use that id.
        if (item == null)
        {
            CustomKittyAttributes attributes = PlayerKitties.Instance.GetKitty(catId);
            if (attributes == null)
            {
                attributes = PlayerKitties.Instance.CatCollection.Last();
                catId = attributes.catId;
            }
        }

        MasterCamera.Instance.EnterKittyCam(KittyControllerRef, false, false);
        StoryMomentManager.Instance.StartCoroutine(HideCatMenuIE());
    }


    private IEnumerator HideCatMenuIE()
    {
        // Waits to the end of the frame, so the menu is hidden after entering kitty camera has
        // taken effect.
        yield return new WaitForEndOfFrame();
        KittyControllerRef.HideCatMenu();
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        StoryMomentManager.Instance.StartCoroutine(DelayDialogueIE());
    }


    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }


    private IEnumerator DelayDialogueIE(float delay = 2)
    {
        yield return new WaitForSeconds(delay);

        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(dialogueCharacter, dialogue, TriggerComplete, false);        
    }

    public override void SetReminder()
    {
    }
}
