// The Football scene layout and its prefabs.
using UnityEngine;
using static Kit;

public static partial class Layouts
{
    private static void RegisterFootball()
    {
        for (var i = 1; i <= 5; i++) Engine.RegisterScene(i == 1 ? "Football" : "Football" + i, Football);
    }

    private static void Football() => Mraz();
}
