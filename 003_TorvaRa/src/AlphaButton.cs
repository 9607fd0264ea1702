/*
 * Makes the attached Image ignore hits on pixels whose alpha is below AlphaThreshold.
 */
using UnityEngine;

public class AlphaButton : MonoBehaviour
{
    public float AlphaThreshold = 0.1f;
    // Use this for initialization
    void Start()
    {
        GetComponent<UnityEngine.UI.Image>().alphaHitTestMinimumThreshold = AlphaThreshold;
    }
}
