using TMPro;
using UnityEngine;

/// <summary>
/// KittyButton that flips between checked and unchecked on each click, before the click handlers
/// run, so they read the new state.
/// </summary>
public class KittyToggleButton : KittyButton
{
    [SerializeField]
    private TextMeshProUGUI buttonText;

    [SerializeField]
    private GameObject checkedObject;

    [SerializeField]
    private GameObject uncheckedObject;

    [SerializeField]
    private bool isChecked;

    public bool IsChecked
    {
        get { return isChecked; }
        set { SetState(value); }
    }

    public string ButtonText
    {
        get { return buttonText != null ? buttonText.text : string.Empty; }
        set
        {
            if (buttonText != null)
            {
                buttonText.text = value;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        SetState(isChecked);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetState(isChecked);
    }

    protected override void OnClick()
    {
        SetState(!isChecked);
        base.OnClick();
    }

    /// <summary>
    /// Sets the state and its graphics without raising the click handlers.
    /// </summary>
    protected void SetState(bool value)
    {
        isChecked = value;

        if (checkedObject != null)
        {
            checkedObject.SetActive(value);
        }

        if (uncheckedObject != null)
        {
            uncheckedObject.SetActive(!value);
        }
    }
}
