// Test harness: a backend stand-in on a free loopback port, a fresh save folder, and the start's scenes driven
// frame by frame through the console device.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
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

    // Runs one of NetworkManager's coroutines as the program does and answers what it called back.
    public T Call<T>(Func<Action<T>, IEnumerator> routine)
    {
        bool done = false;
        T result = default;
        NetworkManager.Instance.StartCoroutine(routine(r => { result = r; done = true; }));
        Until(() => done);
        return result;
    }

    // Another user, registered over plain HTTP: answers the token.
    public string Token(string user)
    {
        using HttpClient http = new HttpClient();
        string body = "{\"username\":\"" + user + "\",\"password\":\"pass1\"}";
        HttpResponseMessage reply = http.PostAsync(Url + "/register", new StringContent(body, Encoding.UTF8, "application/json")).Result;
        return JsonUtility.FromJson<AuthResponseData>(reply.Content.ReadAsStringAsync().Result).token;
    }

    // A plain websocket member of a room.
    public ClientWebSocket Join(string room, string token)
    {
        ClientWebSocket ws = new ClientWebSocket();
        ws.ConnectAsync(new Uri(Url.Replace("http", "ws") + "/ws/" + room + "?token=" + token), default).Wait();
        return ws;
    }

    public void Dispose()
    {
        Player.Reset();
        Debug.Out = Console.Out;
        StopServer();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
