// Stands in for Photon PUN (a game's server that can't be had here): the in-process server and its other players.
// PhotonServer is stand-in-only: the host and the tests make rooms and players (who run no scripts) and read the logs.
// Its changes happen at once on the server; the local client hears of them in a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace Photon.Pun
{
    public static class PhotonServer
    {
        public record RaisedEvent(byte Code, object Content);
        public record RpcCall(string Method, object[] Args);

        public static readonly List<RaisedEvent> Events = new List<RaisedEvent>();
        public static readonly List<RpcCall> Rpcs = new List<RpcCall>();
        internal static readonly List<Room> Rooms = new List<Room>();

        public static void Reset()
        {
            Rooms.Clear();
            Events.Clear();
            Rpcs.Clear();
            PhotonNetwork.ResetClient();
        }

        public static Room FindRoom(string name) => Rooms.FirstOrDefault(r => r.Name == name);

        // A room of other clients, listed for the lobby with all its property keys.
        public static Room MakeRoom(string name, Hashtable properties, params string[] nicknames)
        {
            if (FindRoom(name) != null) throw new InvalidOperationException("Room '" + name + "' exists already.");
            var room = Open(name, new RoomOptions { CustomRoomProperties = properties });
            room.listAllKeys = true;
            foreach (var nickname in nicknames) room.Add(Other(nickname));
            PhotonNetwork.LobbyChanged();
            return room;
        }

        // To the client's current room → OnPlayerEnteredRoom.
        public static Player AddPlayer(string nickname)
        {
            var room = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom : throw new InvalidOperationException("The client is in no room.");
            var player = room.Add(Other(nickname));
            PhotonNetwork.Later(() => PhotonNetwork.Notify(room, t => t.OnPlayerEnteredRoom(player)));
            return player;
        }

        // From the client's room (or else any room) → OnMasterClientSwitched when it was the master, then OnPlayerLeftRoom;
        // the objects the player instantiated go with them.
        public static void RemovePlayer(string nickname)
        {
            var player = Other(nickname, out var room);
            var wasMaster = player.IsMasterClient;
            room.Remove(player);
            if (room.PlayerCount == 0) Close(room);
            var master = wasMaster ? room.GetPlayer(room.MasterClientId) : null;
            PhotonNetwork.Later(() =>
            {
                if (master != null) PhotonNetwork.Notify(room, t => t.OnMasterClientSwitched(master));
                PhotonNetwork.Notify(room, t => t.OnPlayerLeftRoom(player));
                PhotonNetwork.DestroyPlayerObjects(player);
            });
        }

        // An event from another player of the client's room; logged, and delivered here when the receivers include this client.
        public static void RaiseEventAs(string nickname, byte code, object content, ReceiverGroup receivers)
        {
            var room = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom : throw new InvalidOperationException("The client is in no room.");
            var player = room.Find(nickname) ?? throw new InvalidOperationException("No player '" + nickname + "' in room '" + room.Name + "'.");
            PhotonNetwork.Send(player, code, content, receivers);
        }

        // Another player's PhotonNetwork.Instantiate, as this client receives it: the copy is owned by that player.
        public static void InstantiateAs(string nickname, string prefabName, UnityEngine.Vector3 position)
        {
            var player = PhotonNetwork.CurrentRoom?.Find(nickname) ?? throw new InvalidOperationException("No player '" + nickname + "' in the client's room.");
            PhotonNetwork.Later(() => PhotonNetwork.Instantiate(player, prefabName, position, UnityEngine.Quaternion.identity, null));
        }

        internal static Room Open(string name, RoomOptions options)
        {
            var room = new Room(name, options);
            Rooms.Add(room);
            PhotonNetwork.LobbyChanged();
            return room;
        }

        internal static void Close(Room room)
        {
            Rooms.Remove(room);
            PhotonNetwork.LobbyChanged();
        }

        private static Player Other(string nickname) => new Player(nickname, false);

        private static Player Other(string nickname, out Room room)
        {
            var current = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom : null;
            room = new[] { current }.Concat(Rooms).FirstOrDefault(r => r != null && r.Find(nickname) != null);
            return room?.Find(nickname) ?? throw new InvalidOperationException("No other player '" + nickname + "' in any room.");
        }
    }
}
