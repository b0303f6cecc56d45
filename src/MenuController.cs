using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Photon.Pun;
using PlayFab.ClientModels;
using PlayFab;
using Cinemachine;
using UnityEngine.EventSystems;
using Photon.Realtime;
// MenuController corresponds to the logic of the main menu where we decide what to
// do such as enable/disable certain objects, communicate with servers to update online
// account data, change and store graphics and control other bools regarding to the main menu.
public class MenuController : MonoBehaviour
{
    // List of TextMeshProUGUI objects for displaying quest progress.
    public TextMeshProUGUI[] questProgressTexts;

    // Audio source for playing background music.
    public AudioSource menuAudioSource;

    // Main UI object.
    public GameObject UI;

    // Animator component for the Doge 3D model.
    public Animator PlayerAnimator;

    // Movement script of the Doge 3D model.
    public DogeMovementController3D dogeController;

    // TextMeshProUGUI component for displaying local username.
    public TextMeshProUGUI usernameText;

    // Button for playing the game.
    public GameObject PlayGameButtonUI;

    // Text displaying the count of player's DOGEF and DOGER coins
    public TextMeshProUGUI DOGEFgameText, DOGERgameText;

    // NFT collection of available Bored Dogs for selection and selection menu objects
    public List<Sprite> BoredDogeNFTCollection;
    public GameObject NFT_UI_Prefab;
    public Transform BasicBoredDoges, RareBoredDoges, LegendaryBoredDoges;
    public TextMeshProUGUI BasicUITextCount, RareUITextCount, LegendaryUITextCount;

    // Current values of player's DogeOS Neo wallet, DOGEF and DOGER
    public TextMeshProUGUI CurrentEnergyUIText, CurrentNeoWalletDOGEFUIText, CurrentNeoWalletDOGERUIText;

    public TextMeshProUGUI WalletUIText;

    // Shop and inventory addition
    public TextMeshProUGUI OwnedDogeFShopText; // For shop Dogecoin purchase text
    public TextMeshProUGUI NewEnergyAvaliableUIText; // For UI when you can refill energy.

    // [For Volume Post-Process] - Use this when enabling Bloom to get reference
    public PostProcessVolume volume;
    private Bloom bloom;
    private ColorGrading colorgrading;
    private DepthOfField dof;
    private Vignette vignette;
    private Grain grain;

    public Image MenuLeaveInfoImage;

    // Menu buttons hidden after pressing Play
    public GameObject MenuButton1, MenuButton2;
    public GameObject LeaderboardUI;
    public GameObject DogesUIButton, ShopUIButton, ItemsUIButton, FriendsUIButton;

    // Inventory and shop coin displays
    public TextMeshProUGUI inventoryDOGEFDisplay, shopDOGEFDisplay;

    #region EnableBloom
    private void EnableBloom(bool enabled)
    {
        // Throws if the volume profile has no Bloom override, because Awake leaves bloom null in
        // that case.
        bloom.enabled.value = enabled;
    }
    #endregion

    #region Start
    /// <summary>
    /// Runs after Awake, so the saved settings and toggle listeners are already in place when the
    /// menu UI is filled in.
    /// </summary>
    private void Start()
    {
        // These lines prevent various bugs after ending the game
        ServerManager.SM.isEndGameWin = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        try
        {
            // Update username UI
            usernameText.text = ServerManager.SM.playerName;
        }
        catch (Exception)
        {
            // Only logs, so a missing ServerManager or username text leaves the name blank instead
            // of stopping the rest of Start.
            print("U Main meni nemremo to!");
        }
        // Since the resolution will always default to native at start it will dynamically scale it down after start
        if (!ServerManager.SM.isMobile)
        {
            // Skipped on mobile, which keeps the device's own resolution and frame-rate handling.
            StartCoroutine(changeResolutionStartupDelay());
        }

        // Clean boreddoge NFTs
        foreach (Transform child in BasicBoredDoges)
        {
            // Destroying children while iterating is fine because Destroy takes effect at the end
            // of the frame, after the loop has finished.
            Destroy(child.gameObject);
        }
        foreach (Transform child in RareBoredDoges)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in LegendaryBoredDoges)
        {
            Destroy(child.gameObject);
        }

