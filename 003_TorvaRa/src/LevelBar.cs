/*
 * Player XP slider that moves from a start fraction to an end fraction at one full bar per
 * unscaled second. On level overflow it fills the bar, then refills it from zero against the next
 * level. Clicking it opens the HUD's XP display until the player reaches the maximum level.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LevelBar : MonoBehaviour
{
    [SerializeField]
    private Slider levelSlider;

    #region MonoBehaviour Methods
    /// <summary>
    /// Unity only sends OnMouseDown to objects with a collider.
    /// </summary>
    void OnMouseDown()
    {
        if(BetterSingleton<PlayerLevel>.Instance.Level.Value < BetterSingleton<PlayerLevel>.Instance.MaxLevel)
            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowXP();
    }
    #endregion

    #region Private Methods

    private void UpdateProgress(float progress)
    {
        levelSlider.minValue = 0f;
        levelSlider.maxValue = 1f;
        levelSlider.value = progress;
    }

    private IEnumerator AnimateProgress(float start, float end)
    {
        // Steps by unscaled delta time in normalised units, so the whole bar takes one second. For
        // example, 0.25 to 0.5 takes about a quarter of a second.
        for (float x = start; x <= end; x += Time.unscaledDeltaTime)
        {
            UpdateProgress(x);
            yield return null;
        }

        // Snaps to the exact end, because the loop can stop just short of it.
        UpdateProgress(end);
        yield return null;
    }

    private IEnumerator AnimateProgress(int start, int end, int max)
    {
        // Converts the points to fractions of max; 30 to 60 out of 120 becomes 0.25 to 0.5.
        yield return StartCoroutine(AnimateProgress((float)start / (float)max, (float)end / (float)max));
    }

    private IEnumerator AnimateTo(int current, int updated, bool overflow)
    {
        if (overflow)
        {
            //increment to max then pop and increment more from zero
            while (HouseController.Instance.IsCollectingPassiveRewards)
            {
                yield return 0;
            }

            yield return StartCoroutine(AnimateProgress(current, BetterSingleton<PlayerLevel>.Instance.PointsForCurrentLevel, BetterSingleton<PlayerLevel>.Instance.PointsForCurrentLevel));
            yield return new WaitForSeconds(0.2f);
            yield return StartCoroutine(AnimateProgress(0, updated, BetterSingleton<PlayerLevel>.Instance.PointsForNextLevel));
            yield return new WaitForSeconds(0.2f);
            // After the refill, the coroutine waits until item placement has left every edit mode
            // before it completes.
            while (HouseController.Instance.ItemPlacement.CurrentEditMode != ItemPlacement.EditModes.None)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        else
        {
            // Without overflow, both values are scaled against PointsForNextLevel.
            yield return StartCoroutine(AnimateProgress(current, updated, BetterSingleton<PlayerLevel>.Instance.PointsForNextLevel));
        }
    }
    #endregion

    #region Public Methods
    public void Animate(int current, int updated, bool overflow = false)
    {
        //Only run if active in hierarchy
        if (gameObject.activeInHierarchy)
        {
            // Coroutines cannot start on an inactive GameObject, so the call is skipped when
            // inactive.
            StartCoroutine(AnimateTo(current, updated, overflow));
        }
    }
    #endregion
}
