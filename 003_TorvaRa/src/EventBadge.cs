/*
 * During a Halloween event, blinks the glow image on and off using unscaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventBadge : MonoBehaviour
{
    [SerializeField] Image badgeBack;
    [SerializeField] Image glow;
    [SerializeField] Image badgeFront;
    [SerializeField] bool canAnimate;
    [SerializeField] float glowOnTime = 5f;
    [SerializeField] float glowOffTime = 2.5f;
    float glowDisplayTime;
    float glowTime;

    SpecialEvent specialEvent;

    void Awake()
    {
        // Starting with the off interval means the first toggle comes after glowOffTime.
        glowDisplayTime = glowOffTime;
    }

    void Update()
    {
        if (specialEvent == null)
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
        }

        if (canAnimate)
        {
            if (specialEvent != null && specialEvent.EventCategory == SpecialEventManager.EventCategory.Halloween)
            {
                ToggleGlow();
            }
        }
    }

    void ToggleGlow()
    {
        if (glow == null)
            return;

        glowTime += Time.unscaledDeltaTime;
        if (glowTime >= glowDisplayTime)
        {
            glow.gameObject.SetActive(!glow.gameObject.activeInHierarchy);
        }

        if (glowTime >= glowDisplayTime)
        {
            // The interval alternates after each toggle. With the defaults of 5 and 2.5, the glow
            // flips at 2.5 s, then after 5 s, then after 2.5 s, and so on. The timer restarts from
            // zero, dropping any overshoot.
            glowDisplayTime = glowDisplayTime == glowOnTime ? glowOffTime : glowOnTime;
            glowTime = 0.0f;
        }
    }
}
