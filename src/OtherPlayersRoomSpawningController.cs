/*
 * Turns the list of open network rooms into portal objects in the main menu scene, one portal per
 * room whose gameVersion property equals DogeRiftVersion. On Start it reads the room dictionary
 * held by the scene's ServerRoomListing. RefreshRooms can be called again with a new dictionary,
 * and it first destroys the portals made before. Each portal is placed by GetSpawnPosition, which
 * picks a slot from the adventure, parkour or general position sets using a counter shared by all
 * rooms in one refresh. The room's gameMode then decides which child of the portal is activated
 * and given that mode, and playersInRoom fills the owner label and the player entries.
 */
using Photon.Realtime;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static ServerManager;

public class OtherPlayersRoomSpawningController : MonoBehaviour
{
    /// <summary>
    /// The portal prefab needs at least five children: index 0 for Adventure and AdventureTest, 1
    /// holding the owner label and the player list, 2 for Football, 3 for Parkour and 4 for Mraz.
    /// </summary>
    [SerializeField] private GameObject otherPlayerPortalPrefab;
    [SerializeField] private GameObject playerInPortalPrefab;
    [SerializeField] private List<Transform> spawnPositions;
    /// <summary>
    /// Adventure and Parkour rooms take spawn slots from this transform's children. After spawning,
    /// the Adventure portal root is moved to this transform's own position.
    /// </summary>
    [SerializeField] private Transform adventurePosition;
    [SerializeField] private Transform parkourPosition;

    void Start()
    {
        RefreshRooms(FindObjectOfType<ServerRoomListing>().onlineRoomsDictionary);
    }
    public void RefreshRooms(Dictionary<string, RoomInfo> roomList)
    {
        // Clear existing portals
        foreach (Transform portal in transform)
        {
            // Destroy takes effect at the end of the frame, so old portals are still children
            // while the new ones are added.
            Destroy(portal.gameObject);
        }

        // Instantiate new portals
        int spawnIndex = 0;

        foreach (var room in roomList)
        {
            // Rooms with no gameVersion property, or with a different one, get no portal.
            if (room.Value.CustomProperties.ContainsKey("gameVersion") && room.Value.CustomProperties["gameVersion"].ToString() == DogeRiftVersion)
            {
                string roomData = "Room name: " + room.Key + " players:";
                var playersInRoom = room.Value.CustomProperties["playersInRoom"].ToString();
                // The first name is the owner. An empty value still yields one empty entry, which
                // gives the label "'s Rift".
                string[] users = playersInRoom.Split(',');
                GameObject portal = Instantiate(otherPlayerPortalPrefab, GetSpawnPosition(room, spawnIndex), Quaternion.identity, transform);
                // The counter covers rooms of every mode, so the third matching room gets index 2
                // even if it is the first Parkour room.
                spawnIndex++; // Ensure each room has a unique position
                                 // set game mode
                for (int i = 0; i < 5; i++)
                {
                    // room name check
                    portal.transform.GetChild(i).name = room.Key;
                    // Each pass names one of the first five children after the room key, but only
                    // the first pass reads gameMode, so the switch runs once per portal.
                    if (i == 0)
                    {
                        object gameMode = room.Value.CustomProperties["gameMode"];
                        if (gameMode != null)
                        {
                            // The boxed value matches a case only when it is a string equal to
                            // that label. Any other value goes to default, and no mode child is
                            // activated.
                            switch (gameMode)
                            {
                                case "Adventure":
                                    portal.transform.position = adventurePosition.position;
                                    portal.transform.GetChild(i).GetComponent<SpawnedPortalInMainMenu>().gameMode = ServerManager.GameModes.Adventure;
                                    portal.transform.GetChild(i).gameObject.SetActive(true);
                                    break;
                                case "AdventureTest":  // Added new game mode
                                    portal.transform.GetChild(i).GetComponent<SpawnedPortalInMainMenu>().gameMode = ServerManager.GameModes.AdventureTest;
                                    portal.transform.GetChild(i).gameObject.SetActive(true);
                                    break;
                                case "Football":
                                    portal.transform.GetChild(i + 2).GetComponent<SpawnedPortalInMainMenu>().gameMode = ServerManager.GameModes.Football;
                                    // The property is unboxed directly as int, so the room must
                                    // store it as an int; any other numeric type throws
                                    // InvalidCastException.
                                    portal.transform.GetChild(i + 2).GetComponent<SpawnedPortalInMainMenu>().selectedStadium = (int)room.Value.CustomProperties["selectedStadium"];
                                    portal.transform.GetChild(i + 2).gameObject.SetActive(true);
                                    break;
                                case "Mraz":
                                    portal.transform.GetChild(i + 4).GetComponent<SpawnedPortalInMainMenu>().gameMode = ServerManager.GameModes.Mraz;
                                    portal.transform.GetChild(i + 4).gameObject.SetActive(true);
                                    break;
                                case "Parkour":
                                    portal.transform.position = parkourPosition.position;
                                    portal.transform.GetChild(i + 3).GetComponent<SpawnedPortalInMainMenu>().gameMode = ServerManager.GameModes.Parkour;
                                    portal.transform.GetChild(i + 3).gameObject.SetActive(true);
                                    break;
                                default:
                                    Debug.LogError("Invalid room properties!");
                                    break;
                            }
                        }
                        else { Debug.LogError("Invalid room properties!"); }
                    }
                }
                // j only records whether the owner label is set. For example, "ann,bob,cid" labels
                // the portal "ann's Rift" and adds bob and cid as entries under the second child
                // of child 1.
                int j = 0;
                foreach (var user in users)
                {
                    // Player names in portals~
                    if (j == 0)
                    {
                        portal.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = user + "'s Rift";
                        j++;
                    }
                    else
                        Instantiate(playerInPortalPrefab, portal.transform.position, Quaternion.identity, portal.transform.GetChild(1).GetChild(1)).GetComponent<TextMeshProUGUI>().text = user;
                    roomData += " " + user;
                }
                Debug.Log(roomData);
            }
        }
    }

    /// <summary>
    /// Picks a position from the room's gameMode and the running index. Adventure and Parkour index
    /// into their own parent's children, and other modes index into spawnPositions.
    /// </summary>
    private Vector3 GetSpawnPosition(KeyValuePair<string, RoomInfo> room, int index)
    {
        // Determine the appropriate spawn position based on the room's game mode
        if (room.Value.CustomProperties["gameMode"].ToString() == "Adventure")
        {
            if (index >= adventurePosition.childCount)
            {
                Debug.LogWarning("Not enough adventure positions defined for room: " + room.Key);
                // Overflow wraps into the general list: with 2 adventure children and 5 spawn
                // positions, index 7 gives spawnPositions[2].
                return spawnPositions[index % spawnPositions.Count].position; // wrap arr around
            }
            return adventurePosition.GetChild(index).position;
        }
        else if (room.Value.CustomProperties["gameMode"].ToString() == "Parkour")
        {
            if (index >= parkourPosition.childCount)
            {
                Debug.LogWarning("Not enough parkour positions defined for room: " + room.Key);
                return spawnPositions[index % spawnPositions.Count].position;
            }
            return parkourPosition.GetChild(index).position;
        }
        // Default positions for other game modes
        if (index >= spawnPositions.Count)
        {
            Debug.LogWarning("Not enough spawn positions defined for room: " + room.Key);
            // Unlike the two mode branches, the general list does not wrap, so index 5 with 5
            // positions returns the origin.
            return Vector3.zero; // Default to world origin if no spawn positions are left
        }
        return spawnPositions[index].position;
    }

}
