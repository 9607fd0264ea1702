/*
 * Shows a story-moment object through the moment camera while the panel is up. On close, it hides
 * the panel, runs the optional callback, then removes the object.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectPopupPanel : Panel
{
    public delegate void ObjectPopupCompleteDelegate();
    private ObjectPopupCompleteDelegate objectPopupComplete;

    public void ShowObjectPopup(StoryMomentObject objectMoment, ObjectPopupCompleteDelegate objectPopupComplete = null)
    {
        StoryMomentManager.Instance.ObjectMomentCamera.ShowObject(GetPrefabForObjectPopup(objectMoment));
        this.objectPopupComplete = objectPopupComplete;
        Show();
    }

    /// <summary>
    /// Loads the prefab from Resources at StoryMomentObjects/ followed by the moment ID.
    /// </summary>
    private GameObject GetPrefabForObjectPopup(StoryMomentObject objectMoment)
    {
        return Resources.Load<GameObject>($"StoryMomentObjects/{objectMoment.MomentId}");
    }

    public void CloseDialogue()
    {
        Hide();
        
        if (objectPopupComplete != null)
        {
            objectPopupComplete();
        }
                    
        StoryMomentManager.Instance.ObjectMomentCamera.HideObject();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }
    
    public override void OnBackPressed() { }
}
