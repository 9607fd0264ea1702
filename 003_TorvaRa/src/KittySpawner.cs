using System;
using System.Linq;
using TorvaRa;
using UnityEngine;

/// <summary>
/// Brings visiting cats to the house: when the visit timer runs out, a new cat visits a renovated
/// room with space. The next visit time is saved, so the timer runs on while the game is closed.
/// </summary>
public class KittySpawner : Singleton<KittySpawner>
{
    private const string nextSpawnPrefsKey = "KittySpawner_NextSpawnTime";

    private bool paused;
    private TimeSpan pausedRemaining;

    public DateTime NextSpawnTime
    {
        get { return MKPlayerPrefs.GetDate(nextSpawnPrefsKey, DateTime.MinValue); }
        private set { MKPlayerPrefs.SetDate(nextSpawnPrefsKey, value); }
    }

    public bool IsPaused { get { return paused; } }

    private static PlayerDataKittySpawner Tuning
    {
        get { return PlayerDataManager.Instance != null ? PlayerDataManager.Instance.KittySpawner : new PlayerDataKittySpawner(); }
    }

    /// <summary>
    /// Gems to make the next cat visit now.
    /// </summary>
    public int CurrentSkipCost
    {
        get { return Tuning.SkipCost; }
    }

    private void Update()
    {
        if (paused || (LockdownManager.Instance != null && LockdownManager.Instance.LockCatVisits))
        {
            return;
        }

        if (NextSpawnTime == DateTime.MinValue)
        {
            ResetSpawnTimer();
            return;
        }

        if (DateTime.Now >= NextSpawnTime && FindNextRoomWithAvailableSpace() != null)
        {
            AddCat(false);
            ResetSpawnTimer();
        }
    }

    public TimeSpan SpawnTimeSpan()
    {
        if (paused)
        {
            return pausedRemaining;
        }

        TimeSpan remaining = NextSpawnTime - DateTime.Now;
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    private void ResetSpawnTimer()
    {
        NextSpawnTime = DateTime.Now.AddMinutes(Tuning.SpawnInterval);
    }

    public void SetSpawnTimeExplicitly(DateTime spawnTime)
    {
        paused = false;
        NextSpawnTime = spawnTime;
    }

    public void ForceSpawnTime(DateTime spawnTime)
    {
        SetSpawnTimeExplicitly(spawnTime);
    }

    public void PauseSpawnTimer()
    {
        if (paused)
        {
            return;
        }

        pausedRemaining = SpawnTimeSpan();
        paused = true;
    }

    public void ResumeSpawnTimer()
    {
        if (!paused)
        {
            return;
        }

        paused = false;
        NextSpawnTime = DateTime.Now + pausedRemaining;
    }

    /// <summary>
    /// The visit the player hurries (with gems or an ad): a cat comes now and the timer restarts.
    /// </summary>
    public void ForceCatVisit()
    {
        AddCat(true);
        ResetSpawnTimer();
    }

    /// <summary>
    /// The first renovated room, starting with the one in view, that has space for another cat.
    /// </summary>
    public RoomManager FindNextRoomWithAvailableSpace()
    {
        HouseController house = HouseController.Instance;
        if (house == null)
        {
            return null;
        }

        if (house.CurrentRoom != null && house.CurrentRoom.HasAvailableRoom)
        {
            return house.CurrentRoom;
        }

        return house.AllUnlockedRooms().FirstOrDefault(room => room != null && room.HasAvailableRoom);
    }

    /// <summary>
    /// A new visiting cat in a room with space; force lets it come even while visits are locked.
    /// Returns the visiting cat, or null when no room has space.
    /// </summary>
    public CustomKittyAttributes AddCat(bool force)
    {
        if (!force && LockdownManager.Instance != null && LockdownManager.Instance.LockCatVisits)
        {
            return null;
        }

        RoomManager room = FindNextRoomWithAvailableSpace();
        if (room == null)
        {
            MKLog.Log("No room for a visiting cat");
            return null;
        }

        KittyController.Gender gender = UnityEngine.Random.Range(0, 2) == 0 ? KittyController.Gender.Male : KittyController.Gender.Female;
        CustomKittyAttributes kitty = KittyGenerator.Instance.GenerateNewKittyAttributes(gender, room.RoomNumber, false);
        kitty.SetVisiting(true);
        kitty.owned = false;
        HouseController.Instance.LoadKitty(kitty, room, false, false);

        GameObject kittyObject = HouseController.Instance.FindCatInRooms(kitty.catId);
        if (kittyObject != null && kittyObject.GetComponent<KittyController>() != null)
        {
            kittyObject.GetComponent<KittyController>().IsVisiting = true;
        }

        MKLog.Log("Visiting cat: " + kitty.GeneratedOrUserDefinedName);
        return kitty;
    }

    /// <summary>
    /// Releases the camera and HUD held for a visiting cat once its visit is decided.
    /// </summary>
    public void LiftVisitingKittyUILocks(CustomKittyAttributes kitty, bool keptByPlayer = false)
    {
        if (kitty == null)
        {
            return;
        }

        if (MasterCamera.Instance != null)
        {
            MasterCamera.Instance.LockCamera = false;
        }

        if (keptByPlayer)
        {
            kitty.isVisiting = false;
        }
    }
}