        // Refresh starting UI values
        UpdateUIDisplayCoins();

        // If returning from some level open menu with PlayGame button turned on
        if (ServerManager.SM.wasInLevel)
        {
            // Only when coming back from a level, where balances and the wallet may have changed
            // since the last menu load.
            RefreshUIAfterLeavingLevel();
        }
    }
    #endregion

    #region RefreshUIAfterLeavingLevel
    // Method for refreshing UI when returning to menu from levels, especially adventure mode.
    // Here we update DOGEF and DOGER balance with NeoManager and displaying it on local UI.
    public void RefreshUIAfterLeavingLevel()
    {
        // update texts
        DOGEFgameText.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGEFgame);
        // KiloFormat is used for every balance so the shop, inventory and header stay in the same
        // format.
        DOGERgameText.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGERgame);
        CurrentNeoWalletDOGEFUIText.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGEFwallet);
        CurrentNeoWalletDOGERUIText.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGERwallet);
        CurrentEnergyUIText.text = ServerManager.SM.currentEnergy.ToString();
        WalletUIText.text = ServerManager.SM.myNeoWallet;
        usernameText.text = ServerManager.SM.playerName;

        // For shop script
        OwnedDogeFShopText.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGEFgame);


        // update wallet
        NeoManager.NM.LoadNeoWallet(ServerManager.SM.myNeoWallet);
    }
    #endregion

    #region UpdateUIDisplayCoins
    // This method updates the DOGEF balance on the player UI.
    public void UpdateUIDisplayCoins()
    {
        DOGEFgameText.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGEFgame);
    }
    #endregion

    #region changeResolutionStartupDelay
    // We run this to automatically downgrade resolution shortly after it initializes at startup
    IEnumerator changeResolutionStartupDelay()
    {
        // The short wait lets the native resolution settle first; without it the new size may be
        // overwritten at startup.
        yield return new WaitForSeconds(0.1f);
        // Use the saved bools from last time to see if it should be full-screen or windowed, to apply at startup
        if (PlayerPrefs.GetInt("IsFullscreen") == 1)
        {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow);
        }
        else
        {
            // Windowed mode opens at half the desktop size, for example 960x540 on a 1920x1080
            // screen.
            Screen.SetResolution(Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, FullScreenMode.Windowed);
        }

        // Fixes a bug where FPS limiter doesn't apply at the start
        yield return new WaitForSeconds(1f);
        // Cleared first because Unity ignores targetFrameRate while vSyncCount is above zero.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = PlayerPrefs.GetInt("FpsSettings");
        // VSync is turned back on only when the saved cap equals the monitor refresh rate, e.g. 60
        // on a 60 Hz screen.
        QualitySettings.vSyncCount = PlayerPrefs.GetInt("FpsSettings") == Screen.currentResolution.refreshRate ? 1 : 0;
    }
    #endregion
    #region Open/Close Menu windows
    //NFT CHARACTER SELECT MENU
    public void ButtonSelectCharacterClick()
    {
        NFTMenuObject.SetActive(true);
        // Moves controller and keyboard focus into the opened window; the Close methods hand focus
        // back to PlayButton.
        EventSystem.current.SetSelectedGameObject(NFTMenuExitButton);
    }
    public void CloseCharacterSelect()
    {
        NFTMenuObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton);
    }

    //SHOP MENU
    public void OpenShop()
    {
        ShopMenuObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(ShopMenuExitButton);
    }
    public void CloseShop()
    {
        ShopMenuObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton);
    }

    //LEADERBOARD MENU
    public void OpenLeaderboard()
    {
        LeaderboardMenuObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(LeaderboardMenuCloseButton);
    }
    public void CloseLeaderboard()
    {
        LeaderboardMenuObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton);
    }

    //INVENTORY MENU
    public void OpenInventory()
    {
        InventoryMenuObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(InventoryMenuExitButton);
        // Update DOGER count in inventory
        inventoryDOGEFDisplay.text = adventureModeUIController.KiloFormat(NeoManager.NM.DOGERgame); // rather than DOGEF
    }
    public void CloseInventory()
    {
        InventoryMenuObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton);
    }

    //SETTINGS MENU
    public void OpenSettings()
    {
        SettingsMenuObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(SettingsMenuExitButton);
    }
    public void CloseSettings()
    {
        SettingsMenuObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton);
    }

    //FRIENDS MENU
    public void OpenFriends()
    {
        // The list is built before the window is activated so it never shows stale entries.
        ServerManager.SM.GetComponent<FriendListManager>().SetupFriendsUI(FriendsMenuObject.transform);
        FriendsMenuObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(FriendsMenuExitButton);
    }
    public void CloseFriends()
    {
        FriendsMenuObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(PlayButton);
    }
    #endregion
    public GameObject XmasChest;
    #region Menu Objects
    public GameObject NFTMenuObject, ItemMenuObject, ShopMenuObject, InventoryMenuObject, SettingsMenuObject, FriendsMenuObject, LeaderboardMenuObject;
    public GameObject NFTMenuExitButton;
    public GameObject ItemMenuExitButton;
    public GameObject ShopMenuExitButton;
    public GameObject InventoryMenuExitButton;
    public GameObject SettingsMenuExitButton;
    public GameObject FriendsMenuExitButton;
    public GameObject LeaderboardMenuCloseButton;
    public GameObject PlayButton; //play button on full menu 
    /// <summary>
    /// Skin index i is passed straight to the first DogeAnimationOverrideController found in the
    /// scene.
    /// </summary>
    public void ActivateDogeSkin(int i) { FindObjectOfType<DogeAnimationOverrideController>().SetActiveDoge(i); }
    #endregion
    #region FPS/Options Utility
    // FPS
    public TextMeshProUGUI fpsText;
    public TextMeshProUGUI pingText;
    public TextMeshProUGUI resolutionText;

    private float _deltaTime;

    public bool isFpsOn;

    // Options Tab
    // Quality
    public Toggle LowQualityTooggle;
    public Toggle MediumQualityToggle;
    public Toggle HighQualityToggle;

    // Volume
    public Slider VolumeSlider;

    // FPS Limiter
    public Slider FPSLimiterSlider;

    // Fulscreen and Windowed
    public Toggle FullScreenToggle;

    // Vsync
    public Toggle VsyncToggle;

    // Current Frame Per Second
    public TextMeshProUGUI CurrentFPSText;
    #endregion

    #region Update
    private void Update()
    {
        // FPS calculation
        _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;
        float fps = 1.0f / _deltaTime;

        // UI Update
        fpsText.text = isFpsOn ? "FPS: " + Mathf.Ceil(fps).ToString() : " ";
        pingText.text = isFpsOn ? PhotonNetwork.GetPing() + "ms" : " ";
        resolutionText.text = isFpsOn ? " Resolution: " + Screen.width + "x" + Screen.height : " ";

        // Shop countdown of next energy refill
        NextEnergyUICalculator();
    }
    #endregion

    #region Awake
    private void Awake()
    {
        // Initial Setup
        // Loads saved PlayerPrefs
        volume.profile.TryGetSettings(out bloom);
        // First launch only; later launches read back what the player last saved.
        if (!PlayerPrefs.HasKey("DefaultVideoSettings")) // Only use at first time launching game
        {
            PlayerPrefs.SetInt("DefaultVideoSettings", 1);
            PlayerPrefs.SetFloat("VolumeSettings", 1f);
            PlayerPrefs.SetInt("FpsSettings", Screen.currentResolution.refreshRate);
            PlayerPrefs.SetInt("IsVsyncOn", 1);
            PlayerPrefs.SetInt("IsFullscreen", 1);
            // Quality levels are indices into the project's Quality Settings list, so 1, 3 and 5
            // depend on that list's order.
            PlayerPrefs.SetInt("QualitySettings", 5); // 1= Low, 3= Medium, 5 = High
        }
        AudioListener.volume = PlayerPrefs.GetFloat("VolumeSettings");
        VolumeSlider.value = PlayerPrefs.GetFloat("VolumeSettings");

        FPSLimiterSlider.value = PlayerPrefs.GetInt("FpsSettings");

        QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("QualitySettings"), true);
        // Bloom is off only at level 1; any other saved level turns it on.
        EnableBloom(PlayerPrefs.GetInt("QualitySettings") == 1 ? false : true);
        // update bools set
        LowQualityTooggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("QualitySettings") == 1 ? true : false);
        MediumQualityToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("QualitySettings") == 3 ? true : false);
        HighQualityToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("QualitySettings") == 5 ? true : false);

        FullScreenToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("IsFullscreen") == 1 ? true : false);
        VsyncToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("IsVsyncOn") == 1);

        // Display current fps
        CurrentFPSText.text = PlayerPrefs.GetInt("FpsSettings").ToString();
        // Update Settings

        LowQualityTooggle.onValueChanged.AddListener(a => { LowQualityChange(LowQualityTooggle); });
        MediumQualityToggle.onValueChanged.AddListener(a => { MediumQualityChange(MediumQualityToggle); });
        HighQualityToggle.onValueChanged.AddListener(a => { HighQualityChange(HighQualityToggle); });
        FullScreenToggle.onValueChanged.AddListener(a => { FullScreenChange(FullScreenToggle); });
        VsyncToggle.onValueChanged.AddListener(a => { ChangeVsync(VsyncToggle); });
        VolumeSlider.onValueChanged.AddListener(a => { ChangeVolume(); });
        FPSLimiterSlider.onValueChanged.AddListener(a => { ChangeFPS(); });
    }
    #endregion

    #region VSYNC
    public void ChangeVsync(Toggle change)
    {
        if (change.isOn)
        {
            PlayerPrefs.SetInt("IsVsyncOn", 1);
            QualitySettings.vSyncCount = 1;
            return;
        }
        PlayerPrefs.SetInt("IsVsyncOn", 0);
        QualitySettings.vSyncCount = 0;

    }
    #endregion

    #region Volume
    public void ChangeVolume()
    {
        AudioListener.volume = VolumeSlider.value;
        PlayerPrefs.SetFloat("VolumeSettings", VolumeSlider.value);
    }
    #endregion

    #region FPS Limiter
    public void ChangeFPS()
    {
        QualitySettings.vSyncCount = 0;
        int value = (int)FPSLimiterSlider.value;
        Application.targetFrameRate = value;

        // Save PlayerPrefs
        PlayerPrefs.SetInt("FpsSettings", value);
        CurrentFPSText.text = value.ToString();
        // Reapplies the vSync-off step and the refresh-rate match rule used at startup.
        QualitySettings.vSyncCount = value == Screen.currentResolution.refreshRate ? 1 : 0;
    }
    #endregion

    #region QualityChange
    public void LowQualityChange(Toggle change)
    {
        QualitySettings.SetQualityLevel(1, true);
        PlayerPrefs.SetInt("QualitySettings", 1);
        EnableBloom(false);
        // The three quality toggles behave as a radio group; each handler sets all three without
        // notifying, so the handlers never call one another.
        LowQualityTooggle.SetIsOnWithoutNotify(true);
        MediumQualityToggle.SetIsOnWithoutNotify(false);
        HighQualityToggle.SetIsOnWithoutNotify(false);
    }
    public void MediumQualityChange(Toggle change)
    {
        QualitySettings.SetQualityLevel(3, true);
        PlayerPrefs.SetInt("QualitySettings", 3);
        EnableBloom(true);
        LowQualityTooggle.SetIsOnWithoutNotify(false);
        MediumQualityToggle.SetIsOnWithoutNotify(true);
        HighQualityToggle.SetIsOnWithoutNotify(false);
    }
    public void HighQualityChange(Toggle change)
    {
        QualitySettings.SetQualityLevel(5, true);
        PlayerPrefs.SetInt("QualitySettings", 5);
        EnableBloom(true);
        LowQualityTooggle.SetIsOnWithoutNotify(false);
        MediumQualityToggle.SetIsOnWithoutNotify(false);
        HighQualityToggle.SetIsOnWithoutNotify(true);
    }
    #endregion

    #region Fullscreen & Windowed Mode
    public void FullScreenChange(Toggle change)
    {
        // If fullscreen on, we need to change resolution accordingly, because in Unity unlike most other games (Fortnite, Battlerite, Rocket League...), resolution does not change automatically with fullscreen on
        if (change.isOn)
        {
            PlayerPrefs.SetInt("IsFullscreen", 1);
            // Borderless FullScreenWindow at the monitor's current resolution.
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow); // Not exclusive full screen
        }
        else //... if windowed mode on/off
        {
            PlayerPrefs.SetInt("IsFullscreen", 0);
            Screen.SetResolution(Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, FullScreenMode.Windowed);
        }
    }
    #endregion

    #region NextEnergyUICalculator
    // Calculates the time until next energy refill and updates Shop UI text
    public void NextEnergyUICalculator()
    {
        // Counts down to UTC midnight, e.g. 14:20:05 UTC shows 09:39:54.
        int hour = 23 - DateTime.UtcNow.Hour;
        int minute = 59 - DateTime.UtcNow.Minute;
        int seconds = 59 - DateTime.UtcNow.Second;
        // Each part is zero-padded to two digits so the text keeps a fixed width.
        NewEnergyAvaliableUIText.text = " " + (hour > 9 ? hour.ToString() : "0" + hour) + ":" + (minute > 9 ? minute.ToString() : "0" + minute)
            + ":" + (seconds > 9 ? seconds.ToString() : "0" + seconds);
    }
    #endregion
    public void PlayGameButton() // This happens after you click Play button in main screen
    {
        // On mobile the joystick's parent is shown; on desktop the leave-menu hint is shown.
        if (ServerManager.SM.isMobile) FindObjectOfType<CameraControlerMobile>().movementJoystickInput.transform.parent.gameObject.SetActive(true);
        if (!ServerManager.SM.isMobile) MenuLeaveInfoImage.gameObject.SetActive(true);

        MenuButton1.SetActive(false);
        MenuButton2.SetActive(false);

        //disable leaderboard ui
        LeaderboardUI.SetActive(false);

        //disable buttons from up
        DogesUIButton.SetActive(false);
        ShopUIButton.SetActive(false);
        ItemsUIButton.SetActive(false);
        FriendsUIButton.SetActive(false);

        // Replace the camera themselves
        FindObjectOfType<Camera>().gameObject.AddComponent<CinemachineBrain>();
        // Child 5 of the camera's parent is turned off and back on so it activates again after the
        // brain is added.
        FindObjectOfType<Camera>().transform.parent.GetChild(5).gameObject.SetActive(false);
        FindObjectOfType<Camera>().transform.parent.GetChild(5).gameObject.SetActive(true);


        PlayGameButtonUI.SetActive(false);
        // These flags give control of the menu character to the player.
        dogeController.isMenuDoge = false;
        dogeController.isMenuUnlocked = true;
        PlayerAnimator.SetBool("isDancing", false);
        PlayerAnimator.applyRootMotion = false;


        ServerManager.SM.isMenuDogeLoaded = true;
        // Shows or hides the cursor now that the player has taken control.
        ServerManager.SM.CheckMouseVisibleOrNot(true);
    }

    #region ExitGame
    public void ExitGame()
    {
        Application.Quit();
    }
    #endregion
}
