/*
 * Asset holding a theme pack's id, title, icon sprite and splash name, all set through
 * serialization.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New ThemePack.asset", menuName = "KittyKeeper/ThemePacks/ThemePack")]
public class ThemePack : ScriptableObject
{
    [SerializeField] private string id;
    [SerializeField] private string title;
    [SerializeField] private Sprite icon;
    [SerializeField] private string splash;
}
