// Backend stand-in (sign-in, cloud saves, rooms, checkout, websocket relay) that replaces the real server, which can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class BackendServer
{
    public static WebApplication Create(string url)
    {
        Uri uri = new Uri(url);
        bool localhost = uri.Host == "localhost";
        IPAddress ip = null;
        if (uri.Scheme != "http" || !(localhost || IPAddress.TryParse(uri.Host, out ip) && IPAddress.IsLoopback(ip)))
        {
            throw new ArgumentException("The backend stand-in only listens on http at a loopback address: " + url);
        }
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        // Bind the checked address itself, so Kestrel never widens the host to "any".
        builder.WebHost.ConfigureKestrel(k =>
        {
            if (localhost) k.ListenLocalhost(uri.Port);
            else k.Listen(ip, uri.Port);
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication app = builder.Build();
        app.UseWebSockets();
        new Backend(app.Lifetime.ApplicationStopping).Map(app);
        return app;
    }

    public static void Main(string[] args)
    {
        Create(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").Run();
    }
}

// In-memory state of one server; one instance per Create().
class Backend
{
    class Cred { public string username, password; }
    class Save { public string guid, save_name, save_data; public long last_modified; }
    class Member { public WebSocket Ws; public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1); }

    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
    readonly object _lock = new object();
    readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
    readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
    readonly Dictionary<(string user, string guid), Save> _saves = new Dictionary<(string, string), Save>();
    readonly Dictionary<string, List<Member>> _rooms = new Dictionary<string, List<Member>>();
    readonly CancellationToken _stop;

    public Backend(CancellationToken stop)
    {
        _stop = stop;
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/register", async (HttpRequest r) =>
        {
            Cred c = await Body<Cred>(r);
            if (string.IsNullOrEmpty(c?.username)) return Fail(400, "ERR_NAME_TOO_SHORT");
            if (string.IsNullOrEmpty(c.password)) return Fail(400, "ERR_PASS_TOO_SHORT");
            lock (_lock)
            {
                if (!_passwords.TryAdd(c.username, c.password)) return Fail(409, "ERR_USERNAME_TAKEN");
            }
            return SignIn(c.username, "MSG_REGISTER_SUCCESS");
        });
        app.MapPost("/login", async (HttpRequest r) =>
        {
            Cred c = await Body<Cred>(r);
            string pw = null;
            lock (_lock)
            {
                if (c?.username != null) _passwords.TryGetValue(c.username, out pw);
            }
            return pw != null && pw == c.password ? SignIn(c.username, "MSG_LOGIN_SUCCESS") : Fail(401, "ERR_INVALID_CREDENTIALS");
        });

        app.MapPost("/save", async (HttpRequest r) =>
        {
            string user = User(r.Headers.Authorization.ToString(), "Bearer ");
            if (user == null) return Results.StatusCode(401);
            Save s = await Body<Save>(r);
            if (string.IsNullOrEmpty(s?.guid)) return Results.Json(new { success = false }, statusCode: 400);
            lock (_lock) _saves[(user, s.guid)] = s;
            return Results.Json(new { success = true });
        });
        app.MapGet("/saves", (HttpRequest r) =>
        {
            string user = User(r.Headers.Authorization.ToString(), "Bearer ");
            if (user == null) return Results.StatusCode(401);
            lock (_lock)
            {
                return Results.Json(_saves.Where(kv => kv.Key.user == user)
                    .Select(kv => new { kv.Value.guid, kv.Value.save_name, kv.Value.last_modified }).ToList());
            }
        });
        app.MapGet("/saves/{guid}", (HttpRequest r, string guid) =>
        {
            string user = User(r.Headers.Authorization.ToString(), "Bearer ");
            if (user == null) return Results.StatusCode(401);
            Save s;
            lock (_lock) _saves.TryGetValue((user, guid), out s);
            return s == null ? Results.NotFound() : Results.Text(s.save_data ?? "", "text/plain; charset=utf-8");
        });
        app.MapDelete("/saves/{guid}", (HttpRequest r, string guid) =>
        {
            string user = User(r.Headers.Authorization.ToString(), "Bearer ");
            if (user == null) return Results.StatusCode(401);
            lock (_lock)
            {
                return _saves.Remove((user, guid)) ? Results.Json(new { success = true }) : Results.NotFound();
            }
        });

        app.MapGet("/rooms/{id}", (string id) =>
        {
            lock (_lock) return _rooms.ContainsKey(id) ? Results.Ok() : Results.NotFound();
        });

        // Stand-in checkout: nothing is charged and no licence is ever activated.
        app.MapPost("/create-checkout-session", (HttpRequest r) =>
            Results.Text(JsonSerializer.Serialize($"{r.Scheme}://{r.Host}/checkout/{Guid.NewGuid():N}"), "application/json"));
        app.MapGet("/checkout/{id}", (string id) =>
            "Stand-in checkout " + id + ": this is not a real shop, nothing is charged and no licence is activated.");

        app.Map("/ws/{room}", (Func<HttpContext, string, Task<IResult>>)Relay);
    }

    async Task<IResult> Relay(HttpContext ctx, string room)
    {
        if (User(ctx.Request.Query["token"].ToString(), "") == null) return Results.StatusCode(401);
        if (!ctx.WebSockets.IsWebSocketRequest) return Results.BadRequest();
        Member me = new Member();
        WebSocket ws = null;
        // Join before the upgrade, so the room exists once the client sees it open.
        lock (_lock)
        {
            if (!_rooms.TryGetValue(room, out List<Member> list)) _rooms[room] = list = new List<Member>();
            list.Add(me);
        }
        try
        {
            ws = await ctx.WebSockets.AcceptWebSocketAsync();
            lock (_lock) me.Ws = ws;
            byte[] buf = new byte[8192];
            while (true)
            {
                using MemoryStream ms = new MemoryStream();
                WebSocketReceiveResult res;
                do
                {
                    res = await ws.ReceiveAsync(buf, _stop);
                    ms.Write(buf, 0, res.Count);
                }
                while (!res.EndOfMessage);
                if (res.MessageType == WebSocketMessageType.Close) break;
                if (res.MessageType != WebSocketMessageType.Text) continue;
                byte[] msg = ms.ToArray();
                Member[] others;
                lock (_lock) others = _rooms[room].Where(m => m != me && m.Ws != null).ToArray();
                await Task.WhenAll(others.Select(m => Send(m, msg)));
            }
        }
        catch (Exception)
        {
            // Aborted socket or server stopping: the member just leaves.
        }
        finally
        {
            lock (_lock)
            {
                _rooms[room].Remove(me);
                if (_rooms[room].Count == 0) _rooms.Remove(room);
            }
        }
        if (ws?.State == WebSocketState.CloseReceived)
        {
            await me.SendLock.WaitAsync();
            try { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", _stop); }
            catch (Exception) { }
            finally { me.SendLock.Release(); }
        }
        return Results.Empty;
    }

    async Task Send(Member m, byte[] msg)
    {
        await m.SendLock.WaitAsync();
        try
        {
            if (m.Ws.State == WebSocketState.Open) await m.Ws.SendAsync(msg, WebSocketMessageType.Text, true, _stop);
        }
        catch (Exception)
        {
            // A broken receiver leaves through its own receive loop.
        }
        finally
        {
            m.SendLock.Release();
        }
    }

    IResult SignIn(string user, string message)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (_lock) _tokens[token] = user;
        // The licence stand-in always refuses: license_active is never true.
        return Results.Json(new { success = true, message, token, license_active = false, expires_at = "" });
    }

    static IResult Fail(int status, string message)
    {
        return Results.Json(new { success = false, message }, statusCode: status);
    }

    // User of a token given as "<prefix><token>", or null.
    string User(string value, string prefix)
    {
        string user = null;
        if (value.StartsWith(prefix, StringComparison.Ordinal) && value.Length > prefix.Length)
        {
            lock (_lock) _tokens.TryGetValue(value.Substring(prefix.Length), out user);
        }
        return user;
    }

    static async Task<T> Body<T>(HttpRequest r) where T : class
    {
        try
        {
            return await JsonSerializer.DeserializeAsync<T>(r.Body, Json);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
