// Stands in for Photon PUN (a game's server that can't be had here): PhotonNetwork, the local client of the in-process server.
// Every operation makes its round trip in a posted action: its state change and its callbacks come together in a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, MasterClient, AllBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public static class PhotonNetwork
    {
        private enum State { Disconnected, Connecting, Master, Joining, Joined, Leaving }

        private const short GameDoesNotExist = 32758;

        private static State _state;
        private static bool _inLobby, _listPending;
        private static Room _room;
        private static string _region;
        private static int _generation, _viewCount, _sceneViewCount;
        private static Player _local = new Player("", true);
        private static readonly List<object> _targets = new List<object>();
        private static readonly Dictionary<string, RoomInfo> _listed = new Dictionary<string, RoomInfo>();
        private static readonly List<GameObject> _instantiated = new List<GameObject>();

        public static int SendRate { get; set; } = 30;
        public static int SerializationRate { get; set; } = 10;

        public static bool InLobby => _inLobby && _state == State.Master;
        public static bool InRoom => _state == State.Joined;
        public static Room CurrentRoom => _room;
        public static Player LocalPlayer => _local;
        public static string NickName { get => _local.NickName; set => _local.NickName = value ?? ""; }
        public static bool IsMasterClient => InRoom && _local.IsMasterClient;
        public static Player[] PlayerList => _room == null ? new Player[0] : _room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static string CloudRegion => _region;
        /// <summary>
        /// The local engine's clock, not the server time shared by all clients that PUN gives.
        /// </summary>
        public static double Time => Engine._time;
        /// <summary>
        /// Fixed at 0 here; PUN returns the measured round-trip time.
        /// </summary>
        public static int GetPing() => 0;
        /// <summary>
        /// Does nothing here; in PUN it sends the queued messages at once.
        /// </summary>
        public static void SendAllOutgoingCommands() { }

        // ---- callbacks ----

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !_targets.Any(t => ReferenceEquals(t, target))) _targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => _targets.RemoveAll(t => ReferenceEquals(t, target));

        internal static void Dispatch<T>(Action<T> call) where T : class
        {
            _targets.RemoveAll(Destroyed);
            foreach (var target in _targets.ToArray())
            {
                if (!(target is T typed) || Destroyed(target)) continue;
                try { call(typed); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        private static bool Destroyed(object target) => target is UnityEngine.Object o && o._destroyed;

        // Runs in the next frame unless PhotonServer.Reset came in between.
        internal static void Later(Action action)
        {
            var generation = _generation;
            Engine.Post(() => { if (generation == _generation) action(); });
        }

        internal static void Notify(Room room, Action<IInRoomCallbacks> call)
        {
            if (_state == State.Joined && _room == room) Dispatch(call);
        }

        // ---- connection and lobby ----

        public static bool ConnectUsingSettings()
        {
            if (_state != State.Disconnected)
            {
                UnityEngine.Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + _state);
                return false;
            }
            _state = State.Connecting;
            Later(() =>
            {
                // The region comes from PHOTON_REGION or defaults to "eu", not from the app's
                // Photon settings or a region ping as in PUN.
                var region = Environment.GetEnvironmentVariable("PHOTON_REGION");
                _region = string.IsNullOrEmpty(region) ? "eu" : region;
                _state = State.Master;
                Dispatch<IConnectionCallbacks>(t => t.OnConnected());
                Dispatch<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
            return true;
        }

        public static bool JoinLobby()
        {
            if (_state != State.Master)
            {
                UnityEngine.Debug.LogError("JoinLobby() failed. Can only join a lobby when connected to the Master Server. Current state: " + _state);
                return false;
            }
            Later(() =>
            {
                if (_state != State.Master) return;
                _inLobby = true;
                _listed.Clear();
                Dispatch<ILobbyCallbacks>(t => t.OnJoinedLobby());
                if (!InLobby) return;
                var list = ListChanges();
                Dispatch<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            });
            return true;
        }

        internal static void LobbyChanged()
        {
            if (!_inLobby || _listPending) return;
            _listPending = true;
            Later(() =>
            {
                _listPending = false;
                if (!InLobby) return;
                var list = ListChanges();
                if (list.Count > 0) Dispatch<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            });
        }

        // What the client has not yet been told: rooms new or changed, and rooms gone or hidden (RemovedFromList).
        private static List<RoomInfo> ListChanges()
        {
            var list = new List<RoomInfo>();
            var now = PhotonServer.Rooms.Where(r => r.IsVisible).Select(r => r.Snapshot()).ToList();
            foreach (var info in now)
            {
                if (_listed.TryGetValue(info.Name, out var old) && old.Same(info)) continue;
                _listed[info.Name] = info;
                list.Add(info);
            }
            foreach (var name in _listed.Keys.Where(n => now.All(i => i.Name != n)).ToList())
            {
                _listed.Remove(name);
                list.Add(new RoomInfo(name) { RemovedFromList = true });
            }
            return list;
        }

        // ---- rooms ----

        public static bool JoinRoom(string roomName) => RoomOperation("JoinRoom", roomName, null, false);

        /// <summary>
        /// typedLobby is ignored, so every visible room appears in the one list.
        /// </summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
            RoomOperation("JoinOrCreateRoom", roomName, roomOptions, true);

        private static bool RoomOperation(string operation, string roomName, RoomOptions options, bool create)
        {
            if (_state != State.Master)
            {
                UnityEngine.Debug.LogError(operation + "() failed. Client is not on the Master Server or not yet ready to call operations. " +
                                           "Wait for OnConnectedToMaster or OnJoinedLobby. Current state: " + _state);
                return false;
            }
            if (string.IsNullOrEmpty(roomName))
            {
                UnityEngine.Debug.LogError(operation + "() failed. A room name is required.");
                return false;
            }
            _state = State.Joining;
            Later(() =>
            {
                var room = PhotonServer.FindRoom(roomName);
                if (room == null && !create) JoinFailed(GameDoesNotExist, "Game does not exist");
                else if (room == null) Enter(PhotonServer.Open(roomName, options ?? new RoomOptions()), true);
                else Enter(room, false);
            });
            return true;
        }

        private static void JoinFailed(short code, string message)
        {
            _state = State.Master;
            Dispatch<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message));
        }

        private static void Enter(Room room, bool created)
        {
            _inLobby = false;
            _listed.Clear();
            _viewCount = 0;
            _room = room;
            _state = State.Joined;
            room.Add(_local);
            if (created) Dispatch<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            Dispatch<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        // OnLeftRoom, then (as PUN returns to the Master Server) OnConnectedToMaster a frame later.
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (_state != State.Joined)
            {
                UnityEngine.Debug.LogWarning("PhotonNetwork.LeaveRoom() failed to leave the room: not in a room. Current state: " + _state);
                return false;
            }
            // becomeInactive is ignored; the player is always removed outright, with no inactive
            // slot kept in the room.
            _state = State.Leaving;
            Later(() =>
            {
                var room = _room;
                room.Remove(_local);
                if (room.PlayerCount == 0) PhotonServer.Close(room);
                _local.ActorNumber = -1;
                _room = null;
                foreach (var go in _instantiated) if (go != null) UnityEngine.Object.Destroy(go);
                _instantiated.Clear();
                _state = State.Connecting;
                Dispatch<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Later(() =>
                {
                    if (_state != State.Connecting) return;
                    _state = State.Master;
                    Dispatch<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                });
            });
            return true;
        }

        public static bool SetPlayerCustomProperties(Hashtable customProperties)
        {
            if (customProperties == null)
            {
                customProperties = new Hashtable();
                foreach (var key in _local.CustomProperties.Keys) customProperties[key] = null;
            }
            return _local.SetCustomProperties(customProperties);
        }

        // ---- events ----

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                UnityEngine.Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if you are in a room.");
                return false;
            }
            // Only Receivers is read from the options; sendOptions plays no part, and each event
            // is delivered a frame later.
            var options = raiseEventOptions ?? RaiseEventOptions.Default;
            Send(_local, eventCode, eventContent, options.Receivers);
            return true;
        }

        internal static void Send(Player sender, byte code, object content, ReceiverGroup receivers)
        {
            PhotonServer.Events.Add(new PhotonServer.RaisedEvent(code, content));
            var toMe = receivers == ReceiverGroup.All || receivers == ReceiverGroup.Others && !sender.IsLocal || receivers == ReceiverGroup.MasterClient && IsMasterClient;
            if (!toMe) return;
            var room = _room;
            var data = new EventData { Code = code, Sender = sender.ActorNumber, CustomData = Copy(content) };
            Later(() => { if (_state == State.Joined && _room == room) Dispatch<IOnEventCallback>(t => t.OnEvent(data)); });
        }

        // As if through the wire: the receiver gets its own arrays and tables.
        private static object Copy(object content) => content is Hashtable table ? Hashtable.Copy(table) : content is Array array ? array.Clone() : content;

        // ---- networked objects ----

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            Instantiate(_local, prefabName, position, rotation, data);

        /// <summary>
        /// The public overload drops its group argument, so interest groups play no part here.
        /// </summary>
        internal static GameObject Instantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
        {
            if (!InRoom)
            {
                UnityEngine.Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when the client is in a room. Current state: " + _state);
                return null;
            }
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify that it is in a Resources folder.");
                return null;
            }
            if (prefab.GetComponent<PhotonView>() == null)
            {
                UnityEngine.Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
                return null;
            }
            // Copied inactive, so that Awake and OnEnable already see the view's owner and id.
            var wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go;
            try { go = UnityEngine.Object.Instantiate(prefab, position, rotation); }
            finally { if (wasActive) prefab.SetActive(true); }
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
                view.Setup(owner, owner.ActorNumber * 1000 + ++_viewCount);
            _instantiated.Add(go);
            if (wasActive) go.SetActive(true);
            return go;
        }

        internal static void DestroyPlayerObjects(Player owner)
        {
            foreach (var go in _instantiated.Where(go => go != null && go.GetComponent<PhotonView>().Owner == owner)) UnityEngine.Object.Destroy(go);
        }

        internal static int NextSceneViewId() => ++_sceneViewCount;

        internal static void ResetClient()
        {
            _generation++;
            _state = State.Disconnected;
            _inLobby = _listPending = false;
            _room = null;
            _region = null;
            _viewCount = _sceneViewCount = 0;
            _local = new Player("", true);
            _targets.Clear();
            _listed.Clear();
            _instantiated.Clear();
            SendRate = 30;
            SerializationRate = 10;
        }
    }
}
