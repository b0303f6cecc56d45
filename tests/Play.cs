// Starts the game as the host does, with its own PlayerPrefs file, and reads what the scripts show and log.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static readonly string Prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId + ".json");

    public static void Start(bool phone = false)
    {
        File.Delete(Prefs);
        Restart(phone);
    }

    // A restart keeps PlayerPrefs, as a new run of the program would.
    public static void Restart(bool phone = false)
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Prefs);
        Debug.Echo = false;
        Debug.Lines.Clear();
        Game.Start(phone);
    }

    public static void SignIn(bool phone = false)
    {
        Start(phone);
        SignIn("doge@example.com", "wow12345");
    }

    // Signs in on the login screen that is showing.
    public static void SignIn(string email, string password)
    {
        Game.Type("EmailInput", email);
        Game.Type("PasswordInput", password);
        Game.Click("LoginButton");
        Engine.Run(5f);
    }

    // Fills in the registration panel that is showing, once the 2 s block has passed, and creates the account.
    public static void Register(string email, string password, string nick, string wallet)
    {
        Engine.Run(2f);
        Game.Type("EmailRegisterInput", email);
        Game.Type("PasswordRegisterInput", password);
        Game.Type("NickNameRegisterInput", nick);
        Game.Type("NeoWalletRegisterInput", wallet);
        Game.Click("CreateAccountButton");
        Engine.Run(0.2f);
    }

    public static string Text(string name) => Game.Find(name).GetComponent<TMP_Text>().text;

    public static bool Logged(string text) => Debug.Lines.Any(line => line.Contains(text));
}
