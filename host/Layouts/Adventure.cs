// The Adventure scene layout and its prefabs: the chests, their coin and the adventure HUD.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    /// <summary>
    /// Filled on first use by the prefab properties below and then reused by every later load of a
    /// scene that needs them.
    /// </summary>
    private static GameObject _normalChest, _rareChest, _uniqueChest, _coin;

    // The chests' materials: each kind's own and its x-ray one, and the fixed metal of the bottoms.
    private static readonly Material Metal = new Material("ChestMetal"), Gold = new Material("ChestGold"),
        NormalChestMaterial = new Material("NormalChest"), XRayNormalChestMaterial = new Material("XRayNormalChest"),
        RareChestMaterial = new Material("RareChest"), XRayRareChestMaterial = new Material("XRayRareChest"),
        UniqueChestMaterial = new Material("UniqueChest"), XRayUniqueChestMaterial = new Material("XRayUniqueChest");

    private static void RegisterAdventure()
    {
        // Both scene names load the same layout.
        Engine.RegisterScene("Adventure", Adventure);
        Engine.RegisterScene("AdventureTest", Adventure);
    }

    private static void Adventure()
    {
        // SpawnPoint at the origin is where Game.Join places other players; the look-at point sits
        // 1.25 above it.
        Point("SpawnPoint", null, Vector3.zero);
        CameraRig(Point("PlayerLookAtPos", null, new Vector3(0, 1.25f, 0)), true);
        Obj("AudioListener").AddComponent<AudioListener>();
        Obj("EventSystem").AddComponent<EventSystem>();

        // Child 0 holds the normal chests, 1 the rare and 2 the unique ones.
        var chests = Obj("Chests").AddComponent<chestsController>();
        // The holders are created in this order, so their child indices match the comment above.
        foreach (var holder in new[] { "NormalChests", "RareChests", "UniqueChests" }) Obj(holder, chests.transform);
        (chests.NormalChestPrefab, chests.RareChestPrefab, chests.UniqueChestPrefab) = (NormalChest, RareChest, UniqueChest);
        (chests.NormalChests, chests.RareChests, chests.UniqueChests) = (new List<GameObject>(), new List<GameObject>(), new List<GameObject>());
        (chests.NormalChestMaterial, chests.XRayNormalChestMaterial) = (NormalChestMaterial, XRayNormalChestMaterial);
        (chests.RareChestMaterial, chests.XRayRareChestMaterial) = (RareChestMaterial, XRayRareChestMaterial);
        (chests.UniqueChestMaterial, chests.XRayUniqueChestMaterial) = (UniqueChestMaterial, XRayUniqueChestMaterial);

        // The HUD: fps at child 0, the adventure UI at 1, the DOGER balance with the food icon the coins fly to at 2.
        var hud = Ui("HUD", null).AddComponent<BattleSceneManager>();
        hud.fpsText = Ui<Text>("FpsText", hud.transform);
        var ui = Ui("AdventureUI", hud.transform).AddComponent<adventureModeUIController>();
        var stats = Ui("Stats", ui.transform);
        ui.energyText = Label("EnergyText", stats.transform);
        ui.dogeFoodText = Label("DogeFoodText", stats.transform);
        Picture("KeyHints", ui.transform, "KeyHints");
        var counts = Ui("ChestCounts", ui.transform);
        ui.normalChestText = Label("NormalChestsText", counts.transform);
        ui.rareChestText = Label("RareChestsText", counts.transform);
        ui.uniqueChestText = Label("UniqueChestsText", counts.transform);
        Picture("LeaveHint", ui.transform, "LeaveHint");
        // One spawn point per zone, at x 7, 100 and 200.
        ui.spawnPoint1 = Point("Zone1SpawnPoint", null, new Vector3(7, 0, 0));
        ui.spawnPoint2 = Point("Zone2SpawnPoint", null, new Vector3(100, 0, 0));
        ui.spawnPoint3 = Point("Zone3SpawnPoint", null, new Vector3(200, 0, 0));
        var balance = Ui("Balance", hud.transform);
        ui.dogeRiftText = Label("DOGERText", balance.transform);
        Picture("FoodIcon", balance.transform, "DogeFood");

        // Coin sounds from its first AudioSource, the waves on their own.
        var sounds = Obj("SoundManager", null, Vector3.zero, typeof(AudioSource)).AddComponent<soundManagerAdventure>();
        sounds.WavesAudioClip = Clip("Waves");
        // BeachWaves lives on a child object, so the SoundManager's own AudioSource stays its
        // first; it starts silent and looping.
        sounds.BeachWavesAudioSource = Obj("BeachWaves", sounds.transform).AddComponent<AudioSource>();
        sounds.BeachWavesAudioSource.volume = 0;
        sounds.BeachWavesAudioSource.loop = true;

        // SwimArea is tagged "SwimArea" and placed at x -20; Waves stays untagged and lies between
        // it and the origin at x -15.
        Trigger<BoxCollider>("SwimArea", null, new Vector3(-20, 0, 0), "SwimArea");
        Trigger<BoxCollider>("Waves", null, new Vector3(-15, 0, 0));
    }

    /// <summary>
    /// Chests cost 5, 10 and 20 energy; only the unique chest passes the extra Gold material.
    /// </summary>
    private static GameObject NormalChest => _normalChest ??= Prefab(() => Chest("Normal", chestController.ChestTypeEnum.Normal, 5, NormalChestMaterial));
    private static GameObject RareChest => _rareChest ??= Prefab(() => Chest("Rare", chestController.ChestTypeEnum.Rare, 10, RareChestMaterial));
    private static GameObject UniqueChest => _uniqueChest ??= Prefab(() => Chest("Unique", chestController.ChestTypeEnum.Unique, 20, UniqueChestMaterial, Gold));

    // A chest: the model with its Animator at child 0 (lid mesh at 0/0, bottom mesh at 1/0), the prompt at child 1
    // (0: open, with the key hint at 0/0; 1: not enough energy), the coin spawn point at 2, and the "Chest" trigger.
    private static GameObject Chest(string kind, chestController.ChestTypeEnum type, int cost, Material own, Material extra = null)
    {
        var chest = Obj(kind + "Chest");
        var source = chest.AddComponent<AudioSource>();
        source.clip = Clip("ChestOpen");
        var model = Obj("Model", chest.transform, Vector3.zero, typeof(Animator));
        Obj("LidMesh", Obj("Lid", model.transform).transform, Vector3.zero, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = own;
        // Without an extra material the bottom gets Metal then the kind's own; with one it gets
        // Metal, the extra and the own, so the unique bottom is Metal, Gold, UniqueChest.
        Obj("BottomMesh", Obj("Bottom", model.transform).transform, Vector3.zero, typeof(MeshRenderer)).GetComponent<MeshRenderer>().materials =
            extra == null ? new[] { Metal, own } : new[] { Metal, extra, own };

        // The prompt starts hidden; its not-enough-energy text is hidden as well.
        var prompt = Ui(kind + "ChestPrompt", chest.transform, false);
        var open = Picture(kind + "OpenPrompt", prompt.transform, "PromptBackground");
        Label(kind + "KeyHint", open.transform, "E");
        // The cost is built into the text, so the rare chest reads "Open chest (10 energy)".
        Label(kind + "OpenText", open.transform, "Open chest (" + cost + " energy)");
        Label(kind + "NoEnergyText", prompt.transform, "Not enough energy!").gameObject.SetActive(false);
        Point("CoinSpawnPoint", chest.transform, new Vector3(0, 0.5f, 0));
        // The trigger tagged "Chest" sits at the chest's origin as its last child.
        Trigger<BoxCollider>(kind + "ChestTrigger", chest.transform, Vector3.zero, "Chest");

        var controller = chest.AddComponent<chestController>();
        // Every chest kind shares the one cached coin prefab.
        controller.DogeCoin = Coin;
        controller.ChestType = type;
        controller.chestEnergyCost = cost;
        (controller._coinSpawnSound1, controller._coinSpawnSound2, controller._coinSpawnSound3) = (Clip("CoinSpawn1"), Clip("CoinSpawn2"), Clip("CoinSpawn3"));
        return chest;
    }

    private static GameObject Coin => _coin ??= Prefab(() =>
    {
        // The coin has a solid BoxCollider and, added below, a trigger SphereCollider, so it can
        // collide physically and still raise trigger contacts.
        var coin = Obj("DogeCoin", null, Vector3.zero, typeof(AudioSource), typeof(TrailRenderer), typeof(BoxCollider));
        coin.tag = "Coin";
        // Scaled 100 on each axis, with a Rigidbody of mass 20.
        coin.transform.localScale = new Vector3(100, 100, 100);
        coin.AddComponent<Rigidbody>().mass = 20;
        coin.AddComponent<SphereCollider>().isTrigger = true;
        var controller = coin.AddComponent<coinController>();
        (controller.pickupSound, controller.coinCollectedSound) = (Clip("CoinPickup"), Clip("CoinCollected"));
        return coin;
    });
}
