/*
 * Shows one of three PlayFab leaderboards as the top five players plus the current player's own
 * row, chosen through three tab handlers. Each ActivateObject method shows its panel, recolours
 * the tab labels, loads its statistic and moves UI selection to its object. LoadLeaderboard clears
 * the slots, requests the top five and swaps the background. The player's own rank is requested
 * only after the top five have arrived and been written out. Both replies are dropped if another
 * tab was chosen in the meantime, which is tracked through _currentLeaderboard.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;

public class LeaderboardControllerNew : MonoBehaviour
{
    public GameObject[] top5PlayerEntries;
    public GameObject currentPlayerEntry;
    public TextMeshProUGUI currentPlayerRankText;
    public Image backgroundImage;
    public Sprite[] leaderboardBackgrounds;

    public Color activeColor = Color.green;  // Color for the active text
    public Color defaultColor = Color.white; // Default text color

    public GameObject object1;
    public GameObject object2;
    public GameObject object3;

    public TextMeshProUGUI textObject1;
    public TextMeshProUGUI textObject2;
    public TextMeshProUGUI textObject3;

    public GameObject SelectedObject1;
    public GameObject SelectedObject2;
    public GameObject SelectedObject3;

    private string _currentLeaderboard;

    public void ActivateObject1()
    {
        object1.SetActive(true);
        object2.SetActive(false);
        object3.SetActive(false);

        textObject1.color = activeColor;
        textObject2.color = defaultColor;
        textObject3.color = defaultColor;

        LoadLeaderboard("FootballScore1");
        // Selecting the tab's object keeps keyboard or gamepad navigation on the tab that was just
        // opened.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(SelectedObject1);
    }

    public void ActivateObject2()
    {
        object1.SetActive(false);
        object2.SetActive(true);
        object3.SetActive(false);

        textObject1.color = defaultColor;
        textObject2.color = activeColor;
        textObject3.color = defaultColor;

        LoadLeaderboard("ParkourTime1");
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(SelectedObject2);

    }

    public void ActivateObject3()
    {
        object1.SetActive(false);
        object2.SetActive(false);
        object3.SetActive(true);

        textObject1.color = defaultColor;
        textObject2.color = defaultColor;
        textObject3.color = activeColor;

        LoadLeaderboard("DogeFoodCollected");
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(SelectedObject3);
    }

    void Start()
    {

        // Opens on the football tab, which also loads its data.
        ActivateObject1();
    }

    public void LoadLeaderboard(string leaderboardName)
    {
        ClearLeaderboardDisplays();
        GetLeaderboard(leaderboardName);
        // The background changes at once while the data request is still pending.
        ChangeBackground(leaderboardName);
    }

    /// <summary>
    /// Sprite names must equal the statistic names exactly. The first match wins, and with no match
    /// the previous background stays and a warning is logged.
    /// </summary>
    private void ChangeBackground(string leaderboardName)
    {
        foreach (Sprite bg in leaderboardBackgrounds)
        {
            if (bg.name == leaderboardName)
            {
                backgroundImage.sprite = bg;
                return;
            }
        }
        Debug.LogWarning($"No background image found for leaderboard '{leaderboardName}'.");
    }

    private void ClearLeaderboardDisplays()
    {
        // Every slot is blanked first, so when a board returns fewer than five players the
        // remaining slots stay empty instead of showing the previous tab's players.
        foreach (GameObject entry in top5PlayerEntries)
        {
            entry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
            entry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "";
        }
        currentPlayerEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "";
        currentPlayerEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "";
        currentPlayerRankText.text = "";
    }

    private void GetLeaderboard(string leaderboardName)
    {
        var request = new GetLeaderboardRequest
        {
            StatisticName = leaderboardName,
            StartPosition = 0,
            MaxResultsCount = 5
        };

        // Replies are checked against the current tab, so a late reply from an earlier tab is
        // dropped.
        _currentLeaderboard = leaderboardName;
        PlayFabClientAPI.GetLeaderboard(request, result => OnGetLeaderboardSuccess(result, leaderboardName), OnGetLeaderboardFailure);
    }

    private void OnGetLeaderboardSuccess(GetLeaderboardResult result, string leaderboardName)
    {
        // Returning here also skips the rank request, so only the current tab's chain of requests
        // continues.
        if (leaderboardName != _currentLeaderboard) return;
        // Slots are filled in reply order, so top5PlayerEntries needs at least as many entries as
        // MaxResultsCount, which is 5.
        for (int i = 0; i < result.Leaderboard.Count; i++)
        {
            var playerEntry = result.Leaderboard[i];
            // PlayFab positions start at 0, so the first player is written as "1. Name".
            top5PlayerEntries[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = $"{playerEntry.Position + 1}. {playerEntry.DisplayName}";
            // StartsWith matches numbered names such as "FootballScore1" and "ParkourTime1" as
            // well as unnumbered ones.
            if (leaderboardName.StartsWith("FootballScore"))
            {
                top5PlayerEntries[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = $"{playerEntry.StatValue} POINTS";
            }
            else if (leaderboardName.StartsWith("DogeFoodCollected"))
            {
                // The long multiplier avoids int overflow, so a stored 3 is passed on as 600000.
                top5PlayerEntries[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = adventureModeUIController.KiloFormat(playerEntry.StatValue * 200000L) + " DOGER";
            }
            else if (leaderboardName.StartsWith("ParkourTime"))
            {
                // Dividing by 100.0f keeps the hundredths, so 1234 or -1234 shows as 12.34 SEC,
                // with the decimal separator taken from the current culture.
                top5PlayerEntries[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = $"{(System.Math.Abs(playerEntry.StatValue) / 100.0f)} SEC";
            }
            else
            {
                top5PlayerEntries[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = playerEntry.StatValue.ToString();
            }
        }
        // Requested only after the top five succeed, so a failed top-five request also leaves the
        // player's own row blank.
        GetCurrentPlayerRank(leaderboardName);
    }

    private void OnGetLeaderboardFailure(PlayFabError error)
    {
        Debug.LogError("Failed to get leaderboard: " + error.GenerateErrorReport());
    }

    private void GetCurrentPlayerRank(string leaderboardName)
    {
        var request = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = leaderboardName,
            MaxResultsCount = 1
        };

        // No PlayFabId is set, so the request centres on the signed-in player, and with a count of
        // 1 the reply holds at most that player's entry.
        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, result => OnGetCurrentPlayerRankSuccess(result, leaderboardName), OnGetCurrentPlayerRankFailure);
    }

    private void OnGetCurrentPlayerRankSuccess(GetLeaderboardAroundPlayerResult result, string leaderboardName)
    {
        if (leaderboardName != _currentLeaderboard) return;
        if (result.Leaderboard.Count > 0)
        {
            var playerEntry = result.Leaderboard[0];
            // Positions are zero-based, so position 0 is written as "1.".
            currentPlayerRankText.text = $"{playerEntry.Position + 1}.";
            currentPlayerEntry.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = playerEntry.DisplayName;
            if (leaderboardName.StartsWith("FootballScore"))
            {
                currentPlayerEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = $"{playerEntry.StatValue} POINTS";
            }
            else if (leaderboardName.StartsWith("DogeFoodCollected"))
            {
                currentPlayerEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = adventureModeUIController.KiloFormat(playerEntry.StatValue * 200000L) + " DOGER";
            }
            else if (leaderboardName.StartsWith("ParkourTime"))
            {
                currentPlayerEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = $"{(System.Math.Abs(playerEntry.StatValue) / 100.0f)} SEC";
            }
            else
            {
                currentPlayerEntry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = playerEntry.StatValue.ToString();
            }
        }
        else
        {
            // An empty reply leaves the name and score fields blank and puts this message in the
            // rank field.
            currentPlayerRankText.text = "You are not on the leaderboard.";
        }
    }

    private void OnGetCurrentPlayerRankFailure(PlayFabError error)
    {
        // Only logged, so the rank field and the player's row stay cleared.
        Debug.LogError("Failed to get current player rank: " + error.GenerateErrorReport());
    }
}
