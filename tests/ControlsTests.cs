// Movement and phone controls from the start, and the scripts no scene of the game holds, made as a scene would.
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using MHLab.Patch.Utilities;
using Photon.Pun;
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Kit;
using static UnityEngine.Engine;
using static UnityEngine.Input;
using static UnityEngine.EventSystems.ExecuteEvents;
using Object = UnityEngine.Object;

/// <summary>
/// Each test rebuilds the game from Play.Start or Play.SignIn and drives it only through input and
/// time. SetKey, SetButton and SetAxis hold a control until it is set back, and Run and Frame
/// advance the game. Scripts that no scene holds are built on bare GameObjects with the Kit
/// helpers.
/// </summary>
public class ControlsTests
{
    /// <summary>
    /// Player is looked up again on every read, so after a scene change it and Animator follow the
    /// new scene's player.
    /// </summary>
    private static Transform Player => Game.Find("Player").transform;
    private static Animator Animator => Player.GetComponent<Animator>();
    private static string Scene => SceneManager.GetActiveScene().name;

    // Holds W (and a key or button with it) for the seconds given; how far the player went.
    private static Vector3 Walk(float seconds, KeyCode key = KeyCode.W, string button = "")
    {
        var from = Player.position;
        foreach (var held in new[] { true, false })
        {
            SetKey(KeyCode.W, held);
            SetKey(key, held);
            SetButton(button, held);
            Run(held ? seconds : 0);
        }
        return Player.position - from;
    }

    private static void EnterMraz()
    {
        Play.SignIn();
        // Walking into the Mraz trigger loads that scene, and 3 s covers the load.
        Game.Enter("Player", "Mraz");
        Run(3f);
        Assert.Equal("Mraz", Scene);
    }

    /// <summary>
    /// Sends one pointer event to the target through ExecuteEvents. pointerDrag is the dragged
    /// object a drop handler reads, and dx becomes a purely horizontal delta for drag handlers.
    /// </summary>
    private static void Pointer<T>(GameObject target, EventFunction<T> handler, GameObject drag = null, float dx = 0)
        where T : IEventSystemHandler =>
        Execute(target, new PointerEventData(EventSystem.current) { pointerDrag = drag, delta = new Vector2(dx, 0) }, handler);

    [Fact]
    public void WalksAlongTheCameraSlowerWithShiftAndInWaterDashesOnceASecond()
    {
        Play.SignIn();
        Game.Click("PlayButton");

        // Precision 1 rounds to one decimal place. One second of W moves 4 units along z, a speed
        // of 4 per second.
        Assert.Equal(4f, Walk(1f).z, 1);
        // Turning the camera with Mouse X for 0.3 s makes W go along x instead, so walking follows
        // the camera.
        SetAxis("Mouse X", 1f);
        Run(0.3f);
        SetAxis("Mouse X", 0f);
        Assert.Equal(4f, Walk(1f).x, 1);
        // Right Shift cuts the speed to a third: 4/3 ≈ 1.3 in one second.
        Assert.Equal(4f / 3, Walk(1f, KeyCode.RightShift).x, 1);

        // Fire1 dashes 3.2 units in 0.4 s. A second try straight after only walks 1.5–1.7. After
        // 0.3 s more, 1.1 s since the first dash, it dashes again, so there is one dash per
        // second.
        Assert.Equal(3.2f, Walk(0.4f, KeyCode.None, "Fire1").x, 1);
        Assert.InRange(Walk(0.4f, KeyCode.None, "Fire1").x, 1.5f, 1.7f);
        Run(0.3f);
        Assert.Equal(3.2f, Walk(0.4f, KeyCode.None, "Fire1").x, 1);

        Game.Enter("Player", "Adventure");
        Game.Click("AdventurePlayButton");
        Run(1f);
        Game.Enter("Player", "SwimArea");
        // In the adventure's SwimArea, W gives the same third of the speed as Shift.
        Assert.Equal(4f / 3, Walk(1f).z, 1);
    }

