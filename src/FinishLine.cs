/*
 * Reports a player's finish to every client in the room. A surrender sends a fixed time of 121
 * seconds, while crossing the finish trigger sends the elapsed time since the player's individual
 * start and also submits the time and recorded ghost frames. Both paths set the local player's
 * next start time 3 seconds ahead before the RPC. The RPC, which also runs on the sender, updates
 * the scoreboard and, for the local player, blocks movement and loads replays.
 */
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;
using PlayFab.ClientModels;
using PlayFab;
using System.Linq;
using PlayFab.CloudScriptModels;
using Newtonsoft.Json;

public class FinishLine : MonoBehaviour
{
    public PhotonView photonView;
    public AudioClip PlayerFinishedAudioClip;

    public void PlayerSurrender(string nickName)
    {
        // Only the local player's own surrender is acted on; other names are ignored.
        if (nickName == PhotonNetwork.LocalPlayer.NickName)
        {
            var finishTime = 121d;
            string playerName = PhotonNetwork.LocalPlayer.NickName;
            double nextStartTime = PhotonNetwork.Time + 3f;

            GameManagerParkour.instance.individualStartTimes[playerName] = nextStartTime;

            photonView.RPC("PlayerFinished", RpcTarget.All, playerName, finishTime, nextStartTime);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only this client's own avatar counts, so each client reports just its own finish.
        if (other.CompareTag("Player") && other.GetComponent<PhotonView>().IsMine)
        {
            GameManagerParkour.instance.isPlayerMovementBlocked = true;

            var finishTime = PhotonNetwork.Time - GameManagerParkour.instance.individualStartTimes[PhotonNetwork.LocalPlayer.NickName];

            string playerName = PhotonNetwork.LocalPlayer.NickName;
            double nextStartTime = PhotonNetwork.Time + 3f;

            GameManagerParkour.instance.individualStartTimes[playerName] = nextStartTime;

            photonView.RPC("PlayerFinished", RpcTarget.All, playerName, finishTime, nextStartTime);
            
            var frames = other.gameObject.GetComponent<GhostRecorder>().frames.ToString();

            GameManagerParkour.instance.SendParkourFinishData(finishTime.ToString("F2"), frames);
        }
    }

    [PunRPC]
    void PlayerFinished(string playerName, double finishTime, double nextStartTime)
    {
        GameManagerParkour.instance.parkourAudioSource.PlayOneShot(PlayerFinishedAudioClip);

        print($"RPC-PlayerFinished: {playerName}");
        GameManagerParkour.instance.PlayerFinished(playerName, finishTime);

        if (playerName == PhotonNetwork.LocalPlayer.NickName)
        {
            GameManagerParkour.instance.isPlayerMovementBlocked = true;
            ReplayManager.Instance.LoadReplays();
        }
    }
}
