/*
 * Shows and hides a panel that names what is being saved. The panel is found lazily through a
 * static accessor.
 */
using TMPro;
using UnityEngine;

public class SavingIndicator : MonoBehaviour
{
    private static SavingIndicator instance;

    [SerializeField]
    private TextMeshProUGUI cause;

    public static SavingIndicator Instance
    {
        get
        {
            // Searches the children of each active Canvas, including inactive ones, and caches the
            // first match. If there is none, it returns null and searches again on the next call.
            if (instance == null)
            {
                var rootObjects = FindObjectsOfType<Canvas>();

                foreach (var obj in rootObjects)
                {

                    instance = obj.GetComponentInChildren<SavingIndicator>(true);

                    if (instance != null)
                    {
                        break;
                    }
                }
            }

            return instance;
        }
    }

    public void ShowIndicator(string cause)
    {
        // The cause is prefixed, so "profile" displays as "Saving: profile".
        this.cause.text = "Saving: " + cause;
        gameObject.SetActive(true);
    }

    public void HideIndicator()
    {
        gameObject.SetActive(false);
    }
}
