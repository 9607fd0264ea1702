/*
 * Reveals and grants the contents of a gift box. A Configure method stores the box, its size and
 * an optional callback, then shows the panel; OnShow picks the present sprite and animator state
 * by size. Tapping the gift triggers the open animation and lists one cell per reward kind.
 * Claiming grants those rewards, runs the callback once, reports an analytics event and hides the
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class GiftBoxRevealPanel : Panel
{
    /// <summary>
    /// The enum order is used as an index: Large 0, Medium 1, Small 2, Participation 3, both into
    /// presentSprites and as the animator's GiftBoxType integer.
    /// </summary>
    public enum GiftBoxType
    {
        Large,
        Medium,
        Small,
        Participation
    }

    [SerializeField]
    [Header("Gift Box")]
    private GiftBoxType giftBoxType = GiftBoxType.Large;

    [SerializeField]
    private Transform giftBoxLarge = null;

    [SerializeField]
    private Transform giftBoxMedium = null;

    [SerializeField]
    private Transform giftBoxSmall = null;

    [SerializeField]
    private Transform giftBoxParticipation = null;
    
    [SerializeField]
    [Header("Present")]
    private Image presentImage = null;

    [SerializeField]
    private Sprite[] presentSprites = null;

    [SerializeField]
    [Header("Rewards")]
    private Transform rewardsContainer = null;

    [SerializeField]
    private GiftBoxCell rewardsCellPrefab = null;

    [SerializeField]
    private KittyAdventuresGiftBox giftBox = null;

    /// <summary>
    /// Runs at most once; it is cleared after it is invoked.
    /// </summary>
    private Action onGiftClaimed = null;

    /// <summary>
    /// Set only by the Facebook first-login path and cleared once the burst plays, so a later open
    /// skips it.
    /// </summary>
    [Header("Coin Explosion")]
    private bool doCoinExplosion = false;
    [SerializeField]
    private GameObject coinExplosionPrefab = null;
    [SerializeField]
    private Transform coinExplosionParent = null;
    [SerializeField]
    private float coinExplosionDestructionDelay = 1f;

    public void ConfigureWithGiftBoxType(KittyAdventuresGiftBox giftBox, GiftBoxType giftBoxType, Action onGiftClaimed = null)
    {
        this.giftBox = giftBox;
        this.giftBoxType = giftBoxType;
        this.onGiftClaimed = onGiftClaimed;

        // Players with no submitted challenge score get the default tier's first gift box as a
        // Participation box instead of the one passed in; a missing manager counts as not
        // participating.
        if (!DidParticipateInChallenge())
        {
            this.giftBox = BetterSingleton<KittyAdventuresManager>.Instance.DefaultRewardTier.giftBox[0];
            this.giftBoxType = GiftBoxType.Participation;
        }

        Show();
    }

    public void ConfigureWithFacebookFirstLoginGiftbox(KittyAdventuresGiftBox giftBox, GiftBoxType giftBoxType, Action onGiftClaimed = null)
    {
        this.giftBox = giftBox;
        this.giftBoxType = giftBoxType;
        this.onGiftClaimed = onGiftClaimed;
        // This path skips the participation check and asks for a coin burst when the box opens.
        this.doCoinExplosion = true;
        Show();
    }

    private bool DidParticipateInChallenge()
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance != null)
        {
            return BetterSingleton<KittyAdventuresManager>.Instance.ChallengeFirstScoreSubmitted; 
        }

        return false;
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Needs presentSprites to hold an entry for every GiftBoxType; for example, Participation
        // reads index 3.
        presentImage.sprite = presentSprites[(int)giftBoxType];

        if (panelAnimator != null)
        {
            panelAnimator.SetInteger("GiftBoxType", (int)giftBoxType);
        }
    }

    protected override void OnHide()
    {
        ClearItems();
        // The container is hidden again so the next show starts closed until the gift is tapped.
        rewardsContainer.gameObject.SetActive(false);
        base.OnHide();
    }

    //-------------------------------------------------- 
    // Animation Callbacks
    public override void OnBackPressed() { }


    private void PlayGiftBoxRattle()
    {
        MKAudioManager.Play("ChestRattle", "Sounds");
    }

    private void PlayGiftBoxOpen()
    {
        MKAudioManager.Play("ChestOpen", "Sounds");
        if (doCoinExplosion)
            PlayCoinExplosion();
    }

    private void PlayCoinExplosion()
    {
        // The burst is skipped, and the flag kept, if the prefab or parent is unassigned.
        if (coinExplosionPrefab != null && coinExplosionParent != null)
        {
            GameObject coins = Instantiate(coinExplosionPrefab, coinExplosionParent);
            // Moved onto the UIParticle layer and destroyed after coinExplosionDestructionDelay
            // seconds, 1 by default.
            coins.SetLayer(LayerMask.NameToLayer("UIParticle"), true);
            TorvaRa.MKAudioManager.Play("Facebook Coinsplosion", Utils.SoundLibraries.Sounds);
            Destroy(coins, coinExplosionDestructionDelay);
            doCoinExplosion = false;
        }
    }

    private void PlayGiftBoxRewards()
    {
        MKAudioManager.Play("CardsToStorage", "Sounds");
    }

    //-------------------------------------------------- 
    private void ClearItems()
    {
        foreach (Transform child in rewardsContainer)
        {
            Destroy(child.gameObject);
        }
    }
    private GiftBoxCell InstantiateCell(BaseReward reward)
    {
        var cell = Instantiate(rewardsCellPrefab, rewardsContainer);
        // A null reward still yields a cell, left unconfigured.
        if (reward != null)
        {
            cell.Configure(reward);
        }
        return cell;
    }
    //--------------------------------------------------
    private void FillItems()
    {
        ClearItems();

        // Without a box the container stays empty.
        if (giftBox == null)
        {
            return;
        }

        GiftBoxCell lastCell = null;

        // Cells appear in a fixed order: ribbons, coins, gems, treats, chest, hat; a kind that is
        // zero or absent gets no cell.
        if (giftBox.Ribbons > 0)
        {
            lastCell = InstantiateCell(new RibbonReward(new PlayerReward(PlayerReward.Reward.Ribbon, giftBox.Ribbons), giftBox.Ribbons));
        }

        if (giftBox.Coins > 0)
        {
            lastCell = InstantiateCell(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, giftBox.Coins)));

        }

        if (giftBox.Gems > 0)
        {
            lastCell = InstantiateCell(new GemReward(new PlayerReward(PlayerReward.Reward.Gems, giftBox.Gems)));

        }

        if (giftBox.HasTreats)
        {
            lastCell = InstantiateCell(new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, giftBox.Treats)));

        }

        // GetChestType returns a nullable, and a chest always counts as one.
        if (giftBox.GetChestType() != null)
        {
            lastCell = InstantiateCell(new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 1), giftBox.GetChestType().Value, true));
        }

        if (giftBox.HasHats)
        {
            // The listed hat is the first one the player owns (or a random one when none is owned),
            // while the hat granted on claim is a random one, so they may differ.
            var ownedHats = HatManager.Instance.AllOwnedHats();
            lastCell = InstantiateCell(new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1), ownedHats.Any() ? ownedHats.First() : HatManager.Instance.GetRandomHat(), true));
        }
    }

    //--------------------------------------------------
    public void OnGiftTapped()
    {

        if (panelAnimator != null)
        {
            panelAnimator.SetTrigger("Open");
        }

        rewardsContainer.gameObject.SetActive(true);
        FillItems();
    }

    public void OnGiftClaimed()
    {
        // Rewards are granted before the callback runs and before the ribbon total is read for
        // analytics, so the reported amount already includes this box's ribbons.
        DetermineGiftBoxRewards();

        if (onGiftClaimed != null)
        {
            onGiftClaimed();
            // Cleared so the callback cannot run twice for one configuration.
            onGiftClaimed = null;
        }

        var customParams = new Dictionary<string, object>
        {
            { "giftBoxType", Enum.GetName(typeof(GiftBoxType), giftBoxType) },
            { "ribbonAmount", BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value }
        };

        MKAnalytics.ReportKittyEvent("leaderboard_giftbox_reward", customParams);

        Hide();
    }

    private void DetermineGiftBoxRewards()
    {
        if (giftBox == null)
        {
            return;
        }

        // Ribbons are added directly to the manager's running ribbon total.
        BetterSingleton<KittyAdventuresManager>.Instance.RibbonAmount.Value += giftBox.Ribbons;

        // Coins and gems are added even when zero, tagged with the source GiftBoxReveal.
        BetterSingleton<PlayerCurrency>.Instance.AddCoins(giftBox.Coins, PlayerCurrency.CurrencyTypes.Soft, "GiftBoxReveal");
        BetterSingleton<PlayerCurrency>.Instance.AddGems(giftBox.Gems, PlayerCurrency.CurrencyTypes.Soft, "GiftBoxReveal");

        if (giftBox.HasTreats)
        {

            foreach (var treatItem in TreatsManager.Instance.Treats)
            {
                var treat = BetterSingleton<PlayerTreats>.Instance.GetTreat(treatItem.TreatId);
                if (treat == null)
                    continue;
                else
                {
                    // Treats are split with integer division over all treat kinds; 10 treats over
                    // 3 kinds adds 3 to each, 9 in all. Kinds the player lacks are skipped but
                    // still count in the divisor.
                    treat.amount += giftBox.Treats / TreatsManager.Instance.Treats.Count;
                }
            }
        }

        if (giftBox.HasHats)
        {
            var hat = HatManager.Instance.GetRandomHat();
            var reward = new HatReward(new PlayerReward(PlayerReward.Reward.Hat, 1), hat, true);
            // Hat and chest rewards are parented under the panel manager's ScalarParent before
            // being applied.
            reward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
            reward.ApplyReward();
        }

        var chest = giftBox.GetChestType();
        if (chest != null)
        {
            var reward = new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 1), chest.Value, true);
            reward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
            reward.ApplyReward();
        }
    }

}
