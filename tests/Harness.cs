// Test harness: a backend stand-in on a free loopback port, a fresh save folder, and the start's scenes driven
// frame by frame through the console device.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Harness : IDisposable
{
    public readonly string Url;
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "board-test-" + Guid.NewGuid().ToString("N"));
    public readonly StringWriter Log = new StringWriter();
    WebApplication _server;

    public Harness(bool start = true)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        StartServer();
        Debug.Out = Log;
        Scenes.Register(Url);
        if (start) Player.Start(0, DataPath);
    }

    public void StartServer()
    {
        _server = BackendServer.Create(Url);
        _server.StartAsync().GetAwaiter().GetResult();
    }

    public void StopServer() { _server.StopAsync().GetAwaiter().GetResult(); }

    // A next start of the program on the same save folder.
    public void Restart() { Player.Start(0, DataPath); }

    public string Scene => SceneManager.GetActiveScene().name;
    public void Run(string commands) { ConsoleDevice.Run(commands); }
    public string Show() { return ConsoleDevice.Show(); }
    public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    public void Until(Func<bool> condition, float seconds = 5f)
    {
        float end = Time.time + seconds;
        while (!condition())
        {
            Assert.True(Time.time < end, "timed out; log:\n" + Log);
            Player.Step();
        }
    }

    public void Frames(int count) { for (int i = 0; i < count; i++) Player.Step(); }

    public void SignIn(string name = "alice", string password = "secret")
    {
        Run("type Username " + name + "; type Password " + password + "; click Register");
        Until(() => Scene == "MainMenu");
        Frames(2);
    }

    // Opens the board as MainMenuUI does once the licence lets it.
    public void OpenBoard(bool multiplayer = false, bool host = true, string session = null)
    {
        NetworkManager.Instance.IsMultiplayer = multiplayer;
        NetworkManager.Instance.IsHost = host;
        NetworkManager.Instance.TargetSessionGUID = session ?? Guid.NewGuid().ToString();
        SceneManager.LoadScene("SampleScene");
        Until(() => Scene == "SampleScene");
        Frames(3);
    }

    public void Dispose()
    {
        Player.Reset();
        Debug.Out = Console.Out;
        StopServer();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
