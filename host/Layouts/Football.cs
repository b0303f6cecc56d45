// The Football scene layout (every stadium's) and the bot prefabs.
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    /// <summary>
    /// Built once and reused across Football loads.
    /// </summary>
    private static GameObject _teamRow;

    private static void RegisterFootball()
    {
        // With i = 1 this registers "Football", then "Football2" to "Football5"; all five names
        // share one layout.
        for (var i = 1; i <= 5; i++) Engine.RegisterScene(i == 1 ? "Football" : "Football" + i, Football);
        // Each build makes a new bot with a CharacterController, Animator and PhotonView, plus its
        // behaviour component.
        Engine.RegisterResource("Bot", () => Bot("Bot").AddComponent<Bot>().gameObject);
        Engine.RegisterResource("GoalKeeperBot", () => Bot("GoalKeeperBot").AddComponent<GoalkeeperBot>().gameObject);
    }

    private static GameObject Bot(string name)
    {
        var bot = Obj(name);
        bot.AddComponent<CharacterController>();
        bot.AddComponent<Animator>();
        bot.AddComponent<PhotonView>();
        return bot;
    }

    // A team list row: the border image on the row, the name text at child 2.
    private static GameObject TeamRow => _teamRow ??= Prefab(() =>
    {
        // The row itself is a Picture, so its Image takes the border; Icon is child 0, Frame child
        // 1 and PlayerName child 2.
        var row = Picture("TeamRow", null).gameObject;
        Picture("Icon", row.transform);
        Picture("Frame", row.transform);
        Label("PlayerName", row.transform);
        return row;
    });

    // The ball rests at the centre, 1 below SpawnPoint; orange plays toward the blue goal (z -20) from z +8; the bots are
    // blue. Outside the pitch lies the "Terrain".
    private static void Football()
    {
        Point("SpawnPoint", null, new Vector3(0, 1.4f, 0));
        // The Terrain's box collider sits 1 below the origin.
        Obj("Terrain", null, new Vector3(0, -1, 0), typeof(BoxCollider));
        Point("blueTeamSpawnPoint", null, new Vector3(0, 0, -8));
        Point("orangeTeamSpawnPoint", null, new Vector3(0, 0, 8));
        // The blue goal is at z -20 and the orange goal at z +20.
        var blueGoal = Goal("BlueGoal", "Blue", -20);
        var orangeGoal = Goal("OrangeGoal", "Orange", 20);

        var ball = Obj("Ball", null, new Vector3(0, 0.4f, 0), typeof(Rigidbody), typeof(AudioSource), typeof(PhotonView));
        ball.AddComponent<SphereCollider>().radius = 0.4f;
        ball.tag = "Ball";
        var ballController = ball.AddComponent<BallController>();
        // Every public AudioClip field of BallController gets a clip named after the field with
        // "AudioClip" removed, so no new clip field needs a line here.
        foreach (var clip in typeof(BallController).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            clip.SetValue(ballController, Clip(clip.Name.Replace("AudioClip", "")));

        var ui = Ui("FootballUI", null);
        ui.AddComponent<AudioSource>();
        var football = ui.AddComponent<FootballUIController>();
        (football.blueGoal, football.orangeGoal, football.BallRigidbody) = (blueGoal, orangeGoal, ball.GetComponent<Rigidbody>());
        football.matchTimeText = Label("MatchTimeText", ui.transform);
        football.orangeTeamScoreText = Label("OrangeTeamScoreText", ui.transform);
        football.blueTeamScoreText = Label("BlueTeamScoreText", ui.transform);
        // Teams is created after the three texts, so it is child 3 and KeyboardControls child 4.
        var teams = Ui("Teams", ui.transform);
        football.orangeTeamUI = Ui("OrangeTeamList", teams.transform).transform;
        football.blueTeamUI = Ui("BlueTeamList", teams.transform).transform;
        Picture("KeyboardControls", ui.transform, "KeyboardControls"); // child 4, hidden on phones
        football.EndGamePanel = Ui("EndGamePanel", ui.transform, false);
        football.EndGameScreen = Picture("EndGameScreen", football.EndGamePanel.transform);
        // The Continue button calls OnButtonContinueAfterGameIsOver through a persistent listener.
        Button("ContinueButton", football.EndGamePanel.transform, football, nameof(FootballUIController.OnButtonContinueAfterGameIsOver));
        football.playerUiTemplate = TeamRow;
        (football.OrangeTeamPlayerName, football.BlueTeamPlayerName) = (new Color(1f, 0.55f, 0f), new Color(0.36f, 0.59f, 1f));
        (football.orangeBorderImage, football.orangeBorderGlowImage) = (new Sprite("OrangeBorder"), new Sprite("OrangeBorderGlow"));
        (football.blueBorderImage, football.blueBorderGlowImage) = (new Sprite("BlueBorder"), new Sprite("BlueBorderGlow"));
        (football.WinSprite, football.DrawSprite, football.LoseSprite) = (new Sprite("Win"), new Sprite("Draw"), new Sprite("Lose"));
        (football.ChillBackgroudAudioClip, football.IntensiveBackgroundAudioClip, football.GameStartAudioClip) = (Clip("ChillBackground"), Clip("IntensiveBackground"), Clip("GameStart"));
        // The goalkeeper spawns at z -18 near the blue goal, the striker at z -4, and the spectate
        // point at z 30 lies beyond the orange goal.
        football.goalKeeperSpawnPosition = Point("GoalKeeperSpawn", null, new Vector3(0, 0, -18));
        football.strikerSpawnPosition = Point("StrikerSpawn", null, new Vector3(0, 0, -4));
        football.spectatePosition = Point("SpectatePosition", null, new Vector3(0, 0, 30));
        Label("GoalScoreText", ui.transform);

        Attacks(Point("PlayerLookAtPos", null, new Vector3(0, 1.25f, 0)));
        // CameraRig gets the same look-at point, found again by name.
        CameraRig(GameObject.Find("PlayerLookAtPos").transform, true);
        // The FPS text is parented under FootballUI, while its BattleSceneManager sits on an
        // object of its own.
        Obj("BattleSceneManager").AddComponent<BattleSceneManager>().fpsText = Ui<Text>("FpsText", ui.transform);
        Obj("Ship").AddComponent<ShipMovementController>();
        Obj("EventSystem").AddComponent<EventSystem>();
    }

    // A goal with its "GoalLine" trigger, whose child 0 names the goal's team.
    private static Transform Goal(string name, string team, float z)
    {
        var goal = Point(name, null, new Vector3(0, 0, z));
        // The "GoalLine" trigger is a child of the goal, and the object named after the team is
        // the trigger's only child.
        Obj(team, Trigger<BoxCollider>("GoalLine", goal, Vector3.zero).transform);
        return goal;
    }
}
