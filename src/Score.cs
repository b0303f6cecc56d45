/*
 * Shows one player's row on the parkour scoreboard: name, running time and best time. Each frame
 * the running time is recomputed from the Photon network clock minus this player's start time
 * until the row is marked finished. Times above 120 seconds show as DNF. The best time is first
 * read from GameManagerParkour's table by player name and later replaced through UpdateBestTime.
 */
using Photon.Pun;
using TMPro;

public class Score : MonoBehaviourPun
{
    public TextMeshProUGUI usernameText;
    public TextMeshProUGUI timeText;
    public TextMeshProUGUI bestTimeText;

    public string playerName;
    public double currentTime;
    public double bestTime;
    public bool isFinished;
    public string playerId;
    private bool _hasPlayerBestTime;

    /// <summary>
    /// Network-clock time at which this player's run begins; it can lie in the future, such as a
    /// delayed start.
    /// </summary>
    public double individualStartTime;

    public void UpdateBestTime(double newBestTime)
    {
        bestTime = newBestTime;
        bestTimeText.text = bestTime.ToString("0.00");

        if (bestTime > 120)
        {
            bestTimeText.text = "DNF";
        }
    }

    public void UpdateFinishTime(double finishTime)
    {
        timeText.text = finishTime.ToString("0.00");

        if (finishTime > 120)
        {
            timeText.text = "DNF";
        }
    }

    void Start()
    {
        usernameText.text = playerName;
        // Matches by nickname, so two players with the same nickname would share a best time.
        foreach (var p in GameManagerParkour.instance.playerFinishBestTimes)
        {
            if (p.Key == playerName)
            {
                _hasPlayerBestTime = true;
                bestTimeText.text = p.Value.ToString("0.00");

                if (p.Value > 120)
                {
                    bestTimeText.text = "DNF";
                }
            }
        }

        if (!_hasPlayerBestTime)
        {
            bestTimeText.text = bestTime.ToString("DNF");
        }
    }

    private void Update()
    {
        UpdateScore();
    }

    // call on start until finish
    public void UpdateScore()
    {
        if (!isFinished)
        {
            // For example, a start of 100.00 and a network time of 103.25 gives 3.25.
            currentTime = PhotonNetwork.Time - individualStartTime;

            // A start still in the future gives a negative value, and the text keeps its previous
            // content until the start is reached.
            if (currentTime >= 0)
            {
                timeText.text = currentTime.ToString("0.00");
            }

            // end of a round, update the user time to 0
            if (GameManagerParkour.instance.isNewRoundStarted && playerName == PhotonNetwork.LocalPlayer.NickName)
            {
                timeText.text = "0.00";
            }
        }
    }
}