    [Fact]
    public void JumpsFromTheGroundAttacksDancesAndZooms()
    {
        Play.SignIn();
        Game.Click("PlayButton");

        Game.Key(KeyCode.Space);
        Run(0.3f);
        // 0.3 s after Space the player is 1.2–1.6 up. A Space pressed then does not jump again,
        // and the player is back at 0 by 0.8 s.
        Assert.InRange(Player.position.y, 1.2f, 1.6f);
        Game.Key(KeyCode.Space);
        Run(0.5f);
        Assert.Equal(0f, Player.position.y);

        Game.Key(KeyCode.E);
        // E sets isAttacking until it clears within 0.8 s. Q sets isAttacking2 only while it is
        // held, checked each frame.
        Assert.True(Animator.GetBool("isAttacking"));
        Run(0.8f);
        Assert.False(Animator.GetBool("isAttacking"));
        foreach (var held in new[] { true, false })
        {
            SetKey(KeyCode.Q, held);
            Frame();
            Assert.Equal(held, Animator.GetBool("isAttacking2"));
        }

        Run(1f);
        // Alpha3 starts a dance with Dance Type 0.5, and pressing A to move stops it.
        Game.Key(KeyCode.Alpha3);
        Run(1f);
        Assert.True(Animator.GetBool("isDancing"));
        Assert.Equal(0.5f, Animator.GetFloat("Dance Type"), 2);
        Game.Key(KeyCode.A);
        Assert.False(Animator.GetBool("isDancing"));

        var orbit = Object.FindObjectOfType<CinemachineFreeLook>().m_Orbits;
        // Scrolling changes the middle orbit's radius. −1 gives 6.2, while +30 and −30 end at 4
        // and 8, so the radius stays within 4–8.
        foreach (var (scroll, radius) in new[] { (-1f, 6.2f), (30f, 4f), (-30f, 8f) })
        {
            Game.Scroll(scroll);
            Assert.Equal(radius, orbit[1].m_Radius, 3);
        }
    }

    [Fact]
    public void MrazHoldsTheFallRespawnsPushesSendsLeavesAndLayers()
    {
        EnterMraz();
        // In Mraz the model child is on the Player layer; after Parkour it is on PlayerParkour.
        Assert.Equal(LayerMask.NameToLayer("Player"), Player.GetChild(0).gameObject.layer);
        // Dropped to y −5, the player is back at −2.3 after one frame.
        Player.position = new Vector3(3, -5, 3);
        Frame();
        Assert.Equal(-2.3f, Player.position.y);

        // Touching Death moves the player onto SpawnPoint.
        Game.Hit("Player", "Death");
        Assert.True(Vector3.Distance(GameObject.Find("SpawnPoint").transform.position, Player.position) < 0.01f);

        SetKey(KeyCode.W, true);
        Run(0.5f);
        // An impact of (1, −1, 0) pushes the player past x 0.2 within 0.2 s.
        Player.GetComponent<DogePushFromBallController>().AddImpact(new Vector3(1, -1, 0), 0);
        SetKey(KeyCode.W, false);
        Run(0.2f);
        Assert.True(Player.position.x > 0.2f);

        // Adding BallEventController to Ball sends, within 0.1 s, three Photon events of code 1
        // whose first content item equals (10, 2, 5). Vector3 Equals compares exactly.
        Obj("Ball").AddComponent<BallEventController>();
        Run(0.1f);
        Assert.Equal(3, PhotonServer.Events.Count(e => e.Code == 1 && ((object[])e.Content)[0].Equals(new Vector3(10, 2, 5))));

        // F leaves the scene only while chat is off.
        ServerManager.SM.isChatOn = true;
        Game.Key(KeyCode.F);
        Run(0.5f);
        Assert.Equal("Mraz", Scene);
        ServerManager.SM.isChatOn = false;
        Game.Key(KeyCode.F);
        Run(0.5f);
        Assert.Equal("MainMenu", Scene);
        Game.Enter("Player", "Parkour");
        Game.Click("ParkourPlayButton");
        Run(1f);
        Assert.Equal(LayerMask.NameToLayer("PlayerParkour"), Player.GetChild(0).gameObject.layer);
    }

