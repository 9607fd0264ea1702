/*
 * Asset pairing one game loop type with its items, and building each item's image resource path
 * from its image name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New GameLoop.asset", menuName = "KittyKeeper/GameLoops/GameLoop")]
public class GameLoopEvent : ScriptableObject
{
    [Header("Game loop type")]
    [SerializeField] private GameLoopPanel.GameLoop gameLoopType;

    [SerializeField]
    [Header("Events")]
    private GameLoopItem[] gameLoopEvents;

    public GameLoopPanel.GameLoop GameLoopType
    {
        get
        {
            return gameLoopType;
        }
    }

    public GameLoopItem[] GameLoopEvents
    {
        get
        {
            return gameLoopEvents;
        }
    }

    public string GetGameLoopEventResourcePath(GameLoopItem item)
    {
        // For imageName "Feed" this returns "GameLoop/Feed".
        return "GameLoop/" + item.imageName;
    }
}
