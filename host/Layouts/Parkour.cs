// The Parkour scene layout (every course) and the ghost prefab.
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    /// <summary>
    /// Cache for the ScoreRow prefab. It stays null until the property is first read.
    /// </summary>
    private static GameObject _scoreRow;

    private static void RegisterParkour()
    {
        // Registers the same builder under four names: "Parkour" for i = 1, then "Parkour2",
        // "Parkour3" and "Parkour4". Every course therefore gets an identical layout.
        for (var i = 1; i <= 4; i++) Engine.RegisterScene(i == 1 ? "Parkour" : "Parkour" + i, Parkour);
        Engine.RegisterResource("ReplayBot", ReplayBot);
    }

    // A scoreboard row: name, time, best time.
    private static GameObject ScoreRow => _scoreRow ??= Prefab(() =>
    {
        // The ??= on the property runs this builder only once, so every later read returns the
        // same row object.
        var row = Ui("ScoreRow", null);
        var score = row.AddComponent<Score>();
        score.usernameText = Label("UsernameText", row.transform);
        score.timeText = Label("TimeText", row.transform);
        score.bestTimeText = Label("BestTimeText", row.transform);
        return row;
    });

    // The ghost: models at child 0, the name tag at 1/0/2, as on the character.
    private static GameObject ReplayBot()
    {
        // The ghost gets an Animator and a ReplayBotController, but no PhotonView, collider or
        // CharacterController like the networked character.
        var bot = Obj("ReplayBot");
        bot.AddComponent<Animator>();
        bot.AddComponent<ReplayBotController>();
        Obj("Doge", Obj("Models", bot.transform).transform);
        // Icon, Frame and NameText become children 0, 1 and 2 of Panel. Together with Models at 0
        // and NameCanvas at 1, this gives the 1/0/2 path to the name text.
        var panel = Ui("Panel", Ui("NameCanvas", bot.transform).transform);
        Picture("Icon", panel.transform);
        Picture("Frame", panel.transform);
        Label("NameText", panel.transform);
        return bot;
    }

    // The camera's AudioListener moves to the local player; SpectatorCamera on the free-look camera; BattleSceneManager's
    // child 6 is the part hidden on phones.
    private static void Parkour()
    {
        // Starts from the whole Mraz field, so "Main Camera" and "FreeLookCamera" already exist
        // for the two Find calls below.
        Mraz();
        GameObject.Find("Main Camera").AddComponent<AudioListener>();
        GameObject.Find("FreeLookCamera").AddComponent<SpectatorCamera>();
        var hud = Ui("BattleSceneManager", null);
        hud.AddComponent<BattleSceneManager>().fpsText = Ui<Text>("FpsText", hud.transform);
        // FpsText is child 0, Hud1 to Hud5 become children 1 to 5, and DesktopHints lands at child
        // 6.
        for (var i = 1; i <= 6; i++) Ui(i < 6 ? "Hud" + i : "DesktopHints", hud.transform);
        // The countdown label comes after DesktopHints as child 7 and is later handed to the
        // scoreboard.
        var countDown = Label("CountDownText", hud.transform);

        var manager = Obj("GameManagerParkour").AddComponent<GameManagerParkour>();
        manager.gameObject.AddComponent<AudioSource>();
        (manager.StartRoundAudioClip, manager.EndRoundAudioClip) = (Clip("StartRound"), Clip("EndRound"));
        // Both manager fields get the same transform, placed 5 units behind the origin.
        manager.spawnPosition = manager.playerSpawnPoint = Point("PlayerSpawnPoint", null, new Vector3(0, 0, -5));

        // The course runs along z from the spawn at -5: rotating platform at 20, obstacle at 40,
        // finish line at 60.
        var finish = Trigger<BoxCollider>("FinishLine", null, new Vector3(0, 0, 60)).gameObject.AddComponent<FinishLine>();
        finish.photonView = finish.gameObject.AddComponent<PhotonView>();
        finish.PlayerFinishedAudioClip = Clip("PlayerFinished");
        manager.finishLine = finish;

        var board = Ui("ScoreboardParkour", hud.transform);
        board.AddComponent<PhotonView>();
        // The scoreboard shares the finish-line component and the countdown label with the
        // manager.
        manager.scoreboard = board.AddComponent<ScoreboardParkour>();
        (manager.scoreboard.scorePrefab, manager.scoreboard.finishLine, manager.scoreboard.countDownText) = (ScoreRow, finish, countDown);

        var platform = Trigger<BoxCollider>("RotatingPlatform", null, new Vector3(0, 0, 20)).gameObject.AddComponent<RotatingPlatform>();
        Obj("PlatformModel", platform.transform);
        // The platform and obstacle are added to the manager's lists so the manager can reach
        // them.
        manager.RotatingPlatforms.Add(platform);
        var obstacle = Obj("Obstacle", null, new Vector3(0, 0, 40)).AddComponent<ObstacleMovement1Controller>();
        (obstacle.speed, obstacle.leftBoundary, obstacle.rightBoundary) = (2f, -3f, 3f);
        // The obstacle moves at speed 2 between boundaries -3 and 3, a span of 6 units centred on
        // 0.
        manager.ObstaclesMovement.Add(obstacle);
    }
}
