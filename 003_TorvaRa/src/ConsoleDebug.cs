/*
 * Collects every Unity log message from Awake until destruction and keeps at most maxLines of
 * them. The text is rewritten only while the console is active, or when Show opens it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// In-game log console of the debug menu: keeps the last messages logged and shows them when
/// opened.
/// </summary>
public class ConsoleDebug : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI logText;
    [SerializeField] private int maxLines = 100;

    private readonly Queue<string> lines = new Queue<string>();

    private void Awake()
    {
        Application.logMessageReceived += OnLogMessage;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= OnLogMessage;
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        // Plain logs show as they are; other types get their type name first, as in "Warning:
        // ...".
        lines.Enqueue(type == LogType.Log ? condition : type + ": " + condition);
        // With maxLines at 100, the 101st message drops the oldest.
        while (lines.Count > maxLines)
        {
            lines.Dequeue();
        }

        if (gameObject.activeInHierarchy && logText != null)
        {
            logText.text = string.Join("\n", lines.ToArray());
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (logText != null)
        {
            logText.text = string.Join("\n", lines.ToArray());
        }
    }
}
