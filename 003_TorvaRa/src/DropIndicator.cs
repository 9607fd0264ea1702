/*
 * Switches one image between a drop sprite and a no-drop sprite.
 */
using UnityEngine;
using UnityEngine.UI;


public class DropIndicator : MonoBehaviour
{
    [SerializeField] Image image;
    [SerializeField] Sprite dropSprite;
    [SerializeField] Sprite noDropSprite;

    public void ShowDrop()
    {
        image.sprite = dropSprite;
    }

    public void ShowNoDrop()
    {
        image.sprite = noDropSprite;
    }
}
