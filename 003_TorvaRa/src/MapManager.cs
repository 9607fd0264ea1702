/*
 * Owns the list of map locations and the zoomed view, and routes taps and tutorial actions to
 * them. Instance falls back to the MapManager held by the map panel when none has registered in
 * Awake. On enable it clears leftover zoomed icons for each location and then configures each one.
 * Other code uses it to find a location by its item, zoom in, pulse or lock buttons, place the
 * tutorial hand and flash a timed label with the required level.
 */
using System.Collections;
using System.Collections.Generic;
using Singletons;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapManager : MonoBehaviour
{
    public static MapManager Instance
    {
        get
        {
            // The lazy lookup through PanelManager covers access that comes before this
            // component's Awake has run.
            if (instance == null)
            {
                instance = Singleton<PanelManager>.Instance.GetPanel<MapPanel>().MapManager;
            }

            return instance;
        }
        set
        {
            instance = value;
        }
    }

    public delegate void ReturnToHouseDelegate();

    private static MapManager instance;

    [SerializeField] private MapViewTouch mapTouch;
    [SerializeField] private List<MapLocation> mapLocations;
    [SerializeField] private MapZoomedView zoomedLocation;

    [SerializeField] private GameObject lockLevel;
    [SerializeField] private TextMeshProUGUI lockLevelText;
    [HideInInspector]
    public Coroutine lockLevelRoutine;

    private TutorialHand tutorialHand;
    public ReturnToHouseDelegate returnToHouseDelegate;
    /// <summary>
    /// The cat picked to send exploring; MapLocation.Update pulses eligible locations while it is
    /// set.
    /// </summary>
    private CustomKittyAttributes currentExplorerKitty;

    public MapViewTouch MapTouch
    {
        get
        {
            return mapTouch;
        }
    }

    public MapZoomedView ZoomedLocation
    {
        get
        {
            return zoomedLocation;
        }
    }

    public GameObject LockLevel
    {
        get
        {
            return lockLevel;
        }
    }

    public bool LockWatchAd { get; set; }

    public CustomKittyAttributes CurrentExplorerKitty
    {
        get
        {
            return currentExplorerKitty;
        }
        set
        {
            if (value != currentExplorerKitty)
            {
                currentExplorerKitty = value;
            }
        }
    }
    
    private void Awake()
    {
        Instance = this;
    }

    public void OnEnable()
    {
        // All leftover icons are cleared before any location reconfigures, so the zoomed view
        // starts empty.
        ClearAllLeftoverKittyIcons();

        foreach (MapLocation location in mapLocations)
        {
            if (location != null)
            {
                location.ConfigureLocation();
            }
        }
    }

    public void UpdateMapLocations()
    {
        foreach (MapLocation location in mapLocations)
        {
            if (location != null)
            {
                location.UnlockDetails();
            }
        }
    }

    private void ClearAllLeftoverKittyIcons()
    {
        foreach(MapLocation location in mapLocations)
        {
            if (location != null)
            {
                zoomedLocation.ClearIconForLocation(location);
            }
        }
    }

    public MapLocation GetMapLocationFromLocationItem(LocationItem item)
    {
        if (item == null)
        {
            return null;
        }

        foreach (MapLocation location in mapLocations)
        {
            if (location == null)
            {
                continue;
            }

            // Matches by Id rather than by reference, and returns null when no non-null entry
            // matches.
            if (location.LocationItem.Id == item.Id)
            {
                return location;
            }
        }

        return null;
    }

    public void ZoomToLocation(MapLocation item, bool pulseRush, bool islandLocation = false, bool forceFree = false)
    {
        if (item == null)
        {
            return;
        }

        // The zoomed view is configured before it is activated. Map gestures are then locked, and
        // any tutorial hand placed by ShowFTUTapAtLocation is removed.
        zoomedLocation.ConfigureLocation(item, pulseRush, islandLocation, forceFree);
        zoomedLocation.gameObject.SetActive(true);
        mapTouch.LockGestures = true;

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    public void PulseLocation(LocationItem location, bool pulse = true)
    {
        if (location == null)
        {
            return;
        }

        MapLocation mapLocation = GetMapLocationFromLocationItem(location);

        if (mapLocation != null)
        {
            mapLocation.LocationButton.Pulsing = pulse;
        }
    }

    public void PulseLocation(int index, bool pulse = true)
    {
        // The index overloads use the serialized list order, so the index must be in range and
        // point at a non-null entry.
        mapLocations[index].LocationButton.Pulsing = pulse;
    }

    public void ShowFTUTapAtLocation(int index)
    {
        // Show the ftu at a specific location using it's index
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapLocations[index].LocationButton.transform as RectTransform);
        // The hand repeats with 1.5 s between loops until ZoomToLocation cleans it up.
        tutorialHand.LoopDelay = 1.5f;
    }

    public void ShowFTUTapAtLocation(LocationItem location)
    {
        if (location == null)
        {
            return;
        }

        MapLocation mapLocation = GetMapLocationFromLocationItem(location);

        if (mapLocation != null)
        {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapLocation.LocationButton.transform as RectTransform);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    public void ForceRushAtLocation(int index, bool force = true)
    {
        // Every location is locked first, so only this index's button and zone image accept taps.
        LockLocations();

        mapLocations[index].LocationButton.Interactable = true;

        KittyButton zoneImageButton = mapLocations[index].ZoneImage.GetComponent<KittyButton>();
        zoneImageButton.Interactable = true;

        mapLocations[index].ForceRush(force);
    }

    public void SoftRushAtLocation(LocationItem location)
    {
        if (location == null)
        {
            return;
        }

        MapLocation mapLocation = GetMapLocationFromLocationItem(location);

        if (mapLocation != null)
        {
            mapLocation.SoftRush();
        }
    }

    public void LockLocations(bool lockLocations = true)
    {
        foreach(MapLocation mapLoc in mapLocations)
        {
            if (mapLoc == null)
            {
                continue;
            }

            mapLoc.LocationButton.Interactable = !lockLocations;

            // Both the location button and the KittyButton on its zone image are toggled, so the
            // zone image must carry that component.
            KittyButton zoneImageButton = mapLoc.ZoneImage.GetComponent<KittyButton>();
            zoneImageButton.Interactable = !lockLocations;
        }
    }

    public void UnlockLocation(int index)
    {
        mapLocations[index].LocationButton.Interactable = true;

        KittyButton zoneImageButton = mapLocations[index].ZoneImage.GetComponent<KittyButton>();
        zoneImageButton.Interactable = true;
    }

    public void ShowLevel(float seconds, Vector3 position, int? level)
    {
        // A running label is stopped and hidden first, so repeated taps restart the timer at the
        // new position.
        if (lockLevelRoutine!=null)
        {
            StopCoroutine(lockLevelRoutine);
            lockLevelRoutine = null;
            lockLevel.SetActive(false);
        }

        lockLevelRoutine = StartCoroutine(ShowLockLevel(seconds,position,level));
    }

    public void HideLevel()
    {
        if (lockLevelRoutine != null)
        {
            StopCoroutine(lockLevelRoutine);
            lockLevelRoutine = null;
        }

        // Hides the label even when no routine was running.
        lockLevel.SetActive(false);
    }

    IEnumerator ShowLockLevel(float seconds,Vector3 position,int? level)
    {
        lockLevel.transform.position = position;
        lockLevelText.text = Utils.IconAndText.UnlocksAtLevel(level,true);
        lockLevel.SetActive(true);
		
		// Waits in real time, so the label still hides after the given seconds while the time
		// scale is 0.
		yield return new WaitForSecondsRealtime (seconds);

        lockLevel.SetActive(false);
    }
}
