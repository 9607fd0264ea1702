/*
 * Tracks one sprite shown by a component, remembering where it came from so that it can be
 * released the right way when it is replaced or cleaned up. It also puts a fallback in place when
 * a requested sprite is missing. Every SetSprite overload ends in the first one. That method runs
 * any pending fallback reset, records the fallback and tries the fallback path for a null sprite.
 * It then clears the previous sprite through ClearSprite and hands the new one to the owner
 * through the sprite-set delegate. Once the static CleanUp has run on an instance holding a
 * sprite, further SetSprite calls store nothing. The static GetParameterWrapper overloads turn
 * game items into a sprite, origin and fallback triple for SetSprite(ParameterWrapper).
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class ManagedSprite
{
	/// <summary>
	/// Carries the three arguments of the main SetSprite, so a sprite can be chosen in one place
	/// and applied later. Nothing is checked here, so a null sprite is passed on and handled by the
	/// fallback path in SetSprite.
	/// </summary>
	public struct ParameterWrapper
	{
		public Sprite sprite;
		public LoadOrigins loadOrigin;
		public Sprite fallbackSprite;

		public ParameterWrapper(Sprite sprite, LoadOrigins loadOrigin = LoadOrigins.Preloaded, Sprite fallbackSprite = null)
		{
			this.sprite = sprite;
			this.loadOrigin = loadOrigin;
			this.fallbackSprite = fallbackSprite;
		}
		/// <summary>
		/// Calls SpriteManager.GetResourceSprite as soon as the wrapper is built, even if the
		/// wrapper never reaches SetSprite. The origin is Resources, so a later ClearSprite hands
		/// the sprite back to SpriteManager.
		/// </summary>
		public ParameterWrapper (string resourcePath, Sprite fallbackSprite = null)
		{
			this.sprite = SpriteManager.GetResourceSprite(resourcePath);
			this.loadOrigin = LoadOrigins.Resources;
			this.fallbackSprite = fallbackSprite;
		}
	}

	/// <summary>
	/// Decides how ClearSprite disposes of a sprite. Resources goes back to SpriteManager, Texture
	/// has its texture destroyed, and Preloaded or None are only dropped. None is also not among
	/// the fallback conditions, so a null sprite with that origin gets no fallback.
	/// </summary>
	public enum LoadOrigins
	{
		None = 0,
		Resources,
		Texture,
		Preloaded
	}
	
	/// <summary>
	/// Set by SetFallbackSprite from whatever fallback sprite it is given, and read by
	/// UseFallbackSprite to choose between the transparent sprite and the stored fallback.
	/// </summary>
	public enum SpriteFallbackTypes
	{
		None = 0,
		Transparent,
		Other
	}

	/// <summary>
	/// Called by ClearSprite before the old sprite is released. The flag is true only when the
	/// static CleanUp started the clear. A false return makes ClearSprite call the failure
	/// delegate, if one is set.
	/// </summary>
	public delegate bool OnClearSprite (bool onCleanup = false);
	private OnClearSprite onClearSprite;

	public delegate void OnClearSpriteFailed ();
	private OnClearSpriteFailed onClearSpriteFailed;

	/// <summary>
	/// Called last in the main SetSprite with the sprite just stored. Its return value becomes that
	/// SetSprite's result, so with no delegate set SetSprite returns false even though the sprite
	/// was stored.
	/// </summary>
	public delegate bool OnSpriteSet (Sprite sprite);
	private OnSpriteSet onSpriteSet;

	/// <summary>
	/// Holds CleanUpFallbackSprite between calls, so the fallback given to one SetSprite is reset
	/// at the start of the next one.
	/// </summary>
	private delegate void OnFallbackCleanup ();
	private OnFallbackCleanup onFallbackCleanUp;
	
	public void SetOnClearSpriteDelegate (OnClearSprite onClearSprite)
	{
		this.onClearSprite = onClearSprite;
	}
	public bool HasOnClearSpriteDelegate
	{
		get
		{
			return onClearSprite != null;
		}
	}
	public void SetOnClearSpriteFailedDelegate (OnClearSpriteFailed onClearSpriteFailed)
	{
		this.onClearSpriteFailed = onClearSpriteFailed;
	}
	public bool HasOnClearSpriteFailedDelegate
	{
		get
		{
			return onClearSpriteFailed != null;
		}
	}
	public void SetOnSpriteSetDelegate (OnSpriteSet onSpriteSet)
	{
		this.onSpriteSet = onSpriteSet;
	}
	public bool HasOnSpriteSetDelegate
	{
		get
		{
			return onSpriteSet != null;
		}
	}
	
	/// <summary>
	/// FormerlySerializedAs lets values saved under the older field name load into this field.
	/// </summary>
	[SerializeField] [FormerlySerializedAs("spriteFallback")]
	protected SpriteFallbackTypes spriteFallbackType;

	/// <summary>
	/// Both directions go through the virtual pair, so setting a value also recomputes
	/// spriteFallbackType.
	/// </summary>
	public Sprite FallBackSprite
	{
		get
		{
			return GetFallbackSprite();
		}
		set
		{
			SetFallbackSprite(value);
		}
	}
	/// <summary>
	/// Virtual so a subclass can supply another transparent sprite. SetFallbackSprite and
	/// UseFallbackSprite read it through this property, while SetSpriteAsTransparent, the fallback
	/// case in UseFallbackSprite and the wrapper builders use SpriteManager.TransparentSprite
	/// directly.
	/// </summary>
	protected virtual Sprite TransparentSprite
	{
		get
		{
			return SpriteManager.TransparentSprite;
		}
	}

	private Sprite loadedSprite;
	private LoadOrigins loadOrigin;
	/// <summary>
	/// Cached when the sprite is set, because CleanUpResource and CleanUpTexture leave packed
	/// sprites alone.
	/// </summary>
	private bool spriteIsPacked = false;
	/// <summary>
	/// Set only by the static CleanUp, and only when a sprite was loaded. From then on SetSprite
	/// stores nothing.
	/// </summary>
	private bool cleanUpCalled = false;
	
	private Sprite fallbackSprite;
	private System.Collections.Generic.HashSet<LoadOrigins> fallbackConditions;
	public ManagedSprite ()
	{
		// Every origin except None qualifies for a fallback, and none of the shown code changes
		// the set afterwards.
		System.Collections.Generic.HashSet<LoadOrigins> loadOrigins = new System.Collections.Generic.HashSet<LoadOrigins>();
		loadOrigins.Add(LoadOrigins.Resources);
		loadOrigins.Add(LoadOrigins.Texture);
		loadOrigins.Add(LoadOrigins.Preloaded);
		this.fallbackConditions = loadOrigins;
	}

	/// <summary>
	/// Compares by reference with the stored sprite. ManagedSprite&lt;T&gt; uses it to check that
	/// the component still shows the sprite this instance set. managedSprite must not be null.
	/// </summary>
	public static bool Compare (ManagedSprite managedSprite, Sprite sprite)
	{
		return managedSprite.loadedSprite == sprite;
	}
	public bool SetSprite (Sprite sprite, LoadOrigins loadOrigin = LoadOrigins.Preloaded, Sprite fallbackSprite = null)
	{
		// After CleanUp the instance stores nothing more. A Resources or Texture sprite passed in
		// now is released at once through a throwaway instance carrying that sprite and origin.
		// The throwaway has no delegates, so no component is touched.
		if (cleanUpCalled)
		{
			if (loadOrigin == LoadOrigins.Resources || loadOrigin ==  LoadOrigins.Texture)
			{
				CleanUp(new ManagedSprite()
				{
					loadedSprite = sprite,
					loadOrigin = loadOrigin
				});
			}
			return false;
		}
			
		bool result = false;
		
		// Runs the reset queued by the previous call that had a fallback, before this call's
		// fallback is recorded below.
		if (onFallbackCleanUp != null)
		{
			onFallbackCleanUp();
			onFallbackCleanUp = null;
		}
		
		// Records this call's fallback, and with it the fallback type, before the null check so
		// that UseFallbackSprite sees it. A null fallback still selects Transparent when a
		// transparent sprite exists.
		SetFallbackSprite(fallbackSprite);

		if (sprite == null)
		{
			// The fallback path calls SetSprite again with a substitute, which clears the old
			// sprite and notifies the owner itself; this call then returns false because the
			// requested sprite was not set. Example: SetSprite(null, Resources, X), with X a plain
			// sprite, sets the type to Other. UseFallbackSprite then calls SetSprite(X, Preloaded,
			// TransparentSprite), which stores X.
			result = UseFallbackSprite(loadOrigin);
			
			if (result)
			{
				return false;
			}
		}
		
		// The old sprite is still stored while ClearSprite runs, so the clear delegate can compare
		// the component against it. Nothing is cleared when no sprite is held yet, so the first
		// set never calls the clear delegate.
		if (loadedSprite != null)
		{
			ClearSprite();
		}
		
		// Queues a reset of the fallback for the next SetSprite, so a fallback given to this call
		// does not stay in force for later sprites.
		if (fallbackSprite != null)
		{
			onFallbackCleanUp = CleanUpFallbackSprite;
		}
		
		// Reached when the sprite is null and no fallback could be applied. The previous sprite
		// has already been cleared above, so the holder ends up with nothing stored.
		if (sprite == null && !result)
		{
			if (Utils.DebugSelectionManager.ShowMyDebug(Utils.DebuggerId.Reece))
			{
				Debug.LogError("All Attempts to set a sprite for ManagedImage have failed. Please check SpriteManager.TransparentSprite is returning a valid fallback sprite so this does not occur!");
			}
			return false;
		}

		this.loadOrigin = loadOrigin;
		
		this.loadedSprite = sprite;
		this.spriteIsPacked = sprite != null && sprite.packed;
		
		return onSpriteSet != null && onSpriteSet(sprite);
	}
	public bool SetSprite (string resourcePath, Sprite fallbackSprite = null)
	{
		return SetSprite(LoadResourceSprite(resourcePath), LoadOrigins.Resources, fallbackSprite);
	}
	public bool SetSprite (string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate, SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
	{
		bool result = false;
		
		Sprite sprite = SpriteManager.CreateSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed, fallbackSprite);
			
		// Only a non-null result that differs from the given fallback is tagged Texture, and so
		// has its texture destroyed later. Otherwise it goes in as Preloaded: a null result takes
		// the fallback path, and a returned fallback is never destroyed.
		if (sprite != fallbackSprite && sprite != null)
		{
			result = SetSprite(sprite, LoadOrigins.Texture, fallbackSprite);
		}
		else
		{
			result = SetSprite(sprite, LoadOrigins.Preloaded, fallbackSprite);
		}
		
		return result;
	}
	public bool SetSprite (ManagedSprite.ParameterWrapper managedSpriteWrapper)
	{
		return SetSprite(managedSpriteWrapper.sprite, managedSpriteWrapper.loadOrigin, managedSpriteWrapper.fallbackSprite);
	}
	
	/// <summary>
	/// Origin Preloaded means the transparent sprite is only dropped, never released, when it is
	/// replaced.
	/// </summary>
	public bool SetSpriteAsTransparent ()
	{
		return SetSprite(SpriteManager.TransparentSprite, LoadOrigins.Preloaded, null);
	}
	
	private void CleanUpFallbackSprite ()
	{
		SetFallbackSprite(null);
	}
	
	/// <summary>
	/// Notifies the owner, releases the held sprite according to its origin and resets the stored
	/// state. The result reports whether a Resources or Texture sprite was released (false when it
	/// was packed) and is true for other origins. Only CleanUp passes it on.
	/// </summary>
	private bool ClearSprite (bool onCleanUp = false)
	{
		bool cleanupResource = false;
		bool cleanupTexture = false;
		
		if (onClearSprite != null)
		{
			bool callOnClearSpriteSprite = onClearSprite(onCleanUp);
			
			if (!callOnClearSpriteSprite && onClearSpriteFailed != null)
			{
				onClearSpriteFailed();
			}
		}
		
		// Both are called, but each returns false at once unless loadOrigin matches it, so at most
		// one of them releases anything.
		cleanupResource = CleanUpResource();
		cleanupTexture = CleanUpTexture();

		// Saved before the reset because the result below depends on the outgoing origin.
		LoadOrigins previousLoadOrigin = loadOrigin;
		
		loadOrigin = LoadOrigins.None;
		loadedSprite = null;
		spriteIsPacked = false;

		switch (previousLoadOrigin)
		{
		case LoadOrigins.Resources:
			return cleanupResource;
		case LoadOrigins.Texture:
			return cleanupTexture;
		default:
			return true;
		}
	}
	
	/// <summary>
	/// Hands a non-packed Resources sprite back to SpriteManager. A null sprite is skipped inside
	/// ReleaseResourceSprite, but this still reports true.
	/// </summary>
	private bool CleanUpResource ()
	{
		if (loadOrigin != LoadOrigins.Resources)
		{
			return false;
		}

		if (spriteIsPacked)
		{
			return false;
		}
		
		ReleaseResourceSprite(loadedSprite, spriteIsPacked);
		return true;
	}
	
	/// <summary>
	/// Destroys only the texture behind a non-packed Texture sprite, not the Sprite object itself.
	/// Returns true even when there was no texture to destroy.
	/// </summary>
	private bool CleanUpTexture ()
	{
		if (loadOrigin != LoadOrigins.Texture)
		{
			return false;
		}
		
		if (spriteIsPacked)
		{
			return false;
		}
		
		if (loadedSprite != null && loadedSprite.texture != null)
		{
			UnityEngine.Object.Destroy(loadedSprite.texture);
		}

		return true;
	}
	
	/// <summary>
	/// Final release for an instance. With a sprite held, it marks the instance as cleaned up and
	/// clears with the cleanup flag, returning ClearSprite's result. With a null instance or no
	/// sprite it returns false, and the instance stays usable because cleanUpCalled stays false.
	/// </summary>
	public static bool CleanUp (ManagedSprite managedSprite)
	{
		if (managedSprite != null)
		{
			if (managedSprite.loadedSprite != null)
			{
				managedSprite.cleanUpCalled = true;
				return managedSprite.ClearSprite(true);
			}
		}
		
		return false;
	}

	private static Sprite LoadResourceSprite (string resourcePath)
	{
		Sprite sprite = SpriteManager.GetResourceSprite(resourcePath);
		
		return sprite;
	}
	
	private static void ReleaseResourceSprite (Sprite sprite, bool packed)
	{
		if (sprite == null)
		{
			return;
		}
		
		SpriteManager.ReleaseResourceSprite(sprite, packed);
	}
	
	private bool ShouldUseFallback (LoadOrigins loadOrigins)
	{
		return fallbackConditions.Contains(loadOrigins);
	}
	/// <summary>
	/// Returns true when a substitute was passed to SetSprite, whatever that nested call returned.
	/// Transparent uses origin None, so the substitute is never released on clear. Other sets the
	/// stored fallback again as Preloaded, with the transparent sprite as its own fallback.
	/// </summary>
	protected bool UseFallbackSprite (LoadOrigins loadOrigins)
	{
		if (!ShouldUseFallback(loadOrigins))
		{
			return false;
		}
		
		switch (spriteFallbackType)
		{
		case SpriteFallbackTypes.Transparent:
		{
			if (TransparentSprite != null)
			{
				SetSprite(TransparentSprite, LoadOrigins.None, null);
				return true;
			}
			return false;
		}
		case SpriteFallbackTypes.Other:
		{
			if (fallbackSprite != null)
			{
				SetSprite(fallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
				return true;
			}
			return false;
		}
		case SpriteFallbackTypes.None:
		default:
		{
			return false;
		}
		}
	}

	/// <summary>
	/// A sprite SpriteManager reports as transparent gives Transparent. Null gives Transparent when
	/// TransparentSprite exists and None otherwise. Any other sprite gives Other. Always returns
	/// true.
	/// </summary>
	protected virtual bool SetFallbackSprite (Sprite fallbackSprite)
	{
		if (SpriteManager.IsTransparent(fallbackSprite))
		{
			spriteFallbackType = SpriteFallbackTypes.Transparent;
		}
		else if (fallbackSprite == null)
		{
			if (TransparentSprite != null)
			{
				spriteFallbackType = SpriteFallbackTypes.Transparent;
			}
			else
			{
				spriteFallbackType = SpriteFallbackTypes.None;
			}
		}
		else
		{
			spriteFallbackType = SpriteFallbackTypes.Other;
		}
		
		this.fallbackSprite = fallbackSprite;

		return true;
	}
	protected virtual Sprite GetFallbackSprite ()
	{
		return fallbackSprite;
	}
	
	/// <summary>
	/// Return the assigned fallbackSprite after checking if it is null and returning the TransparentSprite in that case
	/// </summary>
	public static Sprite GetSafeFallback(Sprite fallbackSprite = null)
	{
		return fallbackSprite != null ? fallbackSprite : SpriteManager.TransparentSprite;
	}
	
	// Raw Data
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (string resourcePath, Sprite fallbackSprite = null)
	{
		return new ManagedSprite.ParameterWrapper(resourcePath, fallbackSprite);
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper(string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate, SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
	{
		// Unlike the instance SetSprite with a data path, this passes the safe fallback to
		// CreateSprite, so with no caller fallback a returned transparent sprite counts as a
		// failure. On failure the wrapper carries the safe fallback as a Preloaded sprite. On
		// success it keeps the caller's original, possibly null, fallback.
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		Sprite sprite = SpriteManager.CreateSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed, safeFallbackSprite);
		
		if (sprite != safeFallbackSprite && sprite != null)
		{
			return new ManagedSprite.ParameterWrapper(sprite, LoadOrigins.Texture, fallbackSprite);
		}
		else
		{
			return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
		}
	}
	
	// ShopItem
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (ShopItem shopItem, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		// The item overloads take a resource path from the item and go through the path overload,
		// so the sprite is loaded when the wrapper is built. Most first replace a null fallback
		// with the transparent sprite. The MaterialItem, LocationItem, rarity and gift box
		// overloads pass the fallback as given.
		return GetParameterWrapper(shopItem.GetSpriteResourcePath(thumbnail), GetSafeFallback(fallbackSprite));
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (ShopHatItem shopHatItem, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(shopHatItem.GetSpriteResourcePath(thumbnail), GetSafeFallback(fallbackSprite));
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (TreatItem treatItem, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(treatItem.ImageResourcePath, GetSafeFallback(fallbackSprite));
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (TreatItem treatItem, int packIndex, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(treatItem.GetSpriteResourcePathForTreatPack(packIndex), GetSafeFallback(fallbackSprite));
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (MaterialItem hardwareItem, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(hardwareItem.ImageResourcePath, fallbackSprite);
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (CollectableItem collectable, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(collectable.GetSpriteResourcePath(thumbnail), GetSafeFallback(fallbackSprite));
	}
	
	// KittyItem
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KittyItem kittyItem, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		
		// The kitty's own attributes are used when present. Otherwise the unknown-cat silhouette
		// is used, but only if the caller gave no fallback and PlayerKitties exists. Failing both,
		// the safe fallback is returned as a Preloaded sprite.
		if (kittyItem != null && kittyItem.Attributes != null)
		{
			return GetParameterWrapper(kittyItem.Attributes, thumbnail, safeFallbackSprite);
		}
		else if (fallbackSprite == null && PlayerKitties.Instance != null)
		{
			return GetParameterWrapper(PlayerKitties.UnknownCatSilhouetteSpriteResourcePath, safeFallbackSprite);
		}
		Debug.Log("== Managed Sprite == GetParameterWrapper is not configured for this type of KittyItem. setting sprite to transparent");
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
	}
	private static LoadOrigins GetLoadOrigins (KittyItem kittyAttributes)
	{
		return GetLoadOrigins(kittyAttributes.Attributes);
	}
	/// <summary>
	/// Null gives Preloaded, which the attributes overload treats as unconfigured. Common rarity,
	/// or a kitty that KittyManager marks as an adventures kitty, gives Texture. Every other kitty
	/// gives Resources.
	/// </summary>
	private static LoadOrigins GetLoadOrigins (CustomKittyAttributes customKittyAttributes)
	{
		if (customKittyAttributes == null)
		{
			Debug.Log("== ManagedSprite == unable to ket load origins for kittyAttributes");
			return LoadOrigins.Preloaded;
		}
		
		if (customKittyAttributes.rarity == KittyController.Rarity.Common || KittyManager.Instance.IsAdventuresKitty(customKittyAttributes.catId))
		{
			return LoadOrigins.Texture;
		}
		return LoadOrigins.Resources;
	}
	
	// KittyCard
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KittyCard kittyCard, bool isOverlay = false, bool smallOverlay = false, bool useFound = false, bool found = false, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);

		// Without KittyCardManager the safe fallback is returned. With no overlay the card art is
		// used. An overlay uses the card's own category unless useFound is set and found is false.
		// Example: isOverlay true, useFound true and found false gives the Unknown category
		// overlay.
		if (KittyCardManager.Instance != null)
		{
			if (!isOverlay)
			{
				return GetParameterWrapper(KittyCardManager.GetKittyCardSpriteResourcePath(kittyCard), safeFallbackSprite);
			}
			else if(!useFound || (useFound && found))
			{
				return GetParameterWrapper(KittyCardManager.GetKittyCardCategoryOverlaySpriteResourcePath(kittyCard.category, smallOverlay), safeFallbackSprite);
			}
			else
			{
				return GetParameterWrapper(KittyCardManager.GetKittyCardCategoryOverlaySpriteResourcePath(KittyCardManager.KittyCardCategory.Unknown, smallOverlay), safeFallbackSprite);
			}
		}
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
	}
	
	// KittyChest
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KittyChestsManager.KittyChestItem kittyChestItem, bool open = false, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(kittyChestItem.chestType, open, fallbackSprite);
	}
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KittyChestsManager.KittyChestType kittyChestType, bool open = false, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		
		if (KittyChestsManager.Instance != null)
		{
			return GetParameterWrapper(KittyChestsManager.Instance.GetSpriteResourcePathForChestType(kittyChestType, open), safeFallbackSprite);
		}
		// Here the safe fallback is tagged Resources, so when it is cleared ClearSprite hands it
		// to ReleaseResourceSprite unless it is packed.
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Resources, SpriteManager.TransparentSprite);
	}
	
	// Location
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (LocationItem locationItem, bool zoomed = false, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(locationItem.MapIconSpriteResourcePath(zoomed), fallbackSprite);
	}
	
	// CharacterItem
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (CharacterItem characterItem, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		
		if (characterItem != null)
		{
			return GetParameterWrapper(characterItem.GetSpriteResourcePath(thumbnail), safeFallbackSprite);
		}
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
	}
	
	// KeepsakeItem
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KeepsakeItem keepsakeItem, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(keepsakeItem.GetSpriteResourcePath(thumbnail), GetSafeFallback(fallbackSprite));
	}
	
	// CustomKittyAttributes
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (CustomKittyAttributes customKittyAttributes, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		
		if (customKittyAttributes != null)
		{
			// Resources loads the attributes' resource path. Texture builds the sprite from a
			// texture path and size through the data-path overload, whose failure callback asks
			// KittyGenerator to save this kitty's image. Preloaded and None fall through to the
			// logs and the fallback wrapper below.
			switch (GetLoadOrigins(customKittyAttributes))
			{
			case LoadOrigins.Resources:
				return GetParameterWrapper(customKittyAttributes.GetSpriteResourcePath(thumbnail), safeFallbackSprite);
			case LoadOrigins.Texture:
				
				string catId = customKittyAttributes.catId;

				return GetParameterWrapper(customKittyAttributes.GetSpriteTexturePath(thumbnail), customKittyAttributes.GetSpriteTextureSize(thumbnail), 
				delegate ()
					{
					},
				delegate ()
					{
						KittyGenerator.Instance.SaveCatImage(customKittyAttributes);
					},
				safeFallbackSprite);
			case LoadOrigins.Preloaded:
			case LoadOrigins.None:
			default:
				break;
			}
		}
		else
		{
			// A null attributes object logs this message and also the one below before the
			// fallback wrapper is returned.
			Debug.Log("== Managed Sprite == CustomKittyAttribute is null. Setting sprite to transparent");
		}
		Debug.Log("== Managed Sprite == GetParameterWrapper is not configured for this type of CustomKittyAttribute. Setting sprite to transparent");
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
	}
	
	// KittyQuest
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KittyQuest kittyQuest, bool thumbnail = false, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		
		// Quick quests use Jude when PlayerKitties exists; otherwise the error is logged and the
		// quest goes on to the giver checks. Daily quests use one fixed resource. Other quests
		// follow the quest giver: a character found by CharacterManager, or a cat's custom
		// attributes when PlayerKitties exists.
		if (kittyQuest != null)
		{
			if (kittyQuest.QuestClass == KittyQuest.QuestClasses.Quick)
			{
				if (PlayerKitties.Instance != null)
				{
					return GetParameterWrapper(PlayerKitties.Instance.Jude, thumbnail, safeFallbackSprite);
				}
				else
				{
					Debug.LogError(string.Format("Unable load PlayerKitties.Intance for Quick Quest. Attempting to use fallbacks"));
				}
			}
			if (kittyQuest.QuestClass == KittyQuest.QuestClasses.Daily)
			{
				return GetParameterWrapper("Quests/Quest_Daily", safeFallbackSprite);
			}
			else
			{
				switch (kittyQuest.QuestGiver.type)
				{
				case KittyQuest.QuestGiverItem.QuestGiverType.Character:
					CharacterItem characterItem = CharacterManager.GetCharacter(kittyQuest.QuestGiver.identifier);
					if (characterItem != null)
					{
						return GetParameterWrapper(characterItem, thumbnail, safeFallbackSprite);
					}
					else
					{
						Debug.LogError(string.Format("Unable to locate character: {0}", kittyQuest.QuestGiver.identifier));
					}
					break;
				case KittyQuest.QuestGiverItem.QuestGiverType.Cat:
					if (PlayerKitties.Instance != null)
					{
						if (kittyQuest.QuestClass != KittyQuest.QuestClasses.Quick)
						{
							CustomKittyAttributes customKittyAttributes = PlayerKitties.GetCustomKittyAttributes(kittyQuest.QuestGiver.identifier);
							if (customKittyAttributes != null)
							{
								return GetParameterWrapper(customKittyAttributes, thumbnail, safeFallbackSprite);
							}
							else
							{
								Debug.LogError(string.Format("Unable load CustomKittyAttributes for Cat Character Quest. Attempting to use Jude then fallbacks"));
							}
						}
					}
					else
					{
						Debug.LogError("Unable load PlayerKitties.Intance for Cat Character Quest. Attempting to use fallbacks");
					}
					break;
				}
			}
		}
		else
		{
			Debug.LogError("Invalid KittyQuest. Attempting to use fallbacks");
		}
		
		// Jude is the last named choice and is tried only when the caller supplied no fallback.
		// Otherwise the safe fallback is returned.
		if (fallbackSprite == null && PlayerKitties.Instance != null)
		{
			return GetParameterWrapper(PlayerKitties.Instance.Jude, thumbnail, safeFallbackSprite);
		}
		else
		{
			Debug.LogError("Unable get Parameter Wrapper for KittyQuest. Attempting to use fallbacks");
		}
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
	}
	
	// CustomKittyAttributes Rarity
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (KittyController.Rarity rarity, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(KittyController.GetRarityBadgeImageResourcePath(rarity), fallbackSprite);
	}
	
	// LuckySpinReward
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (LuckySpinManager.LuckySpinReward reward, Sprite fallbackSprite = null)
	{
		Sprite safeFallbackSprite = GetSafeFallback(fallbackSprite);
		
		switch (reward.type)
		{
		case LuckySpinManager.LuckySpinRewardType.Gift:
		{
			// Range with int bounds excludes 100, so the values 0 to 49 out of 0 to 99 give an
			// even chance of the silhouette. Each call can pick a different image for the same
			// reward.
			if (UnityEngine.Random.Range(0, 100) < 50)
			{
				return GetParameterWrapper(PlayerKitties.UnknownCatSilhouetteSpriteResourcePath, safeFallbackSprite);
			}
			return GetParameterWrapper(ItemManager.GetShopItem(reward.identifier), true, safeFallbackSprite);
		}
		case LuckySpinManager.LuckySpinRewardType.Cat:
		{
			return GetParameterWrapper(PlayerKitties.UnknownCatSilhouetteSpriteResourcePath, safeFallbackSprite);
		}
		case LuckySpinManager.LuckySpinRewardType.Furniture:
		{
			return GetParameterWrapper(ItemManager.GetShopItem(reward.identifier), true, safeFallbackSprite);
		}
		case LuckySpinManager.LuckySpinRewardType.Coins:
		{
			// Coins and gems use sprites preloaded by name, with the safe fallback as the
			// wrapper's fallback rather than TransparentSprite.
			Sprite sprite = SpriteManager.GetPreloadedSprite("MainCoin");
			return new ManagedSprite.ParameterWrapper(sprite, LoadOrigins.Preloaded, safeFallbackSprite);
		}
		case LuckySpinManager.LuckySpinRewardType.Gems:
		{
			Sprite sprite = SpriteManager.GetPreloadedSprite("MainGem");
			return new ManagedSprite.ParameterWrapper(sprite, LoadOrigins.Preloaded, safeFallbackSprite);
		}
		case LuckySpinManager.LuckySpinRewardType.Hardware:
		{
			if (HardwareManager.Instance != null)
			{
				return GetParameterWrapper(HardwareManager.Instance.GetHardwareItem(reward.identifier), safeFallbackSprite);
			}
			// Hardware and treat rewards fall through to the error below when their manager is
			// missing, as do reward types not listed here.
			break;
		}
		case LuckySpinManager.LuckySpinRewardType.Treats:
		{
			if (TreatsManager.Instance != null)
			{
				return GetParameterWrapper(TreatsManager.Instance.GetTreatWithName(reward.identifier), safeFallbackSprite);
			}
			break;
		}
		}
		Debug.LogError("Unable get Parameter Wrapper for LuckySpinReward. Attempting to use fallbacks");
		return new ManagedSprite.ParameterWrapper(safeFallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
	}
	
	// StickerItem
	public static ManagedSprite.ParameterWrapper GetParameterWrapper (StickerItem stickerItem, Sprite fallbackSprite = null)
	{
		// The sticker's Sprite is used as it is and nothing is loaded here. It is still tagged
		// Resources, so clearing it later hands it to ReleaseResourceSprite unless it is packed. A
		// null sticker gives a null sprite, which SetSprite sends down its fallback path.
		return new ManagedSprite.ParameterWrapper(stickerItem != null ? stickerItem.Sprite : null, LoadOrigins.Resources, fallbackSprite);
	}
	
	// GiftBox
	public static ManagedSprite.ParameterWrapper GetParameterWrapper(KittyAdventuresGiftBox kittyAdventuresGiftBox, Sprite fallbackSprite = null)
	{
		return GetParameterWrapper(kittyAdventuresGiftBox != null ? kittyAdventuresGiftBox.SpriteResourcePath : string.Empty, fallbackSprite);
	}
}
