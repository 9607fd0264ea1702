/*
 * Shows a kitty's level and XP on a slider and animates XP gains. If a gain reaches the current
 * level's requirement, the bar fills, the level goes up and the bar refills with the remainder.
 * The kitty is then saved and the callbacks fire. XP requirements come from CatLevelManager, based
 * on the kitty's level and rarity.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using TorvaRa;
using Utils;

public class LevelProgress : MonoBehaviour
{
    [SerializeField]
    private Slider levelSlider;

    [SerializeField]
    private TextMeshProUGUI levelCurrent;

    [SerializeField]
    private TextMeshProUGUI levelProgress;

    private CustomKittyAttributes kitty;

    LevelUpDelegate levelUpDelegate;

    #region Private
    private int PointsForPreviousLevel
    {
        get
        {
            // This is the requirement of the level below; after the level has gone up, it equals
            // the old level's requirement.
            return Singleton<CatLevelManager>.Instance.CalculateXPRequiredForLevel(kitty.level - 1, kitty.rarity);
        }
    }
    private int pointsForCurrentLevel
    {
        get { return Singleton<CatLevelManager>.Instance.CalculateXPRequiredForLevel(kitty.level, kitty.rarity); }
    }
    public int PointsForCurrentLevel
    {
        get { return pointsForCurrentLevel; }
    }
    #endregion

    #region Public
    public void Configure(ref CustomKittyAttributes kitty, LevelUpDelegate levelUpDelegate = null)
    {
        // Stops any running fill so that two animations never write to the same kitty.
        StopAllCoroutines();
        this.kitty = kitty;
        this.levelUpDelegate = levelUpDelegate;
        // Replays the kitty's current XP from zero; if it already reaches the requirement, this
        // counts as an overflow.
        Animate(0, kitty.levelXP);
        UpdateProgressText();
    }

    private void UpdateProgress(float progress)
    {
        levelSlider.minValue = 0f;
        levelSlider.maxValue = 1f;
        levelSlider.value = progress;        
    }

    private void UpdateProgressText()
    {
        levelCurrent.text = kitty.level.ToString();
        levelProgress.text = string.Format("{0} / {1}", kitty.levelXP, PointsForCurrentLevel);
    }

        /// <summary>
        /// Kept for a single animation; calling Animate again replaces it before the earlier one
        /// finishes.
        /// </summary>
        private LevelUpAnimationDelegate levelUpAnimationDelegate;

    /// <summary>
    /// Delegate to run when the level animation is complete
    /// </summary>
    /// <param name="levelUpAnimationDelegate"></param>
    public void Animate(int current, int updated, LevelUpAnimationDelegate levelUpAnimationDelegate = null)
    {
        this.levelUpAnimationDelegate = levelUpAnimationDelegate;

        //Only run if active in hierarchy
        if (gameObject.activeInHierarchy)
        {
            // With a requirement of 100, a current value of 80 and a gain of 50, the target is
            // 130, so the overflow path runs. Only one level step is animated per call.
            StartCoroutine(AnimateTo(current, current + updated, ((current + updated >= PointsForCurrentLevel))));
        }
    }
    #endregion

    #region Animation
    private IEnumerator AnimateTo(int current, int update, bool overflow)
    {
        if (overflow)
        {
            yield return StartCoroutine(AnimateExperience(current, PointsForCurrentLevel, PointsForCurrentLevel));
            yield return new WaitForSecondsRealtime(0.2f);
            ++kitty.level;
            MKAudioManager.Play("Card Apply Level Up", Utils.SoundLibraries.Sounds);
            // The XP past the old level's requirement carries over. After the level
            // has been incremented, the bar refills against the new level's requirement.
            yield return StartCoroutine(AnimateExperience(0, update - PointsForPreviousLevel, PointsForCurrentLevel));
            yield return new WaitForSecondsRealtime(0.2f);
            kitty.levelXP = update - PointsForPreviousLevel;
        }
        else
        {
            yield return StartCoroutine(AnimateExperience(current, update, PointsForCurrentLevel));
            kitty.levelXP = update;
        }

        // Saves only after the level and XP have been written, then refreshes the labels.
        BetterSingleton<PlayerKitties>.Instance.SaveCats();
        UpdateProgressText();

        if (overflow)
        {
            MKAudioManager.Play("LevelUp", "Sounds");
            // levelUpDelegate fires only after a level-up. The animation callback fires every time
            // and is then cleared.
            if (levelUpDelegate != null) levelUpDelegate();

        }

        // Call the levelUpAnimationDelegate outside of the above if statement
        if (levelUpAnimationDelegate != null)
        {
            levelUpAnimationDelegate();
        }
        levelUpAnimationDelegate = null;

    }

    private IEnumerator AnimateExperience(int start, int end, int max)
    {
        // Advances one full bar per unscaled second and does not snap to the end, so the slider
        // can stop just short of it.
        for (float x = (float)start / (float)max; x <= ((float)end / (float)max); x += Time.unscaledDeltaTime)
        {
            UpdateProgress(x);
            yield return null;
        }

        yield return null;
    }
    #endregion

    #region Animation Audio

    private void PlayProggess()
    {
        MKAudioManager.Play("LevelSparkle", "Sounds");
    }

    #endregion


    public delegate void LevelUpAnimationDelegate();

    public delegate void LevelUpDelegate();
}
