/*
 * Keeps one persistent instance that loads daily quest text and completion dates from PlayFab and
 * shows them on the main menu. On scene load it fetches the "DailyQuests" title data and fills
 * questDescriptions, then reads the player's read-only "QuestCompletion" data. Quests 1 to 4 are
 * marked done only when their stored date falls on the current UTC day, which also sets
 * questCompleted. CompleteQuest skips quests already marked done in that map; otherwise it runs
 * the "UpdateQuestCompletion" cloud function and reloads progress on success.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.CloudScriptModels;
using System.Collections.Generic;
using System;
using System.Globalization;
using TMPro;
using UnityEngine.UI;
using Newtonsoft.Json;
using Quest = DailyQuestManager.Quest;
using QuestList = DailyQuestManager.QuestList;

public class DailyQuestManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; any later copy destroys its own GameObject, so quest
    /// state lives in one object across scene loads.
    /// </summary>
    public static DailyQuestManager Instance { get; private set; }
    /// <summary>
    /// Quest id to description, filled from title data; ids not found show as "Quest N" in the
    /// menu.
    /// </summary>
    private Dictionary<int, string> questDescriptions = new Dictionary<int, string>();
    /// <summary>
    /// Quest id to whether it was finished today, written on each progress read in the main menu;
    /// CompleteQuest checks it to skip a repeat cloud call.
    /// </summary>
    private Dictionary<int, bool> questCompleted = new Dictionary<int, bool>();
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled or destroyed instance stops handling
        // scene loads.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // When the menu flag is set, the fetch waits 3 seconds in any scene; otherwise it runs at
        // once, and only for the MainMenu scene.
        if (scene.name == "MainMenu" && !ServerManager.SM.isMenu)
        {
            GetQuestDescriptions();
        }
        
        if (ServerManager.SM.isMenu)
        {
            StartCoroutine(delayGetQuestDescriptions());
        }
    }

    private System.Collections.IEnumerator delayGetQuestDescriptions()
    {
        yield return new WaitForSeconds(3);
        GetQuestDescriptions();
    }


    public void CompleteQuest(int questId)
    {
        // A quest missing from the map counts as not done, so the cloud call is made.
        if (questCompleted.ContainsKey(questId) && questCompleted[questId])
        {
            print("Quest already completed!");
            return;
        }
        
        // The quest id is passed as the "questId" parameter; on success, progress is read back so
        // the menu and questCompleted match the stored date.
        var request = new ExecuteFunctionRequest
        {
            FunctionName = "UpdateQuestCompletion",
            FunctionParameter = new Dictionary<string, object> { { "questId", questId } },
            GeneratePlayStreamEvent = true
        };

        PlayFabCloudScriptAPI.ExecuteFunction(request, OnCompleteQuestSuccess, OnCompleteQuestError);
    }

    private void OnCompleteQuestSuccess(ExecuteFunctionResult result)
    {
        Debug.Log("Quest completion status updated successfully.");
        GetQuestProgress();
    }

    private void OnCompleteQuestError(PlayFabError error)
    {
        Debug.LogError("Failed to update quest completion status: " + error.GenerateErrorReport());
    }

    private void GetQuestDescriptions()
    {
        var request = new GetTitleDataRequest
        {
            Keys = new List<string> { "DailyQuests" }
        };
        PlayFabClientAPI.GetTitleData(request, OnGetQuestDescriptionsSuccess, OnGetQuestDescriptionsError);
    }

    private void OnGetQuestDescriptionsSuccess(GetTitleDataResult result)
    {
        // Without the key nothing is stored and progress isn't requested, so the menu isn't
        // refreshed.
        if (result.Data.ContainsKey("DailyQuests"))
        {
            // The JSON needs a "quests" array of objects shaped like Quest; if an id repeats, the
            // last description wins.
            var questListData = JsonConvert.DeserializeObject<QuestList>(result.Data["DailyQuests"]);
            foreach (var quest in questListData.quests)
            {
                questDescriptions[quest.id] = quest.description;
            }
            GetQuestProgress();
        }
    }

    private void OnGetQuestDescriptionsError(PlayFabError error)
    {
        Debug.LogError("Failed to get quest descriptions: " + error.GenerateErrorReport());
    }

    private void GetQuestProgress()
    {
        var request = new GetUserDataRequest
        {
            Keys = new List<string> { "QuestCompletion" },
            PlayFabId = null
        };
        PlayFabClientAPI.GetUserReadOnlyData(request, OnGetQuestProgressSuccess, OnGetQuestProgressError);
    }
    
    private void OnGetQuestProgressSuccess(GetUserDataResult result)
    {
        Dictionary<string, string> questCompletionDates = new Dictionary<string, string>();
        if (result.Data.ContainsKey("QuestCompletion"))
        {
            // Parsed as a map from quest id text, such as "2", to a date string. If the key is
            // absent, the map stays empty and every quest shows as not done.
            questCompletionDates = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Data["QuestCompletion"].Value);
            foreach (var completionEntry in questCompletionDates)
            {
                print(completionEntry.Key);
                print(completionEntry.Value);
            }
        }

        // Menu texts and questCompleted are only updated in the MainMenu scene; elsewhere the data
        // is read and logged only.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu")
        {
            // Ids 1 to 4 map to questProgressTexts[0] to [3], so the menu must hold at least four
            // entries.
            for (int questId = 1; questId <= 4; questId++)
            {
                var questDescription = questDescriptions.ContainsKey(questId) ? questDescriptions[questId] : $"Quest {questId}";
                DateTime completedDate = DateTime.UtcNow;
                string completedDateText = "";
                // The date must be in round-trip "o" format and is read as UTC. A missing or
                // unparsable date falls to the last branch, the same as not done.
                if (questCompletionDates.TryGetValue(questId.ToString(), out completedDateText) &&
                    DateTime.TryParseExact(completedDateText, "o", CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out completedDate))
                {
                    // Only the calendar day is compared, so a quest finished at 23:59 UTC shows as
                    // done until the UTC date changes a minute later.
                    if (completedDate.Date == DateTime.UtcNow.Date)
                    {
                        // Child 0 is shown as a marker, child 1's first child gets "1/1", and
                        // child 2's Toggle is checked; the other branches hide child 0 and clear
                        // the toggle but leave the counter text unchanged.
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].text =
                            "<color=#55ff3b>" + questDescription + "</color>";
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(0).gameObject.SetActive(true);
                        questCompleted[questId] = true;
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = "1/1";
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(2).GetComponent<Toggle>().isOn = true;
                        
                    }
                    else
                    {
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].text = questDescription;
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(0).gameObject.SetActive(false);
                        questCompleted[questId] = false;
                        FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(2).GetComponent<Toggle>().isOn = false;
                    }
                }
                else
                {
                    FindObjectOfType<MenuController>().questProgressTexts[questId - 1].text = questDescription;
                    FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(0).gameObject.SetActive(false);
                    questCompleted[questId] = false;
                    FindObjectOfType<MenuController>().questProgressTexts[questId - 1].transform.GetChild(2).GetComponent<Toggle>().isOn = false;
                }

                print(completedDateText);
                print(completedDate);
            }
        }
    }

    private void OnGetQuestProgressError(PlayFabError error)
    {
        Debug.LogError("Failed to get quest progress: " + error.GenerateErrorReport());
    }

    /// <summary>
    /// Shape of one entry in the "DailyQuests" JSON; only id and description are read here.
    /// </summary>
    [Serializable]
    public class Quest
    {
        public int id;
        public string name;
        public string description;
        public int reward;
    }

    [Serializable]
    public class QuestList
    {
        public List<Quest> quests;
    }
}
