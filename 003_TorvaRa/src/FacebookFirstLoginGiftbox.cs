/*
 * A gift box that stays visible only while a supplied check reports the first-login reward as
 * available. Show stores that check and two callbacks and then sets visibility. The HideIE
 * coroutine later hides the box, calls onLoginComplete, restores scale and animator, calls
 * onLoginReset and applies the check again.
 */
using System;
using System.Collections;
using TorvaRa;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class FacebookFirstLoginGiftbox : MonoBehaviour
{
    private Animator anim;
    private Action onLoginComplete;
    private Action onLoginReset;
    private Func<bool> isFirstLoginAvailable;

    [SerializeField]
    private GameObject coinExplosionPrefab;

    [SerializeField]
    private Transform coinExplosionAnchor;

    private GameObject coinExplosionEffect;

    [SerializeField]
    private float coinExplosionDestructionDelay = 0.6f;

    [SerializeField]
    private float hideGiftboxDelay = 0.1f;

    [SerializeField]
    private float onLoginCompleteCallbackDelay = 0.25f;

    void Awake()
    {
        anim = GetComponent<Animator>();
        // Starts hidden until Show is called.
        gameObject.SetActive(false);
    }

    public void Show(Func<bool> isFirstLoginAvailable, Action onLoginComplete = null, Action onLoginReset = null)
    {
        this.isFirstLoginAvailable = isFirstLoginAvailable;
        this.onLoginComplete = onLoginComplete;
        this.onLoginReset = onLoginReset;

        if (isFirstLoginAvailable != null)
        {
            gameObject.SetActive(isFirstLoginAvailable());
        }
    }

    public IEnumerator HideIE(bool success, bool firstLogin)
    {
        // Every wait uses real time, so it still runs when the time scale is zero. A successful
        // first login adds 0.6 s before scaling down, so with the default delays the sequence
        // takes 1.45 s instead of 0.85 s.
        if (success && firstLogin) // so we can see the animated effect play
        {
            yield return new WaitForSecondsRealtime(coinExplosionDestructionDelay);
            
            if (anim != null)
            {
                anim.enabled = false;
            }

            anim.transform.DOScale(0, hideGiftboxDelay);
        }

        yield return new WaitForSecondsRealtime(hideGiftboxDelay);

        anim.gameObject.SetActive(false);

        yield return new WaitForSecondsRealtime(onLoginCompleteCallbackDelay);

        if (onLoginComplete != null)
        {
            onLoginComplete();
        }

        yield return new WaitForSecondsRealtime(0.5f);

        // Undoes the scale-down to 0 so the box is full size the next time it shows.
        anim.transform.localScale = Vector3.one;
        if (anim != null)
        {
            anim.enabled = true;
        }

        if (onLoginReset != null)
        {
            onLoginReset();
        }

        if (isFirstLoginAvailable != null)
        {
            gameObject.SetActive(isFirstLoginAvailable());
        }
    }

    private void PlayFacebookConnectCoinExplosion()
    {
        // The instance is parented under the anchor and kept in coinExplosionEffect.
        coinExplosionEffect = Instantiate(coinExplosionPrefab, coinExplosionAnchor);
        // Puts the spawned effect on the UIParticle layer.
        MKExtensions.SetLayer(coinExplosionEffect, LayerMask.NameToLayer("UIParticle"));

        TorvaRa.MKAudioManager.Play("Facebook Coinsplosion", Utils.SoundLibraries.Sounds);
    }
}
