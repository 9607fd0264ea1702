/*
 * Shows one special event as a clickable panel. ConfigureWithEvent stores the event and an
 * optional callback, applies the background material and theme groups, then fills in the title and
 * remaining-time text. ConfigureForMapPanel is a separate path that only sets the panel's
 * visibility and whether its KittyButton responds, based on the map overlay and the event's state.
 * OnSelect runs the stored callback and then fires a story-moment trigger.
 */
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;
using TMPro;
using UnityEngine.UI;

public class EventsPanel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI eventTitle;

    [SerializeField]
    private TextMeshProUGUI eventTimeRemaining;

    [SerializeField]
    private Image panelBackground;

    [SerializeField]
    private List<ThemeUIGroup> themesUIGroups;

    public delegate void SelectionDelegate();

    /// <summary>
    /// Creates an empty list when none was serialized, so the theme update never receives a null
    /// list.
    /// </summary>
    private List<ThemeUIGroup> ThemesUIGroups
    {
        get
        {
            if (themesUIGroups == null)
            {
                themesUIGroups = new List<ThemeUIGroup>();
            }

            return themesUIGroups;
        }
    }

    private SpecialEvent specialEvent;

    private SelectionDelegate selectionDelegate;
    private KittyButton button;


    /// <summary>
    /// Looked up once from this GameObject and then cached, so a KittyButton is expected on the
    /// same object.
    /// </summary>
    private KittyButton Button
    {
        get
        {
            if (button == null)
            {
                button = GetComponent<KittyButton>();
            }

            return button;
        }
    }

    /// <summary>
    /// The event must be non-null, because its Title is read for the log before anything else runs.
    /// </summary>
    public void ConfigureWithEvent(SpecialEvent specialEvent, SelectionDelegate selectionDelegate = null)
    {
        TorvaRa.MKLog.Log("Configuring with event: " + specialEvent.Title, "green");
        this.specialEvent = specialEvent;
        this.selectionDelegate = selectionDelegate;
        
        SpecialEventTheme.SetImageMaterial(panelBackground, this.specialEvent);
        UpdateThemeUI(this.specialEvent);

        UpdateUI();
    }

    private void UpdateThemeUI(SpecialEvent specialEvent)
    {
        ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
    }

    public void ConfigureForMapPanel(SpecialEvent specialEvent, bool canShow = true)
    {
        if (specialEvent == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // A non-null event with canShow false leaves the panel hidden, but the button's
        // interactability is still set below.
        gameObject.SetActive(canShow);

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
        // While the map overlay is showing, the button is always interactable; otherwise it
        // follows the event check below.
        if (mapPanel != null && mapPanel.Overlay.gameObject.activeInHierarchy)
        {
            Button.Interactable = true;
        }
        else
        {
            Button.Interactable = IsSpecialEventPanelInteractable(specialEvent);
        }
    }
   
    private void UpdateUI()
    {
        if (specialEvent != null)
        {
            eventTitle.text = specialEvent.Title;
            eventTimeRemaining.text = Utils.Date.TimeFormat(specialEvent.TimeRemaining());
        }
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate();
        }

        // Fires whether or not a callback was supplied.
        StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Candy);
    }

    void OnDisable()
    {
    }

    private bool IsSpecialEventPanelInteractable(SpecialEvent specialEventToCheck)
    {
        if (specialEventToCheck == null)
        {
            return false;
        }

        // The manager must allow an event to be introduced, and this event must have started.
        return SpecialEventManager.Instance.CanIntroduceSpecialEvent() &&
            specialEventToCheck.IsStarted();
    }
}
