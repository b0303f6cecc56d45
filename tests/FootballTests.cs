/*
 * Drives the football mode end to end and checks the results. Each test signs in, walks the player
 * into the football portal and clicks play, so a Photon room and a stadium scene are set up. It
 * then advances game time with Engine.Run and checks the scene, UI texts and sprites, the room
 * state, Photon events and the cloud-script calls that PlayFabBackEnd records. ToMatch is the
 * shared route into stadium 1, and it can seed the FootballScore1 statistic beforehand. Calls
 * works from a count taken earlier, so each test reads PlayFabBackEnd.Calls.Count just before the
 * action whose backend traffic it checks.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FootballTests
{
    // Signed in (with the given "FootballScore1" when set), through the portal and Play into stadium 1.
    private static void ToMatch(int? score = null)
    {
        Play.Start();
        // The statistic is written before sign-in, so the sign-in already sees it; with a null
        // score the account keeps whatever value it had.
        if (score != null) PlayFabBackEnd.SetStatistic(PlayFabBackEnd.FindPlayFabId("doge@example.com"), "FootballScore1", score.Value);
        Play.SignIn("doge@example.com", "wow12345");
        Game.Click("PlayButton");
        Game.Enter("Player", "Football");
        Game.Click("FootballPlayButton");
        // Half a second is enough for the room and scene to be ready and leaves the match
        // countdown at THREE, which MatchClockEndsInAWinAndContinueGoesToTheMenu relies on.
        Engine.Run(0.5f);
    }

    /// <summary>
    /// This is the ball's reset spot as Vector3.ToString prints it, rounded to two decimals, so
    /// comparing text avoids float noise.
    /// </summary>
    private const string Centre = "(0.10, 0.40, 0.10)";
    /// <summary>
    /// The null-conditional gives null instead of throwing when the Image has no sprite.
    /// </summary>
    private static string Sprite(string name) => Game.Find(name).GetComponent<Image>().sprite?.name;
    /// <summary>
    /// Calls made before index skip are dropped, and each remaining call prints as its function
    /// name directly followed by its JSON parameter. The results are joined by spaces, and no new
    /// calls gives the empty string.
    /// </summary>
    private static string Calls(int skip) => string.Join(" ", PlayFabBackEnd.Calls.Skip(skip).Select(c => c.FunctionName + JsonConvert.SerializeObject(c.Parameter)));
    private static Vector3 Velocity(string name) => Game.Find(name).GetComponent<Rigidbody>().velocity;
    // The ship's height once it has reached its first point.
    private static float Ship()
    {
        var ship = Game.Find("Ship");
        // At speed 50 one second of engine time is enough for the ship to get there, so the height
        // reflects the stadium's path rather than how far the ship has travelled.
        ship.GetComponent<ShipMovementController>().speed = 50;
        Engine.Run(1f);
        return ship.transform.position.y;
    }

    /// <summary>
    /// The name is read from each row's third child. A row whose sprite name ends in Glow gets a
    /// trailing "*", and the tests expect that mark on the player who holds the ball.
    /// </summary>
    private static string Rows(string list) => string.Join(",", Game.Find(list).transform.Cast<Transform>()
        .Select(r => r.GetChild(2).GetComponent<TMP_Text>().text + (r.GetComponent<Image>().sprite.name.EndsWith("Glow") ? "*" : "")));

    [Fact]
    public void StadiumChoiceCreatesTheRoomAndLoadsTheStadium()
    {
        Play.SignIn();
        Game.Click("PlayButton");
        Game.Enter("Player", "Football");

        // While the stadium panel is open the player's movement controller is switched off.
        Assert.False(Game.Find("Player").GetComponent<DogeMovementController3D>().enabled);
        Assert.Equal("StadiumSelection", Camera.main.GetComponent<AudioSource>().clip.name);
        // Stadium 1 starts selected, and choosing another stadium deselects it.
        Assert.Equal(("Selected", "NotSelected"), (Sprite("Stadium1Button"), Sprite("Stadium3Button")));
        Game.Click("Stadium5Button");
        Assert.Equal(("NotSelected", "Selected"), (Sprite("Stadium1Button"), Sprite("Stadium5Button")));
        // Turning on FriendsOnly switches Private off, so the two toggles exclude each other.
        Game.Click("PrivateToggle");
        Game.Click("FriendsOnlyToggle");
        Assert.False(Game.Find("PrivateToggle").GetComponent<Toggle>().isOn);

        Game.Click("FootballPlayButton");
        Engine.Run(0.5f);
        // The room name joins the mode, the account name and the version string. The chosen
        // stadium shows up in the scene name Football5 instead.
        Assert.Equal("Footballdoge@example.com1.4.2", PhotonNetwork.CurrentRoom.Name);
        // A friends-only room is hidden from the lobby listing.
        Assert.False(PhotonNetwork.CurrentRoom.IsVisible);
        Assert.Equal("Football5", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector3(0, 0, 8), Game.Find("Player").transform.position);
        // The ship height depends on the stadium and role; compare 36.38 when spectating.
        Assert.Equal(3.7f, Ship(), 2);
    }

    [Fact]
    public void MatchClockEndsInAWinAndContinueGoesToTheMenu()
    {
        ToMatch();
        // The clock first counts THREE, TWO, ONE at one-second steps and then shows the two-minute
        // match time.
        Assert.Equal("THREE!", Play.Text("MatchTimeText"));
        Engine.Run(1f);
        Assert.Equal("TWO!", Play.Text("MatchTimeText"));
        Engine.Run(1f);
        Assert.Equal("ONE!", Play.Text("MatchTimeText"));
        Engine.Run(1f);
        Assert.Equal("1:59", Play.Text("MatchTimeText"));
        // The ball crossing GoalLine scores for Orange, the local player's team, so the match ends
        // 1-0.
        Game.Enter("Ball", "GoalLine");
        var calls = PlayFabBackEnd.Calls.Count;

        // After 119 more seconds the clock reads 0:00. That makes 3 countdown seconds plus 120,
        // which is the same total the draw test uses.
        Engine.Run(119f);
        Assert.Equal("0:00", Play.Text("MatchTimeText"));
        Assert.Equal("Win", Sprite("EndGameScreen"));
        // A win sends the quest 2 completion before ScoreGoalBeta. playerData is a JSON string
        // nested inside the JSON parameter, which is why the quotes are escaped twice.
        Assert.Equal("UpdateQuestCompletion{\"questId\":2} ScoreGoalBeta{\"playerData\":\"{\\\"isWin\\\":true,\\\"version\\\":\\\"1.4.2\\\",\\\"stadiumNo\\\":1}\"}", Calls(calls));

        // The log is cleared so that Play.Logged only sees lines written after Continue.
        Debug.Lines.Clear();
        Game.Click("ContinueButton");
        Engine.Run(3f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Loading the main menu logs the wallet load and then its balances.
        Assert.True(Play.Logged("Loading NEO Wallet") && Play.Logged("Got NEO WALLET BALLANCES"));
    }

    [Fact]
    public void ADrawReportsNoWinAndALossReportsNothing()
    {
        ToMatch();
        var calls = PlayFabBackEnd.Calls.Count;
        // 123 seconds is the 3-second countdown plus the full 120-second clock with no goals,
        // which ends in a draw.
        Engine.Run(123f);
        Assert.Equal("Draw", Sprite("EndGameScreen"));
        // A draw sends only ScoreGoalBeta with isWin false; no quest completion call is made.
        Assert.Equal("ScoreGoalBeta{\"playerData\":\"{\\\"isWin\\\":false,\\\"version\\\":\\\"1.4.2\\\",\\\"stadiumNo\\\":1}\"}", Calls(calls));

        Game.Click("ContinueButton");
        Engine.Run(3f);
        Game.Click("PlayButton");
        Game.Enter("Player", "Football");
        Game.Click("FootballPlayButton");
        Engine.Run(4f);
        // A ball entering OrangeGoal counts against the local player, so this match is lost.
        Game.Enter("Ball", "OrangeGoal");
        calls = PlayFabBackEnd.Calls.Count;
        Engine.Run(119f);
        Assert.Equal("Lose", Sprite("EndGameScreen"));
        // After a loss no backend call is made at all.
        Assert.Equal("", Calls(calls));
    }

    [Fact]
    public void BotsGetTheirSpeedsWaitForTheClockAndKick()
    {
        ToMatch(300);
        var striker = Game.Find("Bot").GetComponent<Bot>();
        var keeper = Game.Find("GoalKeeperBot").GetComponent<GoalkeeperBot>();
        Assert.Equal((7.5f, 7.5f), (striker.moveSpeed, keeper.moveSpeed));
        // One second in, the countdown is still running and the striker stays on its kick-off
        // spot.
        Engine.Run(1f);
        Assert.Equal(new Vector3(0, 0, -4), striker.transform.position);
        Engine.Run(1.5f);
        // By 3 seconds after entry the countdown is over and the striker has moved.
        Assert.NotEqual(new Vector3(0, 0, -4), striker.transform.position);

        PhotonServer.Events.Clear();
        Game.Hit("Bot", "Ball");
        Assert.NotEqual(Vector3.zero, Velocity("Ball"));
        // A bot's touch sets the ball moving and raises the MoveBallToTargetPosition event with
        // its fourth entry true.
        Assert.Contains(PhotonServer.Events, e => e.Code == BallController.MoveBallToTargetPositionEventCode && (bool)((object[])e.Content)[3]);

        ToMatch(3);
        Assert.Equal(4f, Game.Find("Bot").GetComponent<Bot>().moveSpeed);
        Assert.Null(GameObject.Find("GoalKeeperBot(Clone)"));
    }

    [Fact]
    public void AGoalScoresShowsTheScorerAndResetsThePitch()
    {
        ToMatch();
        Engine.Run(5f);
        var ball = Game.Find("Ball");
        // The player is moved away so that the reset after the goal can be seen bringing them back
        // to the spawn at (0, 0, 8).
        Game.Find("Player").transform.position = new Vector3(0, 0, -15);
        Game.Enter("Ball", "GoalLine");
        Assert.Equal("1", Play.Text("OrangeTeamScoreText"));
        Assert.Equal("<color=orange>doge@example.com <color=white>scored for <color=orange>Orange", Play.Text("GoalScoreText"));
        Assert.Equal("Whistle1", ball.GetComponent<AudioSource>().oneShots.Last().name);
        // A second crossing during the celebration is ignored, so the score stays at 1.
        Game.Enter("Ball", "GoalLine");
        // After 2.1 seconds the second whistle has played and the player, the bot and the ball are
        // back on their kick-off spots.
        Engine.Run(2.1f);
        Assert.Equal("1", Play.Text("OrangeTeamScoreText"));
        Assert.Equal("Whistle2", ball.GetComponent<AudioSource>().oneShots.Last().name);
        Assert.True(Vector3.Distance(Game.Find("Player").transform.position, new Vector3(0, 0, 8)) < 1.5f);
        Assert.True(Vector3.Distance(Game.Find("Bot").transform.position, new Vector3(0, 0, -4)) < 0.2f);
        Assert.Equal(Centre, ball.transform.position.ToString());

        Engine.Run(1f);
        // The bot touched the ball last, so the goal is credited to its name, shown in the blue
        // hex colour.
        Game.Hit("Bot", "Ball");
        Game.Enter("Ball", "GoalLine");
        Assert.Equal("2", Play.Text("OrangeTeamScoreText"));
        Assert.StartsWith("<color=#5B96FF>Ronaldo <color=white>scored for", Play.Text("GoalScoreText"));
    }

    [Fact]
    public void TheBallFollowsItsOwnerAcrossPlayers()
    {
        ToMatch();
        Engine.Run(4f);
        // Once a second player has joined, the ball can change owner.
        Game.Join("Ann");
        var player = Game.Find("Player");
        player.transform.position = new Vector3(0, 0, 2);
        // Holding Vertical at -1 for 0.3 seconds keeps the player moving, so the ball that hits
        // them is kicked away at (0, 0, -6).
        Input.SetAxis("Vertical", -1f);
        Engine.Run(0.3f);
        PhotonServer.Events.Clear();
        Game.Hit("Ball", "Player");
        Input.SetAxis("Vertical", 0f);
        Assert.True(Vector3.Distance(new Vector3(0, 0, -6), Velocity("Ball")) < 0.01f);
        var kick = (object[])PhotonServer.Events[0].Content;
        Assert.Equal((BallController.MoveBallToTargetPositionEventCode, true), (PhotonServer.Events[0].Code, (bool)kick[3]));

        // An event raised as the other player with kick flag true hands the ball to them. The ball
        // then moves to the given point and their row glows.
        PhotonServer.RaiseEventAs("Ann", BallController.MoveBallToTargetPositionEventCode,
            new object[] { new Vector3(5, 0.4f, 5), Quaternion.identity, Vector3.zero, true, PhotonNetwork.Time }, ReceiverGroup.Others);
        Engine.Run(1f);
        Assert.True(Vector3.Distance(Game.Find("Ball").transform.position, new Vector3(5, 0.4f, 5)) < 0.1f);
        Assert.Equal("Ann*", Rows("BlueTeamList"));
        Game.Enter("Ball", "GoalLine"); // not this player's ball: no goal
        Assert.Equal("0", Play.Text("OrangeTeamScoreText"));

        // When the owner leaves, ownership returns to the local player within 0.1 seconds and this
        // client starts sending ball events again.
        Game.Part("Ann");
        PhotonServer.Events.Clear();
        Engine.Run(0.1f);
        Assert.Equal("doge@example.com*", Rows("OrangeTeamList"));
        Assert.NotEmpty(PhotonServer.Events);
        // The ball touching the terrain sends it back to the centre spot.
        Game.Hit("Ball", "Terrain");
        Assert.Equal(Centre, Game.Find("Ball").transform.position.ToString());
    }

    [Fact]
    public void TeamListsAndNameTagsFollowTheRoom()
    {
        ToMatch();
        // Players are placed on alternating teams in join order: local player orange, then blue,
        // orange, blue.
        foreach (var nick in new[] { "Ann", "Bob", "Cid" }) Game.Join(nick);
        Assert.Equal("doge@example.com*,Bob", Rows("OrangeTeamList"));
        Assert.Equal("Ann,Cid", Rows("BlueTeamList"));
        var ui = Object.FindObjectOfType<FootballUIController>();
        // The list text and the name tags both use the colours set on FootballUIController.
        Assert.Equal(ui.BlueTeamPlayerName, Game.Find("BlueTeamList").transform.GetChild(0).GetChild(2).GetComponent<TMP_Text>().color);
        Dictionary<string, Color> Tags() => Object.FindObjectsOfType<DogeFootballController>().ToDictionary(f => f.playerNameText.text, f => f.playerNameText.color);
        Assert.Equal((ui.BlueTeamPlayerName, ui.OrangeTeamPlayerName, ui.BlueTeamPlayerName), (Tags()["Ann"], Tags()["Bob"], Tags()["Cid"]));

        // After someone leaves, the remaining players are sorted into teams again, so the third
        // joiner moves to orange and the second to blue.
        Game.Part("Ann");
        Assert.Equal("doge@example.com*,Cid", Rows("OrangeTeamList"));
        Assert.Equal("Bob", Rows("BlueTeamList"));
        Assert.DoesNotContain("Ann", Tags().Keys);

        // Back in the room, her skin chosen before her new character comes: it waits for that character.
        PhotonServer.AddPlayer("Ann").SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "character", 2 } });
        PhotonServer.InstantiateAs("Ann", "Player", Vector3.zero);
        Engine.Run(0.5f);
        var ann = Object.FindObjectsOfType<DogeFootballController>().Single(f => f.playerNameText.text == "Ann");
        // A character property of 2 that was set before the player object existed is still applied
        // to it, here as Mage.
        Assert.Equal(ServerManager.CurrentCharacter.Mage, ann.GetComponent<DogeMovementController3D>().activeDoge);
    }

    [Fact]
    public void NotTheMasterSpectates()
    {
        Play.SignIn();
        // The room belongs to another player, so entering it makes this client a non-master.
        Game.Room("FootballAnn1.4.2", "Football", "Ann");
        Game.Click("PlayButton");
        var portal = Object.FindObjectsOfType<Collider>().First(c => c.name == "FootballAnn1.4.2");
        // OnTriggerEnter is sent straight to the player with the portal's collider, as if the
        // player had walked into it.
        Game.Find("Player").SendMessage("OnTriggerEnter", portal);
        Engine.Run(1f);

        // A non-master loads the plain Football scene, spawns at (0, 0, 30) facing 180 degrees and
        // sees SPECTATE, and no bot is spawned.
        Assert.False(PhotonNetwork.IsMasterClient);
        Assert.Equal("Football", SceneManager.GetActiveScene().name);
        Assert.Equal((new Vector3(0, 0, 30), 180f), (Game.Find("Player").transform.position, Game.Find("Player").transform.eulerAngles.y));
        Assert.Equal("SPECTATE", Play.Text("MatchTimeText"));
        Assert.Null(GameObject.Find("Bot(Clone)"));
        Assert.Equal(36.38f, Ship(), 2);
    }
}
