// The start: `dotnet run --project host [-- --phone]`, then one command a line on standard input.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Game.Start(args.Contains("--phone"));
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null && Game.Command(line))
        {
        }
    }
}
