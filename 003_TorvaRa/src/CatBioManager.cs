/*
 * Builds a cat bio from the inspector word lists, but lets the interest and personality be forced
 * when the game needs a particular trait. A forced interest comes from active quests. A forced
 * personality comes first from how many Common cats the player owns and then from quests. A quest
 * forces its trait while fewer than three owned cats satisfy it, so generated cats carry that
 * trait until three do. Food and toy are always picked at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct Bio
{
    public string interests;
    public string personalities;
    public string favouriteFoods;
    public string favouriteToys;

    public Bio(string interests, string personalities, string favouriteFoods, string favouriteToys)
    {
        this.interests = interests;
        this.personalities = personalities;
        this.favouriteFoods = favouriteFoods;
        this.favouriteToys = favouriteToys;
    }
}

public class CatBioManager : ScriptableObject
{
    public List<string> genders;
    public List<string> interests;
    public List<string> personalities;
    public List<string> favouriteFoods;
    public List<string> favouriteToys;


	/// <summary>
	/// This is the number of owned cats that must satisfy a quest before it stops forcing its
	/// trait.
	/// </summary>
	private const int MIN_CONDITION_MEET_COUNT = 3;

    public Bio GenerateBio()
    {
        string interest = GetForcedInterest();
        if (string.IsNullOrEmpty(interest)) {
			// Generate random interest
			interest = interests[UnityEngine.Random.Range(0, interests.Count)];
		}

		string personality = GetForcedPersonality();
		if (string.IsNullOrEmpty(personality)) {
			// Generate random personality
			personality = personalities[UnityEngine.Random.Range(0, personalities.Count)];
		}

        // Random.Range with int arguments excludes the upper bound, so the index stays within
        // 0..Count-1; an empty list gives index 0 and throws.
        string favouriteFood = favouriteFoods[UnityEngine.Random.Range(0, favouriteFoods.Count)];
        string favouriteToy = favouriteToys[UnityEngine.Random.Range(0, favouriteToys.Count)];

        Bio bio = new Bio(
            interest,
            personality,
            favouriteFood,
            favouriteToy
        );

        return bio;
    }

	public string GetForcedInterest()
	{
		// Get forced interest from quests

		List<KittyQuest.ICatInterestConditioned> catInterestQuests = BetterSingleton<KittyQuestManager>.Instance.GetAllActiveQuestsOfType<KittyQuest.ICatInterestConditioned>();
		// Quests are checked in the order returned, and the first one still short of three
		// matching cats decides the interest.
		foreach (KittyQuest.ICatInterestConditioned catInterestQuest in catInterestQuests)
		{
			// A quest with no interest set cannot force anything, so it is skipped.
			if (string.IsNullOrEmpty(catInterestQuest.CatInterest)) continue;

			int meetCount = 0;
			foreach (var kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
			{
				// Short-circuit evaluation means the counter only grows for valid cats, and
				// counting stops at three. Example: two valid cats leave meetCount at 2, so this
				// quest's interest is returned.
				if (catInterestQuest.IsCatValid(kitty) && ++meetCount >= MIN_CONDITION_MEET_COUNT)
				{
					break; // exit loop
				}
			}

			if (meetCount < MIN_CONDITION_MEET_COUNT) return catInterestQuest.CatInterest;
		}

		return null;
	}


	/// <summary>
	/// Only Common-rarity cats are counted: none gives Smart and exactly one gives Confident. From
	/// two onward the quest check decides, and it returns null when no quest forces a trait.
	/// </summary>
	public string GetForcedPersonality()
	{
		// if the player have less then 2 cats: Forced personality for the next 2 cats
		if (BetterSingleton<PlayerKitties>.Instance.GetCollectionWithRarity(KittyController.Rarity.Common).Count == 0)
		{
			return "Smart";
		}
		else if (BetterSingleton<PlayerKitties>.Instance.GetCollectionWithRarity(KittyController.Rarity.Common).Count == 1)
		{
			return "Confident";
		}

		// Get forced personality from quests

		List<KittyQuest.IPersonalityConditioned> personalityQuests = BetterSingleton<KittyQuestManager>.Instance.GetAllActiveQuestsOfType<KittyQuest.IPersonalityConditioned>();

		// The same three-cat rule used for interests is applied to active personality quests.
		foreach (KittyQuest.IPersonalityConditioned personalityQuest in personalityQuests)
		{
			if (string.IsNullOrEmpty(personalityQuest.PersonalityTrait)) continue;

			int meetCount = 0;
			foreach (var kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
			{
				if (personalityQuest.IsCatValid(kitty) && ++meetCount >= MIN_CONDITION_MEET_COUNT)
				{
					break; // exit loop
				}
			}

			if (meetCount < MIN_CONDITION_MEET_COUNT) return personalityQuest.PersonalityTrait;
		}

		return null;
	}
}
