// Stands in for Photon PUN (a game's server that can't be had here): Photon.Realtime's players, rooms, options and callback interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
        public TypedLobby() { }
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class Player
    {
        internal Room room;

        internal Player(string nickName, bool isLocal)
        {
            NickName = nickName ?? "";
            IsLocal = isLocal;
        }

        /// <summary>
        /// A plain property here; in PUN, setting the local player's NickName also sends it to the
        /// other players in the room.
        /// </summary>
        public string NickName { get; set; }
        public int ActorNumber { get; internal set; } = -1;
        public bool IsLocal { get; }
        public bool IsMasterClient => room != null && room.MasterClientId == ActorNumber;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        // In the client's room the change makes a round trip (merged, then OnPlayerPropertiesUpdate, a frame later);
        // outside a room it is only kept locally, as PUN does.
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var changed = Hashtable.Copy(propertiesToSet);
            var inRoom = room;
            if (inRoom == null || inRoom != PhotonNetwork.CurrentRoom || !PhotonNetwork.InRoom)
            {
                CustomProperties.Merge(changed);
                return true;
            }
            PhotonNetwork.Later(() =>
            {
                if (room != inRoom) return;
                CustomProperties.Merge(changed);
                PhotonNetwork.Notify(inRoom, t => t.OnPlayerPropertiesUpdate(this, changed));
            });
            return true;
        }

        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
        public string ToStringFull() => ToString() + " " + CustomProperties;
    }

    public class RoomInfo
    {
        public bool RemovedFromList;
        internal string name;
        internal Hashtable customProperties = new Hashtable();
        internal int playerCount;

        internal RoomInfo(string name) => this.name = name;

        public string Name => name;
        public Hashtable CustomProperties => customProperties;
        public int PlayerCount => playerCount;

        internal bool Same(RoomInfo other) =>
            other.playerCount == playerCount && other.customProperties.Count == customProperties.Count &&
            customProperties.All(p => other.customProperties.TryGetValue(p.Key, out var v) && Equals(v, p.Value));
    }

    // One object per room, shared by the stand-in's server and the local client.
    public class Room : RoomInfo
    {
        internal string[] lobbyKeys;
        internal bool listAllKeys;
        private int _nextActor = 1;

        internal Room(string name, RoomOptions options) : base(name)
        {
            IsVisible = options.IsVisible;
            lobbyKeys = options.CustomRoomPropertiesForLobby;
            if (options.CustomRoomProperties != null) customProperties.Merge(options.CustomRoomProperties);
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        /// <summary>
        /// Always the lowest actor number in the room here; in PUN the master is the id the server
        /// sends, which PhotonNetwork.SetMasterClient can change.
        /// </summary>
        public int MasterClientId => Players.Count == 0 ? 0 : Players.Keys.Min();
        public Player GetPlayer(int id) => Players.TryGetValue(id, out var player) ? player : null;

        /// <summary>
        /// Read-only here; PUN's Room.IsVisible also has a setter that sends the change to the
        /// server.
        /// </summary>
        public bool IsVisible { get; }

        // The client's own room: merged and OnRoomPropertiesUpdate a frame later. Any other room is the server's: merged now.
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            var changed = Hashtable.Copy(propertiesToSet);
            if (this != PhotonNetwork.CurrentRoom || !PhotonNetwork.InRoom)
            {
                customProperties.Merge(changed);
                PhotonNetwork.LobbyChanged();
                return true;
            }
            PhotonNetwork.Later(() =>
            {
                customProperties.Merge(changed);
                PhotonNetwork.LobbyChanged();
                PhotonNetwork.Notify(this, t => t.OnRoomPropertiesUpdate(changed));
            });
            return true;
        }

        internal Player Add(Player player)
        {
            player.ActorNumber = _nextActor++;
            player.room = this;
            Players[player.ActorNumber] = player;
            playerCount = Players.Count;
            PhotonNetwork.LobbyChanged();
            return player;
        }

        internal void Remove(Player player)
        {
            Players.Remove(player.ActorNumber);
            var rest = Players.ToList();
            Players.Clear();
            foreach (var pair in rest) Players.Add(pair.Key, pair.Value);
            player.room = null;
            playerCount = Players.Count;
            PhotonNetwork.LobbyChanged();
        }

        internal Player Find(string nickName) => Players.Values.FirstOrDefault(p => !p.IsLocal && p.NickName == nickName);

        internal RoomInfo Snapshot()
        {
            var info = new RoomInfo(name) { playerCount = playerCount };
            foreach (var pair in customProperties)
                if (pair.Key is string key && (listAllKeys || lobbyKeys != null && Array.IndexOf(lobbyKeys, key) >= 0))
                    info.customProperties[key] = pair.Value;
            return info;
        }
    }

    /// <summary>
    /// Only two of PUN's connection callbacks; the real interface also declares OnDisconnected,
    /// OnRegionListReceived and the custom authentication callbacks.
    /// </summary>
    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
    }

    /// <summary>
    /// PUN's lobby interface also declares OnLeftLobby and OnLobbyStatisticsUpdate.
    /// </summary>
    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    /// <summary>
    /// PUN's interface also declares OnFriendListUpdate, OnCreateRoomFailed and OnJoinRandomFailed.
    /// </summary>
    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}
