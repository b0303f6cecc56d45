/*
 * Drives the main menu through the test helpers and checks what it changes. Each test starts a
 * game and signs in, then uses Game to click, type and press keys and Engine to let time pass. It
 * then asserts on Unity state, PlayerPrefs, on-screen texts and the calls recorded by the PlayFab
 * test back end. Play.Restart followed by a second sign-in keeps the PlayerPrefs file, so these
 * tests also check that settings and key bindings written earlier are read back at start.
 */
using System;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Looked up on each access, so after a restart it returns the controller of the newly loaded
    /// scene.
    /// </summary>
    static MenuController Menu => UnityEngine.Object.FindObjectOfType<MenuController>();
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;
    /// <summary>
    /// GameObject.Find only returns active objects, so this tells whether something is currently
    /// shown, not whether it exists.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void SettingsApplyAndAreBackAfterARestart()
    {
        Play.SignIn();
        // A first start with no PlayerPrefs file has quality level 5 and vsync on.
        Assert.Equal(5, PlayerPrefs.GetInt("QualitySettings"));
        Assert.Equal(1, PlayerPrefs.GetInt("IsVsyncOn"));
        Assert.True(Menu.VsyncToggle.isOn);
        // Holds the first volume effect's enabled parameter, so later reads of its value see what
        // the quality toggles set.
        var bloom = Menu.volume.profile.settings[0].enabled;
        Game.Click("SettingsButton");

        Game.Click("LowQualityToggle");
        Assert.Equal((1, false), (QualitySettings.GetQualityLevel(), bloom.value));
        Game.Click("MediumQualityToggle");
        // A second click on Medium leaves it on, so the toggles behave as a single choice. Medium
        // gives level 3 with the effect on, while Low gave level 1 with it off.
        Game.Click("MediumQualityToggle");
        Assert.Equal((3, true), (QualitySettings.GetQualityLevel(), bloom.value));
        Assert.Equal("FTF", string.Concat(new[] { Menu.LowQualityTooggle, Menu.MediumQualityToggle, Menu.HighQualityToggle }.Select(t => t.isOn ? 'T' : 'F')));
        Game.Type("VolumeSlider", "0.25");
        Game.Type("FPSSlider", "144");
        Game.Click("FullScreenToggle");
        Game.Click("VsyncToggle");
        Assert.Equal((0.25f, 144, "144"), (AudioListener.volume, Application.targetFrameRate, Play.Text("CurrentFPSText")));
        // Leaving full screen gives a 960x540 window, and turning vsync off sets vSyncCount to 0.
        Assert.Equal((960, 540, FullScreenMode.Windowed, 0), (Screen.width, Screen.height, Screen.fullScreenMode, QualitySettings.vSyncCount));
        Game.Click("VsyncToggle");
        Assert.Equal(1, QualitySettings.vSyncCount);
        // After three clicks vsync ends off, which the post-restart check expects.
        Game.Click("VsyncToggle");

        Play.Restart();
        Play.SignIn("doge@example.com", "wow12345");
        Assert.Equal((3, 0.25f, 144, 960, FullScreenMode.Windowed), (QualitySettings.GetQualityLevel(), AudioListener.volume, Application.targetFrameRate, Screen.width, Screen.fullScreenMode));
        Assert.True(Menu.MediumQualityToggle.isOn);
        Assert.False(Menu.FullScreenToggle.isOn || Menu.VsyncToggle.isOn);
        Assert.Equal(144, Menu.FPSLimiterSlider.value);
        Game.Click("SettingsButton");
        Game.Click("FullScreenToggle");
        Assert.Equal((1920, FullScreenMode.FullScreenWindow), (Screen.width, Screen.fullScreenMode));
    }

    [Fact]
    public void WindowsOpenOnTheirExitAndCloseBackToPlay()
    {
        Play.SignIn();
        NeoManager.NM.DOGERgame = 100000;
        // Each tuple holds a button prefix, the window it opens and the button that should take
        // focus. Leaderboard uses a Close button rather than an Exit button.
        foreach (var (open, window, exit) in new[] { ("Characters", "CharactersWindow", "CharactersExitButton"), ("Shop", "ShopWindow", "ShopExitButton"),
                     ("Leaderboard", "LeaderboardWindow", "LeaderboardCloseButton"), ("Inventory", "InventoryWindow", "InventoryExitButton"),
                     ("Settings", "SettingsWindow", "SettingsExitButton"), ("Friends", "FriendsWindow", "FriendsExitButton") })
        {
            Game.Click(open + "Button");
            Assert.True(Shown(window));
            // Opening a window selects its exit button, and closing it hands selection back to
            // PlayButton.
            Assert.Equal(exit, Selected.name);
            if (open == "Inventory") Assert.Equal("100.00K", Play.Text("InventoryDOGERText"));
            if (open == "Shop")
            {
                // This is the time left until the next UTC midnight. The shop's energy countdown
                // must lie within two seconds below it, which allows for time passing between the
                // game's update and this read.
                var left = DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow;
                Assert.InRange(TimeSpan.Parse(Play.Text("NewEnergyText")), left - TimeSpan.FromSeconds(2), left);
            }
            Game.Click(exit);
            Assert.False(Shown(window));
            Assert.Equal("PlayButton", Selected.name);
        }

        // The FPS text starts as a single space. It shows an "FPS: " reading one frame after
        // isFpsOn is set.
        Assert.Equal(" ", Play.Text("FpsText"));
        Menu.isFpsOn = true;
        Engine.Frame();
        Assert.StartsWith("FPS: ", Play.Text("FpsText"));
        Assert.Equal(("0ms", " Resolution: 1920x1080"), (Play.Text("PingText"), Play.Text("ResolutionText")));
    }

    [Fact]
    public void PlayGivesTheCharacterAndTheLeaveKeyBringsTheMenuBack()
    {
        Play.SignIn();
        Game.Click("PlayButton");
        // While playing, the menu buttons and leaderboard are hidden, only the leave hint shows,
        // and the cursor is locked and hidden.
        Assert.DoesNotContain(new[] { "PlayButton", "SettingsButton", "ExitButton", "LeaderboardUI", "CharactersButton", "ShopButton", "InventoryButton", "FriendsButton" }, Shown);
        Assert.True(Shown("MenuLeaveInfo"));
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));

        // F is the default leave key, and the menu is back half a second after it is pressed.
        Game.Key(KeyCode.F);
        Engine.Run(0.5f);
        Assert.True(new[] { "PlayButton", "SettingsButton", "LeaderboardUI", "CharactersButton", "ShopButton", "FriendsButton" }.All(Shown));
        Assert.Equal((CursorLockMode.None, "25"), (Cursor.lockState, Play.Text("CurrentEnergyText")));
    }

    [Fact]
    public void SkinKeysSwitchTheMenuCharacterAndSetTheActiveOne()
    {
        Play.SignIn();
        var player = GameObject.Find("Player");
        var skins = player.GetComponent<DogeAnimationOverrideController>();
        // Returns the active character models and the movement controller's jetpack object in one
        // string, for example "Mage/RocketPackMage". A single comparison therefore covers both.
        string Active() => string.Join(",", skins.dogeCharacters.Where(m => m.activeSelf).Select(m => m.name)) + "/" + player.GetComponent<DogeMovementController3D>().jetPackGameobject.name;

        Game.Key(KeyCode.Alpha6);
        Assert.Equal(("Mage/RocketPackMage", ServerManager.CurrentCharacter.Mage), (Active(), ServerManager.SM.ActiveCharacter));
        Game.Click("CharactersButton");
        Game.Click("WarriorSkinButton");
        Assert.Equal(("Warrior/RocketPackWarrior", ServerManager.CurrentCharacter.Warrior), (Active(), ServerManager.SM.ActiveCharacter));
        Game.Key(KeyCode.Alpha5);
        Assert.Equal(("Doge/RocketPackDoge", ServerManager.CurrentCharacter.Doge), (Active(), ServerManager.SM.ActiveCharacter));

        // The log is cleared so the next check sees only the repeated key press, which picks the
        // skin already active and changes nothing.
        Debug.Lines.Clear();
        Game.Key(KeyCode.Alpha5);
        Assert.True(Play.Logged("Doge already active") && !Play.Logged("Skin changed!"));
    }

    [Fact]
    public void AKeyBindingIsUsedAtOnceAndReadAtTheNextStart()
    {
        Play.SignIn();
        Game.Click("SettingsButton");
        // The next key pressed becomes the leave key. It is shown at once and saved under
        // "leaveGameKey".
        Game.Click("ChangeLeaveGameKeyButton");
        Assert.Equal("Press a key", Play.Text("LeaveGameKeyText"));
        Game.Key(KeyCode.G);
        Assert.Equal(("G", "G"), (Play.Text("LeaveGameKeyText"), PlayerPrefs.GetString("leaveGameKey")));
        Game.Click("SettingsExitButton");
        Game.Click("PlayButton");
        // The old key no longer leaves play and G does, without a restart.
        Game.Key(KeyCode.F);
        Assert.False(Shown("PlayButton"));
        Game.Key(KeyCode.G);
        Engine.Run(0.5f);
        Assert.True(Shown("PlayButton"));

        Play.Restart();
        Play.SignIn("doge@example.com", "wow12345");
        Game.Click("SettingsButton");
        Assert.Equal("G", Play.Text("LeaveGameKeyText"));
        Assert.Equal(KeyCode.G, GameObject.Find("Player").GetComponent<DogeMovementController3D>().leaveGameKey);
    }

    /// <summary>
    /// Writes QuestCompletion as a JSON object that marks the given quest at the given ISO 8601
    /// time and quest "2" at the current UTC time.
    /// </summary>
    static void SetDone(string quest, string date) => PlayFabBackEnd.SetReadOnlyData("5EED0000000001", "QuestCompletion",
        "{\"" + quest + "\":\"" + date + "\",\"2\":\"" + DateTime.UtcNow.ToString("o") + "\"}");

    [Fact]
    public void DailyQuestsShowWhatIsDoneTodayAndCompleteOnlyOpenOnes()
    {
        // Start rather than SignIn, so the back-end data is in place before login reads it.
        Play.Start();
        SetDone("1", "2024-01-01T00:00:00.0000000Z");
        Play.SignIn("doge@example.com", "wow12345");
        // Builds one quest row as its title, " checked " if the first child is active, the
        // progress text, and the toggle state.
        string Row(int i)
        {
            var quest = Menu.questProgressTexts[i - 1].transform;
            return quest.GetComponent<TMPro.TMP_Text>().text + (quest.GetChild(0).gameObject.activeSelf ? " checked " : " ")
                   + quest.GetChild(1).GetChild(0).GetComponent<TMPro.TMP_Text>().text + (quest.GetChild(2).GetComponent<Toggle>().isOn ? " on" : " off");
        }
        // A quest finished on an earlier day counts as open at 0/1. One finished today is green,
        // checked and at 1/1.
        Assert.Equal("Open the gift chest 0/1 off", Row(1));
        Assert.Equal("<color=#55ff3b>Win a football match</color> checked 1/1 on", Row(2));
        Assert.Equal("Finish a parkour run 0/1 off", Row(4));

        // Quest 2 is refused with the "already completed" log and sends no call, so exactly one
        // UpdateQuestCompletion goes out, for quest 1. The back-end record is then set to today so
        // the refresh shows quest 1 as done.
        DailyQuestManager.Instance.CompleteQuest(2);
        DailyQuestManager.Instance.CompleteQuest(1);
        SetDone("1", DateTime.UtcNow.ToString("o"));
        Engine.Run(0.5f);
        Assert.True(Play.Logged("Quest already completed!"));
        Assert.Equal(new[] { "{\"questId\":1}" }, PlayFabBackEnd.Calls.Where(c => c.FunctionName == "UpdateQuestCompletion").Select(c => Newtonsoft.Json.JsonConvert.SerializeObject(c.Parameter)));
        Assert.Equal("<color=#55ff3b>Open the gift chest</color> checked 1/1 on", Row(1));
    }

    [Fact]
    public void KeptManagersStayOneWhenAnotherWakes()
    {
        // The kept SoundManager survives loading Login. For two CardActivationManagers, the first
        // one created stays as CM and only one remains.
        Play.Start();
        var sound = SoundManager.SM;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
        Engine.Run(0.1f);
        Assert.True(sound != null && sound == SoundManager.SM);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<SoundManager>());

        var cards = new GameObject("Cards").AddComponent<CardActivationManager>();
        new GameObject("Cards").AddComponent<CardActivationManager>();
        Engine.Run(0.1f);
        Assert.True(cards != null && cards == CardActivationManager.CM);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CardActivationManager>());
    }
}
