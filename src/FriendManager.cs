/*
 * Fills one friend-list row from a FriendListManager.FriendData record and lets the player join
 * that friend's room. Initialize must run first. It sets the name, online status and mode text,
 * and caches the room name, the parsed mode and whether the friend's server location matches
 * PhotonNetwork.CloudRegion. JoinGameButton later reads those cached fields. The join button is
 * made usable only for a friend who is online, in a mode that parses as a GameModes name, and in
 * the same region.
 */
using System;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendManager : MonoBehaviour
{
    public TextMeshProUGUI friendName;
    public TextMeshProUGUI onlineStatus;
    public TextMeshProUGUI currentGameMode;
    public Button joinGameButton;

    /// <summary>
    /// Seconds since the friend's LastUpdateTime within which they still count as online. The test
    /// uses &lt;=, so a difference of exactly 70 counts as online.
    /// </summary>
    private const int OnlineThreshold = 70;
    private readonly Color OnlineColor = new Color(0.0f, 1.0f, 0.0f);
    private readonly Color OfflineColor = new Color(1.0f, 0.0f, 0.0f);

    private ServerManager.GameModes _gameMode;
    private string _currentRoomName;
    private bool _isSameRegion;

    public void Initialize(FriendListManager.FriendData friendData)
    {
        friendName.text = friendData.DisplayName;
        _currentRoomName = friendData.CurrentRoomName;
        // A mismatch with the local Photon region hides the join button in SetJoinButtonVisible
        // and makes the mode text name the friend's server instead of the mode.
        _isSameRegion = PhotonNetwork.CloudRegion == friendData.ServerLocation;

        var currentTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Unix seconds now minus the last update. For example, 1000 - 950 = 50 is online and 1000
        // - 900 = 100 is offline. A LastUpdateTime in the future gives a negative difference,
        // which also counts as online.
        var timeDifference = currentTimestamp - friendData.LastUpdateTime;

        if (timeDifference <= OnlineThreshold)
        {
            onlineStatus.text = "Online";
            onlineStatus.color = OnlineColor;
        }
        else
        {
            onlineStatus.text = "Offline";
            onlineStatus.color = OfflineColor;
        }

        // MainMenu is handled on its own. Any other string must parse as a GameModes name, or the
        // mode text is cleared and the button hidden. This TryParse overload is case-sensitive and
        // also accepts numeric strings.
        if (friendData.CurrentGameMode != "MainMenu")
        {
            if (Enum.TryParse(friendData.CurrentGameMode, out ServerManager.GameModes parsedGameMode))
            {
                _gameMode = parsedGameMode;
                // Offline friends get empty text. Online friends in the same region show the mode,
                // and online friends elsewhere show their server location instead.
                currentGameMode.text = timeDifference <= OnlineThreshold ? _isSameRegion? $"Playing {_gameMode}" : $"Playing on {friendData.ServerLocation} server" : "";
                SetJoinButtonVisible(timeDifference <= OnlineThreshold);
            }
            else
            {
                currentGameMode.text = "";
                SetJoinButtonVisible(false);
            }
        }
        else
        {
            currentGameMode.text = $"In Main Menu";
            SetJoinButtonVisible(false);
        }
    }

    /// <summary>
    /// Hides the button by zeroing its colour multiplier instead of deactivating it, and also
    /// blocks interaction. A different region overrides any request to show the button.
    /// </summary>
    private void SetJoinButtonVisible(bool visible)
    {
        if (!_isSameRegion) visible = false;
        
        var colors = joinGameButton.colors;
        colors.colorMultiplier = visible ? 1 : 0;
        joinGameButton.colors = colors;
        joinGameButton.interactable = visible;
    }

    // Join game button when the friend is online
    public void JoinGameButton()
    {
        // Starts as the stored room name, and only Football and Parkour rewrite it.
        var roomName = _currentRoomName;
        if (_gameMode == ServerManager.GameModes.Football)
        {
            // A Football room name must end in a digit from 1 to 9 that selects the stadium. For
            // example, "Arena3" sets selectedStadium to 3 and joins "Arena". An empty name, a name
            // not ending in a digit, or a trailing 0 logs an error and joins nothing.
            if (!string.IsNullOrEmpty(_currentRoomName))
            {
                // Get the last character of the string
                var lastChar = _currentRoomName[_currentRoomName.Length - 1].ToString();

                // Try to parse the last character as an int
                if (int.TryParse(lastChar, out var selectedStadium))
                {
                    if (selectedStadium is >= 1 and <= 9)
                    {
                        ServerManager.SM.selectedStadium = selectedStadium;
                        // The stadium is stored before JoinRoom runs, with the digit stripped from
                        // the name passed on.
                        roomName = _currentRoomName.Substring(0, _currentRoomName.Length - 1);
                    }
                    else
                    {
                        Debug.LogError($"Room name ends with an invalid number: {lastChar}");
                        return;
                    }
                }
                else
                {
                    Debug.LogError($"Room name does not end with a number: {_currentRoomName}");
                    return;
                }
            }
            else
            {
                Debug.LogError("Room name is null or empty!");
                return;
            }
        }
        else if (_gameMode == ServerManager.GameModes.Parkour)
        {
            // Same rule as Football, but the trailing digit sets selectedParkour.
            if (!string.IsNullOrEmpty(_currentRoomName))
            {
                // Get the last character of the string
                var lastChar = _currentRoomName[_currentRoomName.Length - 1].ToString();

                // Try to parse the last character as an int
                if (int.TryParse(lastChar, out var selectedParkour))
                {
                    if (selectedParkour is >= 1 and <= 9)
                    {
                        ServerManager.SM.selectedParkour = selectedParkour;
                        roomName = _currentRoomName.Substring(0, _currentRoomName.Length - 1);
                    }
                    else
                    {
                        Debug.LogError($"Room name ends with an invalid number: {lastChar}");
                        return;
                    }
                }
                else
                {
                    Debug.LogError($"Room name does not end with a number: {_currentRoomName}");
                    return;
                }
            }
            else
            {
                Debug.LogError("Room name is null or empty!");
                return;
            }
        }

        // Modes other than Football and Parkour join with the room name unchanged.
        ServerManager.SM.JoinRoom(roomName, _gameMode);
    }
}
