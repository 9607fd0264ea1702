/*
 * Sticker asset that pairs a type and ID with a translated type name and a sprite loaded from
 * Stickers/<stickerId> on each access.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Sticker Item.asset", menuName = "KittyKeeper/StickerItems/Sticker")]
public class StickerItem : ScriptableObject
{
    [SerializeField]
    private StickerType type;
    [SerializeField]
    private string stickerId;

    public StickerType Type => type;
    public string TypeName => Translation.Get("Stickers/Type/{0}", type.ToString());
    public string StickerId => stickerId;
    public Sprite Sprite => SpriteManager.GetResourceSprite("Stickers/" + stickerId);
}
