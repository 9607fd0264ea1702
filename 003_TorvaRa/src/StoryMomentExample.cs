/*
 * Non-UI moment that maps positions through the hidden selector arrays into the base terms and
 * dialogueTerms arrays.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Story Moment Example.asset", menuName = "KittyKeeper/StoryMoments/MomentNewExample")]
public class StoryMomentExample : StoryMoment
{
    [SerializeField]
    [HideInInspector]
    protected int[] exampleTermSelector;
    [SerializeField]
    [HideInInspector]
    protected int[] exampleDialogueTermSelector;

    public override bool IsUIMoment() { return false; }

    /// <summary>
    /// Returns the raw translation key, not translated text. For example, with exampleTermSelector
    /// {2, 0}, Term(0) returns terms[2].
    /// </summary>
    public string Term(int index)
    {
        return terms[exampleTermSelector[index]];
    }

    public string Text(int index)
    {
        return terms[exampleTermSelector[index]];
    }

    public string DialogueTerm(int index)
    {
        // The dialogue component's Text is called with an empty string argument.
        return dialogueTerms[exampleDialogueTermSelector[index]].Text(string.Empty);
    }

    public string DialogueText(int index)
    {
        return dialogueTerms[exampleDialogueTermSelector[index]].Text(string.Empty);
    }

    public DialoguePanel.Expressions DialogueExpression(int index)
    {
        return dialogueTerms[exampleDialogueTermSelector[index]].expression;
    }


}
