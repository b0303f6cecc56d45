/*
 * Tests the main menu's online parts: the paged leaderboard and its modes, the top-five tabs, the
 * friends list with each friend's status and join button, the shop with prices and limits, the
 * gift chest, portals for other players' rooms, and lists that stay usable when the backend goes
 * offline. Board flattens each row into its children's texts or sprite names. FriendIs writes a
 * friend's public status with a chosen age, and Friends opens the friends window, reads its rows
 * and closes it.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuOnlineTests
{
    /// <summary>
    /// These are the backend ids of the signed-in seed account and of its friend, used with the
    /// PlayFabBackEnd helpers.
    /// </summary>
    const string Doge = "5EED0000000001", Shiba = "5EED0000000002";

    /// <summary>
    /// GameObject.Find only returns active objects, so this checks whether something is visible.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    // Each row of a board: its shown children's texts or sprites, "-" for hidden ones.
    static string[] Board(string name) => GameObject.Find(name).transform.Cast<Transform>().Select(row => string.Join("|", row.Cast<Transform>().Skip(1)
        .Select(c => !c.gameObject.activeSelf ? "-" : c.GetComponent<TMP_Text>()?.text.Replace("<color=orange>", "") ?? c.GetComponent<Image>().sprite.name))).ToArray();

    /// <summary>
    /// The callbacks are null, so the test runs a frame afterwards to let the registrations finish.
    /// </summary>
    static void Register(string name) =>
        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Email = name + "@example.com", Password = "secret1", DisplayName = name }, null, null);

    [Fact]
    public void PagedLeaderboardOpensOnParkourAndPagesByTwelve()
    {
        Play.Start();
        for (var i = 1; i <= 11; i++) Register("P" + i);
        Engine.Frame();
        // Parkour times are stored as negative hundredths, so a larger value ranks higher: P1 gets
        // -1001, shown as 10,01, which ranks above P2's 10,02.
        for (var i = 1; i <= 11; i++) PlayFabBackEnd.SetStatistic(PlayFabBackEnd.FindPlayFabId("P" + i), "ParkourTime", -1000 - i);
        Play.SignIn("doge@example.com", "wow12345");
        Game.Click("LeaderboardButton");

        var parkour = Board("ParkourBoard");
        // A page holds 12 rows: Shiba plus P1 to P11. Doge, at 12,34, falls to rank 13 on page
        // two.
        Assert.Equal(12, parkour.Length);
        // Ranks 1 to 3 show a medal sprite and rank 4 onward shows a number; hidden columns appear
        // as "-".
        Assert.Equal(new[] { "Shiba|-|Gold|-|-|-|-|9,87", "P1|-|Silver|-|-|-|-|10,01", "P2|-|Bronze|-|-|-|-|10,02", "P3|-|-|4|-|-|-|10,03" }, parkour.Take(4));
        Game.Click("RightButton");
        Assert.Equal(new[] { "Doge|-|-|13|-|-|-|12,34" }, Board("ParkourBoard"));
        // Paging right past the last page leaves that one-row page in place.
        Game.Click("RightButton");
        Assert.Single(Board("ParkourBoard"));
        Game.Click("LeftButton");
        Assert.Equal(parkour, Board("ParkourBoard"));

        // ChangeMode cycles from Parkour to Football to Food and switches the background.
        Game.Click("ChangeModeButton");
        Engine.Run(0.2f);
        Assert.Equal(new[] { "Shiba|-|Gold|-|5|0|11|-", "Doge|-|Silver|-|3|1|7|-" }, Board("FootballBoard"));
        Assert.Equal("FootballBackground", GameObject.Find("LeaderboardBackground").GetComponent<Image>().sprite.name);
        Game.Click("ChangeModeButton");
        // Food values are shortened to K and M with two decimals.
        Assert.Equal(new[] { "Shiba|1.00M|Gold|-|-|-|-|-", "Doge|400.00K|Silver|-|-|-|-|-" }, Board("FoodBoard"));
    }

    [Fact]
    public void TopFiveTabsSwitchStatisticColoursAndBackground()
    {
        Play.SignIn();
        // The football tab is selected first and shows the player's own rank under the top five.
        Assert.Equal(("1. Shiba", "40 POINTS", "2.", "Doge", "12 POINTS"), (Play.Text("TopName1"), Play.Text("TopValue1"), Play.Text("MyRank"), Play.Text("MyName"), Play.Text("MyValue")));
        Game.Click("ParkourTab");
        Engine.Run(0.2f);
        // Parkour values are converted back from the stored negative hundredths into seconds.
        Assert.Equal(("1. Shiba", "9.87 SEC", "12.34 SEC"), (Play.Text("TopName1"), Play.Text("TopValue1"), Play.Text("TopValue2")));
        // The selected tab's text turns green and the others turn white.
        Assert.Equal((Color.white, Color.green), (GameObject.Find("FootballTabText").GetComponent<TMP_Text>().color, GameObject.Find("ParkourTabText").GetComponent<TMP_Text>().color));
        Assert.True(Shown("ParkourTabSelected") && !Shown("FootballTabSelected"));
        Assert.Equal("ParkourTime1", GameObject.Find("TopBackground").GetComponent<Image>().sprite.name);
        Game.Click("FoodTab");
        Engine.Run(0.2f);
        Assert.Equal(("1.00M DOGER", "400.00K DOGER"), (Play.Text("TopValue1"), Play.Text("MyValue")));
        Assert.Equal("DogeFoodCollected", GameObject.Find("TopBackground").GetComponent<Image>().sprite.name);

        // A fresh account with no statistic gets a message in place of a rank, and the name stays
        // blank.
        Play.Start();
        Register("Pup");
        Play.SignIn("Pup@example.com", "secret1");
        Assert.Equal(("You are not on the leaderboard.", ""), (Play.Text("MyRank"), Play.Text("MyName")));
    }

    /// <summary>
    /// LastUpdateTime is set secondsAgo before the current Unix time, which lets the tests probe
    /// the online cut-off.
    /// </summary>
    static void FriendIs(string mode, long secondsAgo, string region = "eu", string room = "Arena3") =>
        PlayFabBackEnd.SetUserData(Shiba, "friendData", $"{{\"ServerLocation\":\"{region}\",\"LastUpdateTime\":{DateTimeOffset.UtcNow.ToUnixTimeSeconds() - secondsAgo},\"CurrentGameMode\":\"{mode}\",\"CurrentRoomName\":\"{room}\"}}", UserDataPermission.Public);

    static string Friends()
    {
        Game.Click("FriendsButton");
        Engine.Run(0.2f);
        // Each row prints as name, status, mode and whether join can be clicked.
        var rows = UnityEngine.Object.FindObjectsOfType<FriendManager>().Select(f => $"{f.friendName.text}|{f.onlineStatus.text}|{f.currentGameMode.text}|{f.joinGameButton.interactable}");
        Game.Click("FriendsExitButton");
        return string.Join(" ", rows);
    }

    [Fact]
    public void FriendsShowWhereTheyPlayAndCanBeJoined()
    {
        Play.Start();
        Register("Akita");
        Play.SignIn("doge@example.com", "wow12345");
        // Signing in writes the player's own public friendData with region and mode.
        Assert.Contains("\"ServerLocation\":\"eu\"", PlayFabBackEnd.GetUserDataValue(Doge, "friendData"));
        Assert.Contains("\"CurrentGameMode\":\"MainMenu\"", PlayFabBackEnd.GetUserDataValue(Doge, "friendData"));
        // After 60 seconds, two successful updates of that data have been logged.
        Engine.Run(60f);
        Assert.Equal(2, Debug.Lines.Count(l => l == "Successfully updated my public data!"));

        // The seeded friend shows Offline but still has a mode.
        Assert.Equal("Shiba|Offline|In Main Menu|False", Friends());
        // Data 70 seconds old counts as online and 71 seconds as offline, and an offline friend
        // shows no mode.
        FriendIs("Football", 70);
        Assert.Equal("Shiba|Online|Playing Football|True", Friends());
        FriendIs("Football", 71);
        Assert.Equal("Shiba|Offline||False", Friends());
        // A friend on another region's server or in the main menu cannot be joined; only the
        // same-region football case enables join.
        FriendIs("Parkour", 10, "us");
        Assert.Equal("Shiba|Online|Playing on us server|False", Friends());
        FriendIs("MainMenu", 10);
        Assert.Equal("Shiba|Online|In Main Menu|False", Friends());

        // Joining reads a stadium number from the end of the room name, so "Course" only gets
        // logged.
        FriendIs("Parkour", 10, room: "Course");
        Game.Click("FriendsButton");
        Engine.Run(0.2f);
        Game.Click("JoinButton");
        Assert.True(Play.Logged("Room name does not end with a number: Course"));

        // An unknown name clears the input and shows "Friend not found" in its placeholder.
        Game.Type("FriendNameInput", "Nobody");
        Game.Click("AddFriendButton");
        Assert.Equal(("", "Friend not found"), (GameObject.Find("FriendNameInput").GetComponent<TMP_InputField>().text, Play.Text("FriendNameInputPlaceholder")));
        Game.Type("FriendNameInput", "Akita");
        Game.Click("AddFriendButton");
        Engine.Run(0.2f);
        var rows = UnityEngine.Object.FindObjectsOfType<FriendManager>();
        Assert.Equal(new[] { "Akita", "Shiba" }, rows.Select(f => f.friendName.text).OrderBy(n => n));
        Game.Click("FriendsExitButton");

        // The friend is in room Arena3. Joining enters the room Arena, takes stadium 3 from the
        // trailing digit and loads Football3.
        FriendIs("Football", 10);
        PhotonServer.MakeRoom("Arena", new Hashtable { { "gameVersion", ServerManager.DogeRiftVersion }, { "gameMode", "Football" } }, "Shiba");
        Game.Click("FriendsButton");
        Engine.Run(0.2f);
        var join = UnityEngine.Object.FindObjectsOfType<FriendManager>().First(f => f.friendName.text == "Shiba").joinGameButton.gameObject;
        UnityEngine.EventSystems.ExecuteEvents.Execute(join, new UnityEngine.EventSystems.PointerEventData(null), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Engine.Run(0.2f);
        Assert.Equal(("Arena", 3, "Football3"), (PhotonNetwork.CurrentRoom?.Name, ServerManager.SM.selectedStadium, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
    }

    [Fact]
    public void ShopSellsWhatThePlayerCanPayUpToItsLimitAndTheJetpackFlies()
    {
        Play.SignIn();
        var player = GameObject.Find("Player").transform;
        Game.Click("PlayButton");
        // Without a jetpack, holding Alpha1 for a second leaves the player on the ground.
        Game.Key(KeyCode.Alpha1, 1f);
        Assert.Equal(0, player.position.y);
        Game.Key(KeyCode.F);
        Engine.Run(0.5f);

        Game.Click("ShopButton");
        string Rows() => string.Join(" ", UnityEngine.Object.FindObjectsOfType<ShopItemUI>().Select(r =>
            $"{r.ItemName.text}|{r.ItemCost.text}|{r.ItemLimit.text}|{r.BuyButton.transform.GetChild(2).GetComponent<TMP_Text>().text}|{r.BuyButton.interactable}"));
        Assert.Equal("Jetpack|100.00K|Limit: 1|BUY|True Golden Bone|5.00M|Limit: 3|BUY|True", Rows());
        // 99,999 is one short of the 100K price. The purchase fails and neither the currency nor
        // the inventory changes.
        PlayFabBackEnd.SetVirtualCurrency(Doge, "DR", 99999);
        Game.Click("BuyButton");
        Engine.Run(0.2f);
        Assert.True(Play.Logged("Error: Insufficient funds"));
        Assert.Equal((99999, 0), (PlayFabBackEnd.GetVirtualCurrency(Doge, "DR"), PlayFabBackEnd.InventoryItemIds(Doge).Count));
        // 250,000 minus the 100,000 price leaves 150,000 and one Jetpack.
        PlayFabBackEnd.SetVirtualCurrency(Doge, "DR", 250000);
        Game.Click("BuyButton");
        Engine.Run(0.2f);
        Assert.Equal((150000, "Jetpack"), (PlayFabBackEnd.GetVirtualCurrency(Doge, "DR"), string.Join(",", PlayFabBackEnd.InventoryItemIds(Doge))));
        // At its limit of 1 the Jetpack shows a grey OWNED and its button is disabled, while the
        // Golden Bone, with a limit of 3, can still be bought.
        Assert.Equal("Jetpack|100.00K|Limit: 1|<color=grey>OWNED</color>|False Golden Bone|5.00M|Limit: 3|BUY|True", Rows());

        Game.Click("ShopExitButton");
        Game.Click("PlayButton");
        Game.Key(KeyCode.Alpha1, 1f);
        // Once the jetpack is owned, Alpha1 lifts the player to a height between 2 and 10.
        Assert.InRange(GameObject.Find("Player").transform.position.y, 2f, 10f);
    }

    [Fact]
    public void GiftChestGivesEnergyOnceAndIsGoneAtTheNextMenuLoad()
    {
        Play.SignIn();
        Game.Enter("Player", "GiftChest");
        Assert.True(Shown("GiftPrompt"));
        Game.Key(KeyCode.E);
        Engine.Run(1f);
        // The first recorded call is skipped. The chest then calls LootChestXmas and the quest 1
        // completion, in that order.
        Assert.Equal(new[] { "LootChestXmas {\"chestName\":\"GiftChest\"}", "UpdateQuestCompletion {\"questId\":1}" },
            PlayFabBackEnd.Calls.Skip(1).Select(c => c.FunctionName + " " + Newtonsoft.Json.JsonConvert.SerializeObject(c.Parameter)));
        // Opening the chest raises energy from 25 to 35.
        Assert.Equal("35", Play.Text("CurrentEnergyText"));
        Assert.True(Shown("GiftEnergyInfo") && !Shown("GiftPrompt"));
        Game.Click("PlayButton");
        Game.Key(KeyCode.F);
        Engine.Run(0.5f);
        Assert.False(Shown("GiftChest"));

        Play.SignIn();
        // When the cloud answers "True" the gift has already been received: energy stays at 25 and
        // the message is logged.
        PlayFabBackEnd.SetCloudAnswer("LootChestXmas", "True");
        Game.Enter("Player", "GiftChest");
        Game.Key(KeyCode.E);
        Engine.Run(1f);
        Assert.Equal("25", Play.Text("CurrentEnergyText"));
        Assert.True(Play.Logged("Energy for Xmas already received!"));
        Game.Click("PlayButton");
        Game.Key(KeyCode.F);
        Engine.Run(0.5f);
        // Because the gift was refused, the chest is still there after the menu reloads.
        Assert.True(Shown("GiftChest"));
    }

    [Fact]
    public void OtherPlayersRoomsGetPortalsThatFollowTheLobbyAndJoinTheirRoom()
    {
        Play.SignIn();
        Game.Room("Arena", "Football", "Akita,Shiba,Pug");
        // The trailing 2 gives this room stadium 2, which its portal shows as Football2.
        Game.Command("room Cup Football Husky 2");
        Game.Room("Track", "Parkour", "Corgi");
        Game.Room("Snow", "Mraz", "Beagle");
        // A room with another gameVersion gets no portal, so only four portals appear.
        PhotonServer.MakeRoom("Old", new Hashtable { { "gameVersion", "1.0" }, { "gameMode", "Mraz" }, { "playersInRoom", "Lab" } }, "Lab");
        Engine.Run(0.2f);

        // Child 1 holds the label: the room title and the names of the other players. Children 0,
        // 2, 3 and 4 are portal variants, and the active ones print as mode plus stadium.
        string Portal(Transform p) => $"{p.GetChild(1).GetChild(0).GetComponent<TMP_Text>().text}|{string.Join(",", p.GetChild(1).GetChild(1).Cast<Transform>().Select(n => n.GetComponent<TMP_Text>().text))}|"
            + $"{p.position}|{string.Join(",", Enumerable.Range(0, 5).Where(i => i != 1 && p.GetChild(i).gameObject.activeSelf).Select(i => p.GetChild(i).GetComponent<SpawnedPortalInMainMenu>()).Select(s => s.gameMode + "" + s.selectedStadium))}";
        // Each title is the first player's name followed by "'s Rift", and the other players are
        // listed under it. The position depends on the mode and stadium.
        Assert.Equal(new[] { "Akita's Rift|Shiba,Pug|(-6.00, 0.00, 20.00)|Football1", "Husky's Rift||(-2.00, 0.00, 20.00)|Football2",
                "Corgi's Rift||(20.00, 0.00, 0.00)|Parkour1", "Beagle's Rift||(6.00, 0.00, 20.00)|Mraz1" },
            GameObject.Find("OtherPlayersPortals").transform.Cast<Transform>().Select(Portal));

        // When its only player leaves, the room's portal is removed.
        Game.Part("Husky");
        Assert.Equal(3, GameObject.Find("OtherPlayersPortals").transform.childCount);
        Game.Click("PlayButton");
        // Walking into the portal named after a room joins that room and loads the Football scene.
        Game.Enter("Player", "Arena");
        Engine.Run(0.2f);
        Assert.Equal(("Arena", "Football"), (PhotonNetwork.CurrentRoom?.Name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
    }

    [Fact]
    public void FootballBoardFillsOnceAfterQuickModeChangesAndWhenWinsAndDrawsFail()
    {
        Play.SignIn();
        Game.Click("LeaderboardButton");
        var board = UnityEngine.Object.FindObjectOfType<LeaderboardController>();
        // One change shows the Football board. After a frame, three more quick changes go through
        // Food and Parkour and land on Football again.
        board.ChangeMode();
        Engine.Frame();
        // After these quick changes the rows appear only once and are not duplicated.
        for (var i = 0; i < 3; i++) board.ChangeMode();
        Engine.Run(0.5f);
        Assert.Equal(new[] { "Shiba|-|Gold|-|5|0|11|-", "Doge|-|Silver|-|3|1|7|-" }, Board("FootballBoard"));

        // The board's page comes back, then the network drops before each row's wins and draws.
        for (var i = 0; i < 3; i++) board.ChangeMode();
        // The network drops after the board's page has arrived, so each row's wins and draws
        // request fails.
        PlayFabBackEnd.SetOffline(true);
        Engine.Run(0.5f);
        // Rows whose wins and draws could not be read still show their medal and statistic, with
        // "-" in those two columns.
        Assert.Equal(new[] { "Shiba|-|Gold|-|-|-|11|-", "Doge|-|Silver|-|-|-|7|-" }, Board("FootballBoard"));
    }

    [Fact]
    public void FriendListShowsWhenAFriendsDataCannotBeRead()
    {
        Play.SignIn();
        UnityEngine.Object.FindObjectOfType<MenuController>().OpenFriends();
        // Going offline after the window is opened still leaves the friend's row, showing Offline,
        // no mode and join disabled.
        PlayFabBackEnd.SetOffline(true);
        Engine.Run(0.5f);
        Assert.Equal(new[] { "Shiba|Offline||False" }, UnityEngine.Object.FindObjectsOfType<FriendManager>()
            .Select(f => $"{f.friendName.text}|{f.onlineStatus.text}|{f.currentGameMode.text}|{f.joinGameButton.interactable}"));
    }
}
