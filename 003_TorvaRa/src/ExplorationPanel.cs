/*
 * Shows the result of an exploration: the kitty's image, a description naming the kitty and the
 * location, and one cell for each reward. Configure stores the kitty and rewards and shows the
 * panel. OnShow builds the cells, finds the UI camera, resets the scroll when there are more than
 * three rewards, and triggers a story moment if a challenge item was found. OnDone applies every
 * reward with particles and hides the panel, and the back button does the same. A panel shown
 * through Configure destroys its own GameObject when hidden, so each instance is used once.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExplorationPanel : Panel
{
    [SerializeField]
    [Header("UI")]
    private Image lightRays;
    [SerializeField]
    private Transform kittyPivot;
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private ScrollRect itemScrollRect;
    [SerializeField]
    private Transform contentTarget;
    [SerializeField]
    private ExplorationCell explorationCellPrefab;
    [SerializeField]
    private WatchVideoCamera watchAdButton;
    private List<ExplorationCell> cells;

    private List<BaseReward> rewards;
    private Camera uiCamera;

    private List<BaseReward> Rewards
    {
        get
        {
            if (rewards == null)
            {
                rewards = new List<BaseReward>();
            }
            return rewards;
        }
    }

    CustomKittyAttributes kitty;
    public CustomKittyAttributes Kitty
    {
        get { return kitty; }
    }

    private bool canDeletePanel;

    protected override void OnShow()
    {
        base.OnShow();
        FillItems();

        if (uiCamera == null)
        {
            var canvas = transform.GetComponentInParent<Canvas>(true);
            // Uses Camera.main when the parent canvas has no world camera; OnDone needs this
            // camera for screen positions.
            uiCamera = canvas.worldCamera ?? Camera.main;
        }

        // The scroll is reset to its left edge only for four or more rewards.
        if (Rewards.Count > 3)
        {
            StartCoroutine(Reposition(itemScrollRect));
        }

        if (watchAdButton != null)
        {
            watchAdButton.SetPlayDelegate(() =>
            {
                // gem reward removed for now
            });
        }

        if (FindChallengeItem()) 
        {
            //Loot found, trigger loot found dialogue
            StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.FoundChallengeItem);

            int index = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().transform.GetSiblingIndex();
            // Moves this panel to the sibling index the dialogue panel currently holds, which
            // changes their draw order under the same parent.
            transform.SetSiblingIndex(index);
        }
    }

    private bool FindChallengeItem() 
    {
        foreach (var reward in rewards)
        {
            if (reward.GetReward().type == PlayerReward.Reward.ChallengeItem)
            {
                return true; 
            }
        }
        return false;
    }

    private void OfferDoubleRewards()
    {
    }

    private IEnumerator Reposition(ScrollRect scrollRect)
    {
        yield return new WaitForEndOfFrame();
        if (scrollRect != null)
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }
    }

    public void Configure(LocationItem location, CustomKittyAttributes kitty, List<BaseReward> rewards)
    {
        Debug.LogFormat("ExplorationPanel configuring. Has location? {0}. Has Kitty? {1}", location != null, kitty != null);

        this.kitty = kitty;
        this.rewards = rewards;

        if (description != null)
        {
            // The format receives the kitty's name as {0} and the location's name text as {1}.
            description.text = string.Format(Translation.Get("Panels/ExplorationPanel/Description"), kitty.Name, location.NameText);
        }

        if (catImage != null)
        {
            // Falls back to the transparent sprite, as passed here.
            catImage.SetSprite(kitty.GetParameterWrapper(false, SpriteManager.TransparentSprite));
        }

        // Only panels shown through Configure are destroyed on hide.
        canDeletePanel = true;
        Show();
    }

    private void SpriteCleanUp()
    {
        // clear the sprites referenced by the image components
        if (catImage != null)
        {
            catImage.SetSpriteAsTransparent();
        }
    }

    protected override void OnHide()
    {
        ClearItems();
        base.OnHide();

        if (canDeletePanel)
        {
            Destroy(this.gameObject);
        }
    }

    private void Update()
    {
        // rotate the light rays
        if (lightRays != null)
        {
            // Same rotation as the other panels: 50 degrees per second clockwise, still moving
            // while Time.timeScale is 0.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    private void ClearItems()
    {
        SpriteCleanUp();

        // Every child of the content target is destroyed, not only the cells built by FillItems.
        foreach (Transform child in contentTarget)
        {
            Destroy(child.gameObject);
        }

        cells.Clear();
    }

    private void FillItems()
    {
        if (cells == null)
        {
            cells = new List<ExplorationCell>();
        }

        ExplorationCell c;
        foreach (var reward in Rewards)
        {            
            // Each reward gets a new cell under contentTarget, in the order of the reward list.
            c = Instantiate(explorationCellPrefab, contentTarget);
            if (c != null)
            {
                c.Configure(reward);
            }
        }
    }

    public void OnDone()
    {
        foreach (var reward in Rewards)
        {
            // Particles for each reward start from the panel's world position, converted to screen
            // space through uiCamera.
            reward.ApplyWithParticles(uiCamera.WorldToScreenPoint(this.transform.position));
        }

        Hide();
    }

    public override void OnBackPressed() 
    {
        // Back acts like Done, so the rewards are applied either way.
        OnDone();
    }
}
