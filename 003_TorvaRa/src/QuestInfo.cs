/*
 * Shows a description and, every frame, the time left on a cat's giveaway, counted from the
 * giveaway start plus the configured duration in hours.
 */
using UnityEngine;
using TMPro;
using TorvaRa;
using System;
using Utils;

public class QuestInfo : MonoBehaviour {

    [SerializeField]
    private Transform container;
    [SerializeField]
    private TextMeshProUGUI timeRemaining;
    [SerializeField]
    private TextMeshProUGUI description;
    
    private CustomKittyAttributes kitty;

    public void Configure(CustomKittyAttributes kitty, string info) {
        this.kitty = kitty;
        description.text = info;
    }

    /// <summary>
    /// DateTime.MaxValue means there is no giveaway, so the text is left as it is; a 10:00 start
    /// with a 24-hour duration counts down to 10:00 the next day.
    /// </summary>
    private void CalculateRemainingTime() {
        if (kitty == null) {
            return;
        }
        if (kitty.giveawayStart < DateTime.MaxValue) {
            var end = kitty.giveawayStart.AddHours(PlayerDataManager.Instance.Quests.GiveawayQuestDuration);
            var remainingTime = end - DateTime.Now;
            timeRemaining.text = Utils.Date.TimeFormat(remainingTime);
        }
    }

    private void Update() {
        CalculateRemainingTime();
    }

}
