/*
 * A location that carries an extra island lure value, and whose visit time skips the player-level
 * scaling of the base class.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Island Location Item.asset", menuName = "KittyKeeper/LocationItems/IslandLocation")]
public class IslandLocationItem : LocationItem {
    //Island stuffs
    [System.Serializable]
    public struct IslandLure
    {
        public int islandLure;
        public IslandLure(int islandLure)
        {
            this.islandLure = islandLure;
        }
    }

    [Header("Island details")]
    [SerializeField] private IslandLure islandLocationLure;

    public IslandLure IslandLocationLure { get { return islandLocationLure; } }

    public override int GetRandomVisitTime()
    {
        // Unity's integer Random.Range excludes the maximum, so the defaults of 30 and 60 yield 30
        // to 59.
        return UnityEngine.Random.Range(MinVisitTime, MaxVisitTime);
    }
}
