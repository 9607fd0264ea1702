/*
 * Loads a friend's house after a short real-time delay. Room furniture and cats are parsed from
 * two bundled JSON test assets into FriendHouseData's static collections, and then a scene is
 * loaded. LoadFriendData is the entry point and starts the coroutine on this component, so the
 * component's GameObject must be active.
 */
using UnityEngine.SceneManagement;
using Facebook.MiniJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendHouseLoader : MonoBehaviour
{
    public static FriendHouseLoader Instance { get; private set; }
    private void Awake()
    {
        // The most recently awakened loader becomes the shared instance.
        Instance = this;
    }

    [SerializeField] private TextAsset friendCatTest;
    [SerializeField] private TextAsset friendRoomsTest;
    public void LoadFriendData(string facebookID)
    {
        StartCoroutine(LoadDataIE());
    }
    IEnumerator LoadDataIE()
    {
        // A realtime wait, so a paused timeScale does not hold it back.
        yield return new WaitForSecondsRealtime(2f);
        FriendHouseData.FriendFurniture = new Dictionary<string, List<FurnitureAttributes>>();
        {
            // Load furniture data
            Dictionary<string, object> friendsFurnitureDict = Json.Deserialize(friendRoomsTest.ToString()) as Dictionary<string, object>;
            List<object> rooms = friendsFurnitureDict["Rooms"] as List<object>;
            foreach (var room in rooms)
            {
                Dictionary<string, object> roomDict = room as Dictionary<string, object>;
                // Each room's Items array is turned back into JSON and wrapped as {"Items": ...}
                // so that JsonHelper.FromJson can read it as an array.
                string items = Json.Serialize(roomDict["Items"]);
                string roomId = roomDict["roomId"] as string;
                // Dictionary.Add throws on a repeated roomId, which stops the coroutine before the
                // scene loads.
                FriendHouseData.FriendFurniture.Add(roomId, new List<FurnitureAttributes>(JsonHelper.FromJson<FurnitureAttributes>("{\"Items\":" + items + "}")));
            }
        }
        // Load cat data
        FriendHouseData.FriendCatCollection = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(friendCatTest.ToString()));
        LoadDataComplete();
    }
    void LoadDataComplete()
    {
        // Loads the scene at build index 2, replacing every open scene.
        SceneManager.LoadScene(2, LoadSceneMode.Single);
    }
}
