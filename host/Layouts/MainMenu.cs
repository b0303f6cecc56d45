// The MainMenu scene: the menu and its windows, the menu character among the portals, the leaderboards, friends,
// shop, key bindings, the gift chest and the portals of other players' rooms.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    private static void MainMenu()
    {
        // The look-at point sits 1.25 above the origin; CameraRig gets false here, where Adventure
        // and Football pass true.
        var lookAt = Point("PlayerLookAtPos", null, new Vector3(0, 1.25f, 0));
        var camera = CameraRig(lookAt, false);
        Obj("AudioListener").AddComponent<AudioListener>();
        // The menu reads the Animator and DogeMovementController3D from this character.
        var player = Character("Player", true);

        // Four untagged portal triggers, each named after a mode and 10 units out: Football at +z,
        // Parkour at +x, Adventure at -x and Mraz at -z.
        foreach (var (portal, position) in new[] { ("Football", new Vector3(0, 0, 10)), ("Parkour", new Vector3(10, 0, 0)), ("Adventure", new Vector3(-10, 0, 0)), ("Mraz", new Vector3(0, 0, -10)) })
            Trigger<BoxCollider>(portal, null, position);

        var ui = Ui("UI", null);
        var menu = ui.AddComponent<MenuController>();
        menu.menuAudioSource = ui.AddComponent<AudioSource>();
        menu.UI = ui;
        menu.PlayerAnimator = player.GetComponent<Animator>();
        menu.dogeController = player.GetComponent<DogeMovementController3D>();
        // The menu gets a post-process volume whose new profile holds Bloom settings.
        var volume = Obj("PostProcessVolume").AddComponent<PostProcessVolume>();
        volume.profile = new PostProcessProfile();
        volume.profile.AddSettings<Bloom>();
        menu.volume = volume;

        menu.usernameText = Label("UsernameText", ui.transform);
        menu.DOGEFgameText = Label("DOGEFgameText", ui.transform);
        menu.DOGERgameText = Label("DOGERgameText", ui.transform);
        menu.CurrentEnergyUIText = Label("CurrentEnergyText", ui.transform);
        menu.fpsText = Label("FpsText", ui.transform);
        menu.pingText = Label("PingText", ui.transform);
        menu.resolutionText = Label("ResolutionText", ui.transform);
        // The leave info starts hidden.
        menu.MenuLeaveInfoImage = Picture("MenuLeaveInfo", ui.transform, "LeaveInfo");
        menu.MenuLeaveInfoImage.gameObject.SetActive(false);
        menu.PlayGameButtonUI = Ui("PlayGameUI", ui.transform);
        // The Play button goes inside PlayGameUI; the other menu buttons sit directly under UI.
        menu.PlayButton = MenuButton("Play", menu.PlayGameButtonUI.transform, menu, "PlayGameButton");
        menu.DogesUIButton = MenuButton("Characters", ui.transform, menu, "ButtonSelectCharacterClick");
        menu.ShopUIButton = MenuButton("Shop", ui.transform, menu, "OpenShop");
        menu.ItemsUIButton = MenuButton("Inventory", ui.transform, menu, "OpenInventory");
        menu.FriendsUIButton = MenuButton("Friends", ui.transform, menu, "OpenFriends");
        menu.MenuButton1 = MenuButton("Settings", ui.transform, menu, "OpenSettings");
        menu.MenuButton2 = MenuButton("Exit", ui.transform, menu, "ExitGame");
        // The leaderboard button is not stored on the menu; it exists only in the hierarchy.
        MenuButton("Leaderboard", ui.transform, menu, "OpenLeaderboard");

        var quests = Ui("Quests", ui.transform);
        // For quests 1 to 4 each label holds its hidden CheckMark at child 0, Progress with "0/1"
        // at child 1 and the toggle at child 2; the array keeps only the labels.
        menu.questProgressTexts = Enumerable.Range(1, 4).Select(i =>
        {
            var quest = Label("Quest" + i, quests.transform);
            Picture("CheckMark" + i, quest.transform).gameObject.SetActive(false);
            Label("ProgressText" + i, Ui("Progress" + i, quest.transform).transform, "0/1");
            Toggle("QuestToggle" + i, quest.transform);
            return quest;
        }).ToArray();

        // The characters window with the NFT lists.
        menu.NFTMenuObject = Ui("CharactersWindow", ui.transform, false);
        menu.NFTMenuExitButton = Button("CharactersExitButton", menu.NFTMenuObject.transform, menu, "CloseCharacterSelect").gameObject;
        // One button per Skins entry calls ActivateDogeSkin with i + 1, so the first skin passes
        // 1.
        for (var i = 0; i < Skins.Length; i++) Button(Skins[i] + "SkinButton", menu.NFTMenuObject.transform, menu, "ActivateDogeSkin", i + 1);
        menu.BasicBoredDoges = Ui("BasicBoredDoges", menu.NFTMenuObject.transform).transform;
        menu.RareBoredDoges = Ui("RareBoredDoges", menu.NFTMenuObject.transform).transform;
        menu.LegendaryBoredDoges = Ui("LegendaryBoredDoges", menu.NFTMenuObject.transform).transform;
        // Only the legendary list gets a ContentSizeFitter.
        menu.LegendaryBoredDoges.gameObject.AddComponent<ContentSizeFitter>();
        menu.BasicUITextCount = Label("BasicCount", menu.NFTMenuObject.transform, "0");
        menu.RareUITextCount = Label("RareCount", menu.NFTMenuObject.transform, "0");
        menu.LegendaryUITextCount = Label("LegendaryCount", menu.NFTMenuObject.transform, "0");
        menu.CurrentNeoWalletDOGEFUIText = Label("WalletDOGEFText", menu.NFTMenuObject.transform);
        menu.CurrentNeoWalletDOGERUIText = Label("WalletDOGERText", menu.NFTMenuObject.transform);
        menu.WalletUIText = Label("WalletText", menu.NFTMenuObject.transform);
        menu.NFT_UI_Prefab = NftCard;
        // Six sprites, one per name listed.
        menu.BoredDogeNFTCollection = new[] { "Twifter", "WenMoonNeo", "Fluffy", "RasenDoge", "Shiba Pup", "Moon Pup" }
            .Select(nft => new Sprite(nft)).ToList();

        // The shop: rows go into its first child.
        menu.ShopMenuObject = Ui("ShopWindow", ui.transform, false);
        // ShopContent is created first, so it is the shop window's child 0.
        Ui("ShopContent", menu.ShopMenuObject.transform);
        menu.ShopMenuExitButton = Button("ShopExitButton", menu.ShopMenuObject.transform, menu, "CloseShop").gameObject;
        menu.OwnedDogeFShopText = Label("OwnedDogeFShopText", menu.ShopMenuObject.transform);
        menu.shopDOGEFDisplay = Label("ShopDOGEFDisplay", menu.ShopMenuObject.transform);
        menu.NewEnergyAvaliableUIText = Label("NewEnergyText", menu.ShopMenuObject.transform);

        menu.InventoryMenuObject = Ui("InventoryWindow", ui.transform, false);
        menu.InventoryMenuExitButton = Button("InventoryExitButton", menu.InventoryMenuObject.transform, menu, "CloseInventory").gameObject;
        menu.inventoryDOGEFDisplay = Label("InventoryDOGERText", menu.InventoryMenuObject.transform);

        // The friends window: name field at child 3, add button at 4, the list at 5/0/0.
        menu.FriendsMenuObject = Ui("FriendsWindow", ui.transform, false);
        Label("FriendsTitle", menu.FriendsMenuObject.transform, "Friends");
        menu.FriendsMenuExitButton = Button("FriendsExitButton", menu.FriendsMenuObject.transform, menu, "CloseFriends").gameObject;
        Label("FriendsHeader", menu.FriendsMenuObject.transform);
        Field("FriendNameInput", menu.FriendsMenuObject.transform);
        // No target is given, so Kit.Button adds no listener to this button.
        Button("AddFriendButton", menu.FriendsMenuObject.transform);
        // FriendsContent lies at FriendsScroll/Viewport/FriendsContent.
        Ui("FriendsContent", Ui("Viewport", Ui("FriendsScroll", menu.FriendsMenuObject.transform).transform).transform);

        Settings(ui.transform, menu);
        Leaderboards(ui.transform, menu);
        SelectionScreens(ui.transform);
        OtherPlayersPortals();
        GiftChest(menu);

        // The Play button is the first selected object.
        Obj("EventSystem").AddComponent<EventSystem>().firstSelectedGameObject = menu.PlayButton;
    }

    // A menu button "NameButton" with its label and, at children 0 and 2, the glows that MenuButtonAnimationController fades;
    // ButtonSound gives it ServerManager's click.
    private static GameObject MenuButton(string name, Transform parent, MenuController menu, string method)
    {
        var button = Button(name + "Button", parent, menu, method).gameObject;
        // Both glows start fully transparent; BackgroundGlow is child 0, the text child 1 and Glow
        // child 2, so "Play" makes "PlayButton" reading "PLAY".
        Picture(name + "BackgroundGlow", button.transform).color = new Color(1, 1, 1, 0);
        Label(name + "Text", button.transform, name.ToUpper());
        Picture(name + "Glow", button.transform).color = new Color(1, 1, 1, 0);
        button.AddComponent<MenuButtonAnimationController>();
        button.AddComponent<ButtonSound>();
        return button;
    }

    private static void Settings(Transform ui, MenuController menu)
    {
        menu.SettingsMenuObject = Ui("SettingsWindow", ui, false);
        var window = menu.SettingsMenuObject.transform;
        menu.SettingsMenuExitButton = Button("SettingsExitButton", window, menu, "CloseSettings").gameObject;
        menu.LowQualityTooggle = Toggle("LowQualityToggle", window);
        menu.MediumQualityToggle = Toggle("MediumQualityToggle", window);
        menu.HighQualityToggle = Toggle("HighQualityToggle", window);
        // Volume runs from 0 to 1 continuously; the FPS slider runs from 30 to 240 in whole steps.
        menu.VolumeSlider = Slider("VolumeSlider", window, 0, 1, false);
        menu.FPSLimiterSlider = Slider("FPSSlider", window, 30, 240, true);
        menu.FullScreenToggle = Toggle("FullScreenToggle", window);
        menu.VsyncToggle = Toggle("VsyncToggle", window);
        menu.CurrentFPSText = Label("CurrentFPSText", window);

        var keys = Ui("Keybinds", window).AddComponent<KeybindChangeController>();
        foreach (var key in new[] { "Dash", "Jump", "LeaveGame", "Jetpack", "Interact" })
        {
            var label = Label(key + "KeyText", keys.transform);
            // The field name is the key with its first letter lower-cased plus "KeyText", so
            // "LeaveGame" sets leaveGameKeyText, and its button calls ChangeLeaveGameKey with that
            // label.
            typeof(KeybindChangeController).GetField(char.ToLower(key[0]) + key.Substring(1) + "KeyText").SetValue(keys, label);
            Button("Change" + key + "KeyButton", keys.transform, keys, "Change" + key + "Key", label);
        }
    }

    // The paged leaderboard fills the leaderboard window's boards; the top five with the player's rank sits in the menu.
    private static void Leaderboards(Transform ui, MenuController menu)
    {
        menu.LeaderboardMenuObject = Ui("LeaderboardWindow", ui, false);
        var window = menu.LeaderboardMenuObject.transform;
        menu.LeaderboardMenuCloseButton = Button("LeaderboardCloseButton", window, menu, "CloseLeaderboard").gameObject;

        menu.LeaderboardUI = Ui("LeaderboardUI", ui);
        var paged = menu.LeaderboardUI.AddComponent<LeaderboardController>();
        paged.leaderboardEntryPrefab = LeaderboardEntry;
        // The paged boards are in the order Football, Food, Parkour, matching backgroundSprites.
        paged.leaderboardContainers = new[] { "FootballBoard", "FoodBoard", "ParkourBoard" }.Select(b => Ui(b, window).transform).ToArray();
        paged.backgroundDisplay = Picture("LeaderboardBackground", window);
        paged.backgroundSprites = new[] { new Sprite("FootballBackground"), new Sprite("FoodBackground"), new Sprite("ParkourBackground") };
        // Medals run gold, silver, bronze.
        paged.medals = new[] { new Sprite("Gold"), new Sprite("Silver"), new Sprite("Bronze") };
        Button("ChangeModeButton", window, paged, "ChangeMode");
        Button("LeftButton", window, paged, "GoLeftLeaderboard");
        Button("RightButton", window, paged, "GoRightLeaderboard");

        // The top-five controller sits on the same LeaderboardUI object as the paged one.
        var top = menu.LeaderboardUI.AddComponent<LeaderboardControllerNew>();
        // Five entries, each with a name label and a value label.
        top.top5PlayerEntries = Enumerable.Range(1, 5).Select(i =>
        {
            var entry = Ui("TopEntry" + i, menu.LeaderboardUI.transform);
            Label("TopName" + i, entry.transform);
            Label("TopValue" + i, entry.transform);
            return entry;
        }).ToArray();
        top.currentPlayerEntry = Ui("MyEntry", menu.LeaderboardUI.transform);
        Label("MyName", top.currentPlayerEntry.transform);
        Label("MyValue", top.currentPlayerEntry.transform);
        top.currentPlayerRankText = Label("MyRank", menu.LeaderboardUI.transform);
        top.backgroundImage = Picture("TopBackground", menu.LeaderboardUI.transform);
        // These backgrounds follow the tab order Football, Parkour, Food, which differs from the
        // paged boards' order.
        top.leaderboardBackgrounds = new[] { new Sprite("FootballScore1"), new Sprite("ParkourTime1"), new Sprite("DogeFoodCollected") };
        var tabs = new[] { ("FootballTab", "ActivateObject1"), ("ParkourTab", "ActivateObject2"), ("FoodTab", "ActivateObject3") };
        for (var i = 0; i < 3; i++)
        {
            var tab = Button(tabs[i].Item1, menu.LeaderboardUI.transform, top, tabs[i].Item2);
            // For i = 0 the tab is FootballTab calling ActivateObject1, with label "Football";
            // reflection then sets object1 to the Selected image, textObject1 to the label and
            // SelectedObject1 to the tab.
            var label = Label(tabs[i].Item1 + "Text", tab.transform, tabs[i].Item1.Replace("Tab", ""));
            var selected = Picture(tabs[i].Item1 + "Selected", tab.transform).gameObject;
            typeof(LeaderboardControllerNew).GetField("object" + (i + 1)).SetValue(top, selected);
            typeof(LeaderboardControllerNew).GetField("textObject" + (i + 1)).SetValue(top, label);
            typeof(LeaderboardControllerNew).GetField("SelectedObject" + (i + 1)).SetValue(top, tab.gameObject);
        }
    }

    private static void SelectionScreens(Transform ui)
    {
        // Each selection screen starts hidden.
        var football = Ui("FootballSelection", ui, false).AddComponent<FootballLoadingScreenController>();
        // Five stadium buttons here, four courses and three zones below.
        var stadiums = StageButtons(football.transform, "Stadium", 5);
        (football.stadiumButton1, football.stadiumButton2, football.stadiumButton3, football.stadiumButton4, football.stadiumButton5) =
            (stadiums[0], stadiums[1], stadiums[2], stadiums[3], stadiums[4]);
        football.privateToggle = Toggle("PrivateToggle", football.transform);
        football.friendsOnlyToggle = Toggle("FriendsOnlyToggle", football.transform);
        // Neither play button on these screens gets a listener.
        football.playButton = Button("FootballPlayButton", football.transform);
        (football.StageSelectioAudioClip, football.selectedImage, football.notSelectedImage) = (Clip("StadiumSelection"), new Sprite("Selected"), new Sprite("NotSelected"));

        var parkour = Ui("ParkourSelection", ui, false).AddComponent<ParkourLoadingScreenController>();
        var courses = StageButtons(parkour.transform, "Course", 4);
        (parkour.parkourButton1, parkour.parkourButton2, parkour.parkourButton3, parkour.parkourButton4) = (courses[0], courses[1], courses[2], courses[3]);
        parkour.playButton = Button("ParkourPlayButton", parkour.transform);
        (parkour.StageSelectioAudioClip, parkour.selectedImage, parkour.notSelectedImage) = (Clip("CourseSelection"), new Sprite("Selected"), new Sprite("NotSelected"));

        var adventure = Ui("AdventureSelection", ui, false).AddComponent<AdventureLoadingscreenController>();
        var zones = StageButtons(adventure.transform, "Zone", 3);
        (adventure.parkourButton1, adventure.parkourButton2, adventure.parkourButton3) = (zones[0], zones[1], zones[2]);
        adventure.playButton = Button("AdventurePlayButton", adventure.transform);
        (adventure.StageSelectioAudioClip, adventure.selectedImage, adventure.notSelectedImage) = (Clip("ZoneSelection"), new Sprite("Selected"), new Sprite("NotSelected"));
    }

    // Stage buttons, each with the image that marks the choice at child 0.
    private static Button[] StageButtons(Transform screen, string name, int count) =>
        Enumerable.Range(1, count).Select(i =>
        {
            // This makes, for example, "Stadium1Button", with "Stadium1Image" at half grey as
            // child 0.
            var button = Button(name + i + "Button", screen);
            var image = Picture(name + i + "Image", button.transform);
            image.color = new Color(0.5f, 0.5f, 0.5f);
            return button;
        }).ToArray();

    private static void OtherPlayersPortals()
    {
        var portals = Obj("OtherPlayersPortals").AddComponent<OtherPlayersRoomSpawningController>();
        // The adventure portals root is at x -20, with three positions under it at z 0, 4 and 8;
        // the parkour root mirrors it at x 20.
        var adventure = Point("AdventurePortals", null, new Vector3(-20, 0, 0));
        var parkour = Point("ParkourPortals", null, new Vector3(20, 0, 0));
        for (var i = 0; i < 3; i++)
        {
            Point("AdventurePosition" + i, adventure, new Vector3(0, 0, i * 4));
            Point("ParkourPosition" + i, parkour, new Vector3(0, 0, i * 4));
        }
        // i * 4 - 6 gives x -6, -2, 2 and 6, all at z 20.
        var spawnPositions = Enumerable.Range(0, 4).Select(i => Point("PortalPosition" + i, null, new Vector3(i * 4 - 6, 0, 20))).ToList();
        foreach (var (field, value) in new (string, object)[]
                 {
                     ("otherPlayerPortalPrefab", Portal), ("playerInPortalPrefab", PortalName), ("spawnPositions", spawnPositions),
                     ("adventurePosition", adventure), ("parkourPosition", parkour)
                 })
            typeof(OtherPlayersRoomSpawningController).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(portals, value);
    }

    // The gift chest: its trigger, animator and sounds on itself; child 1 the prompt, child 2 the coin spawn point.
    private static void GiftChest(MenuController menu)
    {
        // The trigger is tagged "Chest" and placed at (4,0,4); GiftModel is its child 0, ahead of
        // the prompt.
        var chest = Trigger<BoxCollider>("GiftChest", null, new Vector3(4, 0, 4), "Chest").gameObject;
        chest.AddComponent<Animator>();
        chest.AddComponent<AudioSource>();
        var gift = chest.AddComponent<chestController>();
        // Marks this chest as the menu's gift chest.
        gift.isMenuChest = true;
        Obj("GiftModel", chest.transform);
        var prompt = Ui("GiftPrompt", chest.transform, false);
        Label("GiftPromptText", Ui<Image>("GiftPromptPanel", prompt.transform).transform, "Press E to open");
        // The coin spawn point sits one unit above the chest.
        Point("GiftCoinSpawnPoint", chest.transform, Vector3.up);
        gift.GiftBoxOpenClip = Clip("GiftBoxOpen");
        gift.GiftBoxLootedClip = Clip("GiftBoxLooted");
        // The particle object starts hidden.
        gift.menuParticle = Obj("GiftParticle", chest.transform);
        gift.menuParticle.SetActive(false);
        // The energy info is placed under the menu's UI, not the chest, and starts hidden.
        gift.menuUiEnergyInfo = Label("GiftEnergyInfo", menu.UI.transform, "+10 energy").gameObject;
        gift.menuUiEnergyInfo.SetActive(false);
        // The menu keeps the chest as XmasChest.
        menu.XmasChest = chest;
    }
}
