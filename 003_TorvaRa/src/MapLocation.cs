/*
 * Represents one location on the map: its button, name, cat counter and locked or unlocked look.
 * ConfigureLocation loads the exploring cats from ExplorationManager into the counter. It adds the
 * location to the inventory once the player's level reaches the unlock level, and then sets the
 * unlocked look and an introduction highlight. Each frame it may pulse the button while a cat is
 * being sent out, spins the light rays and refreshes the counter at most about once a second;
 * LateUpdate dims locked locations. A tap either shows the level needed or asks MapManager to zoom
 * in, passing whether the rush button should pulse.
 */
using System;
using System.Collections.Generic;
using Singletons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapLocation : MonoBehaviour
{
    [SerializeField] private LocationItem locationItem;
    [SerializeField] private KittyButton locationButton;
    [SerializeField] private TextMeshProUGUI locationName;
    [SerializeField] private MapZoomedAnchors mapZoomedAnchors;
    [SerializeField] private MapKittyIcon kittyIcon;

    [SerializeField] private Image locationbuttonSprite;
    [SerializeField] private Sprite mapIcon;
    [SerializeField] private Image lightRays;
    [SerializeField] private Image icon;
    [SerializeField] private Image zoneImage;

    public LocationItem LocationItem
    {
        get
        {
            return locationItem;
        }
    }

    public KittyButton LocationButton
    {
        get
        {
            return locationButton;
        }
    }

    public MapZoomedAnchors MapZoomedAnchors
    {
        get
        {
            return mapZoomedAnchors;
        }
    }

    public MapKittyIcon KittyIcon
    {
        get
        {
            return kittyIcon;
        }
    }

    public Sprite MapIcon
    {
        get
        {
            return mapIcon;
        }
    }

    public List<CustomKittyAttributes> KittiesAtLocation
    {
        get
        {
            return kittiesAtLocation;
        }
    }

    public Image ZoneImage
    {
        get
        {
            return zoneImage;
        }
    }
    
    /// <summary>
    /// The cats exploring here, replaced on each SetLocationKitties call; it is null until that
    /// first runs.
    /// </summary>
    private List<CustomKittyAttributes> kittiesAtLocation;
    /// <summary>
    /// Set by UnlockDetails; it drives the button sprite and the LateUpdate tint.
    /// </summary>
    private bool isUnlocked;

    /// <summary>
    /// The rush flags are set through MapManager, and either one makes a tap zoom in with the rush
    /// button pulsing.
    /// </summary>
    private bool forceRush;
    private bool softRush;

    /// <summary>
    /// Throttle time for UpdateKittyCounter; MinValue lets the first check run at once.
    /// </summary>
    private DateTime nextUpdateCheckForKittyIconCounter = DateTime.MinValue;

    private bool LocationUnlocked
    {
        get
        {
            if (locationItem == null)
            {
                return false;
            }

            // A location with no unlock level counts as locked, and unlock level 5 opens at player
            // level 5 or higher.
            int? level = LocationManager.Instance.GetUnlockedLevel(locationItem);

            return (level != null) && level.Value <= BetterSingleton<PlayerLevel>.Instance.Level;
        }
    }

    public void SetLocationKitties()
    {
        kittiesAtLocation = ExplorationManager.Instance.GetExploringCatsForLocation(locationItem);
        kittyIcon.SetIconAsCounter(kittiesAtLocation);
    }

    public void ConfigureLocation()
    {
        SetLocationKitties();

        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }

        locationName.text = locationItem.NameText;

        int? levelUnlocked = LocationManager.Instance.GetUnlockedLevel(locationItem);
        
        // Must run before UnlockDetails, which reads the inventory this call adds to.
        if(levelUnlocked != null && BetterSingleton<PlayerLevel>.Instance.Level.Value >= levelUnlocked)
            LocationInventory.Instance.AddItem(locationItem.Id);
        
        UnlockDetails();
        TryHighlightingIcon();
    }

    public void UnlockDetails()
    {
        isUnlocked = LocationInventory.Instance.GetItems().Contains(locationItem.Id);

        // Island locations ignore the inventory and take their state from LocationManager's lock
        // check.
        if ((locationItem as IslandLocationItem) != null)
        {
            // Try to unlock the island location
            isUnlocked = !LocationManager.Instance.IsLocationLocked(locationItem);
        }

        locationbuttonSprite.enabled = isUnlocked;

        // Unlocked locations the player has not visited yet start pulsing.
        if (!HouseController.Instance.GetLocationVisited(locationItem.Id) && isUnlocked)
        {
            locationButton.Pulsing = true;
        }
    }

    private void TryHighlightingIcon()
    {
        if (locationItem == null)
        {
            return;
        }

        // The light rays show only for a location that is available but not yet introduced.
        if (LocationManager.Instance.IntroducedLocations.Contains(locationItem.Id))
        {
            return;
        }

        if (!LocationManager.Instance.IsLocationAvailable(locationItem))
        {
            return;
        }

        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        // While a cat is chosen for exploring, every unlocked location below the per-location cap
        // pulses. With no cat chosen, each button's pulse is switched off.
        if (MapManager.Instance.CurrentExplorerKitty != null)
        {
            // Limit how many cats can explore to one location at a time
            if(LocationUnlocked && kittiesAtLocation.Count < PlayerDataManager.Instance.Exploration.MaxLimitOfCatsPerLocation
                && LocationButton != null)
            {
                // Flash all the available locations
                locationButton.Pulsing = true;
            }
        }
        else
        {
            if (locationButton != null)
            {
                locationButton.Pulsing = false;
            }
        }

        if (lightRays != null && lightRays.gameObject.activeSelf)
        {
            // Rotates 50 degrees per second of unscaled time, so the rays keep turning while the
            // time scale is 0.
            lightRays.transform.Rotate(0, 0, -50f * Time.unscaledDeltaTime);
        }

        UpdateKittyCounter();
    }

    private void UpdateKittyCounter(int secondsDelay = 1)
    {
        // Skips hidden locations and locations with no exploring cats; such a location only gets
        // its cats again when SetLocationKitties is called from elsewhere.
        if (!gameObject.activeInHierarchy || kittiesAtLocation == null ||
            kittiesAtLocation.Count < 1)
        {
            return;
        }

        if (nextUpdateCheckForKittyIconCounter < DateTime.Now)
        {
            // With the default 1-second delay, a refresh at 10.2 s blocks the next one until after
            // 11.2 s.
            nextUpdateCheckForKittyIconCounter = DateTime.Now + new TimeSpan(0, 0, secondsDelay);

            // Sometimes the counter won't update if a cat has already returned, so we add this timer to update the counter periodically
            SetLocationKitties();    
        }
    }

    private void LateUpdate()
    {
        if (icon != null)
        {
            Color c = icon.color;
            // Locked locations draw the icon at half alpha and the zone in a fixed tint, while
            // unlocked ones use full alpha and white.
            c.a = isUnlocked ? 1 : 0.5f;
            icon.color = c;
        }

        if (zoneImage != null)
        {
            Color c = zoneImage.color;
            c.r = isUnlocked ? 1 : 0.443f;
            c.g = isUnlocked ? 1 : 0.427f;
            c.b = isUnlocked ? 1 : 0.647f;
            zoneImage.color = c;
        }
    }

    public void IconTapped()
    {
        // When the player has tapped on an icon, we should turn off the taper
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }

        // The level gate applies only until every tutorial group is done. While it applies, a tap
        // on a location above the player's level shows the required level for 2.5 seconds instead
        // of zooming.
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            int? unlockLevel = LocationManager.Instance.GetUnlockedLevel(locationItem);
            if (unlockLevel != null)
            {
                if (unlockLevel.HasValue && unlockLevel.GetValueOrDefault() > BetterSingleton<PlayerLevel>.Instance.Level)
                {
                    //When the profile level is locked, display the string "Need level {x}!" above the button's position on the tap
                    MapManager.Instance.ShowLevel(2.5f, LocationButton.transform.position, unlockLevel);
                    return;
                }
            }
        }

        // Finds itself again through MapManager, which matches on the LocationItem Id, and pulses
        // the rush button if either rush flag is set.
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(locationItem), forceRush || softRush);
    }

    public void IslandTapped()
    {
        // When the player has tapped on an icon, we should turn off the taper
        if (lightRays != null)
        {
            lightRays.gameObject.SetActive(false);
        }
        
        // Taps on a locked island do nothing beyond hiding the rays.
        if (LocationManager.Instance.IsLocationLocked(locationItem))
        {
            return;
        }

        int chestCount = Singleton<KittyChestsManager>.Instance.DefaultChestFoundStates.Count;
        // The index is checked against the chest count first so FoundChests is not read past its
        // end. When the index has run past the list or the current chest is locked, a translated
        // dialogue is shown instead of the zoom.
        if (Singleton<KittyChestsManager>.Instance.FoundIndex >= chestCount ||
            Singleton<KittyChestsManager>.Instance.FoundChests[Singleton<KittyChestsManager>.Instance.FoundIndex].foundState ==
            KittyChestsManager.ChestFoundStates.Locked)
        {
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude,

                    new DialogueComponent()
                    {
                        expression = DialoguePanel.Expressions.Neutral,
                        text = Translation.Get("Panels/MapPanel/MapLocation/RefreshOrBuyChests/Text"),
                    }
                );

            return;
        }

        // Unlocked island
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(locationItem), forceRush || softRush, true);
    }

    public void ForceRush(bool pulse = true)
    {
        // Only stores the flag; it takes effect on the next tap.
        forceRush = pulse;
    }

    public void SoftRush(bool pulse = true)
    {
        softRush = pulse;
    }
}
