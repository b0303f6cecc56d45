// Prefabs: the character (the menu's and the networked "Player"), the bots, the ghost, and the rows and cards the
// scripts instantiate.
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    /// <summary>
    /// Backing fields for the prefab properties below. Each one is filled on first read through ??=
    /// and reused afterwards.
    /// </summary>
    private static GameObject _friendRow, _shopRow, _nftCard, _leaderboardEntry, _portal, _portalName;

    // The character's models, in the order that SetActiveDoge numbers them from 1.
    private static readonly string[] Skins = { "Doge", "Mage", "Warrior" };

    private static GameObject FriendRow => _friendRow ??= Prefab(() =>
    {
        var row = Ui("FriendRow", null);
        var friend = row.AddComponent<FriendManager>();
        friend.friendName = Label("FriendName", row.transform);
        friend.onlineStatus = Label("OnlineStatus", row.transform);
        friend.currentGameMode = Label("CurrentGameMode", row.transform);
        friend.joinGameButton = Button("JoinButton", row.transform, friend, "JoinGameButton");
        return row;
    });

    private static GameObject ShopRow => _shopRow ??= Prefab(() =>
    {
        var row = Ui("ShopRow", null);
        var item = row.AddComponent<ShopItemUI>();
        // The row's picture starts as "ItemPlaceholder". InventoryManager leaves this placeholder
        // in place when an item image fails to download.
        item.ItemImage = Picture("ItemImage", row.transform, "ItemPlaceholder");
        item.ItemName = Label("ItemName", row.transform);
        item.ItemCost = Label("ItemCost", row.transform);
        item.ItemLimit = Label("ItemLimit", row.transform);
        item.BuyButton = Button("BuyButton", row.transform);
        // BuyIcon, BuyGlow and BuyText are children of the button, not of the row.
        Picture("BuyIcon", item.BuyButton.transform);
        Picture("BuyGlow", item.BuyButton.transform);
        Label("BuyText", item.BuyButton.transform, "BUY");
        return row;
    });

    private static GameObject NftCard => _nftCard ??= Prefab(() =>
    {
        var card = Ui("NftCard", null);
        // Frame holds the Picture and the Energy group with its EnergyValue label. NftName sits
        // beside Frame on the card.
        var frame = Ui("Frame", card.transform);
        Picture("Picture", frame.transform);
        Label("EnergyValue", Ui("Energy", frame.transform).transform);
        Label("NftName", card.transform);
        return card;
    });

    // Children 1-8: name, food, medal, rank, wins, draws, football points, parkour time.
    private static GameObject LeaderboardEntry => _leaderboardEntry ??= Prefab(() =>
    {
        var entry = Ui("LeaderboardEntry", null);
        Picture("Background", entry.transform);
        Label("Name", entry.transform);
        // Food, Medal and the four stat labels start hidden, so only Background, Name and Rank
        // show by default.
        Label("Food", entry.transform).gameObject.SetActive(false);
        Picture("Medal", entry.transform).gameObject.SetActive(false);
        Label("Rank", entry.transform);
        // Creation order fixes the indices: Background 0, Name 1, Food 2, Medal 3, Rank 4, then
        // Wins 5, Draws 6, Points 7 and Time 8.
        foreach (var name in new[] { "Wins", "Draws", "Points", "Time" }) Label(name, entry.transform).gameObject.SetActive(false);
        return entry;
    });

    // Children 0 and 2-4 are the mode portals, child 1 the title and the list of the other names.
    private static GameObject Portal => _portal ??= Prefab(() =>
    {
        var portal = Obj("OtherPlayersPortal");
        // AdventurePortal is child 0, Names is 1, and the football, parkour and Mraz portals
        // become 2, 3 and 4.
        Trigger<BoxCollider>("AdventurePortal", portal.transform, Vector3.zero).gameObject.AddComponent<SpawnedPortalInMainMenu>();
        var names = Ui("Names", portal.transform);
        Label("Title", names.transform);
        Ui("NameList", names.transform);
        foreach (var mode in new[] { "FootballPortal", "ParkourPortal", "MrazPortal" })
            Trigger<BoxCollider>(mode, portal.transform, Vector3.zero).gameObject.AddComponent<SpawnedPortalInMainMenu>();
        // All four portal triggers start hidden, so only the names panel at child 1 shows until a
        // portal is switched on.
        foreach (var index in new[] { 0, 2, 3, 4 }) portal.transform.GetChild(index).gameObject.SetActive(false);
        return portal;
    });

    private static GameObject PortalName => _portalName ??= Prefab(() => Label("PlayerInPortal", null).gameObject);

    private static void RegisterPrefabs()
    {
        // Only the networked character is registered as a resource. Passing false gives it the
        // Rigidbody, the collider and the room-only components.
        Engine.RegisterResource("Player", () => Character("Player", false));
    }

    // The character: models at child 0, the name tag at 1/0/2, rocket packs at child 2. The networked one adds the
    // parts that only play in rooms.
    private static GameObject Character(string name, bool menu)
    {
        var character = Obj(name);
        character.tag = "Player";
        character.AddComponent<CharacterController>();
        character.AddComponent<Animator>();
        character.AddComponent<AudioSource>();
        character.AddComponent<PhotonView>();
        if (!menu)
        {
            // A kinematic body is not moved by physics forces, so movement stays with the
            // CharacterController and the scripts.
            var body = character.AddComponent<Rigidbody>();
            body.isKinematic = true;
            character.AddComponent<CapsuleCollider>();
        }

        // Creation order puts Models at child 0, NameCanvas at 1 and RocketPacks at 2. Panel is
        // child 0 of NameCanvas, and NameText is Panel's child 2.
        var models = Obj("Models", character.transform);
        var nameTag = Ui("NameCanvas", character.transform);
        var panel = Ui("Panel", nameTag.transform);
        Picture("Icon", panel.transform);
        Picture("Frame", panel.transform);
        var nameText = Label("NameText", panel.transform);
        var packs = Obj("RocketPacks", character.transform);

        var movement = character.AddComponent<DogeMovementController3D>();
        movement.isMenuDoge = menu;
        var collision = character.AddComponent<DogeCollisionController3D>();
        var skins = character.AddComponent<DogeAnimationOverrideController>();
        skins.dogeCharacters = new System.Collections.Generic.List<GameObject>();
        skins.rocketPacks = new System.Collections.Generic.List<GameObject>();
        // Each skin gets one model and one rocket pack at the same list index, so
        // dogeCharacters[i] and rocketPacks[i] belong together. Only "Doge" starts active, and
        // every pack starts hidden.
        foreach (var skin in Skins)
        {
            var model = Obj(skin, models.transform);
            var look = model.AddComponent<DogeAnimationOverride>();
            look.dogeName = skin;
            // The avatar and override controller are new objects named after the skin, for example
            // "MageAvatar" and "MageAnimations".
            look.dogeAvatar = new Avatar { name = skin + "Avatar" };
            look.animatorOverride = new AnimatorOverrideController { name = skin + "Animations" };
            model.SetActive(skin == "Doge");
            skins.dogeCharacters.Add(model);
            var pack = Obj("RocketPack" + skin, packs.transform);
            pack.SetActive(false);
            skins.rocketPacks.Add(pack);
        }
        // The jetpack starts as the Doge pack at index 0, matching the Doge model that starts
        // active.
        movement.jetPackGameobject = skins.rocketPacks[0];
        // Each name is turned into a public field by reflection, for example "Jump" sets
        // JumpAudioClip. A name with no matching public field makes GetField return null, and
        // SetValue then throws.
        foreach (var clip in new[] { "Dash", "WarriorDash", "Jump", "Attack", "MageAttack", "WarriorAttack", "Swimming", "JetPackStart", "JetPackIdle" })
            typeof(DogeMovementController3D).GetField(clip + "AudioClip").SetValue(movement, Clip(clip));
        collision.Step1AudioClip = Clip("Step1");
        collision.Step2AudioClip = Clip("Step2");

        if (!menu)
        {
            character.AddComponent<DogeServerMethods>();
            var football = character.AddComponent<DogeFootballController>();
            football.playerNameText = nameText;
            // The orange team's name colour is RGB 1, 0.55, 0 and the blue team's is 0.36, 0.59,
            // 1.
            football.OrangeTeamPlayerName = new Color(1f, 0.55f, 0f);
            football.BlueTeamPlayerName = new Color(0.36f, 0.59f, 1f);
            character.AddComponent<DogePushFromBallController>();
            character.AddComponent<GhostRecorder>();
            character.AddComponent<PlayerLayerManager>();
        }
        return character;
    }

    // The camera rig: "Main Camera" at child 0, four camera positions, the free-look camera at child 5 (its middle orbit
    // within the zoom's 4 to 8) with the phone controls' camera input; the phone controls' UI: joystick at child 0, then
    // jump, dash, leave and respawn buttons.
    private static Camera CameraRig(Transform target, bool brain)
    {
        // Rig children: Main Camera at 0, CameraPosition1 to CameraPosition4 at 1 to 4,
        // FreeLookCamera at 5.
        var rig = Obj("CameraRig");
        var camera = Obj("Main Camera", rig.transform, new Vector3(0, 3, -6));
        camera.tag = "MainCamera";
        camera.AddComponent<AudioSource>();
        var cam = camera.AddComponent<Camera>();
        // Mraz passes true, so Cinemachine drives the main camera there.
        if (brain) camera.AddComponent<CinemachineBrain>();
        var positions = rig.AddComponent<CameraMovementController>();
        positions.cameraPositions = new System.Collections.Generic.List<Transform>();
        // For i = 1 to 4 the x positions are 2, 4, 6 and 8, all at height 3 and 6 units back, the
        // same offset as the main camera.
        for (var i = 1; i <= 4; i++) positions.cameraPositions.Add(Point("CameraPosition" + i, rig.transform, new Vector3(i * 2, 3, -6)));
        var freeLook = Obj("FreeLookCamera", rig.transform).AddComponent<CinemachineFreeLook>();
        freeLook.Follow = freeLook.LookAt = target;
        // Only the middle orbit, index 1, gets a radius; 6 falls inside the zoom range of 4 to 8.
        freeLook.m_Orbits[1].m_Radius = 6;

        var controls = Ui("MobileControls", null, false);
        Ui<FixedJoystick>("Joystick", controls.transform);
        Button("JumpButton", controls.transform);
        Button("DashButton", controls.transform);
        Button("LeaveButton", controls.transform);
        // The joystick is child 0, then the Jump, Dash, Leave and Respawn buttons. Respawn starts
        // hidden.
        Button("RespawnButton", controls.transform).gameObject.SetActive(false);
        // The mobile camera input receives the whole controls object, not only the joystick.
        freeLook.gameObject.AddComponent<CameraControlerMobile>().mobileJoystickUI = controls;
        return cam;
    }
}
