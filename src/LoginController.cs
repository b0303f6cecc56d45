/*
 * Drives the login and registration panels of a borderless launcher window. Login validates the
 * email, saves it to PlayerPrefs and starts PlayFab authentication. RegisterPlayer validates the
 * registration fields, creates a PlayFab account, stores the wallet in user data, then polls
 * read-only data for a GAS value to show in a confirmation window. One shared timestamp throttles
 * login, registration and opening the registration panel to once per two seconds. Each frame,
 * Update fades the error text, moves focus on Tab or Return, and shows the online player count
 * once the room list is ready.
 */
using System.Collections;
using System.Net.Mail;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoginController : MonoBehaviour
{
    /// <summary>
    /// Time of the last login or registration attempt. Starting at -3 lets the first click pass,
    /// since Time.time minus -3 is at least 3, above the 2-second limit.
    /// </summary>
    private float _blockLoginRegistration = -3f;
    

    public TMP_InputField emailInput;
    public TMP_InputField passwordInput;
    
    public TMP_InputField emailRegisterInput;
    public TMP_InputField passwordRegisterInput;
    
    public TMP_InputField emailInputRegister;
    public TMP_InputField nickNameInputRegister;
    public TMP_InputField passwordInputRegister;
    public TMP_InputField neoWalletInputRegister;
    public TextMeshProUGUI errorLogTextRegister;

    public TextMeshProUGUI errorLogText;
    public TMP_InputField errorLogInputField;
    public TextMeshProUGUI onlinePlayersText;

    private EventSystem _eventSystem;
    public ServerRoomListing serverRooms;
    
    //Window
    public TMP_Dropdown selectedRegion;
    public Vector2Int borderSize;
    private bool _maximized;
    
    public GameObject LoginPanel;
    public GameObject RegistrationPanel;

    /// <summary>
    /// Seconds left before the error text hides, also used as its alpha while fading. A negative
    /// value means no countdown is running.
    /// </summary>
    private float _timeTillCloseErrorLog;

    public GameObject registrationConfirmationWindow;
    public TMP_InputField requiredGasInputField;

    private void Awake()
    {
        // set screen size

        if (Application.isMobilePlatform)
        {
            Screen.fullScreen = true;
        }
        else
        {
            var resolution = Screen.currentResolution;
            // Screens up to 1920 wide keep 400 by 500. Wider ones add half the extra ratio: 2560
            // gives 1.333, which becomes 1.167, for a 466 by 583 window.
            var multi = resolution.width / 1920f;
            if (multi <= 1)
            {
                multi = 1;
            }
            else
            {
                multi = 1 + (multi - 1) / 2;
            }

            Screen.SetResolution((int)(multi * 400), (int)(multi * 500), false);
        }

        Application.targetFrameRate = 60;


        // Hidden until OpenErrorLog shows it.
        errorLogText.gameObject.SetActive(false);
        errorLogInputField.gameObject.SetActive(false);


        //Window Dragger
        _eventSystem = EventSystem.current;
    }

    public void OnNoBorderBtnClick()
    {
        if (!BorderlessWindow.framed)
        {
            return;
        }

        BorderlessWindow.SetFramelessWindow();
        // Puts the window at the origin with the screen size reduced by borderSize.
        BorderlessWindow.MoveWindowPos(Vector2.zero, Screen.width - borderSize.x, Screen.height - borderSize.y);
    }

    public void OnCloseBtnClick()
    {
        EventSystem.current.SetSelectedGameObject(null);
        Application.Quit();
    }

    public void OnMinimizeBtnClick()
    {
        EventSystem.current.SetSelectedGameObject(null);
        BorderlessWindow.MinimizeWindow();
    }

    public void OnMaximizeBtnClick()
    {
        // Clears the UI selection so the clicked button is not left selected.
        EventSystem.current.SetSelectedGameObject(null);
        if (_maximized)
        {
            BorderlessWindow.RestoreWindow();
        }
        else
        {
            BorderlessWindow.MaximizeWindow();
        }

        // Toggled after the call, so the next click does the opposite.
        _maximized = !_maximized;
    }

    private void Start()
    {
        if (PlayerPrefs.HasKey("email"))
        {
            emailInput.text = PlayerPrefs.GetString("email");
            // With a saved email, focus moves to the control below the first selected one. This
            // requires firstSelectedGameObject to be set and a Selectable to exist below it, or
            // the line throws.
            var nextSelected = _eventSystem.firstSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            _eventSystem.SetSelectedGameObject(nextSelected.gameObject, new BaseEventData(_eventSystem));
        }

        // Border removal waits until the end of the second frame after Start, after Awake has
        // already requested the resolution.
        StartCoroutine(delayRemoveBorder());
        onlinePlayersText.text = "";
    }

    // Update is called once per frame
    void Update()
    {
        CloseErrorLog();
        MoveWithTab();
        CheckOnlinePlayerCount();
    }

    private void CheckOnlinePlayerCount()
    {
        // The count stays blank until serverRooms reports the list as loaded, then refreshes every
        // frame.
        if (serverRooms.isListed)
        {
            onlinePlayersText.text = "Online players: " + serverRooms.onlinePlayers.Count;
        }
    }

    private IEnumerator delayRemoveBorder()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        OnNoBorderBtnClick();
    }

    void MoveWithTab()
    {
        // Tab and Return both move focus to the Selectable below the current one, following each
        // control's navigation setup.
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return))
        {
            if (_eventSystem.currentSelectedGameObject == null) return;

            // The next selectable below the current one
            var nextSelected = _eventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

            // If there is one found
            if (nextSelected != null)
            {
                // Pressing Return on the way to the login button logs in
                if (nextSelected.gameObject.name == "LoginButton" && Input.GetKeyDown(KeyCode.Return))
                {
                    Login();
                    return;
                }

                // If our next Selectable is an InputField, make sure the caret is visible
                var inputField = nextSelected.GetComponent<InputField>();
                // Only a legacy InputField component gets the caret click. Controls that have just
                // a TMP_InputField are only selected.
                if (inputField != null) inputField.OnPointerClick(new PointerEventData(_eventSystem));

                _eventSystem.SetSelectedGameObject(nextSelected.gameObject, new BaseEventData(_eventSystem));
            }
        }
    }

    /// <summary>
    /// Uses MailAddress parsing as the format check. Only FormatException is caught, and
    /// MailAddress throws ArgumentException for an empty string, so callers test for empty text
    /// first.
    /// </summary>
    public bool IsValid(string emailAddress)
    {
        try
        {
            new MailAddress(emailAddress);
            return true;
        }
        catch (System.FormatException)
        {
            return false;
        }
    }
    
    public void Login()
    {
        // Throttle shared with RegisterPlayer and OpenRegistration. For example, an attempt at
        // 10.0 s blocks the next one until 12.0 s.
        if (Time.time - _blockLoginRegistration < 2f)
        {
            print("Can't register so fast!");
            return;
        }
        _blockLoginRegistration = Time.time;

        // Clears any old message. A duration of 0 hides it on the next Update.
        OpenErrorLog("", 0);

        CloseRegistrationConfirmWindow();

        if (emailInput.text == "")
        {
            OpenErrorLog("Enter your email!", 4);
            return;
        }

        if (!IsValid(emailInput.text))
        {
            OpenErrorLog("Wrong email format!", 4);
            return;
        }
        else
        {
            onlinePlayersText.text = "Connecting...";
            SaveEmail();
            // Not awaited here. "Connecting..." stays only until Update writes the player count,
            // which it does every frame once serverRooms.isListed is true.
            ServerManager.SM.AuthenticateWithPlayFab(emailInput.text, passwordInput.text);
        }
    }

    public void CheckUsernameUsagePhoton()
    {
        var peopleInPhotonRooms = new System.Collections.Generic.List<string>();
        // Collects the comma-separated playersInRoom custom property of every listed room.
        foreach (var onlineRoomsDictionary in serverRooms.onlineRoomsDictionary)
        {
            foreach (var playersInRoom in
                     onlineRoomsDictionary.Value.CustomProperties["playersInRoom"].ToString().Split(new char[] { ',' }))
            {
                peopleInPhotonRooms.Add(playersInRoom);
            }
        }

        foreach (var playerInRoom in peopleInPhotonRooms)
        {
            _ = emailInput.text.ToLower() == playerInRoom.ToLower();
        }

        // The nickname is set to the email text for Photon and for the ServerManager player name.
        PhotonNetwork.NickName = emailInput.text;
        ServerManager.SM.playerName = emailInput.text;
    }

    public void OpenCreateAccountWebsite()
    {
        Application.OpenURL("https://game.example/");
    }

    public void OpenRegistration()
    {
        // Shares the two-second throttle but does not update the timestamp, so it blocks only
        // right after a login or registration.
        if (Time.time - _blockLoginRegistration < 2f)
        {
            print("Can't open registration panel so fast after registration!");
            
            return;
        }
        RegistrationPanel.SetActive(true);
        LoginPanel.SetActive(false);
        // Clears the login fields when switching panels; OpenLogin does the same for the
        // registration fields.
        emailInput.text = "";
        passwordInput.text = "";
    }

    public void OpenLogin()
    {
        RegistrationPanel.SetActive(false);
        LoginPanel.SetActive(true);
        emailInputRegister.text = "";
        nickNameInputRegister.text = "";
        passwordInputRegister.text = "";
    }

    public void AllowButtonClick()
    {
        // With the timestamp at 0, any call after the first two seconds of play passes.
        _blockLoginRegistration = 0;
    }
    
    public void RegisterPlayer()
    {
        if (Time.time - _blockLoginRegistration < 2f)
        {
            print("Can't register so fast!");
            return;
        }

        _blockLoginRegistration = Time.time;

        CloseRegistrationConfirmWindow();
        // The field checks and the PlayFab request run in delayButtonClick after 0.1 s.
        StartCoroutine(delayButtonClick(0.1f));
    }

    IEnumerator delayButtonClick(float delay){
        yield return new WaitForSeconds(delay);
 
        // Checks run in order and stop at the first failure, showing one message: email present,
        // email format, password of at least 6 characters, nickname of at least 4, and wallet text
        // of 25 to 50 characters inclusive.
        if (emailInputRegister.text == "")
        {
            errorLogTextRegister.text = "Please enter your email address!";
            yield break;
        }

        if (!IsValid(emailInputRegister.text))
        {
            errorLogTextRegister.text = "Wrong email format!";
            yield break;
        }

        if (passwordInputRegister.text.Length < 6)
        {
            errorLogTextRegister.text = "Password needs to have at least 6 characters!";
            yield break;
        }

        if (nickNameInputRegister.text.Length < 4)
        {
            errorLogTextRegister.text = "Nickname needs to have at least 4 letters!";
            yield break;
        }

        if (neoWalletInputRegister.text.Length < 25 || neoWalletInputRegister.text.Length > 50)
        {
            errorLogTextRegister.text = "Wrong Neo Wallet format!";
            yield break;
        }

        errorLogTextRegister.text = "";
        // With RequireBothUsernameAndEmail false, PlayFab creates the account from email, display
        // name and password without a username.
        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest()
        {
            Email = emailInputRegister.text,
            DisplayName = nickNameInputRegister.text,
            Password = passwordInputRegister.text,
            RequireBothUsernameAndEmail = false,

        }, (res) =>
        {
            var updateUserDataRequest = new UpdateUserDataRequest()
            {
                Data = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "NeoWallet", neoWalletInputRegister.text }
                }
            };
            
            // The wallet is saved only after the account exists. A successful save starts the GAS
            // polling, and a failure shows PlayFab's message in the login error text.
            PlayFabClientAPI.UpdateUserData(updateUserDataRequest, GetRegistrationGasFromServer, ErrorCallback);
            
            errorLogTextRegister.text = "";
            PlayerPrefs.SetString("email", emailInputRegister.text);
            emailInput.text = emailInputRegister.text;
            emailRegisterInput.text = "";
            nickNameInputRegister.text = "";
            passwordRegisterInput.text = "";
            neoWalletInputRegister.text = "";
            // Restarts the throttle, so login and reopening registration are blocked for two
            // seconds after success.
            _blockLoginRegistration = Time.time;
            OpenLogin();
            // A 500-second duration keeps the notice up until it expires, or until
            // OpenRegistrationConfirmationWindow or a new Login clears it.
            OpenErrorLog("Account created successfully!\n \n<color=orange>Please wait for verification!</color>", 500);
        }, (err) =>
        {
            Debug.Log("Error: " + err.ErrorMessage);
            // Registration errors appear only in the registration panel's text.
            errorLogTextRegister.text = err.ErrorMessage;
        });
    }

    private void GetRegistrationGasFromServer(UpdateUserDataResult obj)
    {
        //Get the required gas from User Read Only data
        //Interval of 1 second
        //5 attempts
        StartCoroutine(delayCheckReadOnlyData());
    }

    public void OpenDogeRiftDiscordURl()
    {
        Application.OpenURL("https://chat.example/invite");
    }

    IEnumerator delayCheckReadOnlyData()
    {
        var index = 0;
        
        // Waits one frame before polling.
        yield return null;

        _blockLoginRegistration = Time.time;
        // Sends up to five requests one second apart. index counts replies, not requests sent.
        // Finding GAS sets index to 6 so the loop ends.
        while(index < 5)
        {
            // Refreshed every round so the throttle keeps buttons blocked while polling runs.
            _blockLoginRegistration = Time.time;
            print("Trying to get read only data from server...");
            var request = new GetUserDataRequest()
            {
                Keys = new System.Collections.Generic.List<string> { "GAS", "NEO Wallet" }
            };
            PlayFabClientAPI.GetUserReadOnlyData(request,
                result =>
                {
                    index++;
                    Debug.Log("GetUserData completed.");
                    // Process the result here
                    foreach (var data in result.Data)
                    {
                        print(data.Key);
                        if (data.Key == "GAS")
                        {
                            // Stored in PlayerPrefs because OpenRegistrationConfirmationWindow
                            // reads the value back from there.
                            PlayerPrefs.SetString("GASRegister", data.Value.Value);
                            OpenRegistrationConfirmationWindow();
                            GUIUtility.systemCopyBuffer = "WALLET_ADDRESS_PLACEHOLDER";
                            index = 6;
                        }
                        print(data.Value.Value);
                    }
                },
                error =>
                {
                    index++;
                    Debug.LogError("GetUserData failed.");
                    // Process the error here
                    Debug.LogError(error.GenerateErrorReport());
                });
            yield return new WaitForSeconds(1f);
        }
    }
    
    private void ErrorCallback(PlayFabError error)
    {
        print(error.ErrorMessage);
        OpenErrorLog(error.ErrorMessage, 4);
    }

    private void ResultCallback(UpdateUserDataResult obj)
    {
        print(obj.CustomData);
    }

    IEnumerator delayOpenUrl(string url, int delay)
    {
        yield return new WaitForSeconds(delay);
        Application.OpenURL(url);
    }

    public void SaveEmail()
    {
        PlayerPrefs.SetString("email", emailInput.text);
    }

    public void OpenErrorLog(string text, int duration)
    {
        errorLogText.text = text;
        errorLogText.gameObject.SetActive(true);
        // duration is in seconds and also becomes the starting alpha, so the text fades during its
        // last second.
        _timeTillCloseErrorLog = duration;
    }

    private void CloseErrorLog()
    {
        if(_timeTillCloseErrorLog<0f)
            return;
        
        _timeTillCloseErrorLog -= Time.deltaTime;
        // Alpha follows the remaining time, going from 1 to 0 over the final second.
        errorLogText.alpha = _timeTillCloseErrorLog;

        if (_timeTillCloseErrorLog > 0f)
            return;
        
        // At zero or below, the text is hidden and alpha reset to 1 for the next message. The
        // timer is now negative, so later frames return early.
        errorLogText.gameObject.SetActive(false);
        errorLogText.alpha = 1f;
    }

    public void OpenRegistrationConfirmationWindow()
    {
        OpenErrorLog("", 0);
        registrationConfirmationWindow.SetActive(true);
        // Filled from the saved GAS value, or empty if GASRegister was never saved.
        requiredGasInputField.text = PlayerPrefs.GetString("GASRegister");
    }

    public void CloseRegistrationConfirmWindow()
    {
        registrationConfirmationWindow.SetActive(false);
    }
}
