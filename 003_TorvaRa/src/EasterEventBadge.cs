/*
 * During an Easter event, punches the badge's nose with a short rotation tween every ten unscaled
 * seconds. The current event is fetched each frame until one is found. canAnimate stays false
 * while a tween runs, so punches never overlap. When the tween completes, the timer is cleared to
 * start the next ten seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EasterEventBadge : MonoBehaviour
{
    [SerializeField] Image head;
    [SerializeField] Image ears;
    [SerializeField] Image nose;
    [SerializeField] bool canAnimate;

    SpecialEvent specialEvent;
    float timer;

    void Update()
    {
        timer += Time.unscaledDeltaTime;

        if (specialEvent == null)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
        }

        // Needs a current event; nothing animates while none is set.
        if (canAnimate && timer >= 10f && specialEvent != null)
        {
            if (specialEvent.EventCategory == SpecialEventManager.EventCategory.Easter)
            {
                AnimateNose();
            }
        }
    }

    void AnimateNose()
    {
        if (nose == null)
            return;
        canAnimate = false;
        nose.transform.DOPunchRotation(new Vector3(2f, 0.0f, 4f), 0.5f, 10, 1f).SetUpdate(true).OnComplete(() =>
        {
            canAnimate = true;
            timer = 0f;
        });
    }
}
