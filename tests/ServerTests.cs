/*
 * Calls NetworkManager's cloud-save and room methods and RealtimeManager's update sending directly
 * against the server, with no menus in between. Post writes to the server as another user, to
 * check that saves are kept per user. A raw websocket stands in as the second room member, to
 * check what is relayed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// NetworkManager's and RealtimeManager's own calls against the backend stand-in.
public class ServerTests
{
    [Fact]
    public void CloudSavesAreStoredListedLoadedAndDeletedPerUser()
    {
        using Harness h = new Harness();
        NetworkManager nm = NetworkManager.Instance;
        // Before sign-in, upload and delete both report failure.
        Assert.False(h.Call<bool>(cb => nm.UploadSaveGame("g1", 1, "First", "x", cb)));
        Assert.False(h.Call<bool>(cb => nm.DeleteCloudSave("g1", cb)));

        // bob's save is written straight to the server with bob's token. It must not show up in
        // the program's own list after sign-in.
        Post(h, "/save", "{\"guid\":\"bob1\",\"save_name\":\"Bob\",\"save_data\":\"b\",\"last_modified\":5}", h.Token("bob"));
        h.SignIn();
        // A non-ASCII letter and escaped quotes must come back unchanged.
        string data = "{\"objects\":[{\"name\":\"K\u00f6nig \\\"A\\\"\"}]}";
        Assert.True(h.Call<bool>(cb => nm.UploadSaveGame("g1", 1234567890123, "First", data, cb)));
        List<CloudSaveMeta> list = h.Call<List<CloudSaveMeta>>(cb => nm.GetCloudSaves(cb));
        CloudSaveMeta meta = Assert.Single(list);
        // 1234567890123 does not fit in 32 bits, so this checks that last_modified round-trips as
        // a long.
        Assert.Equal(("g1", "First", 1234567890123L), (meta.guid, meta.save_name, meta.last_modified));
        Assert.Equal(data, h.Call<string>(cb => nm.LoadCloudSaveContent("g1", cb)));

        Assert.True(h.Call<bool>(cb => nm.DeleteCloudSave("g1", cb)));
        // After the delete, loading gives null and the list is empty.
        Assert.Null(h.Call<string>(cb => nm.LoadCloudSaveContent("g1", cb)));
        Assert.Empty(h.Call<List<CloudSaveMeta>>(cb => nm.GetCloudSaves(cb)));
    }

    [Fact]
    public void RoomIsKnownOnceAMemberJoinsAndMessagesReachOnlyTheOthers()
    {
        using Harness h = new Harness();
        h.SignIn();
        const string code = "ROOM42";
        // The room does not exist until a member is connected.
        Assert.False(h.Call<bool>(cb => NetworkManager.Instance.CheckRoomExists(code, cb)));
        h.OpenBoard(true, true, code);
        h.Until(() => h.Log.ToString().Contains("Verbindung hergestellt!"));
        Assert.True(h.Call<bool>(cb => NetworkManager.Instance.CheckRoomExists(code, cb)));

        using ClientWebSocket bob = h.Join(code, h.Token("bob"));
        GameObject piece = new GameObject("piece");
        piece.transform.position = new Vector3(1, 2, 3);
        piece.AddComponent<BoardObject>().Data = new BoardObjectData { objectId = "p1" };
        byte[] buffer = new byte[8192];
        // The receive is started before sending, so the single message cannot be missed.
        Task<WebSocketReceiveResult> receive = bob.ReceiveAsync(buffer, CancellationToken.None);
        RealtimeManager.Instance.SendObjectUpdate(piece, "move");
        h.Until(() => receive.IsCompleted);
        ObjectUpdateMessage got = JsonUtility.FromJson<ObjectUpdateMessage>(Encoding.UTF8.GetString(buffer, 0, receive.Result.Count));
        Assert.Equal(("move", "p1"), (got.type, got.objectId));
        // The message carries the piece's position as three floats.
        Assert.Equal(new float[] { 1, 2, 3 }, got.position);

        string back = "{\"type\":\"name\",\"objectId\":\"none\",\"textData\":\"fromBob\"}";
        bob.SendAsync(Encoding.UTF8.GetBytes(back), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        h.Until(() => h.Log.ToString().Contains("fromBob"));
        h.Frames(10);
        // Exactly two pieces mean the program heard one message, bob's. Its own move was not
        // echoed back to it.
        string[] heard = h.Log.ToString().Split("Nachricht vom Server: ");
        Assert.Equal(2, heard.Length);
        // The logged text starts with bob's raw JSON.
        Assert.StartsWith(back, heard[1]);
    }

    static string Post(Harness h, string path, string json, string token)
    {
        using HttpClient http = new HttpClient();
        // The bearer header is only added when a token is given.
        if (token != null) http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
        HttpResponseMessage res = http.PostAsync(h.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        // Any non-success status fails the test. The body is returned as text.
        Assert.True(res.IsSuccessStatusCode);
        return res.Content.ReadAsStringAsync().Result;
    }
}
