/*
 * Connects to Photon when the game starts and signs in with a PlayFab email login; on success it
 * loads MainMenu while wallet and chest data arrive in the background. A mode is chosen through
 * StartGame, which opens a selection screen or goes straight to CreateRoom. CreateRoom or JoinRoom
 * sets activeGameMode, and Photon's OnJoinedRoom then loads that mode's scene. OnSceneLoaded,
 * registered in Start, spawns the networked player at a point chosen by GetSpawnPosition and, for
 * football, builds the teams. playersInRoomList is refreshed from PhotonNetwork.PlayerList on
 * joining and on every player change, and its order sets each player's team.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The game's hub. It lives in the Login scene on one GameObject with FriendListManager, ServerRoomListing and
/// InventoryManager, keeps itself across scene loads, signs in through PlayFab, plays in Photon rooms and loads each
/// mode's scene with the local player at its spawn.
/// </summary>
public class ServerManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set in Awake to the first instance; any later copy destroys itself there, so SM keeps
    /// pointing at the surviving object.
    /// </summary>
    public static ServerManager SM;

    /// <summary>
    /// Goes into the "gameVersion" room property and into the Mraz room name, e.g. "Mraz1.4.2", so
    /// clients whose versions differ end up in different Mraz rooms.
    /// </summary>
    public const string DogeRiftVersion = "1.4.2";

    /// <summary>
    /// The names double as scene names: OnJoinedRoom loads activeGameMode.ToString() for every mode
    /// except Football and Parkour, e.g. "Adventure" or "Mraz".
    /// </summary>
    public enum GameModes { MainMenu, Adventure, AdventureTest, Football, Parkour, Mraz }

    public enum CurrentCharacter { Doge, Mage, Warrior }

    public GameObject loadingScreen;
    public AudioClip ButtonClickAudioClip;

    // Account and session
    public string playerName;
    public string myPlayFabId;
    public string myNeoWallet;
    public string selectedRegion;
    public string currentRoomName;
    public int currentEnergy;
    /// <summary>
    /// Filled by GetLeaderboardDataForBots; 0 when the leaderboard returns no entry.
    /// </summary>
    public int playerFootballScoreForBots;
    public CurrentCharacter ActiveCharacter;
    public GameModes activeGameMode;

    // Selections from the mode screens, 1-based
    public int selectedStadium = 1;
    /// <summary>
    /// Value 1 loads the plain scene name and any other value is appended to it, as OnJoinedRoom
    /// shows: 2 gives "Parkour2". selectedStadium follows the same rule with "Football".
    /// </summary>
    public int selectedParkour = 1;
    /// <summary>
    /// GetSpawnPosition maps 2 and 3 to their own spawn points; any other value gives spawnPoint1.
    /// </summary>
    public int selectedAdventureZone = 1;

    // Room and scene
    public List<string> playersInRoomList = new List<string>();
    public GameObject localPlayer;
    public GameObject dogeFoodUI;
    public adventureModeUIController adventureModeUiController;
    public soundManagerAdventure soundManagerAdventure;

    // Chests
    public string playerChestsReadOnlyData = "[]";
    public List<ChestPlayerData> chestPlayerDataReadOnly = new List<ChestPlayerData>();
    /// <summary>
    /// Replaced as a whole when the ChestLocations title data arrives; isChestsReceivedFromServer
    /// is set only after that.
    /// </summary>
    public List<Chest> ChestsFromServer = new List<Chest>();

    public bool isMobile;
    public bool isGameModeActivated;
    public bool isChatOn;
    public bool wasInLevel;
    public bool isMenuSelectionOn;
    public bool isParkourSelectionUIon;
    public bool isFootballStadiumSelectUIon;
    public bool isAdventureSelectionUIon;
    public bool isEndGameWin;
    public bool isMenuDogeLoaded;
    public bool isMenu;
    public bool isLevel;
    public bool isGamePrivate;
    public bool isGameFriendsOnly;
    public bool isChestsLoaded;
    public bool isChestsReceivedFromServer;
    public bool isXmasChestReceived;
    public bool isConnectedToServer;

    /// <summary>
    /// Taken from this GameObject in Awake; PlayButtonClickSound needs an AudioSource there.
    /// </summary>
    private AudioSource _audioSource;

    private void Awake()
    {
        // A second copy, as from a reloaded Login scene, destroys itself so the first one stays.
        if (SM != null && SM != this)
        {
            Destroy(gameObject);
            return;
        }

        SM = this;
        DontDestroyOnLoad(gameObject);
        // Read once; on mobile CheckMouseVisibleOrNot leaves the cursor untouched.
        isMobile = Application.isMobilePlatform;
        _audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        // Every scene load from now on goes through OnSceneLoaded, which is where level scenes get
        // the local player.
        SceneManager.sceneLoaded += OnSceneLoaded;
        // OnConnectedToMaster follows when the connection is up, and it joins the lobby so
        // ServerRoomListing receives room lists.
        PhotonNetwork.ConnectUsingSettings();
    }

    public override void OnConnectedToMaster()
    {
        // The region is known only once connected to the master server. PUN also calls this again
        // after leaving a room, so the lobby is rejoined each time.
        selectedRegion = PhotonNetwork.CloudRegion;
        print("Connected to the " + selectedRegion + " server");
        PhotonNetwork.JoinLobby();
    }

    #region PlayFab

    public void AuthenticateWithPlayFab(string email, string password)
    {
        // The success callback runs steps that depend on each other. LoginController is looked up
        // before MainMenu loads, while the Login scene still holds it. Wallet and chest requests
        // are only started here and finish later.
        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest
        {
            Email = email,
            Password = password
        }, result =>
        {
            myPlayFabId = result.PlayFabId;
            FindObjectOfType<LoginController>().CheckUsernameUsagePhoton();
            LoadNeoWallet();
            LoadChestLocations();
            isConnectedToServer = true;
            activeGameMode = GameModes.MainMenu;
            // OnSceneLoaded returns early for MainMenu, so no player is spawned for the menu.
            SceneManager.LoadScene("MainMenu");
        }, error =>
        {
            FindObjectOfType<LoginController>().OpenErrorLog(error.ErrorMessage, 4);
        });
    }

    private void LoadNeoWallet()
    {
        // The wallet is stored in the player's data at registration.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest { Keys = new List<string> { "NeoWallet" } }, result =>
        {
            // When the key is missing, myNeoWallet keeps its earlier value, null on a first login,
            // and is still handed to NeoManager.
            if (result.Data.ContainsKey("NeoWallet"))
            {
                myNeoWallet = result.Data["NeoWallet"].Value;
            }

            NeoManager.NM.LoadNeoWallet(myNeoWallet);
        }, error => Debug.LogError(error.GenerateErrorReport()));
    }

    private void LoadChestLocations()
    {
        // The layout is the JSON that chestsController.UploadAllChestLocations prints.
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest { Keys = new List<string> { "ChestLocations" } }, result =>
        {
            // The chest list depends on the title data holding the ChestLocations key.
            ChestsFromServer = JsonConvert.DeserializeObject<List<Chest>>(result.Data["ChestLocations"]);
            isChestsReceivedFromServer = true;
        }, error => Debug.LogError(error.GenerateErrorReport()));
    }

    public void GetLeaderboardDataForBots()
    {
        // Asks for one entry around the player, which is the player's own row.
        PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = "FootballScore1",
            MaxResultsCount = 1
        }, result =>
        {
            // An empty leaderboard gives 0 rather than failing.
            playerFootballScoreForBots = result.Leaderboard.Count > 0 ? result.Leaderboard[0].StatValue : 0;
        }, error => Debug.LogError(error.GenerateErrorReport()));
    }

    #endregion

    #region Menu

    /// <summary>
    /// Football, Parkour and Adventure only open their selection screens, and the room is made
    /// later from there. Mraz goes straight into a room. MainMenu and AdventureTest only set the
    /// flags.
    /// </summary>
    public void StartGame(GameModes mode)
    {
        isGameModeActivated = true;
        isMenuSelectionOn = true;
        // Passing false shows and frees the cursor so the selection screens can be clicked.
        CheckMouseVisibleOrNot(false);

        switch (mode)
        {
            case GameModes.Football:
                // The true argument makes FindObjectOfType include inactive objects; the selection
                // screens must be found while they are still hidden.
                FindObjectOfType<FootballLoadingScreenController>(true).gameObject.SetActive(true);
                break;
            case GameModes.Parkour:
                FindObjectOfType<ParkourLoadingScreenController>(true).gameObject.SetActive(true);
                break;
            case GameModes.Adventure:
                FindObjectOfType<AdventureLoadingscreenController>(true).gameObject.SetActive(true);
                break;
            case GameModes.Mraz:
                // Mraz has no selection screen.
                OpenLoadingScreenAfterSelectingGameMap();
                // JoinOrCreateRoom with a fixed name puts every Mraz player of the same version
                // into one shared room.
                CreateRoom(GameModes.Mraz + DogeRiftVersion, GameModes.Mraz);
                break;
        }
    }

    /// <summary>
    /// When playing is true the cursor is hidden and locked; when false it is shown and free.
    /// </summary>
    public void CheckMouseVisibleOrNot(bool playing)
    {
        if (isMobile)
            return;

        Cursor.visible = !playing;
        Cursor.lockState = playing ? CursorLockMode.Locked : CursorLockMode.None;
    }

    public void OpenLoadingScreenAfterSelectingGameMap()
    {
        // Hidden again once the mode's scene has loaded.
        loadingScreen.SetActive(true);
    }

    public void PlayButtonClickSound()
    {
        _audioSource.PlayOneShot(ButtonClickAudioClip);
    }

    /// <summary>
    /// Values 1 to 3 pick bladestorm, attack and dash; any other value does nothing.
    /// </summary>
    public void ActivateFootballUiAbilityCooldown(int spell)
    {
        var attacks = FindObjectOfType<DogeAttacksController>();
        switch (spell)
        {
            case 1:
                attacks.ActivateSpell(attacks.bladestormImage, attacks.bladestormOff, attacks.bladestormOn);
                break;
            case 2:
                attacks.ActivateSpell(attacks.attackImage, attacks.attackOff, attacks.attackOn);
                break;
            case 3:
                attacks.ActivateSpell(attacks.dashImage, attacks.dashOff, attacks.dashOn);
                break;
        }
    }

    #endregion

    #region Rooms

    /// <summary>
    /// Sets activeGameMode before joining, because OnJoinedRoom picks the scene from it.
    /// JoinOrCreateRoom joins the room instead when that name already exists.
    /// </summary>
    public void CreateRoom(string roomName, GameModes mode)
    {
        activeGameMode = mode;
        currentRoomName = roomName;

        var roomOptions = new RoomOptions
        {
            // Private and friends-only rooms are not listed in the lobby.
            IsVisible = !isGamePrivate && !isGameFriendsOnly,
            CustomRoomProperties = new Hashtable
            {
                { "gameVersion", DogeRiftVersion },
                { "gameMode", mode.ToString() },
                { "playersInRoom", PhotonNetwork.NickName },
                { "selectedStadium", selectedStadium }
            },
            CustomRoomPropertiesForLobby = new[] { "gameVersion", "gameMode", "playersInRoom", "selectedStadium" }
        };
        // Only the creator's nickname is in "playersInRoom" at first. The master client later
        // rewrites it as a comma-joined list, which ServerRoomListing splits on commas.
        PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
    }

    /// <summary>
    /// The mode passed in must match the room's own mode, since it alone decides which scene
    /// OnJoinedRoom loads.
    /// </summary>
    public void JoinRoom(string roomName, GameModes mode)
    {
        activeGameMode = mode;
        currentRoomName = roomName;
        isGameModeActivated = true;
        OpenLoadingScreenAfterSelectingGameMap();
        PhotonNetwork.JoinRoom(roomName);
    }

    /// <summary>
    /// Undoes the flag and loading screen that JoinRoom set; activeGameMode keeps the failed choice
    /// until the next attempt.
    /// </summary>
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        print("Joining the room failed: " + message);
        loadingScreen.SetActive(false);
        isGameModeActivated = false;
    }

    public override void OnJoinedRoom()
    {
        // Runs before the scene loads, so that GetTeam in OnSceneLoaded already sees this client
        // in the list.
        UpdatePlayersInRoom();

        switch (activeGameMode)
        {
            case GameModes.Football:
                // For example, stadium 1 loads "Football" and stadium 3 loads "Football3".
                SceneManager.LoadScene(selectedStadium == 1 ? "Football" : "Football" + selectedStadium);
                break;
            case GameModes.Parkour:
                SceneManager.LoadScene(selectedParkour == 1 ? "Parkour" : "Parkour" + selectedParkour);
                break;
            default:
                SceneManager.LoadScene(activeGameMode.ToString());
                break;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Runs for every scene load, but spawns only in a level scene while in a room, so menu
        // scenes and loads outside rooms are skipped.
        if (!PhotonNetwork.InRoom || scene.name == "MainMenu" || scene.name == "Login")
            return;

        // Must wait for the scene: spawn positions come from objects inside it.
        localPlayer = PhotonNetwork.Instantiate("Player", GetSpawnPosition(), Quaternion.identity);

        if (activeGameMode == GameModes.Football)
        {
            // Only the master client spawns bots, so they are not duplicated once per client.
            if (PhotonNetwork.IsMasterClient)
            {
                FindObjectOfType<FootballUIController>().SpawnBots();
            }

            UpdateTeams();
        }

        // Hides the loading screen that StartGame's Mraz path or JoinRoom opened.
        loadingScreen.SetActive(false);
    }

    private Vector3 GetSpawnPosition()
    {
        switch (activeGameMode)
        {
            case GameModes.Football:
                // Example: with list [A, B], player B has index 1 and is blue, so B starts at
                // blueTeamSpawnPoint.
                return GameObject.Find(GetTeam(PhotonNetwork.NickName) == "orange" ? "orangeTeamSpawnPoint" : "blueTeamSpawnPoint").transform.position;
            case GameModes.Parkour:
                return GameManagerParkour.instance.playerSpawnPoint.position;
            case GameModes.Adventure:
            case GameModes.AdventureTest:
                var adventureUi = FindObjectOfType<adventureModeUIController>();
                var spawnPoint = selectedAdventureZone == 3 ? adventureUi.spawnPoint3 : selectedAdventureZone == 2 ? adventureUi.spawnPoint2 : adventureUi.spawnPoint1;
                return spawnPoint.position;
            default:
                // Reached for Mraz and any other mode without a case; the scene must contain an
                // object named SpawnPoint.
                return GameObject.Find("SpawnPoint").transform.position;
        }
    }

    /// <summary>
    /// The 1st, 3rd ... player in join order plays orange, the 2nd, 4th ... blue, as BallController and
    /// DogeFootballController count them.
    /// </summary>
    private string GetTeam(string nickName)
    {
        // Example: with list [A, B, C], A (0) and C (2) are orange and B (1) is blue. A nickname
        // missing from the list gives -1, and -1 % 2 is -1 in C#, so it is blue. Duplicate
        // nicknames all take the first match's team.
        return playersInRoomList.IndexOf(nickName) % 2 == 0 ? "orange" : "blue";
    }

    private void UpdatePlayersInRoom()
    {
        playersInRoomList = PhotonNetwork.PlayerList.Select(player => player.NickName).ToList();
    }

    private void UpdateTeams()
    {
        // A no-op in scenes without the football UI. Where the UI exists, a BallController is
        // expected as well.
        var footballUiController = FindObjectOfType<FootballUIController>();
        if (footballUiController == null)
            return;

        // The UI is cleared and then refilled from the whole list, so a player who left disappears
        // and a player who moved to another team is shown on the new one.
        footballUiController.ResetUIonPlayerJoinOrLeft();
        foreach (var player in playersInRoomList)
        {
            footballUiController.AddPlayerJoinOrLeftToUI(player, GetTeam(player));
        }
        footballUiController.UpdateBallOwner(FindObjectOfType<BallController>().BallOwner);
    }

    /// <summary>
    /// Shared by player enter and leave. Only the master client writes the room property, so the
    /// lobby sees one list such as "A,B,C" rather than writes from every client.
    /// </summary>
    private void OnPlayersInRoomChanged()
    {
        UpdatePlayersInRoom();

        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { { "playersInRoom", string.Join(",", playersInRoomList) } });
        }

        if (activeGameMode == GameModes.Football)
        {
            UpdateTeams();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        OnPlayersInRoomChanged();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Drops the leaver from DogeServerProperties before the list and teams are rebuilt.
        DogeServerProperties.DSP.playersInRoom.Remove(otherPlayer);
        OnPlayersInRoomChanged();

        var ballController = FindObjectOfType<BallController>();
        if (ballController != null)
        {
            ballController.CheckIfBallOwnerLeft(otherPlayer.NickName);
        }
    }

    /// <summary>
    /// Leaving from a room goes through OnLeftRoom, which loads MainMenu. Outside a room the menu
    /// only reloads if it is the active scene; elsewhere nothing happens.
    /// </summary>
    public void LeaveRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
        else if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            // Reloading the menu gives it its buttons back, and its balances as after a level.
            wasInLevel = true;
            SceneManager.LoadScene("MainMenu");
        }
    }

    public override void OnLeftRoom()
    {
        // Clears the shared player set and mode, so the next room starts empty; Photon then
        // returns to the master server and OnConnectedToMaster rejoins the lobby.
        DogeServerProperties.DSP.playersInRoom.Clear();
        activeGameMode = GameModes.MainMenu;
        isGameModeActivated = false;
        SceneManager.LoadScene("MainMenu");
    }

    #endregion
}
