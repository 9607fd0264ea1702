/*
 * Base for a component of type T that shows a sprite, routing every change through one
 * ManagedSprite so that the previous sprite is released according to its origin. Subclasses read
 * and write the component's sprite, and the ManagedSprite calls back into them when a sprite is
 * set or cleared.
 */
using UnityEngine;

[System.Serializable] 
public abstract class ManagedSprite<T> where T : UnityEngine.Object
{

	[SerializeField]
	protected T spriteComponent;
	public T Component
	{
		get
		{
			return spriteComponent;
		}
	}
	protected abstract Sprite GetComponentSprite ();
	
	protected abstract bool SetComponentSprite (Sprite sprite);
	
	[HeaderAttribute("Management Options")]
	[SerializeField]
	private ManagedSprite managedSprite;
	/// <summary>
	/// Delegates are attached only when this getter creates the instance. An instance already in
	/// the field is returned without them.
	/// </summary>
	private ManagedSprite ManagedSpriteProperty
	{
		get
		{
			if (managedSprite == null)
			{
				managedSprite = new ManagedSprite();
				ManagedSpriteProperty.SetOnClearSpriteDelegate(ClearComponentSprite);
				ManagedSpriteProperty.SetOnSpriteSetDelegate(SetComponentSprite);
			}
			return managedSprite;
		}
	}
	/// <summary>
	/// Uses the field, not the lazy property, so it never creates the ManagedSprite.
	/// </summary>
	public Sprite FallbackSprite
	{
		get
		{
			return managedSprite.FallBackSprite;
		}
		set
		{
			managedSprite.FallBackSprite = value;
		}
	}

	public bool SetSprite (Sprite sprite, ManagedSprite.LoadOrigins loadOrigin = ManagedSprite.LoadOrigins.Preloaded, Sprite fallbackSprite = null)
	{
		// Without a component nothing is stored or released, and false is returned.
		if (Component == null)
		{
			return false;
		}
		
		return ManagedSpriteProperty.SetSprite(sprite, loadOrigin, fallbackSprite);
	}
	public bool SetSprite (string resourcePath, Sprite fallbackSprite = null)
	{
		if (Component == null)
		{
			return false;
		}
		
		return ManagedSpriteProperty.SetSprite(resourcePath, fallbackSprite);
	}
	public bool SetSprite (string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate, SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
	{
		if (Component == null)
		{
			return false;
		}

		return ManagedSpriteProperty.SetSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed, fallbackSprite);
	}
	public bool SetSprite (ManagedSprite.ParameterWrapper managedSpriteWrapper)
	{
		if (Component == null)
		{
			return false;
		}
		return SetSprite(managedSpriteWrapper.sprite, managedSpriteWrapper.loadOrigin, managedSpriteWrapper.fallbackSprite);
	}

	~ManagedSprite ()
	{
		managedSprite = null;
	}

	/// <summary>
	/// Called before ManagedSprite forgets the old sprite, so Compare still sees it. If the
	/// component now shows another sprite, false is returned and the component is left alone. On a
	/// match, a CleanUp call returns true without changing the component, while any other call sets
	/// the component's sprite to null.
	/// </summary>
	private bool ClearComponentSprite (bool onCleanUp = false)
	{
		if (onCleanUp)
		{
			 if (!ManagedSprite.Compare(managedSprite, GetComponentSprite()))  // sprite changed
			{
				return false;
			}
		}
		else
		{
			if (!ManagedSprite.Compare(ManagedSpriteProperty, GetComponentSprite()))  // sprite changed
			{
				return false;
			}

			return SetComponentSprite(null);
		}

		return true;
	}
}
