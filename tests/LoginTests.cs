/*
 * Tests the login scene: sign-in and the remembered email, sign-in errors, the registration rules
 * in their order, account creation and its follow-up polling for a GAS value written by the
 * server, the lobby player count and the window buttons. Field reads one input's text. Form
 * concatenates three of the registration fields, so it returns the empty string only when all
 * three are empty.
 */
using System.IO;
using System.Linq;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class LoginTests
{
    static string Field(string name) => Game.Find(name).GetComponent<TMP_InputField>().text;

    static string Form()
    {
        var login = Object.FindObjectOfType<LoginController>();
        return login.emailInputRegister.text + login.nickNameInputRegister.text + login.passwordInputRegister.text;
    }

    [Fact]
    public void SignInLoadsTheMenuWithTheSeedPlayer()
    {
        // An empty prefs file, as mktemp makes, is no prefs.
        File.WriteAllText(Play.Prefs, "");
        Play.Restart();
        Play.SignIn("doge@example.com", "wow12345");

        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("doge@example.com", Play.Text("UsernameText"));
        Assert.Equal("25", Play.Text("CurrentEnergyText"));
        Assert.Equal("Open the gift chest", Play.Text("Quest1"));

        // After a successful sign-in, the next start fills in the email and puts focus on the
        // password field.
        Play.Restart();
        Assert.Equal("doge@example.com", Field("EmailInput"));
        Assert.Equal("PasswordInput", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void SignInErrorsAndTheTwoSecondBlock()
    {
        Play.Start();
        Game.Click("LoginButton");
        Assert.Equal("Enter your email!", Play.Text("ErrorLogText"));
        // The two-second waits get past the block that follows each failed attempt.
        Engine.Run(2f);
        Game.Type("EmailInput", "nobody");
        Game.Click("LoginButton");
        Assert.Equal("Wrong email format!", Play.Text("ErrorLogText"));
        Engine.Run(2f);
        Game.Type("EmailInput", "doge@example.com");
        Game.Type("PasswordInput", "wrong1");
        Game.Click("LoginButton");
        // This click comes straight after the failed one and is ignored, so the correct password
        // never gets sent, the error stays and the scene stays Login.
        Game.Type("PasswordInput", "wow12345");
        Game.Click("LoginButton");
        Engine.Run(1f);
        Assert.Equal("Invalid email address or password", Play.Text("ErrorLogText"));
        Assert.Equal("Login", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RegistrationRulesInOrderAndBackToLogin()
    {
        Play.Start();
        Game.Click("RegisterButton");
        var wallet = new string('N', 25);
        // Each case fills the fields so that only the next rule fails, which shows the checks run
        // in this order. Wallets of 24 and 51 characters are rejected; elsewhere 30 and 50 are
        // accepted.
        foreach (var (email, password, nick, neo, error) in new[]
        {
            ("", "", "", "", "Please enter your email address!"),
            ("new", "", "", "", "Wrong email format!"),
            ("new@example.com", "12345", "", "", "Password needs to have at least 6 characters!"),
            ("new@example.com", "123456", "abc", "", "Nickname needs to have at least 4 letters!"),
            ("new@example.com", "123456", "abcd", wallet[1..], "Wrong Neo Wallet format!"),
            ("new@example.com", "123456", "abcd", new string('N', 51), "Wrong Neo Wallet format!"),
        })
        {
            Play.Register(email, password, nick, neo);
            Assert.Equal(error, Play.Text("ErrorLogTextRegister"));
        }
        // No rejected case creates an account.
        Assert.Null(PlayFabBackEnd.FindPlayFabId("new@example.com"));

        Game.Click("BackToLoginButton");
        Assert.True(Game.Find("LoginPanel").activeSelf);
        // Going back to login clears the registration fields.
        Assert.Equal("", Form());
    }

    [Fact]
    public void RegistrationMakesTheAccountAndShowsTheGasTheServerWrites()
    {
        Play.Start();
        Game.Click("RegisterButton");
        // A 50-character wallet is accepted and stored as NeoWallet user data.
        var wallet = new string('N', 50);
        Play.Register("new@example.com", "123456", "Newdoge", wallet);

        var id = PlayFabBackEnd.FindPlayFabId("new@example.com");
        Assert.Equal(wallet, PlayFabBackEnd.GetUserDataValue(id, "NeoWallet"));
        Assert.Equal("new@example.com", Field("EmailInput"));
        Assert.StartsWith("Account created successfully!", Play.Text("ErrorLogText"));
        Assert.True(Game.Find("LoginPanel").activeSelf);
        Assert.Equal("", Form() + Object.FindObjectOfType<LoginController>().neoWalletInputRegister.text);

        // The GAS value is written by the server after registration, and within two seconds the
        // client's polling shows it in the field.
        PlayFabBackEnd.SetReadOnlyData(id, "GAS", "12.5");
        Engine.Run(2f);
        Assert.Equal("12.5", Field("RequiredGasInputField"));
    }

    [Fact]
    public void RegistrationPollingStopsAfterFiveAnswersWithoutGas()
    {
        Play.Start();
        Game.Click("RegisterButton");
        Play.Register("new@example.com", "123456", "Newdoge", new string('N', 30));
        Engine.Run(8f);

        // Without a GAS value the polling stops after exactly five tries within 8 seconds and
        // closes the confirmation window; Game.Find throws ArgumentException once it is gone.
        Assert.Equal(5, Debug.Lines.Count(l => l.Contains("Trying to get read only data")));
        Assert.Throws<System.ArgumentException>(() => Game.Find("RegistrationConfirmationWindow"));
    }

    [Fact]
    public void OnlineCountAddsThePlayersOfAllLobbyRooms()
    {
        Play.Start();
        // The count adds up the players of every listed room: two in R1 plus one in R2 makes 3.
        Game.Room("R1", "Football", "Shiba,Akita");
        Game.Room("R2", "Parkour", "Corgi");

        Assert.Equal("Online players: 3", Play.Text("OnlinePlayersText"));
        // Mistakes are told and the program goes on.
        Assert.True(new[] { "room R1 Mraz Pug", "join Zed", "part Nobody" }.All(Game.Command));
    }

    [Fact]
    public void WindowButtonsActOnTheBorderlessWindow()
    {
        Play.Start();
        // After one frame the window is unframed at 384 by 461.
        Engine.Frame();
        Assert.False(BorderlessWindow.framed);
        Assert.Equal((384, 461), (Screen.width, Screen.height));

        // The maximize button toggles, so a second click restores the window.
        Game.Click("MaximizeButton");
        Assert.True(BorderlessWindow.maximized);
        Game.Click("MaximizeButton");
        Assert.False(BorderlessWindow.maximized);
        Game.Click("MinimizeButton");
        Assert.True(BorderlessWindow.minimized);
        Game.Click("CloseButton");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void RegistrationChecksTheEmailFieldItSends()
    {
        Play.Start();
        Game.Click("RegisterButton");
        // The form's own email field is still what is checked and sent, so replacing
        // emailRegisterInput with a blank field changes nothing.
        Object.FindObjectOfType<LoginController>().emailRegisterInput = new GameObject("OtherEmailInput").AddComponent<TMP_InputField>();
        Play.Register("new", "123456", "Newdoge", new string('N', 30));
        Assert.Equal("Wrong email format!", Play.Text("ErrorLogTextRegister"));
        // With a valid address in the form, the account is created even though the replaced field
        // is blank.
        Play.Register("new@example.com", "123456", "Newdoge", new string('N', 30));
        Assert.NotNull(PlayFabBackEnd.FindPlayFabId("new@example.com"));
    }
}
