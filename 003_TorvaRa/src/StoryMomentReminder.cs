/*
 * Holds one reminder line, its tick, and whether its content is shown. The content stays hidden
 * while the text is empty.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The tutorial's reminder line under the quest cells, with a tick once the step is done. An empty
/// text keeps it hidden.
/// </summary>
public class StoryMomentReminder : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI reminderText;
    [SerializeField]
    private GameObject tick;
    [SerializeField]
    private GameObject content;

    private string text = string.Empty;
    private bool showing;

    public bool Showing { get { return showing; } }

    public void SetReminderText(string text, bool show = false)
    {
        // Null counts as empty. New text always clears the tick, and with show false a non-empty
        // text keeps its current visibility.
        this.text = text ?? string.Empty;
        if (reminderText != null)
        {
            reminderText.text = this.text;
        }
        SetTick(false);
        if (string.IsNullOrEmpty(this.text))
        {
            Hide();
        }
        else if (show)
        {
            Show();
        }
    }

    public void SetTick(bool ticked)
    {
        if (tick != null)
        {
            tick.SetActive(ticked);
        }
    }

    public void Show()
    {
        // Show is ignored when there is no text, so Showing keeps its value.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        showing = true;
        if (content != null)
        {
            content.SetActive(true);
        }
    }

    public void Hide()
    {
        showing = false;
        if (content != null)
        {
            content.SetActive(false);
        }
    }
}
