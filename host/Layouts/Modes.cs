// The modes' scenes (each mode in its own file) and the Mraz field.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Kit;

public static partial class Layouts
{
    /// <summary>
    /// Registers the football, parkour and adventure scenes through their own register methods,
    /// then this file's field under the name "Mraz". Parkour also calls Mraz as its base.
    /// </summary>
    private static void RegisterModes()
    {
        RegisterFootball();
        RegisterParkour();
        RegisterAdventure();
        Engine.RegisterScene("Mraz", Mraz);
    }

    /// <summary>
    /// Builds a spawn at the origin, a "Death" box 10 units below it, the look-at point with the
    /// attack icons, a camera rig that follows that point with a CinemachineBrain, and an
    /// EventSystem for UI input.
    /// </summary>
    private static void Mraz()
    {
        Point("SpawnPoint", null, new Vector3(0, 0, 0));
        Obj("Death", null, new Vector3(0, -10, 0), typeof(BoxCollider));
        // The look-at point sits 1.25 units above the origin. CameraRig on the next line finds it
        // again by name, so it has to be created first.
        Attacks(Point("PlayerLookAtPos", null, new Vector3(0, 1.25f, 0)));
        CameraRig(GameObject.Find("PlayerLookAtPos").transform, true);
        Obj("EventSystem").AddComponent<EventSystem>();
    }

    // The attack icons that DogeMovementController3D and ServerManager flash, on "PlayerLookAtPos".
    private static DogeAttacksController Attacks(Transform lookAt)
    {
        // The component goes on the look-at object itself, so the scripts that flash the icons
        // find it there and not on the HUD.
        var attacks = lookAt.gameObject.AddComponent<DogeAttacksController>();
        // The HUD is created at the root with a null parent. The five icon pictures become its
        // children in the order jetpack, attack, bladestorm, dash, rift.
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
}
