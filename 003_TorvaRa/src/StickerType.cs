/// <summary>
/// Sticker group of a StickerItem; its name is the translation key segment of TypeName. The
/// groups themselves live in the sticker assets.
/// </summary>
public enum StickerType
{
}
