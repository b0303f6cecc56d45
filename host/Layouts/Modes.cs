// The modes' scenes: every stadium and course shares its mode's layout; Mraz is a plain field.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    private static void RegisterModes()
    {
        for (var i = 1; i <= 5; i++) Engine.RegisterScene(i == 1 ? "Football" : "Football" + i, Football);
        for (var i = 1; i <= 4; i++) Engine.RegisterScene(i == 1 ? "Parkour" : "Parkour" + i, Parkour);
        Engine.RegisterScene("Adventure", Adventure);
        Engine.RegisterScene("AdventureTest", Adventure);
        Engine.RegisterScene("Mraz", Mraz);
    }

    private static void Mraz()
    {
        Point("SpawnPoint", null, new Vector3(0, 0, 0));
        Attacks(Point("PlayerLookAtPos", null, new Vector3(0, 1.25f, 0)));
        CameraRig(GameObject.Find("PlayerLookAtPos").transform, true);
        Obj("EventSystem").AddComponent<EventSystem>();
    }

    // The attack icons that DogeMovementController3D and ServerManager flash, on "PlayerLookAtPos".
    private static DogeAttacksController Attacks(Transform lookAt)
    {
        var attacks = lookAt.gameObject.AddComponent<DogeAttacksController>();
        var hud = Ui("AttackHud", null);
        attacks.jetpackImage = Picture("JetpackIcon", hud.transform);
        attacks.attackImage = Picture("AttackIcon", hud.transform);
        attacks.bladestormImage = Picture("BladestormIcon", hud.transform);
        attacks.dashImage = Picture("DashIcon", hud.transform);
        attacks.riftImage = Picture("RiftIcon", hud.transform);
        (attacks.jetpackOff, attacks.jetpackOn) = (new Sprite("JetpackOff"), new Sprite("JetpackOn"));
        (attacks.attackOff, attacks.attackOn) = (new Sprite("AttackOff"), new Sprite("AttackOn"));
        (attacks.bladestormOff, attacks.bladestormOn) = (new Sprite("BladestormOff"), new Sprite("BladestormOn"));
        (attacks.dashOff, attacks.dashOn) = (new Sprite("DashOff"), new Sprite("DashOn"));
        attacks.riftOn = new Sprite("RiftOn");
        return attacks;
    }

    private static void Football() => Mraz();
    private static void Parkour() => Mraz();
    private static void Adventure() => Mraz();
}
