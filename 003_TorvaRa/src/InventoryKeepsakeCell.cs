/*
 * Displays either a collectable keepsake or a stored photo thumbnail in one cell type. Configure
 * and ConfigurePhoto each set one selection delegate and clear the other, so a cell reports either
 * the item or the photo position, never both. Photos are loaded from disk in a coroutine, shrunk
 * to a quarter size and wrapped in a sprite. ShowItemImage swaps between the item image and the
 * found object.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class InventoryKeepsakeCell : InventoryShopPanelCell
{
	public delegate void OnCellItemSelectedDelegate(CollectableItem item);
	protected OnCellItemSelectedDelegate cellItemSelectedDelegate;

	public delegate void OnCellPhotoSelectedDelegate(int position);
	protected OnCellPhotoSelectedDelegate cellPhotoSelectedDelegate;

	[SerializeField]
	private GameObject found;

	private CollectableItem item;
	private int position;

	public override void OnCellSelected()
	{
		if(cellSelectedDelegate != null)
			cellSelectedDelegate();
		if (cellItemSelectedDelegate != null)
			cellItemSelectedDelegate(item);
		if (cellPhotoSelectedDelegate != null)
			cellPhotoSelectedDelegate(position);
	}
	
	public void Configure(CollectableItem collectable, OnCellItemSelectedDelegate cellSelected)
	{
		item = collectable;
		// The position is reset so a cell reused from photo mode does not keep a stale index.
		position = 0;

		cellPhotoSelectedDelegate = null;
		cellItemSelectedDelegate = cellSelected;

		SetItemImage(ManagedSprite.GetParameterWrapper(collectable, true, SpriteManager.TransparentSprite));
		// Locked or missing collectables show the found object instead of the item image.
		ShowItemImage( collectable != null && collectable.Unlocked );
	}
	
	public void ConfigurePhoto(int position, OnCellPhotoSelectedDelegate cellSelected)
	{
		this.item = null;
		this.position = position;

		cellItemSelectedDelegate = null;
		cellPhotoSelectedDelegate = cellSelected;

		// The image is hidden and cleared before loading, so an empty path or missing file leaves
		// the cell showing the found object.
		ShowItemImage(false);
		SetItemImageAsTransparent();

		string path = PhotoUtils.Instance.StoredPath(position, PhotoUtils.PhotoType.Thumbnail);
		if (string.IsNullOrEmpty(path) == false)
        {
			StartCoroutine(LoadFile(path));
		} 
    }

	private IEnumerator LoadFile(string file)
    {
		bool fileExists = File.Exists(file);
		if (fileExists == true)
        {
			// The 0x0 texture is resized by LoadImage to the decoded file's dimensions.
			Texture2D tex = new Texture2D(0, 0, TextureFormat.RGBA32, false);
			tex.LoadImage(File.ReadAllBytes(file));			
			// The sprite rect is a quarter of tex's width and height, e.g. a 400x300 thumbnail
			// gives a 100x75 rect centred on its pivot.
			SetItemImage(new ManagedSprite.ParameterWrapper(Sprite.Create(TorvaRa.MKExtensions.ResizeTexture(tex, TorvaRa.MKExtensions.ImageFilterMode.Average, 0.25f),
				new Rect(0.0f, 0.0f, tex.width * 0.25f, tex.height * 0.25f), new Vector2(0.5f, 0.5f)), 
				ManagedSprite.LoadOrigins.Texture));
			Destroy(tex);
		}
		ShowItemImage(fileExists);
		// All work runs synchronously before this single yield, on the coroutine's first step.
		yield return null;
    }

	/// <summary>
	/// The item image and the found object are always set to opposite states.
	/// </summary>
	private void ShowItemImage(bool show = true)
	{
		if(itemImage != null)
			itemImage.gameObject.SetActive(show);
		if(found != null)
			found.gameObject.SetActive(!show);
	}
}
