using UnityEngine;

/// <summary>
/// Story moment for introducing additional cat slots.
/// </summary>
[CreateAssetMenu (fileName = "New StoryMomentAdditionalSlots.asset", menuName = "KittyKeeper/StoryMoments/MomentAdditionalSlots")]
public class StoryMomentAdditionalSlots : StoryMoment 
{
	
	/// <summary>
	/// The dialogue for the introduction.
	/// </summary>
	[Header ("Additional slots")]
	public DialogueComponent[] dialogueIntroduction;

	public override bool IsUIMoment ()
	{
		return true;
	}

	/// <summary>
	/// The parameter named prepared hides the inherited flag. The inherited flag is tested, and the argument
	/// defaults to false.
	/// </summary>
	public override void PrepareMoment (bool prepared = false)
	{
		if (this.prepared)
			return;

		base.PrepareMoment ();

        // The moment completes when the introduction dialogue is closed.
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueIntroduction, delegate
        {
            TriggerComplete();
        }, false);
	}

	public override void TriggerMoment ()
	{
		base.TriggerMoment ();
	}

	protected override void TriggerComplete ()
	{
		base.TriggerComplete ();
	}

	public override void SetReminder ()
	{
	}
}
