// Stands in for Photon PUN (a game's server that can't be had here): PhotonView, MonoBehaviourPun, MonoBehaviourPunCallbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Empty here, while PUN's interface declares OnOwnerChange(newOwner, previousOwner), so an
    /// implementer owes no method and nothing calls one.
    /// </summary>
    public interface IOnPhotonViewOwnerChange { }

    // Made by PhotonNetwork.Instantiate: owned by the local player, view id = actor number × 1000 + a count.
    // Otherwise a scene object: no owner, IsMine false, a scene number as view id.
    public class PhotonView : MonoBehaviour
    {
        [NonSerialized] private int _viewId;
        [NonSerialized] private Player _owner;

        public Player Owner => _owner;
        /// <summary>
        /// A scene object, which has no owner, is never mine here; in PUN the master client
        /// controls scene objects, so IsMine is true for them on the master client.
        /// </summary>
        public bool IsMine => _owner != null && _owner.IsLocal;

        private void Awake()
        {
            if (_viewId == 0) _viewId = PhotonNetwork.NextSceneViewId();
        }

        internal void Setup(Player owner, int viewId)
        {
            _owner = owner;
            _viewId = viewId;
        }

        // Other clients run no scripts: the call runs here at once when the target includes this client, and is logged.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            parameters ??= new object[0];
            if (!PhotonNetwork.InRoom)
            {
                UnityEngine.Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not sent.");
                return;
            }
            PhotonServer.Rpcs.Add(new PhotonServer.RpcCall(methodName, parameters));
            // AllViaServer and AllBufferedViaServer run locally at once in this stub; in PUN the
            // sender gets those calls only when the server relays them back.
            var here = target == RpcTarget.All || target == RpcTarget.AllBuffered || target == RpcTarget.AllViaServer ||
                       target == RpcTarget.AllBufferedViaServer || target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient;
            if (here) Execute(methodName, parameters);
        }

        private void Execute(string methodName, object[] args)
        {
            var found = false;
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                var method = RpcMethod(behaviour.GetType(), methodName, args);
                if (method == null) continue;
                found = true;
                try { method.Invoke(behaviour, args); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
            }
            if (!found)
                UnityEngine.Debug.LogError("PhotonView with ID " + _viewId + " has no method \"" + methodName + "\" marked with [PunRPC] that takes " +
                                           args.Length + " argument(s): " + string.Join(", ", args.Select(a => a?.GetType().Name ?? "null")));
        }

        private static MethodInfo RpcMethod(Type type, string name, object[] args)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != name || !method.IsDefined(typeof(PunRPC), true)) continue;
                    var parameters = method.GetParameters();
                    if (parameters.Length == args.Length && parameters.Select((p, i) => Fits(p.ParameterType, args[i])).All(fit => fit)) return method;
                }
            return null;
        }

        private static bool Fits(Type type, object arg) =>
            arg == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(arg);

        public override string ToString() => "View " + _viewId + " on " + (gameObject != null ? gameObject.name : "(destroyed)") + (IsMine ? " mine" : "");
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        [NonSerialized] private PhotonView _photonView;

        public PhotonView photonView
        {
            get
            {
                if (_photonView == null) _photonView = GetComponent<PhotonView>();
                return _photonView;
            }
        }
    }

    // Registered as a callback target while enabled, as in PUN.
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
