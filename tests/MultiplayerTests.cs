/*
 * Runs the program as one member of a room while a Peer, a raw websocket joined through the
 * harness, plays the other member, and checks the JSON ObjectUpdateMessage traffic in both
 * directions. Peer's background task rebuilds whole text messages from websocket frames and queues
 * them. Next then polls that queue through Harness.Until, parsing each message and dropping any of
 * another type. Board and Connected bring the program to a connected board, and At turns world
 * points into the screen coordinates that the mouse and drag commands take.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Xunit;

// Jobs 24 and 25: the program plays one member of a room; the other is a plain websocket through the server stand-in.
public class MultiplayerTests
{
    /// <summary>
    /// Owns one websocket, opened in the constructor, and a receive task that runs until a close
    /// frame arrives or a receive throws. Dispose disposes the socket.
    /// </summary>
    sealed class Peer : IDisposable
    {
        readonly ClientWebSocket _ws;
        /// <summary>
        /// The receive task fills this queue and the test thread empties it through Next, so it has
        /// to be a concurrent queue.
        /// </summary>
        readonly ConcurrentQueue<string> _got = new ConcurrentQueue<string>();

        public Peer(Harness h, string room, string user)
        {
            // Joins as the named user, using the token the harness issues for that name.
            _ws = h.Join(room, h.Token(user));
            Task.Run(async () =>
            {
                byte[] buf = new byte[8192];
                try
                {
                    while (true)
                    {
                        using MemoryStream ms = new MemoryStream();
                        WebSocketReceiveResult r;
                        // A message can span several frames. Each frame's bytes are appended until
                        // EndOfMessage, so messages longer than the 8192-byte buffer still arrive
                        // whole.
                        do { r = await _ws.ReceiveAsync(buf, CancellationToken.None); ms.Write(buf, 0, r.Count); } while (!r.EndOfMessage);
                        // A close frame ends the loop without queuing anything.
                        if (r.MessageType == WebSocketMessageType.Close) return;
                        _got.Enqueue(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                }
                catch (Exception) { }
            });
        }

        // The next message of this type; the ones before it are passed over.
        public ObjectUpdateMessage Next(Harness h, string type)
        {
            ObjectUpdateMessage m = null;
            // Each poll dequeues at most one message, and a message of another type is discarded.
            // A test must therefore call Next in the order the program sends, or a wanted message
            // is lost.
            h.Until(() => _got.TryDequeue(out string s) && (m = JsonUtility.FromJson<ObjectUpdateMessage>(s)).type == type);
            return m;
        }

        public void Send(ObjectUpdateMessage m)
        {
            // Blocks until the whole message has gone out as one final text frame.
            _ws.SendAsync(Encoding.UTF8.GetBytes(JsonUtility.ToJson(m)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        public void Dispose() { _ws.Dispose(); }
    }

    /// <summary>
    /// Signs in and opens the board in the given room, as host when host is true.
    /// </summary>
    static Harness Board(string room, bool host)
    {
        Harness h = new Harness();
        h.SignIn();
        h.OpenBoard(true, host, room);
        return h;
    }

    static void Connected(Harness h, int count = 1)
    {
        // Splitting on the marker gives one more piece than there are occurrences. With count 1,
        // one "Verbindung hergestellt!" gives 2 pieces, and 2 > 1 passes.
        h.Until(() => h.Log.ToString().Split("Verbindung hergestellt!").Length > count);
    }

    static string At(Vector3 world)
    {
        // Converts to pixel coordinates and keeps only x and y, because the harness commands take
        // two numbers.
        Vector3 s = Camera.main.WorldToScreenPoint(world);
        // Invariant culture makes the text the harness parses the same on every machine locale.
        return s.x.ToString("F0", CultureInfo.InvariantCulture) + " " + s.y.ToString("F0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The object data travels as a JSON string inside the message and needs a second parse.
    /// </summary>
    static BoardObjectData Data(ObjectUpdateMessage m) { return JsonUtility.FromJson<BoardObjectData>(m.jsonPayload); }

    static ObjectUpdateMessage Spawn(BoardObjectData d) { return new ObjectUpdateMessage { type = "spawn", jsonPayload = JsonUtility.ToJson(d) }; }

    [Fact]
    public void HostSendsItsBoardAndEveryChange()
    {
        using Harness h = Board("HOST01", true);
        Connected(h);
        using Peer client = new Peer(h, "HOST01", "bob");
        BoardObjectController board = Harness.Find<BoardObjectController>();

        // Left clicks at 400,300 and 500,300 place the two rope points, and the right click ends
        // drawing.
        h.Run("click MenuButton; click DrawRope; mouse 0 400 300; mouse 0 500 300; mouse 1 500 300");
        BoardObjectData rope = Data(client.Next(h, "spawn"));
        Assert.Equal(2, rope.ropePoints.Count);
        // The local rope's position must equal the position in the spawn payload exactly.
        Assert.True(board.GetObjectById(rope.objectId).transform.position == rope.position);
        h.Run("click MenuButton; click NewFigure; click Accept; mouse 0 640 360");
        BoardObjectData figure = Data(client.Next(h, "spawn"));
        Assert.Equal("figure", figure.prefabId);
        GameObject fig = board.GetObjectById(figure.objectId);

        client.Send(new ObjectUpdateMessage { type = "request_state" });
        // request_state is answered with one spawn per board object. A set compares them without
        // depending on their order.
        HashSet<string> sent = new HashSet<string> { Data(client.Next(h, "spawn")).objectId, Data(client.Next(h, "spawn")).objectId };
        Assert.Equal(new HashSet<string> { rope.objectId, figure.objectId }, sent);

        // Grabs the figure at the screen point one unit above its pivot and drags it to 760,360.
        // The client must then see a move for that figure.
        h.Run("wait 0.3; drag 0 " + At(fig.transform.position + Vector3.up) + " 760 360");
        Assert.Equal(figure.objectId, client.Next(h, "move").objectId);
        Vector3 p = fig.transform.position;
        // p is taken after the move. A click above the figure and a drag toward a point three
        // units to its right must produce a rotate message.
        h.Run("wait 0.3; mouse 0 " + At(p + Vector3.up) + "; drag 0 " + At(p + new Vector3(0, 0.1f, -1f)) + " " + At(p + new Vector3(3, 0, 0)));
        Assert.Equal(figure.objectId, client.Next(h, "rotate").objectId);
        h.Run("scroll 1");
        // One scroll step gives a first scale component of 1.1, compared to three decimal places.
        Assert.Equal(1.1f, client.Next(h, "scale").scale[0], 3);
        // Saves the board under s1. No message is expected from the save.
        h.Run("click MenuButton; click Save; type SaveLoadInput s1; click Confirm");

        // Two clicks on the figure open its name field. After Frodo is typed, the client receives
        // name and then color, in the order Next needs.
        h.Run("wait 0.3; mouse 0 " + At(p + Vector3.up) + "; mouse 0 " + At(p + Vector3.up) + "; type NameField Frodo; click SVBox");
        Assert.Equal("Frodo", client.Next(h, "name").textData);
        Assert.Equal(figure.objectId, client.Next(h, "color").objectId);
        h.Run("click Accept; wait 0.3; mouse 0 " + At(p + Vector3.up) + "; key Delete");
        Assert.Equal(figure.objectId, client.Next(h, "delete").objectId);
        h.Run("click MenuButton; click Clear");
        // Only the arrival of clear_board matters, so the result is discarded.
        client.Next(h, "clear_board");

        // Loading sends clear_board followed by one spawn for each of two objects.
        h.Run("click Load; click Main; click Confirm");
        client.Next(h, "clear_board");
        client.Next(h, "spawn");
        client.Next(h, "spawn");
        // The load connects anew and closes the socket it had.
        h.Until(() => h.Log.ToString().Contains("Verbindung verloren"));
    }

    [Fact]
    public void ClientAsksForTheBoardAndAppliesTheHostsMessages()
    {
        using Harness h = new Harness();
        h.SignIn();
        using Peer host = new Peer(h, "JOIN01", "bob");
        h.OpenBoard(true, false, "JOIN01");
        host.Next(h, "request_state");
        host.Send(Spawn(new BoardObjectData { objectId = "f", prefabId = "figure", objectName = "Gandalf", position = new Vector3(1, 0, 1), rotation = Quaternion.identity, scale = Vector3.one, color = Color.red }));
        host.Send(Spawn(new BoardObjectData { objectId = "r", prefabId = "rope", position = new Vector3(2, 0, 0), rotation = Quaternion.identity, scale = Vector3.one, ropePoints = new List<Vector3> { new Vector3(-1, 1.05f, 0), new Vector3(1, 1.05f, 0) } }));
        BoardObjectController board = Harness.Find<BoardObjectController>();
        // The rope is sent after the figure, so waiting for the rope relies on messages being
        // applied in arrival order before the figure is checked.
        h.Until(() => board.GetObjectById("r") != null);
        GameObject fig = board.GetObjectById("f");
        Assert.Equal("Gandalf", fig.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(fig.GetComponentInChildren<ColoredTag>().GetComponent<Renderer>().material.color == Color.red);
        // The first rope point (-1, 1.05, 0) plus the rope position (2, 0, 0) gives x 1. The first
        // child is asserted at that x with height 0.
        Assert.True(board.GetObjectById("r").transform.GetChild(0).position == new Vector3(1, 0, 0));

        // A remote move is smoothed: between start and target for a frame, then there.
        host.Send(new ObjectUpdateMessage { type = "move", objectId = "f", position = new[] { 2f, 0f, 1f } });
        h.Until(() => fig.transform.position.x > 1f);
        // The move goes from x 1 to x 2. Any value strictly inside the range shows that a frame
        // fell between start and target.
        Assert.InRange(fig.transform.position.x, 1.01f, 1.9f);
        h.Until(() => fig.transform.position == new Vector3(2, 0, 1));
        // A second change while the first is still smoothed keeps the first one's target.
        host.Send(new ObjectUpdateMessage { type = "rotate", objectId = "f", rotation = new[] { 0f, 90f, 0f } });
        host.Send(new ObjectUpdateMessage { type = "scale", objectId = "f", scale = new[] { 2f, 2f, 2f } });
        // Rotate and scale are sent back to back, and both must end up applied.
        h.Until(() => fig.transform.localScale == new Vector3(2, 2, 2) && fig.transform.rotation == Quaternion.Euler(0, 90, 0));
        // Once there, the object is let go: a local change stays and reaches the host.
        h.Run("wait 0.4; mouse 0 " + At(fig.transform.position + Vector3.up) + "; scroll 1; wait 0.3");
        // One scroll step multiplies the scale by 1.1: 2 becomes 2.2.
        Assert.Equal(2.2f, fig.transform.localScale.x, 3);
        Assert.Equal(2.2f, host.Next(h, "scale").scale[0], 3);
        host.Send(new ObjectUpdateMessage { type = "color", objectId = "f", color = new[] { 0f, 0f, 1f, 1f } });
        host.Send(new ObjectUpdateMessage { type = "name", objectId = "f", textData = "Frodo" });
        // Colour is sent before the name, so once the name has landed, the colour is checked too.
        h.Until(() => fig.GetComponent<BoardObject>().Data.objectName == "Frodo");
        Assert.Equal("Frodo", fig.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(fig.GetComponentInChildren<ColoredTag>().GetComponent<Renderer>().material.color == Color.blue);
        host.Send(new ObjectUpdateMessage { type = "delete", objectId = "f" });
        // fig == null uses Unity's equality for destroyed objects, so this shows the object itself
        // is gone and not only unregistered.
        h.Until(() => fig == null && board.GetObjectById("f") == null);
        host.Send(new ObjectUpdateMessage { type = "clear_board" });
        h.Until(() => board.GetAllBoardObjects().Count == 0);
    }

    [Fact]
    public void LostConnectionIsRetried()
    {
        using Harness h = Board("RETRY1", true);
        Connected(h);
        // Stopping the server drops the socket, and the program logs reconnect attempts.
        h.StopServer();
        h.Until(() => h.Log.ToString().Contains("Versuche Reconnect"));
        h.StartServer();
        // The stand-in forgets users and tokens on a restart, a real server keeps them: sign in again on the new one.
        NetworkManager.Instance.StartCoroutine(NetworkManager.Instance.SendAuthRequest("/register", "alice", "secret", (m, ok) => { }));
        // Waits for a second successful connection.
        Connected(h, 2);
        h.Run("wait 2.5");
        // Three pieces mean exactly two connections, so no further connect happened in the 2.5
        // seconds after reconnecting.
        Assert.Equal(3, h.Log.ToString().Split("Verbindung hergestellt!").Length);
        using Peer client = new Peer(h, "RETRY1", "bob");
        h.Run("click MenuButton; click Clear");
        client.Next(h, "clear_board");
    }

    [Fact]
    public void LeavingARoomGoesBackToTheMainMenu()
    {
        using Harness h = Board("LEAVE1", true);
        Connected(h);
        // This client is disposed before the second half, where the program joins another room.
        using (Peer client = new Peer(h, "LEAVE1", "bob"))
        {
            h.Run("click MenuButton; click BackToMenu");
            // When the host leaves, the remaining member gets room_closed, and the program returns
            // to the main menu.
            client.Next(h, "room_closed");
            h.Until(() => h.Scene == "MainMenu");
        }
        using Peer host = new Peer(h, "LEAVE2", "carol");
        h.OpenBoard(true, false, "LEAVE2");
        host.Next(h, "request_state");
        // room_closed from the host sends the client back to the main menu.
        host.Send(new ObjectUpdateMessage { type = "room_closed" });
        h.Until(() => h.Scene == "MainMenu");
        // Both leave on purpose: the closed socket starts no reconnect.
        h.Until(() => h.Log.ToString().Split("Verbindung verloren").Length > 2);
        Assert.DoesNotContain("Coroutine couldn't be started", h.Log.ToString());
    }
}
