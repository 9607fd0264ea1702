using UnityEngine;
using TMPro;
using TorvaRa.Networking.ContentCodes;
using Newtonsoft.Json;

/// <summary>
/// Panel that takes a typed content code, sends it to the server and maps known refusal strings to
/// friendly messages.
/// </summary>
public class ContentCodePanel : Panel
{
	#region Inspector Vars

	[Header("Display groups")]
	[SerializeField] private GameObject inputGroup;
	[SerializeField] private GameObject sendingGroup;

	[Header("Input")]
	[SerializeField] private TMP_InputField codeInput;

	#endregion

	#region Content response structs

	public class KittyKeeperContent
	{
		public PlayerReward[] rewards;
	}

	#endregion

	#region Protected methods

	protected override void OnShow()
	{
		base.OnShow();
		// Reset to the input view each time the panel opens so it never reopens in the sending
		// state.
		inputGroup.SetActive(true);
		sendingGroup.SetActive(false);
	}

	#endregion

	#region Button events

	public void ButtonEvent_RedeemCode()
	{
		MKContentCodes.RequestContent(codeInput.text, (error, contentCode) => {
			// A null or empty error means success; only then is the payload's json parsed.
			if(string.IsNullOrEmpty(error))
			{
				KittyKeeperContent parsedJson = JsonConvert.DeserializeObject<KittyKeeperContent>(contentCode.json);
				// JsonConvert returns null when the json text is null or a bare null literal, so
				// that case gets its own message.
				if(parsedJson == null)
				{
					MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code response malformed, please contact support.", "Okay");
				}
				else
				{
					foreach(PlayerReward reward in parsedJson.rewards)
					{
						if(reward.type == PlayerReward.Reward.Coins)
							PlayerCurrency.Instance.AddCoins(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "ContentCode", codeInput.text);
						else if(reward.type == PlayerReward.Reward.Gems)
							PlayerCurrency.Instance.AddGems(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "ContentCode", codeInput.text);
					}
				}
			}
			else
			{
				// Matching is on the exact server text; any other error string falls through and
				// shows nothing.
				switch(error)
				{
					case "This code has already been redeemed.": //The user has already redeemed this content code.
						MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "You have already redeemed this code.", "Okay");
						break;
					case "This code has no more uses remaining.": //All of the redemption for the specified code is exhausted, it is no longer able to be redeemed.
					case "UserID not eligible to redeem this code.": //The user is not eligible to redeem this code.
					case "Unable to locate matching code on server.": //No content code found with the specified code string.
						MessagePanel.ShowMessage(MessagePanel.MessageType.Generic, "Code is invalid, please check code and try again.", "Okay");
						break;
				}
			}
		});
	}

	#endregion
}
