using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Creates data for friend house room, furniture, and cat placement
/// </summary>
public class FriendHouseController : MonoBehaviour
{
	/// <summary>
	/// Current friend house controller instance
	/// </summary>
	public static FriendHouseController Instance { get; private set; }

	/// <summary>
	/// List of renovated room gameobjects for friend's house
	/// </summary>
	[SerializeField]
	private List<RoomManager> roomsRenovated;

	/// <summary>
	/// Gets the list of rooms for friend's house
	/// </summary>
	public List<RoomManager> RoomsRenovated
	{
		get
		{
			return roomsRenovated;
		}
	}

	/// <summary>
	/// We collect the roof of the house to assign camera ground to it and make it invisible
	/// so that we can see what is happening inside the house
	/// </summary>
	[SerializeField]
	private GameObject roof;

	/// <summary>
	/// Gets the roof of the house to assign camera ground to it and make it invisible
	/// so that we can see what is happening inside the house
	/// </summary>
	public GameObject Roof
	{
		get
		{
			return roof;
		}
	}

	/// <summary>
	/// Item placement for the friend's house
	/// </summary>
	[SerializeField]
	private ItemPlacement itemPlacement;

	/// <summary>
	/// Gets the item placement for the friend's house
	/// </summary>
	public ItemPlacement ItemPlacement
	{
		get
		{
			return itemPlacement;
		}
	}
	
	/// <summary>
	/// Room transform parent
	/// </summary>
	[SerializeField]
	private Transform roomTransform;

	/// <summary>
	/// Dictionary to store if the room is renovated
	/// </summary>
	private Dictionary<string, bool> renovatedRoomsDict = new Dictionary<string, bool>();

	/// <summary>
	/// Awakes this instance
	/// </summary>
	void Awake()
	{
		Instance = this;
		// Reset per instance so keys from a previous house do not trigger duplicate Add
		// exceptions.
		renovatedRoomsDict = new Dictionary<string, bool>();
	}

	/// <summary>
	/// Initializes data for friend furniture, rooms, and cats
	/// </summary>
	void Start()
	{
		PlayerKitties.Instance.LoadFriendCats(FriendHouseData.FriendCatCollection);

        // Every room that has stored furniture counts as renovated; its debris is removed and the
        // room is appended to the serialized list.
        foreach (string roomKey in FriendHouseData.FriendFurniture.Keys) 
		{
			// Add throws on a repeated key, so this runs only once per instance.
			renovatedRoomsDict.Add(roomKey, true);
			// GetRoom returns null for an unknown key, and the next line would then throw.
			RoomManager friendRoomGO = GetRoom(roomKey);
			friendRoomGO.RoomUnlock.RemoveDebris();
			roomsRenovated.Add(friendRoomGO);
		}

		// Restores normal time, since pausing elsewhere may have left it at zero.
		Time.timeScale = 1f;
	}
	
	/// <summary>
	/// Adds a cat to the scene at a cat manager's position
	/// </summary>
	/// <param name="cat">Cat to add</param>
	/// <param name="node">Node to add cat to</param>
	/// <param name="attributes">Cat attributes</param>
	public void AddCat(GameObject cat, RoomManager node, CustomKittyAttributes attributes = null)
	{
		KittyController kitty = cat.GetComponent<KittyController>();
		
		if (attributes != null)
		{
			kitty.Attributes = attributes;
		}

		kitty.Room = node;
		node.RoomKitties.EnterRoom(kitty);
		cat.transform.position = node.GetBounds().center;
		// World position is kept, so the cat stays at the room centre.
		cat.transform.SetParent(node.transform, true);

		kitty.NavMeshAgent.areaMask = node.NavMeshMask;

		// The agent is disabled while the cat is moved so it does not snap back to its old mesh
		// position.
		kitty.NavMeshAgent.enabled = false;
		// The integer overload of Random.Range excludes the upper bound, giving offsets of -2 to
		// 1.
		Vector3 destination = cat.transform.position + new Vector3(Random.Range(-2, 2), 0, Random.Range(-2, 2));
		NavMeshHit hitInfo;

		// If no mesh point lies within 1 unit, the unsampled point is kept and the agent may not
		// land on the mesh.
		if (NavMesh.SamplePosition(destination, out hitInfo, 1, kitty.NavMeshAgent.areaMask))
		{
			destination = hitInfo.position;
		}

		cat.transform.position = destination;
		kitty.NavMeshAgent.enabled = true;
	}
	
	/// <summary>
	/// Gets the room at the key specified
	/// </summary>
	/// <param name="key">Room key</param>
	/// <returns>Room at key specified</returns>
	public RoomManager GetRoom(string key)
	{
		// Searches every call, inactive children excluded; the first room matching the key is
		// returned, or null.
		return roomTransform.GetComponentsInChildren<RoomManager>().FirstOrDefault(x => x.RoomNumber.Equals(key));
	}
	
	/// <summary>
	/// Set the singleton to null
	/// </summary>
	void OnDestroy()
	{
		// Clears the static reference so it does not point to a destroyed object.
		Instance = null;
	}
}
