using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Allows adding onscreen buttons to the device, that will invoke code as defined by the developer. 
/// Recommended for debugging issues that would usually only appear on device.
/// </summary>
public class DebugMenu : MonoBehaviour
{
    public delegate void DebugFunction();

    public delegate void DebugToggleFunction(bool value);

    [SerializeField]
    private KittyTextButton buttonTemplate;

    [SerializeField]
    private KittyToggleButton toggleTemplate;

    [SerializeField]
    private ScrollRect buttonsScroll;

    [SerializeField]
    private ScrollRect togglesScroll;

    private Dictionary<string, KittyTextButton> buttons;
    private Dictionary<string, KittyToggleButton> toggles;

    private ConsoleDebug console;

    private static DebugMenu instance;

    public static DebugMenu Instance
    {
        get
        {
            // Found lazily by searching every active Canvas, including inactive children, so the
            // menu object itself may start disabled. Returns null if no Canvas holds one, and each
            // later access repeats the search.
            if (instance == null)
            {
                var rootObjects = FindObjectsOfType<Canvas>();

                foreach (var obj in rootObjects)
                {

                    instance = obj.GetComponentInChildren<DebugMenu>(true);

                    if (instance != null)
                    {
                        // Runs only on the first successful lookup, so the menu opens on the
                        // buttons list rather than the toggles list.
                        instance.ShowFunctions();
                        break;
                    }
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// Displays the Debug Menu on device
    /// </summary>
    public void Show()
    {
        // The console is looked up once; after it is found, later calls skip registering the
        // button again.
        if (console == null)
        {

            var rootObjects = FindObjectsOfType<Canvas>();

            foreach (var obj in rootObjects)
            {
                console = obj.GetComponentInChildren<ConsoleDebug>(true);

                if (console != null)
                {
                    break;
                }
            }

            if (console != null)
            {
                // Registered under a fixed id, so a repeat call would overwrite this button rather
                // than add a second one.
                SetFunction("Console_Toggle", "View Console", () => { console.Show(); });
            }
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Closes the debug menu and any modals open with it
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void ShowFunctions()
    {
        buttonsScroll.gameObject.SetActive(true);
        togglesScroll.gameObject.SetActive(false);
    }

    public void ShowToggles()
    {
        buttonsScroll.gameObject.SetActive(false);
        togglesScroll.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets a button that will appear on device, if this id is already set, it will overwrite that button instead
    /// </summary>
    /// <param name="id">Name used to identify button.</param>
    /// <param name="label">Text to go on button.</param>
    /// <param name="method">Method to invoke when button is pressed (usually just a lambda).</param>
    public void SetFunction(string id, string label, DebugFunction method)
    {
        if (method == null)
        {
            Debug.LogError("Method must be supplied to SetFunction call.");
            return;
        }

        if (buttons == null)
        {
            buttons = new Dictionary<string, KittyTextButton>();
        }

        // A destroyed button still held under this id compares equal to null in Unity, so a fresh
        // copy is made and stored in the same slot below.
        KittyTextButton button = buttons.ContainsKey(id) ? buttons[id] : null;

        if (button == null)
        {
            button = Instantiate(buttonTemplate, buttonsScroll.content);
        }

        button.SetText(label);
        // Cleared first so that overwriting an id replaces the old handler instead of stacking
        // handlers on one button.
        button.OnClickHandler.RemoveAllListeners();
        button.OnClickHandler.AddListener(method.Invoke);

        // Only a new id is added; for a stale destroyed entry the new copy is not stored, so the
        // dictionary keeps the destroyed one.
        if (!buttons.ContainsKey(id))
        {
            buttons.Add(id, button);
        }

    }

    /// <summary>
    /// Removes a button, if one can be found with the provided id.
    /// </summary>
    /// <param name="id">Id of button to remove.</param>
    public void RemoveButton(string id)
    {
        // The null check on the stored entry means an id whose button was destroyed elsewhere
        // stays in the dictionary.
        if (buttons != null && buttons.ContainsKey(id) && buttons[id] != null)
        {
            Destroy(buttons[id].gameObject);
            buttons.Remove(id);
        }
    }

    /// <summary>
    /// Sets a toggle (on / off) that will appear on device, if this id is already set, it will overwrite that button instead.
    /// </summary>
    /// <param name="id">Name used to identify button.</param>
    /// <param name="label">Text to go on button.</param>
    /// <param name="initialValue">Starting value of toggle.</param>
    /// <param name="method">Method to invoke when toggle is changed (usually just a lambda).</param>
    public void SetToggle(string id, string label, bool initialValue, DebugToggleFunction method)
    {
        if (method == null)
        {
            Debug.LogError("Method must be supplied to SetToggle call.");
            return;
        }

        if (toggles == null)
        {
            toggles = new Dictionary<string, KittyToggleButton>();
        }

        KittyToggleButton toggle = toggles.ContainsKey(id) ? toggles[id] : null;

        if (toggle == null)
        {
            toggle = Instantiate(toggleTemplate, togglesScroll.content);
        }

        toggle.ButtonText = label;
        // Set before the listeners are replaced, so an old handler may still see this value change
        // if IsChecked raises the click event.
        toggle.IsChecked = initialValue;
        toggle.OnClickHandler.RemoveAllListeners();
        // Reads IsChecked when clicked, so the method receives the state after the change, not
        // initialValue.
        toggle.OnClickHandler.AddListener(() => { method(toggle.IsChecked); });


        if (!toggles.ContainsKey(id))
        {
            toggles.Add(id, toggle);
        }

    }

    /// <summary>
    /// Removes a toggle, if one can be found with the provided id.
    /// </summary>
    /// <param name="id">Id of toggle to remove.</param>
    public void RemoveToggle(string id)
    {
        if (toggles != null && toggles.ContainsKey(id) && toggles[id] != null)
        {
            Destroy(toggles[id].gameObject);
            toggles.Remove(id);
        }
    }
}
