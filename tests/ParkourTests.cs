/*
 * Tests parkour mode from course choice through rounds, runs, scoreboard rows, replay ghosts and
 * moving obstacles. Course() is the shared setup: it signs in, goes through the portal, starts
 * course 1 and by default runs time past GO. Tests then act through Game and inspect the Photon
 * RPCs recorded by PhotonServer and the FinishParkour calls recorded by the PlayFab test back end.
 * Finishes() decodes each FinishParkour payload, and Blocked reads whether GameManagerParkour is
 * holding the player still.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ParkourTests
{
    // Signs in, walks into the Parkour portal and plays course 1; by default runs on to just after GO (the first round
    // starts 4.5 s after the scene loads).
    private static GameObject Course(float seconds = 5f, bool phone = false)
    {
        Play.SignIn(phone);
        Game.Click("PlayButton");
        Game.Enter("Player", "Parkour");
        Game.Click("ParkourPlayButton");
        Engine.Run(seconds);
        return Game.Find("Player");
    }

    /// <summary>
    /// Each FinishParkour parameter is a dictionary whose "playerData" entry is a JSON string.
    /// Parsing it gives finishTime, mapNumber and replayData.
    /// </summary>
    private static List<JObject> Finishes() => PlayFabBackEnd.Calls.Where(c => c.FunctionName == "FinishParkour")
        .Select(c => JObject.Parse((string)((Dictionary<string, object>)c.Parameter)["playerData"])).ToList();

    private static bool Blocked => GameManagerParkour.instance.isPlayerMovementBlocked;

    [Fact]
    public void ThePortalOpensTheCoursesWithCourseOneAndPlayLoadsTheChosenCourse()
    {
        Play.SignIn();
        Game.Click("PlayButton");
        Game.Enter("Player", "Parkour");
        // Entering the portal opens course selection with course 1 marked by a white image.
        Assert.True(Game.Find("ParkourSelection").activeInHierarchy);
        Assert.Equal(Color.white, Game.Find("Course1Image").GetComponent<UnityEngine.UI.Image>().color);

        Game.Click("Course2Button");
        Game.Click("ParkourPlayButton");
        Engine.Run(0.5f);
        Assert.Equal("Parkour2", SceneManager.GetActiveScene().name);
        // The room name is "Parkour" plus ServerManager.DogeRiftVersion, and the player spawns at
        // (0,0,-5).
        Assert.Equal("Parkour" + ServerManager.DogeRiftVersion, PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(new Vector3(0, 0, -5), Game.Find("Player").transform.position);
    }

    [Fact]
    public void ARoundCountsDownFromRoundOverAndFreesThePlayerAtGo()
    {
        // One second after load the text reads "Round Over!". At 2.5 s it reads "3" with the
        // player held at spawn, and at 5 s it reads "GO!" with movement free.
        var player = Course(1f);
        Assert.Equal("Round Over!", Play.Text("CountDownText"));
        Engine.Run(1.5f);
        Assert.Equal("3", Play.Text("CountDownText"));
        Assert.True(Blocked);
        Assert.Equal(new Vector3(0, 0, -5), player.transform.position);
        Engine.Run(2.5f);
        Assert.Equal("GO!", Play.Text("CountDownText"));
        Assert.False(Blocked);
        Assert.Equal("doge@example.com", Play.Text("UsernameText"));
        Assert.Equal("0.48", Play.Text("TimeText"));
    }

    [Fact]
    public void TheFinishLineStopsThePlayerSendsTheRunAndStartsTheNextRound()
    {
        var player = Course();
        Engine.Run(0.5f);
        // Changing the animation state adds a replay frame outside the regular sampling.
        player.GetComponent<Animator>().Play("Jump");
        Engine.Run(0.5f);
        Game.Enter("Player", "FinishLine");
        Assert.True(Blocked);
        // A 1.48 s run is sent as 148, in hundredths. Being the first run, it also becomes the
        // best time.
        Assert.Equal("1.48", Play.Text("TimeText"));
        Assert.Equal("1.48", Play.Text("BestTimeText"));
        var run = Finishes().Single();
        Assert.Equal(148, (int)run["finishTime"]);
        Assert.Equal(1, (int)run["mapNumber"]);
        // A frame every 15 physics steps (0.3 s) and one on each animation change.
        var frames = ((string)run["replayData"]).TrimEnd(';').Split(';').Select(f => f.Split('|')).ToList();
        Assert.Equal(new[] { "0.016666668", "0.3", "0.6", "0.90000004", "1", "1.2" }, frames.Select(f => f[0]));
        Assert.Equal(new[] { "0", "0", "0", "0", "2", "2" }, frames.Select(f => f[3]));
        Assert.Equal("-0,0,-5", frames[1][1]);
        // The round ends one frame after the finish.
        Engine.Frame();
        Assert.Equal("Round Over!", Play.Text("CountDownText"));

        // A slower run keeps the best time, and the daily quest goes once.
        Engine.Run(6.5f);
        Game.Enter("Player", "FinishLine");
        Assert.Equal("2.03", Play.Text("TimeText"));
        Assert.Equal("1.48", Play.Text("BestTimeText"));
        Assert.Equal(2, Finishes().Count);
        Assert.Single(PlayFabBackEnd.Calls, c => c.FunctionName == "UpdateQuestCompletion");
    }

    [Fact]
    public void RAfterASecondOrTheRespawnButtonEndsTheRunAsDnf()
    {
        // Pressing R right after GO does nothing: the player stays free and no PlayerFinished RPC
        // is sent.
        Course(phone: true);
        Assert.False(GameObject.Find("BattleSceneManager").transform.GetChild(6).gameObject.activeSelf);
        Game.Key(KeyCode.R);
        Assert.False(Blocked);
        Assert.DoesNotContain(PhotonServer.Rpcs, r => r.Method == "PlayerFinished");

        Engine.Run(1f);
        // After a second, R ends the run as DNF with a PlayerFinished RPC. A DNF never sends
        // FinishParkour.
        Game.Key(KeyCode.R);
        Assert.Equal("DNF", Play.Text("TimeText"));
        Assert.Equal(121d, PhotonServer.Rpcs.Last(r => r.Method == "PlayerFinished").Args[1]);
        Engine.Run(5f);
        // A DNF also starts the next round, which reaches GO 5 s later. The respawn button then
        // ends that round the same way.
        Assert.Equal("GO!", Play.Text("CountDownText"));

        Game.Click("RespawnButton");
        Assert.Equal("DNF", Play.Text("TimeText"));
        Assert.Equal(2, PhotonServer.Rpcs.Count(r => r.Method == "PlayerFinished"));
        Assert.Empty(Finishes());
    }

    [Fact]
    public void AJoinerGetsARowStartingThreeSecondsLaterAndALeaverLosesTheirs()
    {
        Course();
        // Bob's row appears at once, but his timer stays empty for his first three seconds and
        // only then starts counting.
        Game.Join("Bob");
        var rows = Object.FindObjectsOfType<Score>();
        var bob = rows.Single(s => s.playerName == "Bob");
        Assert.Equal(2, rows.Length);
        Engine.Run(2.8f);
        Assert.Equal("", bob.timeText.text);
        Engine.Run(0.2f);
        Assert.Equal("0.08", bob.timeText.text);

        // When a player leaves, their row is removed.
        Game.Part("Bob");
        Assert.Equal("doge@example.com", Object.FindObjectsOfType<Score>().Single().playerName);
    }

    [Fact]
    public void TheBestReplaysComeBackAsGhostsThatFollowTheirFrames()
    {
        Course();
        var champion = Game.Find("GlobalBestGhost");
        Assert.Equal("Champion", champion.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("Personal Best", Game.Find("PersonalBestGhost").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Engine.Run(1.5f);
        // After 1.5 s the ghosts stand at x ≈ 2.95 and x ≈ 1.97, each following its own frames.
        Assert.Equal(2.95, champion.transform.position.x, 0.01);
        Assert.Equal(1.97, Game.Find("PersonalBestGhost").transform.position.x, 0.01);

        // A personal best ending with the champion's run is the same run: only the Champion runs.
        PlayFabBackEnd.SetReadOnlyData(PlayFabBackEnd.FindPlayFabId("doge@example.com"), "BestParkourReplay1", "\"0|0,0,0|0,0,0|0;3|3,0,0|0,0,0|1;\"");
        Game.Enter("Player", "FinishLine");
        Engine.Run(6f);
        // After finishing and the 6 s that follow, only the Champion ghost remains in the new
        // round.
        Assert.Null(GameObject.Find("PersonalBestGhost"));
        Assert.Equal(2.28, champion.transform.position.x, 0.01);
    }

    [Fact]
    public void APersonalBestRunsWithoutAChampion()
    {
        Play.SignIn();
        // This course-2 replay moves from x=0 to x=2 over 2 s. Six seconds after loading, the
        // round is 1.5 s past its start at 4.5 s, so the ghost is at x ≈ 1.5.
        PlayFabBackEnd.SetReadOnlyData(PlayFabBackEnd.FindPlayFabId("doge@example.com"), "BestParkourReplay2", "\"0|0,0,0|0,0,0|0;2|2,0,0|0,0,0|0;\"");
        Game.Click("PlayButton");
        Game.Enter("Player", "Parkour");
        Game.Click("Course2Button");
        Game.Click("ParkourPlayButton");
        Engine.Run(6f);
        Assert.Null(GameObject.Find("GlobalBestGhost"));
        Assert.Equal(1.5, Game.Find("PersonalBestGhost").transform.position.x, 0.1);
    }

    [Fact]
    public void RoundsStartedAtOnceKeepEachPlayersStartTime()
    {
        Course();
        Game.Join("Bob");
        // Records this player's start time so it can be compared after Bob's update.
        var mine = GameManagerParkour.instance.individualStartTimes["doge@example.com"];
        // This player's round start sends its own start time only, so it can't undo Bob's newer one elsewhere.
        Assert.Equal(new[] { "doge@example.com" }, ((Dictionary<string, double>)PhotonServer.Rpcs.First(r => r.Method == "UpdateScoreboard").Args[0]).Keys);

        // Bob starts his round: his start comes in and this player's is kept.
        var board = Object.FindObjectOfType<ScoreboardParkour>();
        // Invokes the private UpdateScoreboard as if an RPC arrived carrying only Bob's start time
        // along with the current best and finish tables.
        typeof(ScoreboardParkour).GetMethod("UpdateScoreboard", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(board, new object[]
            { new Dictionary<string, double> { { "Bob", PhotonNetwork.Time } }, GameManagerParkour.instance.playerFinishBestTimes, GameManagerParkour.instance.playerFinishTimes });
        Engine.Run(1f);
        var rows = Object.FindObjectsOfType<Score>().ToDictionary(s => s.playerName, s => s.individualStartTime);
        Assert.Equal(mine, rows["doge@example.com"]);
        // One second after the update, Bob's start reads as PhotonNetwork.Time minus 1 to two
        // decimal places, while this player's start is unchanged.
        Assert.Equal(PhotonNetwork.Time - 1, rows["Bob"], 2);
    }

    [Fact]
    public void PlatformsTurnAndCarryObstaclesSweepBothResetAndTheSpectatorCameraSwitches()
    {
        var player = Course();
        var platform = GameObject.Find("RotatingPlatform").transform;
        var obstacle = GameObject.Find("Obstacle").transform;
        var turned = platform.eulerAngles.z;
        Game.Enter("Player", "RotatingPlatform");
        // Standing on the platform parents the player to it, so the platform carries the player as
        // it turns.
        Assert.Same(platform, player.transform.parent);

        var spectator = Object.FindObjectOfType<SpectatorCamera>();
        var freeLook = spectator.GetComponent<CinemachineFreeLook>();
        var ghosts = new List<Transform> { Game.Find("GlobalBestGhost").transform, Game.Find("PersonalBestGhost").transform };
        // Spectating first follows one ghost. Over 295 frames the obstacle sweeps x from -3 to 3
        // and the platform turns about 49.5 degrees with no switch, and 0.1 s later the camera
        // follows the other ghost.
        spectator.TurnOnSpectate(ghosts);
        var first = freeLook.Follow;
        var sweep = Enumerable.Range(0, 295).Select(_ => { Engine.Frame(); return obstacle.localPosition.x; }).ToList();
        Assert.Equal(-3, sweep.Min(), 0.05);
        Assert.Equal(3, sweep.Max(), 0.05);
        Assert.Equal(turned + 49.5, platform.eulerAngles.z, 0.5);
        Assert.Same(first, freeLook.Follow);
        Engine.Run(0.1f);
        Assert.Contains(freeLook.Follow, ghosts.Where(g => g != first));
        spectator.TurnOffSpectate();
        // Turning spectating off points the camera back at PlayerLookAtPos.
        Assert.Equal("PlayerLookAtPos", freeLook.Follow.name);

        // R resets the platform angle and the obstacle's position, unparents the player and
        // returns it to spawn.
        Game.Key(KeyCode.R);
        Engine.Run(2f);
        Assert.Equal(0, platform.eulerAngles.z, 0.5);
        Assert.Equal(0, obstacle.localPosition.x, 0.1);
        Assert.Null(player.transform.parent);
        Assert.Equal(new Vector3(0, 0, -5), player.transform.position);
    }
}
