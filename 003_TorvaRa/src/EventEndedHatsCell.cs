/*
 * Shows one hat sprite when an event ends; RevealCell fires the Activate animator trigger only if
 * an Animator is attached.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventEndedHatsCell : MonoBehaviour
{
    [SerializeField] Image item;
    
    // Initialise
    public void ConfigureCell(Sprite sprite) {
        item.sprite = sprite;
    }
    public void RevealCell() {
        if (GetComponent<Animator>() != null) {
            GetComponent<Animator>().SetTrigger("Activate");
        }
    }
}
