using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Keeps the lobby's room list and the names of the players in those rooms, for the login screen's online count and
/// the portals of other players' rooms in the main menu. Lives on ServerManager's GameObject.
/// </summary>
public class ServerRoomListing : MonoBehaviourPunCallbacks
{
    public Dictionary<string, RoomInfo> onlineRoomsDictionary = new Dictionary<string, RoomInfo>();
    public List<string> onlinePlayers = new List<string>();
    public bool isListed;

    public override void OnJoinedLobby()
    {
        // The lobby sends the whole list again after each join, so rooms that went meanwhile are forgotten.
        onlineRoomsDictionary.Clear();
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        foreach (var room in roomList)
        {
            if (room.RemovedFromList)
            {
                onlineRoomsDictionary.Remove(room.Name);
            }
            else
            {
                onlineRoomsDictionary[room.Name] = room;
            }
        }

        onlinePlayers.Clear();
        foreach (var room in onlineRoomsDictionary.Values)
        {
            if (room.CustomProperties.ContainsKey("playersInRoom"))
            {
                onlinePlayers.AddRange(room.CustomProperties["playersInRoom"].ToString().Split(','));
            }
        }

        isListed = true;

        // Portals in the main menu follow the list while it is open.
        var portals = FindObjectOfType<OtherPlayersRoomSpawningController>();
        if (portals != null)
        {
            portals.RefreshRooms(onlineRoomsDictionary);
        }
    }
}
