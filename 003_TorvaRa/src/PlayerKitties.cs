/*
 * The PlayerKitties singleton holds the player's cat collection as a list of
 * CustomKittyAttributes. It saves that list as JSON under a player-prefs key, next to a stored
 * count, and keeps separate adopted and visiting-quest lists under keys of their own. The
 * collection loads lazily the first time CatCollection is read, or eagerly through LoadCats, which
 * then repairs attributes, removes duplicates, reconciles exploration state and spawns cat objects
 * into the house through KittyGenerator and HouseController. Additions go through
 * AddToCatCollection, which deduplicates by catId and saves. SaveCats refuses to write a list
 * shorter than the stored count unless told to, so RemoveCatFromCollection lowers that count
 * before saving. Special-cat purchase handlers add the cat to the collection or the house, notify
 * panels and listeners, report analytics and can show a dialogue.
 */
using DarkTonic.MasterAudio;
using TorvaRa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlayerKitties : BetterSingleton<PlayerKitties>
{
	/// <summary>
	/// Key for the saved collection JSON; whether this key exists is how ForceLoadPlayerCats tells
	/// a first run from a returning player.
	/// </summary>
	private const string prefsKey = "PlayerKitties_Collection";
	/// <summary>
	/// Key for the last saved collection size, which SaveCats and RemoveDuplicateCats compare
	/// against the live list.
	/// </summary>
	private const string collectionCountKey = "PlayerKitties_CollectionCount";
	[SerializeField] List<CustomKittyAttributes> catCollection;
	/// <summary>
	/// The getter sets catCollectionInitialized before calling ForceLoadPlayerCats. Loading reads
	/// CatCollection again (AddJude, AddHeroCat, GetKitty, AddToCatCollection), so setting the flag
	/// afterwards would recurse without end. The setter does not touch the flag.
	/// </summary>
	public List<CustomKittyAttributes> CatCollection
	{
		get
		{
			if (!catCollectionInitialized)
			{
				catCollectionInitialized = true;
				ForceLoadPlayerCats(false);
			}

			return catCollection;
		}
		set { catCollection = value; }
	}
	private bool catCollectionInitialized;

	/// <summary>
	/// Size of the collection as last loaded or saved; it stays 0 until the saved count is read or
	/// SaveCats runs.
	/// </summary>
	private int collectionCount;
	
	private const string adoptedPrefsKey = "PlayerKitties_Adopted";
	public List<CustomKittyAttributes> AdoptedCollection;

	private const string visitingQuestPrefsKey = "PlayerKitties_VisitingQuest";
	public List<CustomKittyAttributes> KittiesOnVisitingQuests;

	/// <summary>
	/// When set, LoadCats regenerates the saved image of every cat in the collection and then
	/// clears the flag.
	/// </summary>
	public static bool needsImageRegen = false;

	public CustomKittyAttributes SelectedKitty { get; set; }

	/// <summary>
	/// True only for a non-null cat whose catId is in the collection, whose own placed flag is set
	/// and whose exploring flag is clear; a cat object not in the collection by catId is never
	/// available.
	/// </summary>
	public static bool CatIsAvailableToExplore(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return false;
		}

		return !Instance.IsExploring(kitty) && Instance.IsPlaced(kitty);
	}

	public List<CustomKittyAttributes> CatsAvailableForExploration
	{
		get 
        {
			// Builds a new list on each read, so callers may change the result without touching
			// the collection.
			return CatCollection
				.Where(CatIsAvailableToExplore)
				.ToList();
		}
	}

	/// <summary>
	/// The same term is used for the translation lookup and is passed as the dialogue's term in the
	/// special-cat dialogues below.
	/// </summary>
	private string SpecialCatAddedToCollectionTerm {
		get {
			return "IAP/PlayerKitties/SpecialCatAddedToCollection";
		}
	}
	private string SpecialCatAddedToCollectionText {
		get {
			return Translation.Get(SpecialCatAddedToCollectionTerm);
		}
	}
	private const string specialCatAddedToCollectionText = "You can find your new special cat, {name}, in your cat collection\n<size=100><sprite name=\"CatButton\"></size>";

	public event Action<KittyItem> onSpecialCatAddedToCollection; 

	public bool HasCheckedExploration { get; private set; }

	/// <summary>
	/// Created in Initialize, so it is null until Initialize has run.
	/// </summary>
	public ObservablePrefBool IsCatCollectionTestLoaded { get; set; }

	private const string catCollectionTestPrefsKey = "TEST_CatCollection";

	public List<CustomKittyAttributes> CollectionWithoutHeroCats
	{
		get 
		{
			// Filters out null entries as well as cats of Hero rarity; the result is a new list.
			List<CustomKittyAttributes> withoutHeroCats = new List<CustomKittyAttributes>();
			foreach (var kitty in CatCollection) 
			{
				if (kitty != null && kitty.rarity != KittyController.Rarity.Hero)
				{
					withoutHeroCats.Add(kitty);
				}
			}
			return withoutHeroCats;
		}
	}
	public List<CustomKittyAttributes> CatCollectionInHouse
	{
		get 
		{
			// A cat counts as in the house when its IsInHouse property is true; null entries are
			// skipped.
			List<CustomKittyAttributes> kittiesInHouse = new List<CustomKittyAttributes>();
			foreach (var kitty in CatCollection) 
			{
				if (kitty != null && kitty.IsInHouse)
				{
					kittiesInHouse.Add(kitty);
				}
			}
			return kittiesInHouse;
		}
	}

	public static string UnknownCatSilhouetteSpriteResourcePath
	{
		get {
			return "UnfoundCats/Silhouette Unknown";
		}
	}
	/// <summary>
	/// The first four identifiers are the ones IsHeroCat treats as hero cats, and
	/// CheckKittyAttributes forces those to Hero rarity on load.
	/// </summary>
	public string JudeIdentifier { get { return "S0000"; } }
	public string BootsIdentifier { get { return "S1000"; } }
	public string CustardIdentifier { get { return "S2000"; } }
	public string TacoIdentifier { get { return "S3000"; } }
	public string SirHerbertSherbetIdentifier { get { return "R0004"; } }
	public string TippleIdentifier { get { return "R0011"; } }
	public string KolaIdentifier { get { return "LE005"; } }
	public string NosfurratuIdentifier { get { return "P0001"; } }
    public string JinxyIdentifier { get { return "LE008"; } }
	public string MerlinTheWiseIdentifier { get { return "LE009"; } }
	public string SkellyTheThirdIdentifier { get { return "LE010"; } }
    public string MrsPawsIdentifier { get { return "LE011"; } }
	public string FrostyIdentifier { get { return "LE012"; } }
	public string RudolphIdentifier { get { return "P0002"; } }
	public string SantaPawsIdentifier { get { return "P0003"; } }
	public string SnowyIdentifier { get { return "UR004"; } }
	public string StCatrickIdentifier { get { return "LE013"; } }

	public CustomKittyAttributes GetCat(string identifier)
	{
		// A null or empty id returns null without reading the collection. Otherwise this is a
		// linear search that returns the first cat whose catId matches, or null when none does.
		if (string.IsNullOrEmpty(identifier))
		{
			return null;
		}

		return this.CatCollection.FirstOrDefault(cat => cat.catId == identifier);
	}

	public bool SpriteLoadedFromResources(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return false;
		}

		// True for any rarity other than Common, unless KittyManager marks the catId as an
		// adventures cat.
		return kitty.rarity != KittyController.Rarity.Common && !KittyManager.Instance.IsAdventuresKitty(kitty.catId);
	}

	public bool IsHeroCat(string identifier)
	{
		if (string.IsNullOrEmpty(identifier))
		{
			return false;
		}

		return identifier == JudeIdentifier 
			|| identifier == BootsIdentifier 
			|| identifier == CustardIdentifier 
			|| identifier == TacoIdentifier;
	}

	/// <summary>
	/// Each named-cat property looks its cat up again on every read and is null while the player
	/// does not have that cat.
	/// </summary>
	public CustomKittyAttributes Jude
	{
		get 
		{
			return GetCat(JudeIdentifier);
		}
	}

	public CustomKittyAttributes Boots
	{ 
		get 
		{
			return GetCat(BootsIdentifier);
		}
	}
	public CustomKittyAttributes Custard
	{
		get 
		{
			return GetCat(CustardIdentifier);
		}
	}
	public CustomKittyAttributes Taco
	{
		get 
		{
			return GetCat(TacoIdentifier);
		}
	}
	public CustomKittyAttributes Tipple
	{
		get 
		{
			return GetCat(TippleIdentifier);
		}
	}
	public CustomKittyAttributes Kola
	{
		get 
		{
			return GetCat(KolaIdentifier);
		}
	}
	public CustomKittyAttributes SirHerbertSherbet
	{
		get 
		{
			return GetCat(SirHerbertSherbetIdentifier);
		}
	}

	public CustomKittyAttributes Nosfurratu
	{
		get 
		{
			return GetCat(NosfurratuIdentifier);
		}
	}

    public CustomKittyAttributes Jinxy
    {
        get
        {
            return GetCat(JinxyIdentifier);
        }
    }

	public CustomKittyAttributes MerlinTheWise
	{
		get
		{
			return GetCat(MerlinTheWiseIdentifier);
		}
	}

	public CustomKittyAttributes SkellyTheThird
	{
		get
		{
			return GetCat(SkellyTheThirdIdentifier);
		}
	}

	public CustomKittyAttributes Rudolph
	{
		get
		{
			return GetCat(RudolphIdentifier);
		}
	}
	public CustomKittyAttributes Frosty
	{
		get
		{
			return GetCat(FrostyIdentifier);
		}
	}
    public CustomKittyAttributes MrsPaws
    {
        get
        {
            return GetCat(MrsPawsIdentifier);
        }
    }
	public CustomKittyAttributes SantaPaws
	{
		get
		{
			return GetCat(SantaPawsIdentifier);
		}
	}

	public static CustomKittyAttributes GetCustomKittyAttributes(string kittyId)
	{
		// Lets callers look up a cat without checking for the singleton themselves; with no
		// instance, it returns null.
		if (PlayerKitties.Instance == null)
		{
			return null;
		}

		return PlayerKitties.Instance.GetCat(kittyId);
	}

	public CustomKittyAttributes CreateKitty()
	{
        Array genders = Enum.GetValues(typeof(KittyController.Gender));

        if (genders == null)
        {
            return null;
        }

        // Random.Range with ints excludes the upper bound, so with two genders the index is 0 or 1
        // and always a valid position in the array.
        KittyController.Gender gender = (KittyController.Gender)genders.GetValue(UnityEngine.Random.Range(0, genders.Length));

        return KittyGenerator.Instance.GenerateNewKittyAttributes(gender);
    }

    private void Update()
    {

    }

	/// <summary>
	/// Does nothing once catCollectionTestPrefsKey exists in player prefs. That is the same key
	/// IsCatCollectionTestLoaded was built with in Initialize, so Initialize has to run first. Each
	/// generated cat is assigned to the default room, marked as not visiting, and SaveCats runs
	/// once per iteration.
	/// </summary>
	public void CatCollectionTest(int count)
	{
		if (TorvaRa.MKPlayerPrefs.HasKey(catCollectionTestPrefsKey))
		{
			return;
		}

		IsCatCollectionTestLoaded.Value = true;

		Debug.LogErrorFormat("CatCollectionTest: loading {0} cats", count);

        CustomKittyAttributes attributes;

        RoomManager room = HouseController.Instance.DefaultRoom;

        Array genders = Enum.GetValues(typeof(KittyController.Gender));

		for (int i = 0; i < count; i++)
		{
        	KittyController.Gender gender = (KittyController.Gender)genders.GetValue(UnityEngine.Random.Range(0, genders.Length));
			attributes = KittyGenerator.Instance.GenerateNewKittyAttributes(gender, room.RoomNumber, false);
			attributes.SetVisiting(false);
			attributes.roomNumber = room.RoomNumber;
			SaveCats();
		}
	}

	protected override void Initialize () 
	{
		// Registers a debug-menu action that spawns a cat through KittySpawner and closes the
		// menu. It then creates the test-load flag backed by its pref key.
		base.Initialize();

        //FOR AUTOMATED TESTING
		DebugMenu.Instance.SetFunction("PlayerKitties_AddCat", "Add Cat", () => 
		{
        	KittySpawner.Instance.AddCat(true);
			DebugMenu.Instance.Close();
        });

		IsCatCollectionTestLoaded = new ObservablePrefBool(catCollectionTestPrefsKey, false);

		//do not call ForceLoadPlayerCats, because a new player should not be loading some old player's cats
	}
	
	public bool ContainsKittyId(string identifier)
	{
		// Matches by catId only, so a different attribute object with the same id still counts as
		// contained; a null or empty id is never contained.
		if (string.IsNullOrEmpty(identifier))
		{
			return false;
		}

		return this.CatCollection.Any(kitty => kitty.catId == identifier);
	}

	public bool IsOwned(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return false;
		}

		// Membership is checked by id, but the owned flag is read from the object passed in, not
		// from the collection entry with that id; IsPlaced and IsExploring work the same way.
		return ContainsKittyId(kitty.catId) && kitty.owned;
	}

	public bool IsPlaced(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return false;
		}

		return ContainsKittyId(kitty.catId) && kitty.placed;
	}

	public bool IsExploring(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return false;
		}

		return ContainsKittyId(kitty.catId) && kitty.exploring;
	}

	/// <summary>
	/// Starts from a base of 100 and, for non-Common cats, adds the catalog item's Multiplier when
	/// it is positive; a multiplier of 25 gives 125 before CatLevelManager adjusts it for the cat's
	/// level. A non-Common cat with no catalog item returns 0 instead of the base value.
	/// </summary>
	public int CalculateBaseXP(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return 0;
		}

        //base bonus
        int bonus = 100;
        
        if (kitty.rarity != KittyController.Rarity.Common)
        {
            KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
            if (kittyItem == null)
            {
                return 0;
            }
            
            int multiplier = kittyItem.Multiplier;
            if (multiplier > 0)
            {
                bonus += multiplier;
            }
        }

        return CatLevelManager.Instance.GetAdjustedBonus(kitty.level, bonus);
	}

	public bool AreAnyKittiesExploring()
	{
		// Stops at the first exploring cat; null entries are skipped.
		foreach (CustomKittyAttributes kitty in CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			if (kitty.exploring)
			{
				return true;
			}
		}

		return false;
	}

	//has filtering
	public List<CustomKittyAttributes> GetCollectionWithRarity(KittyController.Rarity rarity, bool showFindable = false, bool inHouse = false)
	{
		// Null entries are skipped; with inHouse set, only cats whose placed flag is true are
		// kept, and then rarity must match exactly.
		List<CustomKittyAttributes> collectionWithRarity = new List<CustomKittyAttributes>();

		foreach (CustomKittyAttributes kitty in CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			if (inHouse && !kitty.placed)
			{
				continue;
			}

			if(kitty.rarity == rarity)
			{
				collectionWithRarity.Add(kitty);
			}
		}

		// With showFindable set, catalog entries of that rarity from KittyManager are unioned in.
		// CustomKittyAttributesComparer decides which catalog entries count as already present.
		// Common is never expanded this way.
		if (showFindable && rarity != KittyController.Rarity.Common)
		{
			collectionWithRarity = collectionWithRarity.Union(KittyManager.Instance.GetAttributesFromRarity(rarity), new CustomKittyAttributesComparer()).ToList();
		}
		
		return collectionWithRarity;
	}

	//no filtering
	public IEnumerable<CustomKittyAttributes> GetEnumerableCollectionWithRarity(KittyController.Rarity rarity)
	{
		// Reads the backing field instead of CatCollection, so it does not trigger the lazy load
		// and needs the collection already loaded. The query is deferred and runs only when
		// enumerated.
		if (rarity == KittyController.Rarity.Common)
		{
			return catCollection.Where(x => x.rarity == rarity);
		}

		// Non-Common cats are kept only if their catId also appears in KittyManager's catalog for
		// that rarity. The catalog list is fetched again for each element while enumerating.
		return catCollection.Where(x => x.rarity == rarity && KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(y => y.catId == x.catId) != null);
	}

	/// <summary>
	/// Does nothing when the cat is already in the collection or has no catalog item. Otherwise it
	/// adds the cat as owned and placed. With createObject set, it also loads the cat's rig into
	/// its room.
	/// </summary>
	public void AddHeroCat(string catId, bool createObject = false, string room = null)
	{
		if (string.IsNullOrEmpty(catId))
		{
			return;
		}

		KittyItem kittyItem = null;
		CustomKittyAttributes kitty = GetKitty(catId);

		if (kitty == null)
		{
			kittyItem = KittyManager.Instance.GetKittyItem(catId);

			if (kittyItem != null)
			{
				// Only a null room falls back to the catalog item's room number; an empty string
				// passed in is kept as is.
				room = room ?? kittyItem.Attributes.roomNumber;
				AddKittyToCollection(kittyItem, true, room);

				if (createObject)
				{
					// Re-fetched because AddKittyToCollection stores a new attributes object
					// rather than the catalog item's own.
					kitty = GetKitty(catId);

					if (kitty != null)
					{
						GameObject kittyInstance = KittyGenerator.Instance.LoadKittyRig(kitty);

						if (kittyInstance != null)
						{
							HouseController.Instance.AddCat(kittyInstance, HouseController.Instance.GetRoom(kitty.roomNumber), kitty);
						}
					}
				}
			}
		}
	}

	private void AddJude(bool createObject = false)
	{
		// If KittyManager has no catalog entry for the id, nothing is added; AddHeroCat also does
		// nothing when Jude is already in the collection.
		CustomKittyAttributes kittyAtt = KittyManager.Instance.GetKittyAttributesWithId(JudeIdentifier);
    
        if (kittyAtt != null)
		{
        	AddHeroCat(kittyAtt.catId, createObject);
        }
	}

    public void AddBoots(bool createObject = false)
    {
        CustomKittyAttributes kittyAtt = KittyManager.Instance.GetKittyAttributesWithId(BootsIdentifier);

		if (kittyAtt != null)
		{
			AddHeroCat(kittyAtt.catId, createObject);
		}
    }

    public void AddCustard(bool createObject = false)
    {
        CustomKittyAttributes kittyAtt = KittyManager.Instance.GetKittyAttributesWithId(CustardIdentifier);

		if (kittyAtt != null)
		{
			AddHeroCat(kittyAtt.catId, createObject);
		}
    }

    public void AddTaco(bool createObject = false)
    {
        CustomKittyAttributes kittyAtt = KittyManager.Instance.GetKittyAttributesWithId(TacoIdentifier);
        
        if (kittyAtt != null)
		{
			AddHeroCat(kittyAtt.catId, createObject);
		}
    }

    /// <summary>
    /// AddToHouse only opens the room selector, and the collection add happens in its callbacks.
    /// The listener notification and analytics event here run at once, before the player picks or
    /// cancels.
    /// </summary>
    public void AddTipple(string source, string purchaseId)
    {
		AddToHouse(KittyManager.Instance.Tipple);
		OnSpecialIAPKittyAdded(KittyManager.Instance.Tipple);

        var analytics = new Dictionary<string, object>
        {
            {"type", "Cat"},
            {"cat_name", "Tipple"},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_tipple_acquired", analytics);
    }

    /// <summary>
    /// Adds the cat to the collection without placing it, because AddKittyToCollection defaults
    /// addToHouse to false.
    /// </summary>
    public void AddTippleToCollection(string source, string purchaseId, bool ignoreDialogues = false)
    {
		AddKittyToCollection(KittyManager.Instance.Tipple);
		OnSpecialIAPKittyAdded(KittyManager.Instance.Tipple);
        
        var analytics = new Dictionary<string, object>
        {
            {"type", "Cat"},
            {"cat_name", "Tipple"},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_tipple_acquired", analytics);

		if(!ignoreDialogues)
		{
			// Returning here skips only the dialogue; the cat is already added and the analytics
			// event is already sent.
			DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
			if (dialoguePanel == null)
			{
				return;
			}
			
			// The {name} keyword is filled with the cat's name, and {catButtonSprite} is filled
			// with a line break followed by the cat-button sprite tag sized at 100.
			dialoguePanel.ShowDialogue(
				DialoguePanel.DialogueCharacters.Jude, 
				new DialogueComponent() {
					expression = DialoguePanel.Expressions.Neutral, 
					text = SpecialCatAddedToCollectionText,
					term = SpecialCatAddedToCollectionTerm,
					keywords = new Translation.KeyWordReplacement[] {
						new Translation.KeyWordReplacement(){ key = "{name}", value = "Tipple"},
						new Translation.KeyWordReplacement(){ key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
					}
				});
		}
    }
	
    public void AddKola(string source, string purchaseId)
    {
		AddToHouse(KittyManager.Instance.Kola);
		OnSpecialIAPKittyAdded(KittyManager.Instance.Kola);

        var analytics = new Dictionary<string, object>
        {
            {"type", "Cat"},
            {"cat_name", "Kola"},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_kola_acquired", analytics);
    }

    public void AddKolaToCollection(string source, string purchaseId, bool ignoreDialogues = false)
    {
		AddKittyToCollection(KittyManager.Instance.Kola);
		OnSpecialIAPKittyAdded(KittyManager.Instance.Kola);
        
		var analytics = new Dictionary<string, object>
        {
            {"type", "Cat"},
            {"cat_name", "Kola"},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_kola_acquired", analytics);

		if(!ignoreDialogues)
		{
			DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
			if (dialoguePanel == null)
			{
				return;
			}
			
			dialoguePanel.ShowDialogue(
				DialoguePanel.DialogueCharacters.Jude, 
				new DialogueComponent() {
					expression = DialoguePanel.Expressions.Neutral, 
					text = SpecialCatAddedToCollectionText,
					term = SpecialCatAddedToCollectionTerm,
					keywords = new Translation.KeyWordReplacement[] {
						new Translation.KeyWordReplacement(){ key = "{name}", value = "Kola"},
						new Translation.KeyWordReplacement(){ key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
					}
				});
		}
    }

	/// <summary>
	/// With showUnlockPanel set, a copy of the unlock panel is created under the panel manager's
	/// ScalarParent, configured for the cat and shown, and this method adds nothing to the house
	/// itself. Otherwise the cat goes through the room selector as in AddToHouse.
	/// </summary>
	public void AddNosfurratu(string source, string purchaseId, bool showUnlockPanel = false)
    {
		if (showUnlockPanel) 
		{

			UnlockSpecialPanel unlockPanel = Instantiate(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Singleton<PanelManager>.Instance.ScalarParent);
			if (unlockPanel != null) 
			{
				// Whether every intro tutorial group is complete is passed to the unlock panel's
				// configuration.
				bool hasFinishedIntroTutorials = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
				unlockPanel.ConfigureKitty (KittyManager.Instance.Nosfurratu, hasFinishedIntroTutorials, true);
				unlockPanel.Show ();
			}
		}
		else 
		{
			AddToHouse (KittyManager.Instance.Nosfurratu);
		}
		OnSpecialIAPKittyAdded(KittyManager.Instance.Nosfurratu);

		var analytics = new Dictionary<string, object>
        {
            {"type", "Cat"},
            {"cat_name", "Nosfurratu"},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_nosfurratu_acquired", analytics);
    }

    public void AddNosfurratuToCollection(string source, string purchaseId, bool ignoreDialogues = false)
    {
		AddKittyToCollection(KittyManager.Instance.Nosfurratu);
		OnSpecialIAPKittyAdded(KittyManager.Instance.Nosfurratu);
        
		var analytics = new Dictionary<string, object>
        {
            {"type", "Cat"},
            {"cat_name", "Nosfurratu"},
            {"source", source},
            {"purchase_id", purchaseId},
        };
        MKAnalytics.ReportKittyEvent("special_offer_nosfurratu_acquired", analytics);

		if(!ignoreDialogues)
		{
			DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
			if (dialoguePanel == null)
			{
				return;
			}

			dialoguePanel.ShowDialogue(
				DialoguePanel.DialogueCharacters.Jude, 
				new DialogueComponent() {
					expression = DialoguePanel.Expressions.Neutral, 
					text = SpecialCatAddedToCollectionText,
					term = SpecialCatAddedToCollectionTerm,
					keywords = new Translation.KeyWordReplacement[] {
						new Translation.KeyWordReplacement(){ key = "{name}", value = "Nosfurratu"},
						new Translation.KeyWordReplacement(){ key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
					}
				});
		}
    }

		public delegate void AddFurnitureDelegate();
		/// <summary>
		/// Holds the last delegate passed to AddChristmasCats.
		/// </summary>
		public AddFurnitureDelegate addFurnitureDelegate;
		public void AddChristmasCats(string source, string purchaseId, bool ignoreDialogues = false, AddFurnitureDelegate addFurnitureDelegate = null)
    {
			// The callback given to ShowDialogue below captures the parameter, which shadows this
			// field. Clearing it there resets only the captured variable, and when no dialogue is
			// shown the delegate is never invoked by this method.
			this.addFurnitureDelegate = addFurnitureDelegate;
			AddKittyToCollection(KittyManager.Instance.Rudolph);
			AddKittyToCollection(KittyManager.Instance.SantaPaws);
			// Both cats are added, but only the SantaPaws item goes to OnSpecialIAPKittyAdded, so
			// panels, the HUD banner and event listeners are told about that one.
			OnSpecialIAPKittyAdded(KittyManager.Instance.SantaPaws);
        
			var analytics = new Dictionary<string, object>
			{
					{"type", "Cat"},
					{"cat_name", "Rudolph & Santa Paws"},
					{"source", source},
					{"purchase_id", purchaseId},
			};
			MKAnalytics.ReportKittyEvent("special_offer_rudolph_and_santa_paws_acquired", analytics);

			if(!ignoreDialogues)
			{
				DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
				if (dialoguePanel == null)
				{
					return;
				}
				
				dialoguePanel.ShowDialogue(
					DialoguePanel.DialogueCharacters.Jude, 
					new DialogueComponent() {
						expression = DialoguePanel.Expressions.Neutral, 
						text = SpecialCatAddedToCollectionText,
						term = SpecialCatAddedToCollectionTerm,
						keywords = new Translation.KeyWordReplacement[] {
							new Translation.KeyWordReplacement(){ key = "{name}", value = "Rudolph & Santa Paws"},
							new Translation.KeyWordReplacement(){ key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
						}
					},
						() => 
						{
							// Runs whenever the dialogue panel invokes the completion callback,
							// calling the furniture delegate once if one was given.
							if(addFurnitureDelegate != null)
							{
								addFurnitureDelegate();
							}
							addFurnitureDelegate = null;
						});
			}
    }

	/// <summary>
	/// Hides the special-cat panel if it is showing this cat and marks the HUD special-deal banner
	/// offer for this cat as expired. It then raises onSpecialCatAddedToCollection. Each step is
	/// skipped when its panel or listener is absent.
	/// </summary>
	private void OnSpecialIAPKittyAdded(KittyItem kitty)
	{
		SpecialCatPanel specialCatPanel = Singleton<PanelManager>.Instance.GetPanel<SpecialCatPanel>();
		if (specialCatPanel != null)
		{
			specialCatPanel.HideIfShowingKitty(kitty);
		}
		
		HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
		if (hudPanel != null)
		{
			hudPanel.SpecialDealBanner.OfferExpired(kitty);
		}

		if (this.onSpecialCatAddedToCollection != null)
		{
			this.onSpecialCatAddedToCollection(kitty);
		}
	}

	/// <summary>
	/// If the panel manager has no RoomSelectorPanel, neither delegate is ever called, so a cat
	/// routed through AddToHouse is not added at all.
	/// </summary>
	void SelectRoom(RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null)
	{
		RoomSelectorPanel roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
		if (roomSelectorPanel != null)
		{
			roomSelectorPanel.Configure();
			roomSelectorPanel.SetConfirmDelegate(confirmDelegate, cancelDelegate);
		}
	}

	private IEnumerator SetCamNode(GameObject newKitty)
	{
		if (newKitty == null)
		{
			yield break;
		}

		yield return new WaitForEndOfFrame();

		MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>());
	}

	/// <summary>
	/// Confirming a room adds the cat to the collection and spawns its rig in that room; cancelling
	/// still adds it to the collection, without spawning anything. The camera returns to pan mode
	/// first.
	/// </summary>
	private void AddToHouse(KittyItem kitty)
	{
		if (kitty == null)
		{
			return;
		}
		
		MasterCamera.Instance.ReturnToPan(false);
		
		SelectRoom(
			room => 
			{
				AddKittyToCollection(kitty);
				kitty.AddKittyRig(HouseController.Instance.GetRoom(room.RoomNumber));
			}, 
			delegate {
				AddKittyToCollection(kitty);
			});
	}
	
	/// <summary>
	/// AddToCatCollection returns the existing entry when the id is already present, but the code
	/// below keeps using the object passed in for loading and placement.
	/// </summary>
	public void ReturnToHouse(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}

		//in case the kitty returned is new, add to collection
		AddToCatCollection(kitty);

		if(!string.IsNullOrEmpty(kitty.roomNumber))
		{
			//if common, add kitty prefab instead of rig for drag functionality
			bool isCommonCat = kitty.rarity == KittyController.Rarity.Common;
			// Non-Common cats get a rig instead of the common prefab.
			GameObject kittyInstance = isCommonCat ? KittyGenerator.Instance.LoadKitty(kitty) : KittyGenerator.Instance.LoadKittyRig(kitty);

			if (kittyInstance != null)
			{
				//add to Mansion
				HouseController.Instance.AddCat(kittyInstance, HouseController.Instance.GetRoom(kitty.roomNumber), kitty);
			}
		}
	}

	/// <summary>
	/// With no saved key, it adds Jude and stops, leaving the existing list as is. Otherwise it
	/// replaces the list with the saved one, then merges back any cats held in memory before the
	/// load. The merge is by catId, so saved entries win. For example, memory {A} and saved {A', B}
	/// give {A', B}. If the JSON cannot be parsed, the list in memory stays unchanged.
	/// </summary>
	void ForceLoadPlayerCats(bool createObject = false)
	{
		if (catCollection == null)
		{
			catCollection = new List<CustomKittyAttributes>();
		}

		//if no prefs data found it's probably a new installation
		//so create Jude object then add to the kitty collection
		if(!TorvaRa.MKPlayerPrefs.HasKey(prefsKey))
    	{
			AddJude(createObject);
			return;
		}

        // Copies the in-memory cats before the field is replaced, so cats added before this load
        // are not lost.
        List<CustomKittyAttributes> tempCollection = new List<CustomKittyAttributes>(catCollection);
		
		CustomKittyAttributes[] kittyAttributesArray = JsonHelper.FromMKNetJson<CustomKittyAttributes>(prefsKey);
		if (kittyAttributesArray != null)
		{
			this.catCollection = new List<CustomKittyAttributes>(kittyAttributesArray);
		}
		else
		{
			Debug.Log("Failed to load Player CatCollection from json");
			return;
		}

		// The stored count is read before the merge and defaults to the loaded size when no count
		// was saved. Merged-in cats grow the list past it, and the SaveCats inside
		// AddToCatCollection then raises the stored count.
		this.collectionCount = TorvaRa.MKPlayerPrefs.GetInt(PlayerKitties.collectionCountKey, this.catCollection.Count);

        foreach( CustomKittyAttributes att in tempCollection )
        {
            this.AddToCatCollection(att);
        }
    }

	/// <summary>
	/// The steps run in this order: load with object creation, regenerate images if flagged, then
	/// stop here when dontAddToHouse is set. Otherwise it ensures Jude, removes duplicates, repairs
	/// attributes, reconciles exploration, grants SirHerbertSherbet after the tutorials, and
	/// finally spawns cats into the house.
	/// </summary>
	public void LoadCats(bool dontAddToHouse = false)
	{
		this.ForceLoadPlayerCats(true); 

		//this needs to happen before any object instantiation so we don't create a double image
		if (PlayerKitties.needsImageRegen) {
			// Reads the collection just loaded above, and each non-null cat's image is saved again
			// through KittyGenerator.
			foreach (CustomKittyAttributes kitty in this.CatCollection) {
				if (kitty != null) {
					KittyGenerator.Instance.SaveCatImage (kitty);
				}
			}
			PlayerKitties.needsImageRegen = false; 
		}

		if(dontAddToHouse)
		{
			return;
		}

		//guarantee that Jude is always in the mansion
		AddJude();
    
        //remove newly added duplicates so they won't appear in the same room twice
        this.RemoveDuplicateCats();

		CheckKittyAttributes();

		//remove exploring cat from location if reference is null, perhaps caused by a patch
		FixForIncorrectLocationReference();

		// Granted once all tutorial groups are complete; the id check keeps it from being added
		// twice, and AddKittyToCollection ignores a missing catalog item.
		if(StoryMomentManager.Instance.AllTutorialGroupsCompleted() && !this.ContainsKittyId(SirHerbertSherbetIdentifier))
		{
			AddKittyToCollection(KittyManager.Instance.GetKittyItem(SirHerbertSherbetIdentifier));
		}

		AddCatsToMansion();
	}

	/// <summary>
	/// Repairs each loaded cat in memory without saving. Every cat is marked owned, and a placed
	/// cat with no room is unplaced. Hero ids are forced to Hero rarity, levels are kept between 1
	/// and MaxLevel, and cats left in "NewCatRoom" are removed from the house and lose their room.
	/// </summary>
	void CheckKittyAttributes()
	{
		foreach (CustomKittyAttributes kitty in this.CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			if (!kitty.owned)
			{
				kitty.owned = true;
			}

			if(kitty.placed && string.IsNullOrEmpty(kitty.roomNumber))
			{
				kitty.placed = false;
			}

			if(IsHeroCat(kitty.catId))
			{
				kitty.rarity = KittyController.Rarity.Hero;
			}

			//ensure that the level is not 0
			if(kitty.level == 0)
			{
				kitty.SetLevel(1);
			}

			//ensure that the level is within range
			if (kitty.level >= CatLevelManager.Instance.MaxLevel)
			{
				kitty.SetLevel(CatLevelManager.Instance.MaxLevel);
			}

			//ensure that kittys left in the New Cat Room 
			//will not not be shown in the mansion
			if (kitty.roomNumber == "NewCatRoom")
			{
				GameObject kittyInstance = HouseController.Instance.FindCatInRooms(kitty.catId);
				if (kittyInstance != null)
				{
					var kittyController = kittyInstance.GetComponent<KittyController>();
					if (kittyController != null)
					{
						HouseController.Instance.RemoveCat(kittyController, true);
					}
				}

				// Runs even when no instance was found, so the cat always ends up with no room; a
				// placed cat in this state is not spawned, because AddCatsToMansion looks its room
				// up by roomNumber.
				kitty.roomNumber = "";
			}
		}
	}

	/// <summary>
	/// For each collection cat that ExploringCats still lists but whose exploring flag is clear,
	/// the stale entry is removed. The cat is placed unless its room exists and has no space: a
	/// null room counts as placed. Other cases only log. HasCheckedExploration is set true
	/// afterwards in every case.
	/// </summary>
	public void CheckExploration()
	{
		foreach (var kitty in this.CatCollection)
		{
			var match = ExplorationManager.Instance.ExploringCats.FirstOrDefault(x=> x.catId == kitty.catId);
			if (match != null)
			{
				if(!kitty.exploring)
				{

					ExplorationManager.Instance.ExploringCats.Remove(match);
					RoomManager room = HouseController.Instance.GetRoom(kitty.roomNumber);
					if (room != null && !room.HasAvailableRoom)
					{
						kitty.placed = false;
					}
					else
					{
						kitty.placed = true;
					}
				}
				else
				{
					Debug.LogErrorFormat("Kitty still exploring: {0}", kitty.GeneratedOrUserDefinedName);
				}
			}
			else
			{
				Debug.LogErrorFormat("Can't remove kitty: {0}", kitty.GeneratedOrUserDefinedName);
			}
		}

		HasCheckedExploration = true;
	}	

	/// <summary>
	/// Skips cats that already have an object in the house, which lets LoadCats and LoadCatsForRoom
	/// run repeatedly without spawning twice. With a room given, only cats assigned to it are
	/// considered. Only owned, placed, non-exploring cats spawn, Common ones as prefabs and the
	/// rest as rigs.
	/// </summary>
	private void AddCatsToMansion(RoomManager room = null)
	{
		foreach (var kitty in this.CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			if(HouseController.Instance.FindCatInRooms(kitty.catId) != null)
			{
				continue;
			}

			if(room != null && kitty.roomNumber != room.RoomNumber)
			{
				continue;
			}

			GameObject kittyInstance = null;

			if(kitty.owned && kitty.placed && !kitty.exploring)
			{
				if(kitty.rarity == KittyController.Rarity.Common)
				{
					kittyInstance = KittyGenerator.Instance.LoadKitty(kitty);
				}
				else 
				{
					kittyInstance = KittyGenerator.Instance.LoadKittyRig(kitty);
				}
			}

			if (kittyInstance != null)
			{
				HouseController.Instance.AddCat(kittyInstance, HouseController.Instance.GetRoom(kitty.roomNumber), kitty);
			}
		}
	}
	
	public void LoadCatsForRoom(RoomManager room)
	{
		if (room == null)
		{
			return;
		}
		
		AddCatsToMansion(room);
	}

	public void DebugLevelUpAllCats()
	{
		foreach (CustomKittyAttributes kitty in catCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			// The += raises the level field by one first, and SetLevel then receives that new
			// value; nothing here clamps it to MaxLevel.
			kitty.SetLevel(kitty.level += 1);
		}
	}
	
	/// <summary>
	/// The list is reset before checking the key, so a missing key leaves it empty and saves
	/// nothing. When the key exists, it re-saves what was loaded, and unreadable JSON becomes an
	/// empty list that is then written back.
	/// </summary>
	public void LoadAdoptedCats()
	{
		AdoptedCollection = new List<CustomKittyAttributes>();

		if(!TorvaRa.MKPlayerPrefs.HasKey(adoptedPrefsKey))
    	{
			return;
		}

		CustomKittyAttributes[] kittyAttributesArray = JsonHelper.FromMKNetJson<CustomKittyAttributes>(adoptedPrefsKey);
		AdoptedCollection = kittyAttributesArray == null ? new List<CustomKittyAttributes>() : new List<CustomKittyAttributes>(kittyAttributesArray);

		SaveAdoptedCats();
	}

	public void LoadVisitingQuestCats()
	{
		// Same load, reset and re-save sequence as LoadAdoptedCats, for cats on visiting quests.
		KittiesOnVisitingQuests = new List<CustomKittyAttributes>();

		if(!TorvaRa.MKPlayerPrefs.HasKey(visitingQuestPrefsKey))
    	{
			return;
		}

		CustomKittyAttributes[] kittyAttributesArray = JsonHelper.FromMKNetJson<CustomKittyAttributes>(visitingQuestPrefsKey);
		KittiesOnVisitingQuests = kittyAttributesArray == null ? new List<CustomKittyAttributes>() : new List<CustomKittyAttributes>(kittyAttributesArray);

		SaveVisitingQuestCats();
	}

	/// <summary>
	/// Reconciles exploration in two passes. The first clears the exploring flag of any cat that no
	/// location's explorer list contains. The second asks ExplorationManager to drop cats still
	/// flagged as exploring that have no location.
	/// </summary>
	void FixForIncorrectLocationReference()
	{
		foreach (var kitty in catCollection) 
		{
			if (kitty == null)
			{
				continue;
			}

			if(kitty.exploring)
			{
				//if kitty is exploring but location is null
				//try to find the explorer in the ExploringCat collection
				//of each LocationItem

				//if no reference matches, reset exploring state
				bool matchFound = false;
				foreach (var location in LocationManager.Instance.Locations)
				{
					if (location == null)
					{
						continue;
					}

					foreach (var explorer in ExplorationManager.Instance.GetExploringCatsForLocation(location))
					{
						if (explorer == null)
						{
							continue;
						}

						if (explorer.catId == kitty.catId)
						{
							matchFound = true;
						}
					}
				}

				if (!matchFound)
				{
					kitty.exploring = false;
				}
			}
		}

		//what is exploring should be exploring
		foreach (var kitty in this.CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			if (kitty.exploring && kitty.location == null)
			{
				ExplorationManager.Instance.RemoveExploringCat(kitty);
			}
		}
	}

	public void RemoveDuplicateCats()
	{
		// Only filters when the live size equals the stored count; after new cats have been merged
		// in, the sizes differ and no filtering happens.
		if (CatCollection.Count != collectionCount)
		{			
			return;
		}

		List<CustomKittyAttributes> filteredCollection = new List<CustomKittyAttributes>();

		foreach (CustomKittyAttributes kitty in this.CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			// Keeps the first entry for each catId and drops nulls; for [A, B, A'] with a count of
			// 3, the result is [A, B] and the count becomes 2. Nothing is saved here.
			var match = filteredCollection.FirstOrDefault(x => x.catId == kitty.catId);
			if(match == null)
			{
				filteredCollection.Add(kitty);
			}
		}

		CatCollection = filteredCollection;
		collectionCount = filteredCollection.Count;
	}

	/// <summary>
	/// Spawns into FriendHouseController rather than the player's house. Non-Common cats are loaded
	/// as rigs whatever their flags, and the attributes are passed to AddCat. Common cats load only
	/// when owned, placed and not exploring, and AddCat gets no attributes for them.
	/// </summary>
	public void LoadFriendCats(List<CustomKittyAttributes> friendCatCollection)
	{
		GameObject kittyInstance;

        foreach (CustomKittyAttributes kitty in friendCatCollection)
		{	
			if (kitty == null)
			{
				continue;
			}

			if (kitty.rarity != KittyController.Rarity.Common)
			{
				kittyInstance = KittyGenerator.Instance.LoadKittyRig(kitty);
				FriendHouseController.Instance.AddCat(kittyInstance, FriendHouseController.Instance.GetRoom(kitty.roomNumber), kitty);
			}
			else 
			{
				if(kitty.owned && kitty.placed && !kitty.exploring)
				{
					kittyInstance = KittyGenerator.Instance.LoadKitty(kitty);
					FriendHouseController.Instance.AddCat(kittyInstance, FriendHouseController.Instance.GetRoom(kitty.roomNumber));
				}
			}
        }
	}

	//ignoreClear overrides the protection that prevents
	//covering up cats that were meant to be removed with
	//the loss of cats when attempting to save
	public void SaveCats(bool ignoreClear = false)
	{
		// A list shorter than the stored count is treated as accidental loss and not written. If
		// 10 were stored and 9 are present, nothing is saved unless ignoreClear is set.
		// RemoveCatFromCollection lowers the count first so its removal passes.
		if(catCollection.Count < collectionCount && !ignoreClear)
		{
			//something bad happened
			//do not save!

			TorvaRa.MKLog.Log("================================", "red");
			TorvaRa.MKLog.Log("CAT COLLECTION MISMATCH DETECTED", "orange");
			TorvaRa.MKLog.Log("EXPECTED " + collectionCount + " AND FOUND " + catCollection.Count, "yellow");
			TorvaRa.MKLog.Log("DO NOT SAVE CHANGES TO CAT COLLECTION", "green");
			TorvaRa.MKLog.Log("================================", "blue");
			
			return;
		}

		// A list equal to or longer than the stored count is always saved, and it becomes the new
		// stored count.
		collectionCount = catCollection.Count;
		TorvaRa.MKPlayerPrefs.SetInt(PlayerKitties.collectionCountKey, collectionCount);

		Save(prefsKey, catCollection);
	}

	public void SaveAdoptedCats()
	{
		Save(adoptedPrefsKey, AdoptedCollection);
	}

	public void SaveVisitingQuestCats()
	{
		Save(visitingQuestPrefsKey, KittiesOnVisitingQuests);
	}

    private void Save(string prefsKey, List<CustomKittyAttributes> kitties)
    {
        // The list is written as an array of attributes under the given key.
        JsonHelper.SaveMKNetJson(prefsKey, kitties.ToArray());
    }

	public void AddKittyToCollection(KittyItem kitty, bool addToHouse = false, string roomNumber = "")
	{
		if (kitty == null)
		{
			return;
		}
		
		// If a cat with the same catId already exists, AddToCatCollection returns that entry. The
		// addToHouse flags and the image save below then apply to the existing cat instead of a
		// new one.
		CustomKittyAttributes attribute = AddToCatCollection(new CustomKittyAttributes(kitty.Attributes));

		if (attribute == null)
		{
			Debug.Log("Unable to add cat to collection");
			return;
		}

		TorvaRa.MKLog.Log("ADD KITTY TO COLLECTION: " + attribute.Name, "yellow");
		
		if(addToHouse)
		{
			// A cat added to the house is marked owned and placed in the given room, which
			// defaults to empty.
			attribute.owned = true;
			attribute.placed = true;
			attribute.roomNumber = roomNumber;
		}

		KittyGenerator.Instance.SaveCatImage(attribute);
		SaveCats();
	}

	public CustomKittyAttributes AddToCatCollection(CustomKittyAttributes attributes)
	{
		if (attributes == null)
		{
			Debug.Log("Invalid cat attributes. Unable to add to cat collection");
			return null;
		}

		if (CatCollection == null)
		{
			Debug.Log(string.Format("Cat Collection not configured. unable to add: {0}", attributes.catId));
			return null;
		}

		// Duplicates are detected by catId only; when a match exists, the existing entry is
		// returned and nothing is saved.
		CustomKittyAttributes kitty = CatCollection.FirstOrDefault(x => x.catId == attributes.catId);
		if (kitty != null)
		{
			return kitty;
		}

		CatCollection.Add(attributes);
		// Saved at once so the stored count grows with the list before any later removal is
		// checked against it.
		SaveCats();

		return attributes;
	}

	public CustomKittyAttributes GetKitty(string catId)
	{
		if (string.IsNullOrEmpty(catId))
		{
			return null;
		}

		return CatCollection.FirstOrDefault(x => x.catId == catId);
	}
	
	public void RemoveCatFromCollection(string catId)
	{
		if (string.IsNullOrEmpty(catId))
		{
			return;
		}

		// Looks the cat up by id; an unknown id reaches the overload as null, which does nothing.
		RemoveCatFromCollection(GetKitty(catId));
	}

	public void RemoveCatFromCollection(CustomKittyAttributes kitty, bool instant = false)
	{
		if (kitty != null)
		{
			if (kitty.exploring)
			{
				// Exploring cats are taken out of ExplorationManager first, with false as the
				// second argument.
				ExplorationManager.Instance.RemoveExploringCat(kitty, false);
			}

			// Only a removal that actually happened lowers the count, removes the house object and
			// saves. Lowering the count first keeps SaveCats from treating the shorter list as
			// loss.
			if(catCollection.Remove(kitty))
			{
				collectionCount--;

				//if kitty remove was successful, attempt to remove from house as well
				GameObject kittyObject = HouseController.Instance.FindCatInRooms(kitty.catId);
				if (kittyObject != null)
				{
					KittyController kittyController = kittyObject.GetComponent<KittyController>();
					if (kittyController != null)
					{	
						HouseController.Instance.RemoveCat(kittyController, instant);
					}
				}

				SaveCats();
			}
		}
	}

	/// <summary>
	/// Without saveClear, the list is emptied only in memory, and later SaveCats calls are refused
	/// while the stored count is above zero. With saveClear, the key is deleted and an empty list
	/// is saved, bypassing the guard and setting the stored count to 0.
	/// </summary>
	public void ClearAllCatsInCollection(bool saveClear)
	{
		CatCollection.Clear();
		if (saveClear)
		{
			TorvaRa.MKPlayerPrefs.DeleteKey(prefsKey);
			SaveCats(saveClear);
		}
	}

	private List<CustomKittyAttributes> GetFilteredList(List<CustomKittyAttributes> list, KittyController.Rarity rarity)
	{
		// Keeps cats of the given rarity whose catId also appears in KittyManager's catalog for
		// that rarity.
		List<CustomKittyAttributes> kitties = list
			.Where(kitty => kitty.rarity == rarity && KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(cat => cat.catId == kitty.catId) != null)
			.ToList();

		return kitties;
	}
	public int GetHomeCount(KittyController.Rarity rarity)
	{
		// Common and KittyAdventures cats are counted by rarity alone; other rarities also need a
		// matching catalog entry.
		if (rarity == KittyController.Rarity.Common || rarity == KittyController.Rarity.KittyAdventures)
		{
			return CatCollectionInHouse.Where(x => x.rarity == rarity).ToList().Count;
		}

		return GetFilteredList(CatCollectionInHouse, rarity).Count;
	}

	public int GetCollectionCount(KittyController.Rarity rarity)
	{
		if (rarity == KittyController.Rarity.Common || rarity == KittyController.Rarity.KittyAdventures)
		{
			return CatCollection.Where(x => x.rarity == rarity).ToList().Count;
		}

		return GetFilteredList(CatCollection, rarity).Count;
	}

	/// <summary>
	/// For these rarities GetFindableCount reports 0 instead of comparing against the catalog.
	/// </summary>
	private bool CanIgnoreFindableCount(KittyController.Rarity rarity)
	{
		return rarity == KittyController.Rarity.Common 
				|| rarity == KittyController.Rarity.Hero 
				|| rarity == KittyController.Rarity.KittyAdventures;
	}

	public int GetFindableCount(KittyController.Rarity rarity)
	{
		if (CanIgnoreFindableCount(rarity))
		{
			return 0;
		}

		// Collects owned cats of this rarity that also appear in the catalog, so cats missing from
		// the catalog do not reduce the result.
		List<CustomKittyAttributes> knownCatsOfRarity = new List<CustomKittyAttributes>();

		foreach (CustomKittyAttributes kitty in CatCollection)
		{
			if (kitty == null)
			{
				continue;
			}

			if (kitty.rarity != rarity)
			{
				continue;
			}

			if (KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(cat => cat.catId == kitty.catId) != null)
			{
				knownCatsOfRarity.Add(kitty);
			}
		}
		
		var catsCatalog = KittyManager.Instance.GetAttributesFromRarity(rarity);

		// The result is the catalog entries not matched among owned cats, compared by catId.
		List<CustomKittyAttributes> unknownCatsOfRarity = catsCatalog.Where(cat => !knownCatsOfRarity.Any(known => known.catId == cat.catId)).ToList();

		// With a catalog of R1, R2 and R3 and only R1 owned, this returns 2.
		return unknownCatsOfRarity.Count;
	}

	/// <summary>
	/// The declaration order here is the order GetCatTraits returns.
	/// </summary>
	public enum CatTraits
    {
        Gender,
        Interests,
        Personality,
        FavouriteFood,
        FavouriteToy
    }

    public string GetBioDetails(CustomKittyAttributes kitty, CatTraits index)
    {
    	// Each trait maps to one text field of the cat; a value outside the enum gives null, and a
    	// null cat is not checked.
    	switch (index)
    	{
    		case CatTraits.Gender:
    			{
    				return kitty.GenderText;
    			}
    		case CatTraits.Interests:
    			{
    				return kitty.Interests;
    			}
    		case CatTraits.Personality:
    			{
    				return kitty.Personalities;
    			}
    		case CatTraits.FavouriteFood:
    			{
    				return kitty.FavouriteFoods;
    			}
    		case CatTraits.FavouriteToy:
    			{
    				return kitty.favouriteToys;
    			}
    		default:
    			{
    				return null;
    			}
    	}
    }

    public List<CatTraits> GetCatTraits(List<CatTraits> omit = null)
    {
    	List<CatTraits> traits = new List<CatTraits>();
    	// Walks the enum in declaration order and leaves out any trait in the omit list; a null
    	// omit list keeps all five.
    	foreach (CatTraits t in Enum.GetValues(typeof(CatTraits)))
        {
        	if(omit != null && omit.Contains(t))
        	{
        		continue;
        	}

        	traits.Add(t);
        }

        return traits;
    }
}