    [Fact]
    public void PhoneJoystickDragAndButtons()
    {
        // In phone mode the on-screen stick at full up moves the player 4–4.1 along z in 1 s.
        Play.SignIn(phone: true);
        Game.Click("PlayButton");
        Game.Stick(0, 1);
        Run(1f);
        Assert.InRange(Player.position.z, 4f, 4.1f);

        var freeLook = Object.FindObjectOfType<CinemachineFreeLook>();
        // Drag(1500, 1600) and Drag(1700, 1800) each add 100 to the camera's X axis. Drag(200,
        // 300) and Drag(1500, 200) add nothing.
        Game.Drag(1500, 1600);
        Assert.Equal(100f, freeLook.m_XAxis.Value, 1);
        Game.Drag(200, 300);
        Assert.Equal(100f, freeLook.m_XAxis.Value, 1);
        Game.Drag(1500, 200);
        Game.Drag(1700, 1800);
        Assert.Equal(200f, freeLook.m_XAxis.Value, 1);

        var at = Player.position;
        // DashButton covers 2.4–2.6 units in 0.3 s while the stick is held.
        Game.Click("DashButton");
        Run(0.3f);
        Assert.InRange((Player.position - at).magnitude, 2.4f, 2.6f);
        Game.Stick(0, 0);
        Game.Click("JumpButton");
        Run(0.2f);
        Assert.True(Player.position.y > 1);
        Run(1f);
        // In the lobby, LeaveButton brings back the menu UI at once. From the adventure it loads
        // MainMenu within 0.5 s.
        Game.Click("LeaveButton");
        Assert.NotNull(GameObject.Find("PlayButton"));

        Game.Enter("Player", "Adventure");
        Game.Click("AdventurePlayButton");
        Run(3f);
        Game.Click("LeaveButton");
        Run(0.5f);
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void OlderCharacterWalksJumpsDiesSwingsTheBatNotWhileChatting()
    {
        EnterMraz();
        // PhotonNetwork.Instantiate builds from this registered factory. It makes a GameObject
        // with CharacterController, Animator and PhotonView, plus DogeMovementController whose
        // batCollider is the BoxCollider on a child Bat.
        RegisterResource("OldDoge", () =>
        {
            var doge = new GameObject("OldDoge", typeof(CharacterController), typeof(Animator), typeof(PhotonView));
            doge.AddComponent<DogeMovementController>().batCollider = Obj("Bat", doge.transform, default, typeof(BoxCollider)).GetComponent<BoxCollider>();
            return doge;
        });
        // Selecting this chatInput further down stops both movement and jumping.
        var chat = Field("chatInput", null);
        var doge = PhotonNetwork.Instantiate("OldDoge", new Vector3(0, 0, 20), Quaternion.identity).transform;
        var animator = doge.GetComponent<Animator>();
        var bat = doge.GetComponentInChildren<BoxCollider>();
        Frame();
        // After one frame the main camera is parented to the new character.
        Assert.Same(doge, Camera.main.transform.parent);

        SetAxis("Vertical", 1);
        Run(1f);
        SetAxis("Vertical", 0);
        // Vertical at 1 for 1 s moves the character from z 20 to 25, 5 units per second.
        Assert.Equal(25f, doge.position.z, 1);
        Assert.True(animator.IsTriggerSet("run"));
        Game.Key(KeyCode.Space);
        Run(0.2f);
        Assert.True(doge.position.y > 1 && animator.IsTriggerSet("jump"));
        Run(1f);
        Game.Key(KeyCode.Q);
        // Q triggers the death animation.
        Assert.True(animator.IsTriggerSet("death"));

        Game.Key(KeyCode.E);
        Assert.True(animator.IsTriggerSet("attack"));
        // The bat collider is live only in a window after E: off at 0.2 s, on at 0.5 s and off
        // again at 0.9 s.
        foreach (var (wait, live) in new[] { (0.2f, false), (0.3f, true), (0.4f, false) })
        {
            Run(wait);
            Assert.Equal(live, bat.enabled);
        }

        EventSystem.current.SetSelectedGameObject(chat.gameObject);
        SetAxis("Vertical", 1);
        Run(1f);
        Assert.Equal(25f, doge.position.z, 1);
        Game.Key(KeyCode.Space);
        Run(0.2f);
        Assert.Equal(0f, doge.position.y, 1);
    }

    [Fact]
    public void PatrolDummiesHitRatAndBoss()
    {
        Play.Start();
        Field("chatInput", null);
        // The patrol walks between From at the origin and To at x 10, as set below.
        var patrol = Obj("Patrol", null, default, typeof(CharacterController), typeof(BoxCollider)).AddComponent<DogeMovementController>();
        patrol.batCollider = patrol.GetComponent<BoxCollider>();
        (patrol.testMovement, patrol.startMovePos, patrol.endMovePos) = (true, Point("From", null, default), Point("To", null, new Vector3(10, 0, 0)));
        var dummy = Obj("Dummy", null, new Vector3(0, 10, 0), typeof(CharacterController)).AddComponent<DogeMovementController>();
        dummy.isDummy = true;
        var dummy2 = Obj("Dummy2", null, new Vector3(0, 10, 0), typeof(CharacterController)).AddComponent<dogeDummy>();
        // Both dummy kinds fall under gravity, from y 10 to below 7 in 0.5 s.
        Run(0.5f);
        Assert.True(dummy.transform.position.y < 7 && dummy2.transform.position.y < 7);
        float far = 0, back = 10;
        // Over 300 frames the patrol reaches about x 8 and then turns back to about x 2, so it
        // turns 2 units short of each end point.
        for (var i = 0; i < 300; i++)
        {
            Frame();
            far = Mathf.Max(far, patrol.transform.position.x);
            if (far > 7.9f) back = Mathf.Min(back, patrol.transform.position.x);
        }
        Assert.InRange(far, 7.9f, 8.05f);
        Assert.InRange(back, 1.95f, 2.1f);

        var camera = Camera.main.transform;
        // With the camera yawed 30°, the rat turns to the same yaw in one frame.
        camera.rotation = Quaternion.Euler(0, 30, 0);
        var rat = Obj("Rat", null, default, typeof(CharacterController), typeof(BoxCollider));
        rat.AddComponent<DogeMovementController>().batCollider = rat.GetComponent<BoxCollider>();
        var hit = rat.AddComponent<RatHitAnimationController>();
        (hit.outOfScreenPosition, hit.CameraTransform) = (Point("OutOfScreen", null, new Vector3(0, 10, 10)), camera);
        Frame();
        Assert.Equal(30f, rat.transform.eulerAngles.y, 1);
        // HitRat(0.5) sends the rat toward OutOfScreen. Within 1.7 s it is within 0.5 of (0, 10,
        // 10) and has spun about z.
        hit.HitRat(0.5f);
        Run(1.7f);
        Assert.True(Vector3.Distance(rat.transform.position, new Vector3(0, 10, 10)) <= 0.5f);
        Assert.NotEqual(0f, rat.transform.eulerAngles.z, 1);

        var boss = Obj("Boss", null, default, typeof(Animator), typeof(BoxCollider)).AddComponent<BossController>();
        (boss.healthImage, boss.backgroundHealthImage) = (Picture("Health", null), Picture("HealthBackground", null));
        new GameObject("Bat", typeof(BoxCollider));
        // Two entries at once count as one hit of 0.25. Four hits 0.75 s apart empty the bar,
        // trigger death and hide the background bar.
        Game.Enter("Bat", "Boss");
        Game.Enter("Bat", "Boss");
        Assert.Equal(0.75f, boss.healthImage.fillAmount);
        for (var i = 0; i < 3; i++)
        {
            Run(0.75f);
            Game.Enter("Bat", "Boss");
        }
        Assert.Equal(0f, boss.healthImage.fillAmount);
        Assert.True(boss.GetComponent<Animator>().IsTriggerSet("death") && !boss.backgroundHealthImage.enabled);
    }

    [Fact]
    public void CardsGrowOnHoverDropOnTheTargetOrGoBack()
    {
        Play.Start();
        var canvas = Ui("Cards", null).transform;
        var slot = Ui<CardActivationManager>("Slot", canvas);
        slot.GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 0);
        (slot.cardHolder, slot.activeCardPlaceholder) = (Ui("Hand", canvas).transform, Ui("Dragging", canvas).transform);
        slot.activeCardInfo = Picture("Preview", canvas);
        var card = Picture("Card", slot.cardHolder, "Shiba Pup").gameObject;
        card.AddComponent<CanvasGroup>();
        var rect = card.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 140);
        card.AddComponent<DogeCardController>();

