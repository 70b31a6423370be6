/*
 * Covers saving, loading, deleting, auto-save and cloud sync by driving the board's UI with
 * harness commands. The tests inspect the encrypted files in the data folder and the cloud copies
 * read back through NetworkManager. Board and Open open the board with a chosen auto-save
 * interval. The small helpers read the save files, the slot list, the log counts and the cloud
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 18-23: saves on the board, behind the licence, driven through the console device against the server stand-in.
public class SaveTests
{
    // Opens the board as Harness.OpenBoard does, setting the auto-save interval before the scene's Start.
    static void Open(Harness h, bool multi = false, bool host = true, float interval = 60f)
    {
        // The old manager is kept so the wait can tell when the reloaded scene has made a new one.
        // LoadScene only takes effect in a later frame.
        SaveLoadManager old = Harness.Find<SaveLoadManager>();
        NetworkManager.Instance.IsMultiplayer = multi;
        NetworkManager.Instance.IsHost = host;
        NetworkManager.Instance.TargetSessionGUID = Guid.NewGuid().ToString();
        SceneManager.LoadScene("SampleScene");
        h.Until(() => Harness.Find<SaveLoadManager>() != old);
        Harness.Find<SaveLoadManager>().autoSaveInterval = interval;
        // Gives the new scene a few frames to start with the interval just set.
        h.Frames(3);
    }

    static Harness Board(float interval = 60f)
    {
        Harness h = new Harness();
        h.SignIn();
        Open(h, interval: interval);
        return h;
    }

    /// <summary>
    /// x is the screen column where the figure is placed, at height 360.
    /// </summary>
    static void Figure(Harness h, string name, int x) { h.Run("click MenuButton; click NewFigure; type NameField " + name + "; click Accept; mouse 0 " + x + " 360"); }
    static void SaveAs(Harness h, string name) { h.Run("click MenuButton; click Save; type SaveLoadInput " + name + "; click Confirm"); }
    static List<string> Names() { return Harness.Find<BoardObjectController>().GetAllBoardObjects().Select(o => o.Data.objectName).OrderBy(n => n).ToList(); }
    static string Input() { return Harness.Find<UIManager>().saveLoadInput.text; }
    /// <summary>
    /// Regex.Escape makes the log text match literally, even if it contains regex characters.
    /// </summary>
    static int Count(Harness h, string text) { return Regex.Matches(h.Log.ToString(), Regex.Escape(text)).Count; }
    static void Uploaded(Harness h, int count) { h.Until(() => Count(h, "Cloud Upload erfolgreich!") == count); }
    /// <summary>
    /// Save files are named by their guid. The names come back sorted, so tests can compare them in
    /// order.
    /// </summary>
    static string[] Files(Harness h) { return Directory.GetFiles(h.DataPath, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray(); }
    static string Text(Harness h, string guid) { return File.ReadAllText(Path.Combine(h.DataPath, guid + ".json")); }
    /// <summary>
    /// Every save is decrypted with the key derived from "secret".
    /// </summary>
    static SaveData Read(string text) { return JsonUtility.FromJson<SaveData>(CryptoManager.Decrypt(text, CryptoManager.DeriveKeyFromPassword("secret"))); }

    /// <summary>
    /// Writes an encrypted save whose name equals its guid and whose lastModified is time. Another
    /// password makes a file the program cannot decrypt.
    /// </summary>
    static string Sealed(string guid, long time, string password = "secret")
    {
        return CryptoManager.Encrypt(JsonUtility.ToJson(new SaveData { guid = guid, saveName = guid, lastModified = time }), CryptoManager.DeriveKeyFromPassword(password));
    }

    /// <summary>
    /// Each cloud save becomes "guid:name", sorted, so the test can compare them in order.
    /// </summary>
    static List<string> Cloud(Harness h) { return h.Call<List<CloudSaveMeta>>(NetworkManager.Instance.GetCloudSaves).Select(m => m.guid + ":" + m.save_name).OrderBy(n => n).ToList(); }
    static string CloudText(Harness h, string guid) { return h.Call<string>(cb => NetworkManager.Instance.LoadCloudSaveContent(guid, cb)); }
    static void Upload(Harness h, string guid, long time, string text) { Assert.True(h.Call<bool>(cb => NetworkManager.Instance.UploadSaveGame(guid, time, guid, text, cb))); }

    [Fact]
    public void SaveNamesADraftOverwritesAClickedSlotAndSavesACopyEncryptedLocallyAndInTheCloud()
    {
        using Harness h = Board();
        Figure(h, "Bob", 640);
        h.Run("click MenuButton; click Save");
        // A first save offers an empty name.
        Assert.Equal("", Input());
        h.Run("type SaveLoadInput Alpha; click Confirm");
        string alpha = Assert.Single(Files(h));
        // The file is named by a guid and is encrypted, so the save name does not appear in it.
        Assert.DoesNotContain("Alpha", Text(h, alpha));
        Assert.Equal("Alpha", Read(Text(h, alpha)).saveName);

        h.Run("click MenuButton; click Save");
        // The next save offers the last name used.
        Assert.Equal("Alpha", Input());
        h.Run("type SaveLoadInput Beta; click Confirm");
        // Typing a new name creates a second file instead of overwriting.
        string beta = Assert.Single(Files(h).Except(new[] { alpha }));

        Figure(h, "Eve", 900);
        // Clicking the Alpha slot and confirming overwrites Alpha's file, which now holds both
        // figures, while Beta keeps one.
        h.Run("click MenuButton; click Save; click Alpha; click Confirm");
        Assert.Equal(2, Files(h).Length);
        SaveData data = Read(Text(h, alpha));
        Assert.Equal(new[] { alpha, "Alpha" }, new[] { data.guid, data.saveName });
        Assert.Equal(new[] { "Bob", "Eve" }, data.allObjectData.Select(o => o.objectName).OrderBy(n => n));
        Assert.Single(Read(Text(h, beta)).allObjectData);

        // Three saves mean three uploads.
        Uploaded(h, 3);
        Assert.Equal(new[] { alpha + ":Alpha", beta + ":Beta" }.OrderBy(n => n), Cloud(h));
        // The cloud holds the same ciphertext as the local file.
        Assert.Equal(Text(h, alpha), CloudText(h, alpha));
    }

    [Fact]
    public void LoadListsFiltersAndLoadsWithRopePolesAndSkipsAFileUnderAnotherKey()
    {
        using Harness h = Board();
        Figure(h, "Bob", 640);
        h.Run("click MenuButton; click DrawRope; mouse 0 400 250; mouse 0 900 300; mouse 1 900 300");
        List<Vector3> poles = Poles();
        Assert.Equal(2, poles.Count);
        SaveAs(h, "Alpha");
        SaveAs(h, "Beta");
        // This file is encrypted with another password and must not appear in the slot list.
        File.WriteAllText(Path.Combine(h.DataPath, "foreign.json"), Sealed("foreign", 1, "other"));
        h.Run("click MenuButton; click Clear; click MenuButton");
        Figure(h, "Extra", 640);
        Assert.NotNull(Harness.Find<SelectionManager>().SelectedObject);

        h.Run("click MenuButton; click Load");
        Assert.Equal(new[] { "Alpha", "Beta" }, Slots(true));
        h.Run("type SaveLoadInput al");
        // "al" matches Alpha but not Beta, even though Alpha starts with a capital, so filtering
        // ignores case.
        Assert.Equal(new[] { "Alpha" }, Slots(false));
        h.Run("click Alpha; click Confirm");
        h.Frames(2);
        // The board holds only what Alpha saved: the figure Bob and the rope, named Seil. The
        // Extra figure is gone.
        Assert.Equal(new[] { "Bob", "Seil" }, Names());
        List<Vector3> loaded = Poles();
        Assert.Equal(poles.Count, loaded.Count);
        // Every rope child is back where it was, within 0.001.
        for (int i = 0; i < poles.Count; i++) Assert.True(Vector3.Distance(poles[i], loaded[i]) < 0.001f, poles[i] + " != " + loaded[i]);
        // Loading clears the selection, so no selection ring is shown.
        Assert.DoesNotContain("SelectionRing", h.Show());
    }

    static List<Vector3> Poles()
    {
        return Harness.Find<ProceduralRope>().transform.Cast<Transform>().Select(t => t.position).ToList();
    }

    static List<string> Slots(bool all)
    {
        // With all false, only slots left active by the filter are counted.
        return Harness.Find<UIManager>().saveListContainer.Cast<Transform>().Where(t => all || t.gameObject.activeSelf)
            .Select(t => t.GetComponent<SaveSlotItem>().nameLabel.text).OrderBy(n => n).ToList();
    }

    [Fact]
    public void DeleteRemovesTheSaveLocallyAndInTheCloud()
    {
        using Harness h = Board();
        Figure(h, "Bob", 640);
        SaveAs(h, "Alpha");
        Uploaded(h, 1);
        h.Run("click MenuButton; click Load; click Delete");
        Assert.Empty(Files(h));
        // The cloud deletion finishes later than the local one, so the test waits for its log
        // line.
        h.Until(() => Count(h, "Cloud-Save gelöscht") == 1);
        Assert.Empty(Cloud(h));
        Assert.Empty(Slots(true));
    }

    [Fact]
    public void AutoSaveRunsAtTheIntervalOfflineFollowsTheToggleAndNeverAsClient()
    {
        using Harness h = Board(0.2f);
        h.Frames(40);
        // An empty board is not auto-saved.
        Assert.Empty(Files(h));
        Figure(h, "Bob", 640);
        // With a 0.2 interval, one autosave file appears within the two-second wait.
        h.Until(() => Files(h).Length == 1, 2f);
        Assert.StartsWith("Autosave", Read(Text(h, Files(h)[0])).saveName);

        h.Run("click MenuButton; click Settings; click AutoSave");
        File.Delete(Path.Combine(h.DataPath, Files(h)[0] + ".json"));
        // With the toggle off, no file comes back.
        h.Frames(50);
        Assert.Empty(Files(h));
        h.Run("click AutoSave");
        h.Until(() => Files(h).Length == 1, 2f);

        // Reopens as a multiplayer client, which must not auto-save even with the toggle on.
        Open(h, true, false, 0.2f);
        File.Delete(Path.Combine(h.DataPath, Files(h)[0] + ".json"));
        Figure(h, "Eve", 640);
        h.Frames(50);
        // The figure is placed, but no file is written.
        Assert.Equal(new[] { "Eve" }, Names());
        Assert.Empty(Files(h));
    }

    [Fact]
    public void CloudSyncUploadsWhatTheCloudLacksWhenSwitchedOn()
    {
        using Harness h = Board();
        // Switches cloud sync off before saving.
        h.Run("click MenuButton; click Settings; click CloudSync");
        Figure(h, "Bob", 640);
        SaveAs(h, "Alpha");
        h.Frames(20);
        Assert.Empty(Cloud(h));
        // Switching it back on uploads the save the cloud lacks.
        h.Run("click MenuButton; click Settings; click CloudSync");
        Uploaded(h, 1);
        Assert.Equal(new[] { Files(h)[0] + ":Alpha" }, Cloud(h));
    }

    [Fact]
    public void SyncAtTheStartLetsTheNewerCopyWinAndCopiesWhatEachSideLacks()
    {
        using Harness h = new Harness();
        h.SignIn();
        Dictionary<string, string> local = new Dictionary<string, string>(), cloud = new Dictionary<string, string>();
        // Each entry is a guid, a local time and a cloud time, where 0 means no copy on that side.
        foreach ((string guid, long l, long c) in new[] { ("localnewer", 200L, 100L), ("cloudnewer", 100L, 200L), ("equal", 100L, 100L), ("localonly", 100L, 0L), ("cloudonly", 0L, 100L) })
        {
            if (l > 0) File.WriteAllText(Path.Combine(h.DataPath, guid + ".json"), local[guid] = Sealed(guid, l));
            if (c > 0) Upload(h, guid, c, cloud[guid] = Sealed(guid, c));
        }
        Open(h);
        // Setup makes 4 uploads. Sync adds 2 for localnewer and localonly, for 6 in all, and 2
        // downloads for cloudnewer and cloudonly.
        h.Until(() => Count(h, "Cloud Upload erfolgreich!") == 6 && Count(h, "Datei aus Cloud auf Festplatte geschrieben") == 2);
        // The extra frames show that no further upload follows.
        h.Frames(20);
        Assert.Equal(6, Count(h, "Cloud Upload erfolgreich!"));
        Assert.Equal(new[] { "cloudnewer", "cloudonly", "equal", "localnewer", "localonly" }, Files(h));
        Assert.Equal(local["localnewer"], CloudText(h, "localnewer"));
        Assert.Equal(local["localonly"], CloudText(h, "localonly"));
        Assert.Equal(cloud["cloudnewer"], Text(h, "cloudnewer"));
        Assert.Equal(cloud["cloudonly"], Text(h, "cloudonly"));
        // Copies with equal times are left as they were on both sides.
        Assert.Equal(local["equal"], Text(h, "equal"));
        Assert.Equal(cloud["equal"], CloudText(h, "equal"));
    }

    [Fact]
    public void CloudListInTheLoadDialogLoadsABoard()
    {
        using Harness h = Board();
        Figure(h, "Bob", 640);
        SaveAs(h, "Alpha");
        Uploaded(h, 1);
        File.Delete(Path.Combine(h.DataPath, Files(h)[0] + ".json"));
        h.Run("click MenuButton; click Clear; click Load");
        // The local file was deleted, so the local list is empty.
        Assert.Empty(Slots(true));
        // The Cloud button fills the list from the cloud asynchronously.
        h.Run("click Cloud");
        h.Until(() => Slots(true).Count == 1);
        Assert.Equal(new[] { "Alpha" }, Slots(true));
        h.Run("click Alpha");
        h.Until(() => Names().Count == 1);
        Assert.Equal(new[] { "Bob" }, Names());
        // Loading a cloud save closes the dialog and its backdrop.
        Assert.False(Harness.Find<UIManager>().saveLoadPanel.activeSelf || Harness.Find<UIManager>().backdrop.activeSelf);
    }
}
