// The start: does the host's part (the Unity player with its three scenes) and runs the frame loop with the console device.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // BOARD_SERVER points the program at the backend stand-in.
        Scenes.Register(Environment.GetEnvironmentVariable("BOARD_SERVER") ?? "http://127.0.0.1:5080");
        Player.Run(Console.In);
    }
}
