// The Login scene: the game's managers that keep themselves across scenes, the camera, and the sign-in and
// registration panels with their window buttons.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using static Kit;

public static partial class Layouts
{
    public static void Register()
    {
        // Maps the layer names to indices 8 and 9, so lookups by layer name resolve.
        LayerMask.Register("Player", 8);
        LayerMask.Register("PlayerParkour", 9);
        Engine.RegisterScene("Login", Login);
        Engine.RegisterScene("MainMenu", MainMenu);
        RegisterModes();
        RegisterPrefabs();
    }

    private static void Login()
    {
        // The managers share one GameObject named "ServerManager", so Game.Find("ServerManager")
        // reaches any of them.
        var managers = Obj("ServerManager");
        var serverManager = managers.AddComponent<ServerManager>();
        managers.AddComponent<AudioSource>();
        serverManager.ButtonClickAudioClip = Clip("ButtonClick");
        // The friend and shop rows come from cached prefabs.
        managers.AddComponent<FriendListManager>().friendPrefab = FriendRow;
        var rooms = managers.AddComponent<ServerRoomListing>();
        managers.AddComponent<InventoryManager>().shopItemPrefab = ShopRow;
        // The loading screen starts hidden under the managers' object.
        serverManager.loadingScreen = Ui("LoadingScreen", managers.transform, false);
        Label("LoadingText", serverManager.loadingScreen.transform, "Loading...");

        // Each further manager gets an object named after it.
        Obj("NeoManager").AddComponent<NeoManager>();
        Obj("DailyQuestManager").AddComponent<DailyQuestManager>();
        Obj("ReplayManager").AddComponent<ReplayManager>();
        Obj("DogeServerProperties").AddComponent<DogeServerProperties>();
        Obj("SoundManager").AddComponent<SoundManager>();
        MainCamera(Vector3.zero);

        // Enabled before the canvas, so LoginController.Awake finds EventSystem.current.
        var events = Obj("EventSystem").AddComponent<EventSystem>();
        var canvas = Ui("Canvas", null);
        var login = canvas.AddComponent<LoginController>();
        canvas.AddComponent<LoginDragWindow>().loginController = login;
        login.serverRooms = rooms;
        login.borderSize = new Vector2Int(16, 39);

        var loginPanel = Ui("LoginPanel", canvas.transform);
        login.LoginPanel = loginPanel;
        login.emailInput = Field("EmailInput", loginPanel.transform);
        login.passwordInput = Field("PasswordInput", loginPanel.transform);
        // The login button calls LoginController's Login by name.
        var loginButton = Button("LoginButton", loginPanel.transform, login, "Login");
        // The down arrow moves from email to password to the login button.
        Down(login.emailInput, login.passwordInput);
        Down(login.passwordInput, loginButton);
        Button("RegisterButton", loginPanel.transform, login, "OpenRegistration");
        Button("WebsiteButton", loginPanel.transform, login, "OpenCreateAccountWebsite");
        Button("DiscordButton", loginPanel.transform, login, "OpenDogeRiftDiscordURl");
        login.selectedRegion = Ui<TMP_Dropdown>("RegionDropdown", loginPanel.transform);

        var registration = Ui("RegistrationPanel", canvas.transform, false);
        login.RegistrationPanel = registration;
        // Two LoginController fields get the same input object, so either name reads the same
        // text; the password input is shared the same way.
        login.emailRegisterInput = login.emailInputRegister = Field("EmailRegisterInput", registration.transform);
        login.nickNameInputRegister = Field("NickNameRegisterInput", registration.transform);
        login.passwordRegisterInput = login.passwordInputRegister = Field("PasswordRegisterInput", registration.transform);
        login.neoWalletInputRegister = Field("NeoWalletRegisterInput", registration.transform);
        login.errorLogTextRegister = Label("ErrorLogTextRegister", registration.transform);
        Button("CreateAccountButton", registration.transform, login, "RegisterPlayer");
        Button("BackToLoginButton", registration.transform, login, "OpenLogin");

        login.errorLogText = Label("ErrorLogText", canvas.transform);
        login.errorLogInputField = Field("ErrorLogInputField", canvas.transform);
        login.onlinePlayersText = Label("OnlinePlayersText", canvas.transform);
        // The confirmation window starts hidden, with the gas field inside it.
        login.registrationConfirmationWindow = Ui("RegistrationConfirmationWindow", canvas.transform, false);
        login.requiredGasInputField = Field("RequiredGasInputField", login.registrationConfirmationWindow.transform);
        Button("CloseConfirmationButton", login.registrationConfirmationWindow.transform, login, "CloseRegistrationConfirmWindow");

        Button("CloseButton", canvas.transform, login, "OnCloseBtnClick");
        Button("MinimizeButton", canvas.transform, login, "OnMinimizeBtnClick");
        Button("MaximizeButton", canvas.transform, login, "OnMaximizeBtnClick");

        // The email field is the first selected object.
        events.firstSelectedGameObject = login.emailInput.gameObject;
        Obj("LoginWindow").AddComponent<changeResolutionFix>();
    }

    // "Main Camera", with the audio the selection screens play through.
    private static Camera MainCamera(Vector3 position)
    {
        var camera = Obj("Main Camera", null, position);
        // The "MainCamera" tag makes Camera.main return this camera.
        camera.tag = "MainCamera";
        camera.AddComponent<AudioSource>();
        camera.AddComponent<AudioListener>();
        // Returns the Camera component rather than the GameObject.
        return camera.AddComponent<Camera>();
    }
}