        Pointer(card, pointerEnterHandler);
        // Hovering scales the card by 1.3, so 100×140 becomes 130×182, and the preview shows the
        // card's sprite.
        Assert.Equal(new Vector2(130, 182), rect.sizeDelta);
        Assert.True(slot.activeCardInfo.enabled && slot.activeCardInfo.sprite.name == "Shiba Pup");
        Pointer(card, pointerExitHandler);
        Assert.Equal(new Vector2(100, 140), rect.sizeDelta);
        Assert.False(slot.activeCardInfo.enabled);

        Pointer(card, beginDragHandler);
        Pointer(card, dragHandler, dx: 50);
        // During a drag the card sits under the Dragging placeholder, moved by the 50 delta.
        // Ending without a drop puts it back in Hand at zero.
        Assert.Equal(new Vector2(50, 0), rect.anchoredPosition);
        Assert.Same(slot.activeCardPlaceholder, card.transform.parent);
        Pointer(card, endDragHandler);
        Assert.Equal(Vector2.zero, rect.anchoredPosition);
        Assert.Same(slot.cardHolder, card.transform.parent);

        // Dropped on the slot, the card becomes the slot's child at zero.
        Drag(card, slot.gameObject);
        Assert.Same(slot.transform, card.transform.parent);
        Assert.Equal(Vector2.zero, rect.anchoredPosition);

