/*
 * Configure stores the room and status, switches the images and rush button to match, and
 * refreshes the timer. While the status is Renovating, Update recounts the time left each frame
 * from the room's start time and unlock length. When that reaches zero, or the player pays the
 * rush cost, FinishRenovation sets the status to Ready and calls the room's unlock to renovate.
 * Presses on the main button are passed to the room.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The sign over a room that is not renovated yet: locked, open to renovation, or under
/// construction with its timer and rush button. The renovation finishes when the timer runs out
/// or the player rushes it with gems.
/// </summary>
public class RenovateInfo : MonoBehaviour
{
    public enum RenovateStatus
    {
        Locked,
        Ready,
        Renovating,
        Unlocked
    }

    [SerializeField]
    private KittyButton mainButton;
    [SerializeField]
    private GameObject lockedImage;
    [SerializeField]
    private GameObject unlockedImage;
    [SerializeField]
    private GameObject constructionTimer;
    [SerializeField]
    private TextMeshProUGUI timerText;
    [SerializeField]
    private KittyButton rushButton;
    [SerializeField]
    private TextMeshProUGUI rushCostText;
    [SerializeField]
    private GameObject lockedMessage;

    private RoomManager room;

    public RenovateStatus CurrentStatus { get; private set; }
    public GameObject UnlockedImage => unlockedImage;
    public GameObject ConstructionTimer => constructionTimer;

    /// <summary>
    /// Can be called again to change state. Each object follows its own status, and every call
    /// hides the locked message until ShowLocked shows it.
    /// </summary>
    public void Configure(RoomManager room, RenovateStatus status)
    {
        this.room = room;
        CurrentStatus = status;

        SetActive(lockedImage, status == RenovateStatus.Locked);
        SetActive(unlockedImage, status == RenovateStatus.Unlocked);
        SetActive(constructionTimer, status == RenovateStatus.Renovating);
        SetActive(lockedMessage, false);

        if (rushButton != null)
        {
            rushButton.gameObject.SetActive(status == RenovateStatus.Renovating);
        }

        // A Ready sign stops both pulses left over from an earlier state.
        if (status == RenovateStatus.Ready)
        {
            PulseMainImage(false);
            PulseRush(false);
        }

        // For a Renovating sign whose time has already run out, this call finishes the renovation
        // at once.
        UpdateTimer();
    }

    private void Update()
    {
        if (CurrentStatus == RenovateStatus.Renovating)
        {
            UpdateTimer();
        }
    }

    public TimeSpan TimeRemaining()
    {
        if (room == null)
        {
            return TimeSpan.Zero;
        }

        DateTime start = HouseController.Instance.GetRenovationStartTime(room.RoomNumber);
        // Example: a renovation started at 10:00 with UnlockTimeSeconds 3600 gives 15 minutes at
        // 10:45. After 11:00 the negative span is clamped to zero.
        TimeSpan remaining = start.AddSeconds(room.RoomUnlock.UnlockTimeSeconds) - DateTime.Now;
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    /// <summary>
    /// Gems needed to finish now: the room's rush price for the time still left.
    /// </summary>
    public int RushCost()
    {
        // The hours left are passed as a fraction, so 15 minutes left passes 0.25.
        return Utils.Currency.CalculateGemCost((float)TimeRemaining().TotalHours);
    }

    private void UpdateTimer()
    {
        if (CurrentStatus != RenovateStatus.Renovating || room == null)
        {
            return;
        }

        TimeSpan remaining = TimeRemaining();
        // Checked before the texts are written, so neither the timer nor the rush cost is
        // refreshed once the time is up.
        if (remaining <= TimeSpan.Zero)
        {
            FinishRenovation();
            return;
        }

        if (timerText != null)
        {
            timerText.text = Utils.Date.TimeFormat(remaining);
        }

        if (rushCostText != null)
        {
            rushCostText.text = string.Format("<sprite name=\"Gem\"> {0}", RushCost());
        }
    }

    private void FinishRenovation()
    {
        // The room reconfigures this sign as Ready as soon as it is marked renovated.
        CurrentStatus = RenovateStatus.Ready;
        // The status is changed first, so later frames stop timing and Update does not reach
        // FinishRenovation again.
        room.RoomUnlock.Renovate();
    }

    public void MainButtonPressed()
    {
        if (room != null)
        {
            room.LockedRoomTapped();
        }
    }

    public void RushButtonPressed()
    {
        if (room == null || CurrentStatus != RenovateStatus.Renovating)
        {
            return;
        }

        // The cost is read once, so the amount charged and the amount passed to OnCannotAfford are
        // the same, even though the cost falls as time passes.
        int cost = RushCost();
        // If SpendGems returns false, the renovation keeps running and the cost goes to
        // OnCannotAfford.
        if (!BetterSingleton<PlayerCurrency>.Instance.SpendGems(cost, room.Name, "room_rush"))
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, cost);
            return;
        }

        FinishRenovation();
    }

    public void ShowLocked()
    {
        SetActive(lockedMessage, true);
        if (mainButton != null)
        {
            mainButton.TimedPulse(1.0f);
        }
    }

    public void PulseMainImage(bool pulse)
    {
        if (mainButton != null)
        {
            mainButton.Pulsing = pulse;
        }
    }

    public void PulseRush(bool pulse)
    {
        if (rushButton != null)
        {
            rushButton.Pulsing = pulse;
        }
    }

    /// <summary>
    /// Unassigned objects are skipped, so a sign can leave out any of them.
    /// </summary>
    private static void SetActive(GameObject target, bool active)
    {
        if (target != null)
        {
            target.SetActive(active);
        }
    }
}
