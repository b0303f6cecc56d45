// The Adventure scene layout and its prefabs.
using UnityEngine;
using static Kit;

public static partial class Layouts
{
    private static void RegisterAdventure()
    {
        Engine.RegisterScene("Adventure", Adventure);
        Engine.RegisterScene("AdventureTest", Adventure);
    }

    private static void Adventure() => Mraz();
}
