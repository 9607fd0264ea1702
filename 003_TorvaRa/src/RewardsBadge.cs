/*
 * Shows a reward multiplier number and spins the light rays clockwise at 50 degrees per unscaled
 * second, so they turn even when timeScale is zero.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardsBadge : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI multiplierText;
    [SerializeField]
    private Image lightRays;

    public void SetMultiplier(int multiplier)
    {
        multiplierText.text = string.Format("{0}", multiplier);
    }

    private void Update()
    {
        if (lightRays != null)
        {
            lightRays.transform.Rotate(0f, 0f, -50 * Time.unscaledDeltaTime);
        }
    }

}
