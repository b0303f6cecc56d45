/*
 * Plays Adventure mode end to end against a seeded PlayFab back end. Each test signs in, walks
 * into the Adventure trigger and acts through trigger entries, keys and game time, then checks
 * on-screen texts, scene objects, chest materials and the cloud calls that PlayFabBackEnd
 * recorded. SignIn edits the seed between Play.Start and Play.SignIn, so it must run before
 * EnterAdventure. Open needs the player already in the room, and the chest name it takes is also
 * the trigger the player enters. By the tests' own comments, Alpha6 picks the Mage and Alpha7 the
 * Warrior, and Alpha5 brings back plain chest materials.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Photon.Pun;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AdventureTests
{
    /// <summary>
    /// This is the day of the year in UTC, the unit lastLootDay uses. A chest whose lastLootDay
    /// equals it counts as looted today.
    /// </summary>
    private static readonly int Today = DateTime.UtcNow.DayOfYear;

    // Signs in as Play.SignIn does, with the seed's "Chests" record or energy changed first.
    private static void SignIn(string chests = null, int energy = 25)
    {
        Play.Start();
        var id = PlayFabBackEnd.FindPlayFabId("doge@example.com");
        // The Chests record is written only when one is given, so the default keeps the seed's
        // record. Energy is always overwritten, with 25 unless another value is passed.
        if (chests != null) PlayFabBackEnd.SetReadOnlyData(id, "Chests", chests);
        PlayFabBackEnd.SetVirtualCurrency(id, "EN", energy);
        Play.SignIn("doge@example.com", "wow12345");
    }

    private static void EnterAdventure()
    {
        Game.Click("PlayButton");
        Game.Enter("Player", "Adventure");
        Game.Click("AdventurePlayButton");
        Engine.Run(1f);
    }

    private static void Open(string chest)
    {
        Game.Enter("Player", chest);
        Game.Key(KeyCode.E);
    }

    /// <summary>
    /// Returns each recorded call to the named function, in call order, with its parameter
    /// serialized by Json.NET. Tests therefore compare exact JSON text such as
    /// {"chestName":"N1",...}, with keys in the parameter object's order.
    /// </summary>
    private static string[] Calls(string function) => PlayFabBackEnd.Calls.Where(c => c.FunctionName == function)
        .Select(c => JsonConvert.SerializeObject(c.Parameter)).ToArray();

    /// <summary>
    /// Gives the material name of the lid mesh, found at children 0/0/0 of the chest.
    /// </summary>
    private static string Lid(string chest) => Game.Find(chest).transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.name;

    /// <summary>
    /// Gives all material names of the base mesh at children 0/1/0, in slot order. The x-ray swaps
    /// the last slot, so for N2 ChestMetal, NormalChest becomes ChestMetal, XRayNormalChest.
    /// </summary>
    private static string[] Bottom(string chest) =>
        Game.Find(chest).transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<MeshRenderer>().materials.Select(m => m.name).ToArray();

    [Fact]
    public void PlayJoinsTheAdventureRoomAtTheChosenZone()
    {
        SignIn();
        Game.Click("PlayButton");
        Game.Enter("Player", "Adventure");

        // Entering the Adventure trigger shows the zone selection with zone 1 already chosen: a
        // white image and the Selected sprite.
        Assert.True(Game.Find("AdventureSelection").activeInHierarchy);
        Assert.Equal(Color.white, Game.Find("Zone1Image").GetComponent<Image>().color);
        Assert.Equal("Selected", Game.Find("Zone1Button").GetComponent<Image>().sprite.name);

        Game.Click("AdventurePlayButton");
        Engine.Run(1f);

        Assert.Equal("Adventure", SceneManager.GetActiveScene().name);
        Assert.Equal("Adventure1.4.2", PhotonNetwork.CurrentRoom.Name);
        // After one second the player stands within 0.5 units of zone 1's spawn point.
        Assert.True(Vector3.Distance(Game.Find("Zone1SpawnPoint").transform.position, Game.Find("Player").transform.position) < 0.5f);
    }

    [Fact]
    public void ChestsLootedTodayStayHidden()
    {
        // N1 and R1 were looted today and N2 yesterday. U1 has no entry, so it counts as never
        // looted and shows.
        SignIn("[{\"name\":\"N1\",\"lastLootDay\":" + Today + "},{\"name\":\"N2\",\"lastLootDay\":" + (Today - 1) + "},{\"name\":\"R1\",\"lastLootDay\":" + Today + "}]");
        EnterAdventure();

        Assert.Null(GameObject.Find("N1"));
        Assert.Null(GameObject.Find("R1"));
        Assert.NotNull(GameObject.Find("N2"));
        Assert.NotNull(GameObject.Find("U1"));
        // The counters read remaining/present at entry. With N1 hidden only N2 is left, so normal
        // shows 1/1 rather than 1/2, and rare shows 0/0.
        Assert.Equal("1/1", Play.Text("NormalChestsText"));
        Assert.Equal("0/0", Play.Text("RareChestsText"));
        Assert.Equal("1/1", Play.Text("UniqueChestsText"));

        // A new account has no "Chests" record: every chest of the layout is there.
        Play.Start();
        Game.Click("RegisterButton");
        Play.Register("pup@example.com", "secret1", "Pupper", new string('N', 30));
        Engine.Run(8f);
        Play.SignIn("pup@example.com", "secret1");
        EnterAdventure();
        // With no record both normal chests appear, so normal shows 2/2.
        Assert.Equal(("2/2", "1/1", "1/1"), (Play.Text("NormalChestsText"), Play.Text("RareChestsText"), Play.Text("UniqueChestsText")));
    }

    [Fact]
    public void OpeningAChestSpendsEnergyAndSpawnsCoins()
    {
        SignIn();
        EnterAdventure();
        Game.Enter("Player", "NormalChestTrigger");
        // The prompt names the cost; a normal chest costs 5 energy.
        Assert.Equal("Open chest (5 energy)", Play.Text("NormalOpenText"));

        Game.Key(KeyCode.E);
        // 25 − 5 = 20, and one of the two normal chests is left.
        Assert.Equal("20", Play.Text("EnergyText"));
        Assert.Equal("1/2", Play.Text("NormalChestsText"));
        // Exactly one LootChest call goes out, naming the chest and the game version.
        Assert.Equal(new[] { "{\"chestName\":\"N1\",\"gameVersion\":\"1.4.2\"}" }, Calls("LootChest"));
        Assert.True(Game.Find("N1").transform.GetChild(0).GetComponent<Animator>().IsTriggerSet("openChest"));
        Assert.Null(GameObject.Find("NormalOpenText"));
        // Opening also reports progress on quest 3, among whatever other quest calls were made.
        Assert.Contains("{\"questId\":3}", Calls("UpdateQuestCompletion"));

        // The first coin appears between 1.8 and 2.3 seconds after opening. It is named "1" and
        // carries its chest's name.
        Engine.Run(1.8f);
        Assert.Null(GameObject.Find("1"));
        Engine.Run(0.5f);
        Assert.Equal("N1", Game.Find("1").GetComponent<coinController>().chestName);
        // The local copy of the Chests record now marks N1 as looted today.
        Assert.Equal(Today, ServerManager.SM.chestPlayerDataReadOnly.Single(c => c.name == "N1").lastLootDay);

        Open("N2");
        // A second normal chest takes 20 − 5 = 15 and leaves 0/2.
        Assert.Equal(("15", "0/2"), (Play.Text("EnergyText"), Play.Text("NormalChestsText")));
    }

    [Fact]
    public void AChestCostingMoreThanTheEnergyStaysShut()
    {
        // Energy 5 pays for exactly one normal chest.
        SignIn(energy: 5);
        EnterAdventure();
        Open("N1");
        Assert.Equal("0", Play.Text("EnergyText"));

        Open("R1");
        // R1 costs more than the 0 left. Only the refusal text shows: no prompt appears, the
        // counter and the animator stay unchanged, and no second LootChest call goes out.
        Assert.Equal("Not enough energy!", Play.Text("RareNoEnergyText"));
        Assert.Null(GameObject.Find("RareOpenPrompt"));
        Assert.Equal("1/1", Play.Text("RareChestsText"));
        Assert.Single(Calls("LootChest"));
        Assert.False(Game.Find("R1").transform.GetChild(0).GetComponent<Animator>().IsTriggerSet("openChest"));
    }

    [Fact]
    public void CoinsFlyToTheFoodIconAndAreSentInOneQueue()
    {
        SignIn();
        EnterAdventure();
        Open("N1");
        Engine.Run(2.5f);
        // The player touches coin 1. After 3 s that coin is gone while coin 2 is still there, and
        // the DOGER balance reads 20,000.
        Game.Enter("Player", "1");
        Engine.Run(3f);

        Assert.Null(GameObject.Find("1"));
        Assert.NotNull(GameObject.Find("2"));
        Assert.Equal("20,000", Play.Text("DOGERText"));
        Engine.Run(5f);
        // Collected coins are batched. After 5 more seconds one LootCoin call carries the queue as
        // a JSON string inside the JSON parameter, hence the escaped quotes.
        Assert.Contains("{\"coinQueue\":\"[{\\\"chestName\\\":\\\"N1\\\",\\\"coinNumber\\\":\\\"1\\\"}]\"}", Calls("LootCoin"));

        // The Warrior collects every coin from afar; a million and more shows in the short form.
        Game.Key(KeyCode.Alpha7);
        Open("U1");
        Engine.Run(12f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<coinController>());
        // A balance of a million or more shows as digits, a decimal point and M.
        Assert.Matches(@"^\d+\.\d+M$", Play.Text("DOGERText"));
    }

    [Fact]
    public void TheMageSeesChestsByXRay()
    {
        SignIn();
        EnterAdventure();
        Game.Key(KeyCode.Alpha6);
        Engine.Run(0.2f);
        // Under x-ray the lid and the last base slot take the XRay material of the chest's kind.
        // The unique chest's base keeps ChestMetal and ChestGold ahead of it.
        Assert.Equal("XRayNormalChest", Lid("N2"));
        Assert.Equal(new[] { "ChestMetal", "XRayNormalChest" }, Bottom("N2"));
        Assert.Equal(new[] { "ChestMetal", "ChestGold", "XRayUniqueChest" }, Bottom("U1"));

        Open("N1");
        // An opened chest loses the x-ray look at once.
        Assert.Equal("NormalChest", Lid("N1"));
        Assert.Equal(new[] { "ChestMetal", "NormalChest" }, Bottom("N1"));

        Game.Key(KeyCode.Alpha5);
        Engine.Run(0.2f);
        // Alpha5 brings back the plain material of every kind: normal, rare and unique.
        Assert.Equal("NormalChest", Lid("N2"));
        Assert.Equal(new[] { "RareChest", "RareChest" }, new[] { Lid("R1"), Bottom("R1")[1] });
        Assert.Equal(new[] { "UniqueChest", "UniqueChest" }, new[] { Lid("U1"), Bottom("U1")[2] });
    }

    [Fact]
    public void WaterMakesTheCharacterSwimAndWavesFadeByCount()
    {
        SignIn();
        EnterAdventure();
        var player = Game.Find("Player").GetComponent<DogeMovementController3D>();
        Game.Enter("Player", "SwimArea");
        Engine.Run(1f);
        Assert.True(player.isSwimming);
        // While swimming the character stays above y 0.
        Assert.True(player.transform.position.y > 0);
        Game.Leave("Player", "SwimArea");
        Assert.False(player.isSwimming);

        var waves = Game.Find("BeachWaves").GetComponent<AudioSource>();
        // Waves is entered twice, so leaving once keeps the sound playing at volume 0.4 or more.
        // Only the second leave stops it within 2 s, because entries are counted rather than
        // flagged.
        Game.Enter("Player", "Waves");
        Game.Enter("Player", "Waves");
        Engine.Run(2f);
        Assert.True(waves.isPlaying && waves.volume >= 0.4f);
        Game.Leave("Player", "Waves");
        Engine.Run(2f);
        Assert.True(waves.isPlaying && waves.volume >= 0.4f);
        Game.Leave("Player", "Waves");
        Engine.Run(2f);
        Assert.False(waves.isPlaying);
    }

    [Fact]
    public void LeavingShowsTheNewBalanceAndKeepsTheChestLooted()
    {
        SignIn();
        EnterAdventure();
        // The Warrior is picked first, so every coin is collected during the 8 s.
        Game.Key(KeyCode.Alpha7);
        Open("N1");
        Engine.Run(8f);
        // F leaves the room, and 4 s covers the return to MainMenu.
        Game.Key(KeyCode.F);
        Engine.Run(4f);

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // The balance holds at least the 20,000 that one coin gave in the coin test.
        Assert.True(NeoManager.NM.DOGERgame >= 20000);
        // The main menu shows both balances with the same KiloFormat as the adventure HUD.
        Assert.Equal(adventureModeUIController.KiloFormat(NeoManager.NM.DOGERgame), Play.Text("DOGERgameText"));
        Assert.Equal(adventureModeUIController.KiloFormat(NeoManager.NM.DOGEFgame), Play.Text("DOGEFgameText"));

        // The second room of the run plays as the first: the Mage's x-ray.
        EnterAdventure();
        // In the second room N1 stays hidden and normal shows 1/1.
        Assert.Null(GameObject.Find("N1"));
        Assert.Equal("1/1", Play.Text("NormalChestsText"));
        Game.Key(KeyCode.Alpha6);
        Engine.Run(0.2f);
        Assert.True(GameObject.Find("Mage") != null && Lid("N2") == "XRayNormalChest");
    }
}
