/*
 * A floating reward popup for XP and coins that fades in, holds, fades out, reports that it is
 * gone and destroys itself. SetAmounts must be called before Animate, because the stored xp and
 * coins decide which icon and label pairs are shown and tweened. Animate starts FadeEffect, which
 * fades the positive amounts in over the given duration. AnimateFloatingXP then holds for 1 s,
 * fades out over 0.5 s, calls the hide delegate once and destroys the object. The waits use scaled
 * time, so a timeScale of 0 pauses the sequence.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

using TorvaRa;

using System.Collections;

using TMPro;

public class KittyXP : MonoBehaviour {
	[SerializeField]
	private Image starImage;

	[SerializeField]
	private TextMeshProUGUI xpGain;

    [SerializeField]
    private Image coinImage;

    [SerializeField]
    private TextMeshProUGUI coinGain;

    [SerializeField]
    private ParticleSystem fireworks;

    [SerializeField]
    private TextMeshProUGUI bonus;

    public delegate void OnHideDelegate();
    private OnHideDelegate hideDelegate;

    private int xp;
    private int coins;

    public void SetAmounts(int xp, int coins)
    {
        this.xp = xp;
        this.coins = coins;

        xpGain.text = xp.ToString();
        coinGain.text = coins.ToString();

        // A zero or negative amount hides its icon, but the label text is still written.
        starImage.gameObject.SetActive(xp > 0);
        coinImage.gameObject.SetActive(coins > 0);
    }

    // If the user has a treat bonus, celebrate!
    public void HasTreatBonus(bool hasBonus)
    {
        // Both widgets are optional, and a missing one is skipped. The sound plays only when a
        // bonus is shown.
        if (fireworks != null)
            fireworks.gameObject.SetActive(hasBonus);

        if (bonus != null)
            bonus.gameObject.SetActive(hasBonus);

        if(hasBonus)
        {
            MKAudioManager.Play("CardsToStorage", Utils.SoundLibraries.Sounds);
        }
    }

    public void SetHideDelegate(OnHideDelegate hideDelegate = null)
    {
        this.hideDelegate = hideDelegate;
    }

    public Transform XPTransform
    {
        get
        {
            return starImage.transform;
        }
    }

    public Transform CoinTransform
    {
        get
        {
            return coinImage.transform;
        }
    }

    public void Animate(float duration = 0.5f)
    {
        StartCoroutine(FadeEffect(duration));
    }

    private IEnumerator AnimateFloatingXP(float duration = 1.0f, float fade = 0.5f)
    {
        yield return new WaitForSeconds(duration);

        // Animate the floating of the xp
        if(xp > 0)
        {
			DOTween.ToAlpha(() => starImage.color, x => starImage.color = x, 0.0f, fade);
            DOTween.ToAlpha(() => xpGain.color, x => xpGain.color = x, 0.0f, fade);
        }

        if(coins > 0)
        {
            DOTween.ToAlpha(() => coinImage.color, x => coinImage.color = x, 0.0f, fade);
            DOTween.ToAlpha(() => coinGain.color, x => coinGain.color = x, 0.0f, fade);
        }

        yield return new WaitForSeconds(fade);
        // The delegate is cleared after use so it runs at most once per popup.
        if(hideDelegate != null)
            hideDelegate();
        hideDelegate = null;

        // Destroy this object.
        Destroy(gameObject);
    }

	public IEnumerator FadeEffect(float fade)
	{
        // Both labels take xpGain's colour with alpha 0. The images are not reset, so they fade to
        // full alpha from whatever alpha they currently have.
        Color temp = xpGain.color;
        temp.a = 0;
        xpGain.color = temp;
        coinGain.color = temp;

        if (xp > 0)
        {
            // Animate up the star without the XP
            DOTween.ToAlpha(() => starImage.color, x => starImage.color = x, 1.0f, fade);
            DOTween.ToAlpha(() => xpGain.color, x => xpGain.color = x, 1.0f, fade);
        }

        if(coins > 0)
        {
            // Animate up the coins
            DOTween.ToAlpha(() => coinImage.color, x => coinImage.color = x, 1.0f, fade);
            DOTween.ToAlpha(() => coinGain.color, x => coinGain.color = x, 1.0f, fade);
        }

        yield return new WaitForSeconds(fade);

        StartCoroutine(AnimateFloatingXP());
    }
}
