using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Keeps per-player start, best and finish times keyed by nickname, and rebuilds every scoreboard
/// row on each client.
/// </summary>
public class ScoreboardParkour : MonoBehaviourPunCallbacks
{
    public GameObject scorePrefab;
    public FinishLine finishLine;
    public TextMeshProUGUI countDownText;

    /// <summary>
    /// Each receiver replaces its best and finish dictionaries with the received ones and merges
    /// the received start times into its own, then rebuilds a row for every player in the room.
    /// Players without a start time keep a zero start.
    /// </summary>
    [PunRPC]
    void UpdateScoreboard(Dictionary<string, double> individualStartTimes, Dictionary<string, double> bestTimes, Dictionary<string, double> finishTimes)
    {
        GameManagerParkour.instance.playerFinishBestTimes = bestTimes;
        GameManagerParkour.instance.playerFinishTimes = finishTimes;
        foreach (var startTime in new Dictionary<string, double>(individualStartTimes))
        {
            GameManagerParkour.instance.individualStartTimes[startTime.Key] = startTime.Value;
        }
        individualStartTimes = GameManagerParkour.instance.individualStartTimes;

        GameManagerParkour.instance.DestroyChildren(gameObject);
        foreach (var p in PhotonNetwork.CurrentRoom.Players)
        {
            Score s = Instantiate(scorePrefab, transform).GetComponent<Score>();

            s.playerName = p.Value.NickName;

            if (individualStartTimes.ContainsKey(p.Value.NickName))
            {
                s.individualStartTime = individualStartTimes[p.Value.NickName];
                s.currentTime = PhotonNetwork.Time - individualStartTimes[p.Value.NickName];
            }
        }
    }

    /// <summary>
    /// Stamps the local player's start at the current network time and sends only that start
    /// time, with the best and finish tables, to everyone, including this client.
    /// </summary>
    public void StartRound()
    {
        double startTime = PhotonNetwork.Time;
        string localPlayerName = PhotonNetwork.LocalPlayer.NickName;

        GameManagerParkour.instance.SetIndividualStartTime(localPlayerName, startTime);

        photonView.RPC("UpdateScoreboard", RpcTarget.All, new Dictionary<string, double> { { localPlayerName, startTime } }, GameManagerParkour.instance.playerFinishBestTimes, GameManagerParkour.instance.playerFinishTimes);
    }

    /// <summary>
    /// Only the master client assigns a joiner's start time, so a single broadcast sets it for all
    /// clients.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Set the individual start time to 3 secs from now if player joins in middle of a round
        double startTime = PhotonNetwork.Time + 3;
        // Example: a join at network time 100.0 gets a start of 103.0.
        string playerName = newPlayer.NickName;
        GameManagerParkour.instance.SetIndividualStartTime(playerName, startTime);

        photonView.RPC("UpdateScoreboard", RpcTarget.All, GameManagerParkour.instance.individualStartTimes, GameManagerParkour.instance.playerFinishBestTimes, GameManagerParkour.instance.playerFinishTimes);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Every client drops the leaver locally, but only the master broadcasts the result, so the
        // master's best and finish tables replace everyone else's and its start times overwrite
        // theirs.
        GameManagerParkour.instance.playerFinishTimes.Remove(otherPlayer.NickName);
        GameManagerParkour.instance.playerFinishBestTimes.Remove(otherPlayer.NickName);
        GameManagerParkour.instance.individualStartTimes.Remove(otherPlayer.NickName);

        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        photonView.RPC("UpdateScoreboard", RpcTarget.All, GameManagerParkour.instance.individualStartTimes, GameManagerParkour.instance.playerFinishBestTimes, GameManagerParkour.instance.playerFinishTimes);
    }

    /// <summary>
    /// Three 0.82 s steps show "GO!" about 2.46 s after starting, then the text clears 2 s later.
    /// </summary>
    public IEnumerator CountdownUI()
    {
        countDownText.text = "3";
        yield return new WaitForSeconds(0.82f);
        countDownText.text = "2";
        yield return new WaitForSeconds(0.82f);
        countDownText.text = "1";
        yield return new WaitForSeconds(0.82f);
        countDownText.text = "GO!";
        yield return new WaitForSeconds(2f);
        countDownText.text = "";
    }

    public IEnumerator AllPlayerFinished()
    {
        countDownText.text = "Round Over!";
        yield return new WaitForSeconds(2f);
        countDownText.text = "";
    }
}