        var item = Ui("Item", canvas);
        item.AddComponent<CanvasGroup>();
        item.AddComponent<TestDragNDrop>();
        var target = Ui<TestPosToDrop>("Target", canvas).gameObject;
        target.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 200);
        // The TestDragNDrop item goes back to zero without a drop. Dropped on the target, it lands
        // at the target's (0, 200).
        Drag(item, null);
        Assert.Equal(Vector2.zero, item.GetComponent<RectTransform>().anchoredPosition);
        Drag(item, target);
        Assert.Equal(new Vector2(0, 200), item.GetComponent<RectTransform>().anchoredPosition);
    }

    private static void Drag(GameObject thing, GameObject onto)
    {
        Pointer(thing, beginDragHandler);
        Pointer(thing, dragHandler, dx: 50);
        if (onto != null) Pointer(onto, dropHandler, thing);
        Pointer(thing, endDragHandler);
    }

    [Fact]
    public void MenuButtonGlowsOnHoverAndSelectionAndClicks()
    {
        Play.SignIn();
        var button = Game.Find("ShopButton").GetComponent<Button>();
        var background = button.transform.GetChild(0).GetComponent<Image>();

        void Check(Action act, bool lit)
        {
            // Runs the action and waits 0.3 s. Then it checks that the background's alpha, clamped
            // to 0–1, is fully on or fully off.
            act();
            Run(0.3f);
            Assert.Equal(lit ? 1 : 0, Mathf.Clamp01(background.color.a));
        }
        Check(() => Pointer(button.gameObject, pointerEnterHandler), true);
        Check(() => Pointer(button.gameObject, pointerExitHandler), false);
        Check(() => EventSystem.current.SetSelectedGameObject(button.gameObject), true);
        // While the button is selected, the glow stays after the pointer leaves; only clearing the
        // selection dims it.
        Check(() => Pointer(button.gameObject, pointerExitHandler), true);
        Check(() => EventSystem.current.SetSelectedGameObject(null), false);

        Game.Click("ShopButton");
        // A click plays ButtonClick as a one-shot on ServerManager's AudioSource.
        Assert.Equal("ButtonClick", ServerManager.SM.GetComponent<AudioSource>().oneShots.Last().name);
    }

    [Fact]
    public void SceneryFloatsTurnsAndFollows()
    {
        Play.Start();
        var balloon = Obj("Balloon", null, new Vector3(1, 5, 2)).AddComponent<Balloon>();
        balloon.floatStrength = 2;
        Obj("Sky").AddComponent<rotateSkybox>().skyBoxRotationSpeed = 10;
        var runner = Obj("Runner", null, new Vector3(0, 1, 0));
        var camera = Camera.main.transform;
        camera.rotation = Quaternion.Euler(10, 20, 0);
        var sign = Obj("Sign").AddComponent<rotateCanvasToCamera>();
        var label = Obj("Label").AddComponent<rotateCanvastoPlayer>();
        label.localPositionMoveTo = runner.transform;

        Run(1f);
        // The balloon bobs in y as 5 + sin(time) × floatStrength. Assert.Equal on Vector3 uses the
        // exact Equals, not the == tolerance.
        Assert.Equal(new Vector3(1, 5 + Mathf.Sin(Time.time) * 2, 2), balloon.transform.position);
        // At 10 per second for 1 s, the skybox turns to 10.
        Assert.Equal(10f, RenderSettings.skybox.GetFloat("_Rotation"), 1);
        // Both canvases copy the camera's rotation.
        Assert.Equal(camera.rotation, sign.transform.rotation);
        Assert.Equal(camera.rotation, label.transform.rotation);
        // The label follows Runner 0.9 above it, so y 1 becomes 1.9.
        Assert.Equal(new Vector3(0, 1.9f, 0), label.transform.position);
    }

    [Fact]
    public void WindowSizeAndFpsText()
    {
        Play.Start();
        var fps = Ui<Text>("Fps", null);
        var battle = Obj("Battle").AddComponent<BattleSceneManager>();
        (battle.fpsText, battle.isFpsOn) = (fps, true);
        Frame();
        // With isFpsOn the text ends with the screen resolution; turning it off empties the text.
        Assert.Matches(@"^600  0ms Resolution: \d+ \d+$", fps.text);
        battle.isFpsOn = false;
        Frame();
        Assert.Equal("", fps.text);

        try
        {
            // LauncherResController sizes the window from the desktop width: 1920 gives 400×500
            // and 3840 gives 600×750. It also sets the target frame rate to 60.
            foreach (var (desktop, size) in new[] { (1920, (400, 500)), (3840, (600, 750)) })
            {
                Screen.desktop.width = desktop;
                new GameObject("Window", typeof(LauncherResController));
                Assert.Equal(size, (Screen.width, Screen.height));
                Assert.Equal(60, Application.targetFrameRate);
            }
            // The login window, less the frame that BorderlessWindow takes off.
            Screen.desktop.width = 2560;
            Play.Restart();
            Frame();
            // At 2560 the login window is 466×583, shown as 450×544 once the 16 by 39 frame is
            // taken off.
            Assert.Equal((466 - 16, 583 - 39), (Screen.width, Screen.height));
            Play.Restart(phone: true);
            Assert.True(Screen.fullScreen);
        }
        finally
        {
            // The width is put back so later tests see a 1920 desktop.
            Screen.desktop.width = 1920;
        }
    }

    [Fact]
    public void CloudTestCallsGoAsTheSignedInPlayerAndLogAnswers()
    {
        Play.Start();
        var cloud = Obj("Cloud").AddComponent<PlayFabAzureFunctionTest>();
        // Before sign-in, LootChest only logs the error text.
        cloud.LootChest(3);
        Run(0.1f);
        Assert.True(Play.Logged("Opps Something went wrong"));

        Play.SignIn();
        cloud = Obj("Cloud").AddComponent<PlayFabAzureFunctionTest>();
        cloud.CallCSharpExecuteFunction();
        cloud.LootChest(3);
        Run(0.1f);
        // The last two recorded calls go out as the signed-in player, and the second carries Chest
        // = 3.
        var calls = PlayFabBackEnd.Calls.TakeLast(2).ToList();
        Assert.Equal(new[] { "httpexample", "LootChest" }, calls.Select(c => c.FunctionName));
        Assert.All(calls, c => Assert.Equal(PlayFabBackEnd.SignedInPlayFabId, c.PlayFabId));
        Assert.Equal(3, ((Dictionary<string, object>)calls[1].Parameter)["Chest"]);
        Assert.True(Play.Logged("The httpexample function took 1 to complete") && Play.Logged("Hello samplename") && Play.Logged("Result: ok"));
    }

    [Fact]
    public void LaunchCheckReadsTheFirstArgumentWithTheName()
    {
        var first = Environment.GetCommandLineArgs()[0];
        // The first command-line argument, checked with its own name, gives true. The same
        // argument with a different name gives false, and so does a name absent from the command
        // line.
        Assert.True(ArgumentChecker.IsLaunchedWithCorrectParameter(first, first));
        Assert.False(ArgumentChecker.IsLaunchedWithCorrectParameter(first, "other"));
        Assert.False(ArgumentChecker.IsLaunchedWithCorrectParameter("--no-such-argument", "--no-such-argument"));
    }

    [Fact]
    public void FootballMasterDashFlashesJetpackFliesAndTheVoidRespawns()
    {
        Play.SignIn();
        Game.Click("PlayButton");
        Game.Enter("Player", "Football");
        Game.Click("FootballPlayButton");
        Run(0.5f);
        var attacks = Object.FindObjectOfType<DogeAttacksController>();
        Game.Key(KeyCode.LeftShift);
        // Left Shift shows dashOn, and dashOff is back within 0.15 s.
        Assert.Same(attacks.dashOn, attacks.dashImage.sprite);
        Run(0.15f);
        Assert.Same(attacks.dashOff, attacks.dashImage.sprite);

        SetKey(KeyCode.Alpha1, true);
        Run(0.8f);
        // Holding Alpha1 for 0.8 s flies the player above y 5 with jetpackOn. Two seconds after
        // release the icon is off.
        Assert.True(Player.position.y > 5 && attacks.jetpackImage.sprite == attacks.jetpackOn);
        SetKey(KeyCode.Alpha1, false);
        Run(2f);
        Assert.Same(attacks.jetpackOff, attacks.jetpackImage.sprite);

        Player.position = new Vector3(5, -3, 5);
        Run(0.1f);
        // Falling to y −3 respawns the player 3 above SpawnPoint within 0.1 s.
        Assert.True(Vector3.Distance(GameObject.Find("SpawnPoint").transform.position + Vector3.up * 3, Player.position) < 0.2f);
    }
}
