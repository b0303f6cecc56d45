/*
 * Keeps a PlayFab-backed friends list and publishes this player's own status for friends to read.
 * Once a minute, while ServerManager reports a connection, SendMyPublicData writes region, time,
 * mode and room as public JSON user data. SetupFriendsUI binds the panel widgets by child index
 * and starts a refresh. A refresh fetches the friend list, requests each friend's data one by one,
 * and waits in a coroutine until one entry per friend has arrived, then builds a row per friend.
 * AddFriend adds a friend by display name and refreshes on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendListManager : MonoBehaviour
{
    public string friendDisplayName;
    
    [Serializable]
    public class FriendData
    {
        public string DisplayName;
        public string ServerLocation;
        public long LastUpdateTime;
        public string CurrentGameMode;
        public string CurrentRoomName;
    }

    /// <summary>
    /// Holds the time when the next status upload is due. Start sets it 60 s in the past, so the
    /// first connected Update uploads right away.
    /// </summary>
    private float _lastRefreshTime;

    private List<FriendData> friendDataList = new List<FriendData>();
    public GameObject friendPrefab;
    private Transform friendsUI;
    private RectTransform _friendsContent;
    
    private TMP_InputField _friendNameInputField;
    private Button _addFriendButton;

    private int _numberOfFriends = 0;
    private int _refreshCount;
    private Coroutine _waitForFriendData;
    
    private void OnDestroy()
    {
        try
        {
            _addFriendButton.onClick.RemoveListener(AddFriend);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    void Start()
    {
        _lastRefreshTime = Time.time - 60;
    }

    void Update()
    {
        if (_lastRefreshTime < Time.time && ServerManager.SM.isConnectedToServer)
        {
            SendMyPublicData();
        }
    }

    public void SetupFriendsUI(Transform friendsUITransform)
    {
        friendsUI = friendsUITransform;

        // The widgets are found by fixed child indices under the panel: 5/0/0 is the scroll
        // content, 3 the name input and 4 the add button. The panel hierarchy must keep this
        // layout.
        _friendsContent = friendsUI.transform.GetChild(5).GetChild(0).GetChild(0).GetComponent<RectTransform>();
        _friendNameInputField = friendsUI.transform.GetChild(3).GetComponent<TMP_InputField>();
        _addFriendButton = friendsUI.transform.GetChild(4).GetComponent<Button>();

        _addFriendButton.onClick.AddListener(AddFriend);
        foreach (Transform child in _friendsContent)
        {
            Destroy(child.gameObject);
        }
        UpdateFriendsData();
    }

    public void AddFriend()
    {
        PlayFabClientAPI.AddFriend(new AddFriendRequest
        {
            FriendTitleDisplayName = _friendNameInputField.text
        }, result =>
        {
            Debug.Log("Friend added successfully");
            UpdateFriendsData();

        }, error =>
        {
            print(error.GenerateErrorReport());
            // This matches PlayFab's error text exactly. Only a missing account clears the field
            // and shows a hint; other failures are just logged.
            if (error.ErrorMessage == "Friend account not found")
            {
                _friendNameInputField.text = "";
                _friendNameInputField.placeholder.GetComponent<TextMeshProUGUI>().text = "Friend not found";
            }
        });
    }

    private void UpdateFriendsData()
    {
        // Replies and the wait from an earlier refresh are dropped, so only this one fills the list.
        var refresh = ++_refreshCount;
        if (_waitForFriendData != null) StopCoroutine(_waitForFriendData);
        friendDataList.Clear();

        foreach (Transform child in _friendsContent)
        {
            Destroy(child.gameObject);
        }

        PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest()
        {
            
        }, result =>
        {
            if (refresh != _refreshCount) return;
            // Sets the number of replies WaitForFriendData must collect. Each per-friend callback
            // below adds exactly one entry on success, on missing data and on error.
            _numberOfFriends = result.Friends.Count;
            foreach (var friend in result.Friends)
            {
                // This object is captured by the callbacks. The success path replaces it with the
                // deserialized record, and the other paths fill in only the display name.
                FriendData friendData = new FriendData();
            
                GetUserDataRequest request = new GetUserDataRequest() { PlayFabId = friend.FriendPlayFabId, Keys = new List<string> { "friendData" } };
                PlayFabClientAPI.GetUserData(request, userDataResult =>
                {
                    if (refresh != _refreshCount) return;
                    if (userDataResult.Data.ContainsKey("friendData"))
                    {
                        string jsonData = userDataResult.Data["friendData"].Value;
                        friendData = JsonUtility.FromJson<FriendData>(jsonData);
                        // The name comes from the friend list, not from the stored JSON, because
                        // SendMyPublicData never sets DisplayName.
                        friendData.DisplayName = friend.TitleDisplayName;
                    
                        friendDataList.Add(friendData);
                    }
                    else
                    {
                        friendData.DisplayName = friend.TitleDisplayName;
                        
                        friendDataList.Add(friendData);
                        
                        print("Friend did not login!");
                    }
                }, error =>
                {
                    Debug.LogError(error.GenerateErrorReport());
                    // The error is logged even for a refresh that is no longer current; only
                    // adding to the list is skipped.
                    if (refresh != _refreshCount) return;
                    // A friend whose data can't be read gets a row with the display name only.
                    friendData.DisplayName = friend.TitleDisplayName;
                    friendDataList.Add(friendData);
                });
            }

            // Waits until every per-friend reply has been added.
            _waitForFriendData = StartCoroutine(WaitForFriendData());
        }, error =>
        {
            Debug.LogError(error.GenerateErrorReport());
        });
    }

    private IEnumerator WaitForFriendData()
    {
        // With zero friends the condition is false at once, so DisplayFriends runs during the
        // StartCoroutine call and shows an empty list.
        while (friendDataList.Count < _numberOfFriends)
        {
            yield return null;
        }

        DisplayFriends();
    }
    
    private void DisplayFriends()
    {
        foreach (FriendData friendData in friendDataList)
        {
            GameObject newFriendRow = Instantiate(friendPrefab, _friendsContent);

            newFriendRow.GetComponent<FriendManager>().Initialize(friendData);
        }
        // The content height grows 45 units per row, so 4 friends give 180. Row order follows the
        // order the replies arrived, not the order of the friend list.
        _friendsContent.sizeDelta = new Vector2(_friendsContent.sizeDelta.x, friendDataList.Count * 45);
    }

    public void SendMyPublicData()
    {
        // Schedules the next upload 60 s from now; Update checks this each frame.
        _lastRefreshTime = Time.time + 60;
        
        FriendData friendData = new FriendData
        {
            ServerLocation = ServerManager.SM.selectedRegion,
            LastUpdateTime = DateTimeOffset.Now.ToUnixTimeSeconds(),
            CurrentGameMode = ServerManager.SM.activeGameMode.ToString(),
            CurrentRoomName = ServerManager.SM.currentRoomName
        };

        if (ServerManager.SM.activeGameMode == ServerManager.GameModes.Football)
        {
            // Appends the selected stadium or parkour number to the room name, so a football room
            // at stadium 3 is stored with a trailing 3.
            friendData.CurrentRoomName += ServerManager.SM.selectedStadium;
        }
        else if (ServerManager.SM.activeGameMode == ServerManager.GameModes.Parkour)
        {
            friendData.CurrentRoomName += ServerManager.SM.selectedParkour;
        }
        
        string jsonData = JsonUtility.ToJson(friendData);

        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
            {
                Data = new Dictionary<string, string>
                {
                    { "friendData", jsonData }
                },

                Permission = UserDataPermission.Public,
            },
            result =>
            {
                Debug.Log("Successfully updated my public data!");
            },
            error =>
            {
                Debug.LogError(error.GenerateErrorReport());
            });
    }
}
