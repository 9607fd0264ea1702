/*
 * Shows queued dialogue one line at a time. Each request is turned into a QueuedDialogue holding
 * only the lines that have text, and joins a queue. The first request starts at once, and later
 * ones wait until the player has pressed continue past every line before them. The fields current
 * and lineIndex are the shared state: current is null only when nothing is showing, and that is
 * what lets a new request start immediately. Each dialogue's completion delegate runs once, after
 * its last line; a dialogue with no usable lines completes right away without being shown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a character's lines one at a time; each tap on continue moves to the next line, and the
/// completion delegate runs after the last one. Dialogue asked for while lines are showing waits
/// its turn.
/// </summary>
public class DialoguePanel : Panel
{
    public enum DialogueCharacters
    {
        Jude,
        Boots,
        Custard,
        Taco,
        Noodle,
        FiskLofoten,
        RachelGoodall
    }

    public enum Expressions
    {
        Neutral,
        Happy
    }

    public delegate void DialogueCompleteDelegate();

    /// <summary>
    /// One request as it waits in the queue: the filtered lines, the speaker name, the callback,
    /// and whether the blocker is shown.
    /// </summary>
    private class QueuedDialogue
    {
        public string speakerName;
        public DialogueComponent[] lines;
        public DialogueCompleteDelegate onComplete;
        public bool modal;
    }

    [SerializeField]
    private TextMeshProUGUI speakerText;
    [SerializeField]
    private TextMeshProUGUI dialogueText;
    [SerializeField]
    private GameObject modalBlocker;

    private readonly Queue<QueuedDialogue> queue = new Queue<QueuedDialogue>();
    /// <summary>
    /// The dialogue on screen, or null when the panel is idle; Enqueue and OnContinuePressed both
    /// decide what to do by checking it.
    /// </summary>
    private QueuedDialogue current;
    private int lineIndex;

    public void ShowDialogue(DialogueCharacters character, DialogueComponent dialogue, DialogueCompleteDelegate onComplete = null, bool modal = false)
    {
        ShowDialogue(character, new DialogueComponent[] { dialogue }, onComplete, modal);
    }

    public void ShowDialogue(DialogueCharacters character, DialogueComponent[] dialogue, DialogueCompleteDelegate onComplete = null, bool modal = false)
    {
        Enqueue(CharacterName(character), dialogue, onComplete, modal);
    }

    /// <summary>
    /// Dialogue spoken by one of the player's cats, on the scene's dialogue panel.
    /// </summary>
    public static void ShowDialogueWithKitty(CustomKittyAttributes kitty, DialogueComponent[] dialogue, DialogueCompleteDelegate onComplete = null, bool modal = false)
    {
        DialoguePanel panel = PanelManager.Instance.GetPanel<DialoguePanel>();
        // With no dialogue panel in the scene, the request is dropped and onComplete never runs.
        if (panel != null)
        {
            panel.Enqueue(kitty != null ? kitty.Name : string.Empty, dialogue, onComplete, modal);
        }
    }

    private string CharacterName(DialogueCharacters character)
    {
        CharacterItem item = CharacterManager.Instance != null ? CharacterManager.Instance.GetCharacterItemForDialogueCharacter(character) : null;
        // Falls back to the enum name, such as "Boots", when there is no character manager or no
        // matching item.
        return item != null ? item.Name : character.ToString();
    }

    private void Enqueue(string speakerName, DialogueComponent[] dialogue, DialogueCompleteDelegate onComplete, bool modal)
    {
        List<DialogueComponent> lines = new List<DialogueComponent>();
        if (dialogue != null)
        {
            foreach (DialogueComponent line in dialogue)
            {
                // Null lines and lines without text are dropped here, so ShowLine never has to
                // check them.
                if (line != null && line.HasText)
                {
                    lines.Add(line);
                }
            }
        }
        queue.Enqueue(new QueuedDialogue()
        {
            speakerName = speakerName,
            lines = lines.ToArray(),
            onComplete = onComplete,
            modal = modal
        });
        // If something is already showing, the request just waits; OnContinuePressed picks it up
        // later.
        if (current == null)
        {
            ShowNext();
        }
    }

    /// <summary>
    /// A dialogue with no lines completes at once.
    /// </summary>
    private void ShowNext()
    {
        while (queue.Count > 0)
        {
            current = queue.Dequeue();
            lineIndex = 0;
            if (current.lines.Length > 0)
            {
                Show();
                ShowLine();
                return;
            }
            // An empty dialogue completes while current still points at it, so a request enqueued
            // from its callback is queued and then dequeued by this loop, rather than started a
            // second time.
            Complete();
        }
        current = null;
    }

    private void ShowLine()
    {
        if (speakerText != null)
        {
            speakerText.text = current.speakerName;
        }
        if (dialogueText != null)
        {
            dialogueText.text = current.lines[lineIndex].Text();
        }
        if (modalBlocker != null)
        {
            // The blocker is set again on every line, so a modal dialogue that follows a non-modal
            // one switches it on.
            modalBlocker.SetActive(current.modal);
        }
    }

    /// <summary>
    /// The continue button: shows the next line, or ends the dialogue after the last.
    /// </summary>
    public void OnContinuePressed()
    {
        if (current == null)
        {
            return;
        }
        lineIndex++;
        // With three lines, presses move lineIndex to 1 and then 2; the third press makes it 3,
        // which equals Length, so the dialogue completes.
        if (lineIndex < current.lines.Length)
        {
            ShowLine();
            return;
        }
        // Complete runs before current changes, so dialogue enqueued by the callback waits in the
        // queue and is shown by the check that follows.
        Complete();
        if (queue.Count > 0)
        {
            ShowNext();
        }
        else
        {
            current = null;
            Hide();
        }
    }

    private void Complete()
    {
        DialogueCompleteDelegate onComplete = current.onComplete;
        // The callback is cleared before it is invoked, so it runs at most once even if Complete
        // is reached again for the same entry.
        current.onComplete = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public override void OnBackPressed()
    {
        // Back acts like continue: it moves through the lines instead of closing the panel.
        OnContinuePressed();
    }
}
