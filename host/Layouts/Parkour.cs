// The Parkour scene layout and its prefabs.
using UnityEngine;
using static Kit;

public static partial class Layouts
{
    private static void RegisterParkour()
    {
        for (var i = 1; i <= 4; i++) Engine.RegisterScene(i == 1 ? "Parkour" : "Parkour" + i, Parkour);
    }

    private static void Parkour() => Mraz();
}
