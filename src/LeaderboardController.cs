/*
 * Shows one of three PlayFab leaderboards at a time in pages of 12 rows, cycling between boards
 * and paging through the one shown. ChangeMode and the paging buttons find the active container,
 * adjust that board's start position and call GetLeaderboardData, whose reply clears the container
 * and rebuilds its rows. The football board fills row by row in a coroutine because each row first
 * fetches that player's wins and draws; the other boards fill in one pass. Each fill records
 * whether a full page arrived, which is what allows paging right.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using System.Linq;
using System.Collections;

public class LeaderboardController : MonoBehaviour
{
    public GameObject leaderboardEntryPrefab;
    public Transform[] leaderboardContainers;
    public Image backgroundDisplay;
    public Sprite[] backgroundSprites;
    public Sprite[] medals;
    /// <summary>
    /// Indexed like leaderboardContainers and backgroundSprites: 0 is football, 1 food collected
    /// and 2 parkour time, so one index chosen by ChangeMode picks all three.
    /// </summary>
    private string[] statisticNames = { "FootballGoalsScored", "DogeFoodCollected", "ParkourTime" };
    private int[] startPos;  // Track start positions for each leaderboard
    private bool[] canGoRight;  // Track whether we can go right for each leaderboard
    private Coroutine _footballFill;

    void Start()
    {
        // Both arrays start at zero and false, so every board begins on its first page and right
        // paging stays blocked until that board has loaded a full page.
        startPos = new int[leaderboardContainers.Length];
        canGoRight = new bool[leaderboardContainers.Length];

        for (int i = 0; i < leaderboardContainers.Length; i++)
        {
            // Only container 2, the parkour board, is left active, and the other methods find the
            // current board by looking for the single active container.
            leaderboardContainers[i].gameObject.SetActive(i == 2);
        }

        backgroundDisplay.sprite = backgroundSprites[2];
    }

    public void ChangeMode()
    {
        // FindIndex returns -1 when no container is active, and indexing with -1 throws, so
        // exactly one container must be active here.
        int currentIndex = System.Array.FindIndex(leaderboardContainers, container => container.gameObject.activeSelf);
        leaderboardContainers[currentIndex].gameObject.SetActive(false);

        // Wraps around, so with three containers index 2 goes to 0. The board's start position is
        // kept, so it reopens on the page it was left at.
        currentIndex = (currentIndex + 1) % leaderboardContainers.Length;
        leaderboardContainers[currentIndex].gameObject.SetActive(true);

        backgroundDisplay.sprite = backgroundSprites[currentIndex];

        GetLeaderboardData(currentIndex);
    }

    public void GoLeftLeaderboard()
    {
        int currentIndex = System.Array.FindIndex(leaderboardContainers, container => container.gameObject.activeSelf);

        // Each step moves by the page size of 12, matching MaxResultsCount, so from 24 a press
        // reloads from 12, and at 0 nothing happens.
        if (startPos[currentIndex] > 0)
        {
            startPos[currentIndex] -= 12;
            GetLeaderboardData(currentIndex);
        }
    }

    public void GoRightLeaderboard()
    {
        int currentIndex = System.Array.FindIndex(leaderboardContainers, container => container.gameObject.activeSelf);

        // canGoRight reflects the last completed fill of this board.
        if (canGoRight[currentIndex])
        {
            startPos[currentIndex] += 12;
            GetLeaderboardData(currentIndex);
        }
    }

    public void GetLeaderboardData(int index)
    {
        GetLeaderboardRequest request = new GetLeaderboardRequest
        {
            StatisticName = statisticNames[index],
            StartPosition = startPos[index],
            MaxResultsCount = 12
        };

        // The index is captured in the lambda, so the reply fills the board it was requested for
        // even if the user switches boards before it arrives.
        PlayFabClientAPI.GetLeaderboard(request, response => { OnGetLeaderboardDataResult(response, index); }, OnGetLeaderboardDataError);
    }

    void OnGetLeaderboardDataResult(GetLeaderboardResult response, int index)
    {
        // Destroy is deferred to the end of the frame, so iterating the children while destroying
        // them works and the old rows disappear together.
        foreach (Transform child in leaderboardContainers[index])
        {
            Destroy(child.gameObject);
        }

        if (index == 0)
        {
            // Football runs as a coroutine because each row waits for two extra requests before
            // moving on to the next. A fill still running from an earlier page is stopped first.
            if (_footballFill != null) StopCoroutine(_footballFill);
            _footballFill = StartCoroutine(UpdateFootballLeaderboard(response.Leaderboard));
            return;
        }

        UpdateOtherLeaderboards(response, index);
    }

    void UpdateOtherLeaderboards(GetLeaderboardResult response, int index)
    {
        int i = 0;
        foreach (var entry in response.Leaderboard)
        {
            GameObject leaderboardEntryUI = Instantiate(leaderboardEntryPrefab, leaderboardContainers[index]);
            leaderboardEntryUI.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = entry.DisplayName;

            switch (index)
            {
                case 1:
                    // Multiplying by a long keeps the product from overflowing int, so a stored 3
                    // is passed to KiloFormat as 600000.
                    leaderboardEntryUI.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = "<color=orange>" + adventureModeUIController.KiloFormat(entry.StatValue * 200000L);
                    leaderboardEntryUI.transform.GetChild(2).gameObject.SetActive(true);
                    break;
                case 2:
                    // The absolute value is shown as seconds and hundredths with a comma: 1234
                    // gives "12,34", and 1205 gives "12,05" because :00 pads the remainder to two
                    // digits.
                    int time = System.Math.Abs(entry.StatValue);
                    string formattedTime = $"{time / 100},{time % 100:00}";
                    leaderboardEntryUI.transform.GetChild(8).GetComponent<TextMeshProUGUI>().text = "<color=orange>" + formattedTime;
                    leaderboardEntryUI.transform.GetChild(8).gameObject.SetActive(true);
                    break;
            }

            SetMedalAndPosition(leaderboardEntryUI, i, index);  // Pass index to SetMedalAndPosition
            i++;
        }

        // A full page of 12 permits paging right, so after a last page of exactly 12 the next page
        // may turn out empty; an empty page does not.
        canGoRight[index] = i > 0 && i % 12 == 0;
    }

    IEnumerator UpdateFootballLeaderboard(List<PlayerLeaderboardEntry> leaderboardEntries)
    {
        int i = 0;
        foreach (var entry in leaderboardEntries)
        {
            GameObject leaderboardEntryUI = Instantiate(leaderboardEntryPrefab, leaderboardContainers[0]);
            leaderboardEntryUI.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = entry.DisplayName;
            leaderboardEntryUI.transform.GetChild(7).GetComponent<TextMeshProUGUI>().text = "<color=orange>" + entry.StatValue;
            leaderboardEntryUI.transform.GetChild(7).gameObject.SetActive(true);

            // Waiting on the nested coroutine holds this row until both its requests end, so rows
            // appear one at a time in rank order.
            yield return StartCoroutine(GetAndDisplayPlayerWinsAndDraws(entry.PlayFabId, leaderboardEntryUI));

            SetMedalAndPosition(leaderboardEntryUI, i, 0);
            i++;
        }

        canGoRight[0] = i > 0 && i % 12 == 0;
    }

    /// <summary>
    /// Rows 0 to 2 of the first page get medals[0], medals[1] and medals[2] and hide the numeric
    /// rank. Every other row shows i + 1 + startPos, so row 0 at startPos 12 reads 13.
    /// </summary>
    private void SetMedalAndPosition(GameObject leaderboardEntryUI, int i, int index)
    {
        // Unity's == treats a destroyed object as null, so a row removed by a newer page load is
        // skipped.
        if (leaderboardEntryUI == null) return;

        if (i == 0 && startPos[index] == 0)
        {
            leaderboardEntryUI.transform.GetChild(3).GetComponent<Image>().sprite = medals[0];
            leaderboardEntryUI.transform.GetChild(3).gameObject.SetActive(true);
        }
        else if (i == 1 && startPos[index] == 0)
        {
            leaderboardEntryUI.transform.GetChild(3).GetComponent<Image>().sprite = medals[1];
            leaderboardEntryUI.transform.GetChild(3).gameObject.SetActive(true);
        }
        else if (i == 2 && startPos[index] == 0)
        {
            leaderboardEntryUI.transform.GetChild(3).GetComponent<Image>().sprite = medals[2];
            leaderboardEntryUI.transform.GetChild(3).gameObject.SetActive(true);
        }

        if (i > 2 || startPos[index] != 0)
        {
            leaderboardEntryUI.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = (i + 1 + startPos[index]).ToString();
        }
        else
        {
            leaderboardEntryUI.transform.GetChild(4).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sends both requests at once, then polls each frame until both have answered, so the row
    /// shows both numbers or neither.
    /// </summary>
    IEnumerator GetAndDisplayPlayerWinsAndDraws(string playFabId, GameObject leaderboardEntryUI)
    {
        int wins = 0;
        int draws = 0;
        bool winsReceived = false;
        bool drawsReceived = false;
        bool failed = false;

        // With MaxResultsCount 1 around the given player, the reply holds at most that player's
        // own entry for the statistic.
        GetLeaderboardAroundPlayerRequest winsRequest = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = "FootballWins",
            PlayFabId = playFabId,
            MaxResultsCount = 1
        };

        GetLeaderboardAroundPlayerRequest drawsRequest = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = "FootballDraws",
            PlayFabId = playFabId,
            MaxResultsCount = 1
        };

        PlayFabClientAPI.GetLeaderboardAroundPlayer(winsRequest, response =>
        {
            // A reply with no entries counts as 0 instead of throwing.
            wins = response.Leaderboard.FirstOrDefault()?.StatValue ?? 0;
            winsReceived = true;
        }, error => { OnGetLeaderboardDataError(error); failed = true; });

        PlayFabClientAPI.GetLeaderboardAroundPlayer(drawsRequest, response =>
        {
            draws = response.Leaderboard.FirstOrDefault()?.StatValue ?? 0;
            drawsReceived = true;
        }, error => { OnGetLeaderboardDataError(error); failed = true; });

        // If either request fails the wait ends and the row keeps its wins and draws hidden.
        yield return new WaitUntil(() => (winsReceived && drawsReceived) || failed);

        // The row may have been destroyed by a newer page load during the wait.
        if (leaderboardEntryUI == null || failed) yield break;

        leaderboardEntryUI.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = "<color=orange>" + wins;
        leaderboardEntryUI.transform.GetChild(5).gameObject.SetActive(true);

        leaderboardEntryUI.transform.GetChild(6).GetComponent<TextMeshProUGUI>().text = "<color=orange>" + draws;
        leaderboardEntryUI.transform.GetChild(6).gameObject.SetActive(true);
    }

    void OnGetLeaderboardDataError(PlayFabError error)
    {
        // Errors are only logged, so a failed page request leaves the container's previous rows
        // and paging state unchanged.
        Debug.Log(error.ErrorMessage);
    }
}
