/*
 * Walks through the login and main-menu scenes with harness commands: registration and login
 * checks, quitting, licence locks, solo, host and join, checkout, panels, language and settings.
 * Restart shows which state survives a new start. License turns on the licensed branch by
 * reflection and reloads the menu so that it picks the change up.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Net.Http;
using System.Net.WebSockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 1-11: sign-in and the main menu, driven through the console device over the start's scenes.
public class StartTests
{
    /// <summary>
    /// The login screen's status line, where its errors appear.
    /// </summary>
    static string Status() { return Harness.Find<LoginUI>().statusText.text; }

    // Signs in by the Register or the Login button, with room for a slow first request on a busy machine.
    static void SignIn(Harness h, string name = "alice", string button = "Register")
    {
        h.Run("type Username " + name + "; type Password secret; click " + button);
        // A longer wait is allowed for the first request.
        h.Until(() => h.Scene == "MainMenu", 20);
        h.Frames(2);
    }

    // The licensed branch: set in test code only, then the menu is opened again so that it reads the state.
    static void License(Harness h)
    {
        // The property is set by reflection, which does not depend on its setter being public.
        typeof(NetworkManager).GetProperty("IsLicenseActive").SetValue(NetworkManager.Instance, true);
        // The menu is reloaded so it reads the new licence state.
        SceneManager.LoadScene("MainMenu");
        h.Frames(3);
    }

    [Fact]
    public void RegisterRefusesShortInputInTheUiAndATakenNameByTheServer()
    {
        using Harness h = new Harness();
        h.Run("type Username al; type Password secret; click Register");
        // A two-letter name is refused before any request is sent.
        Assert.Equal("Username must be at least 3 characters.", Status());
        h.Run("type Username alice; type Password abc; click Register");
        // A three-letter password is refused the same way.
        Assert.Equal("Password must be at least 4 characters.", Status());
        h.Frames(30);
        // After 30 frames the screen is still at Login.
        Assert.Equal("Login", h.Scene);
        SignIn(h);
        h.Restart();
        h.Run("type Username alice; type Password other; click Register");
        // Registering a name that already exists is refused by the server.
        h.Until(() => Status() == "This username is already taken.", 20);
        h.Frames(10);
        Assert.Equal("Login", h.Scene);
    }

    [Fact]
    public void LoginRefusesAWrongPasswordAndKeepsTokenLicenceAndSaveKey()
    {
        using Harness h = new Harness();
        // A gateway's error page instead of the server's answer is a connection error, and the screen takes input again.
        h.StopServer();
        // Runs on the server's own URL and answers every request with 502 and an HTML body.
        WebApplication gateway = WebApplication.Create();
        gateway.Urls.Add(h.Url);
        gateway.Run(c => { c.Response.StatusCode = 502; return c.Response.WriteAsync("<html>Bad Gateway</html>"); });
        gateway.StartAsync().Wait();
        h.Run("type Username bob; type Password secret; click Login");
        // The status shows the connection error, including the HTTP status line.
        h.Until(() => Status().StartsWith("Verbindungsfehler: HTTP/1.1 502"), 20);
        gateway.StopAsync().Wait();
        h.StartServer();
        SignIn(h, "bob");
        h.Restart();
        h.Run("type Username bob; type Password wrong; click Login");
        // A wrong password keeps the screen at Login.
        h.Until(() => Status() == "Wrong username or password.", 20);
        h.Frames(10);
        Assert.Equal("Login", h.Scene);
        SignIn(h, "bob", "Login");
        NetworkManager n = NetworkManager.Instance;
        Assert.False(string.IsNullOrEmpty(n.CurrentAuthToken));
        Assert.False(n.IsLicenseActive);
        // The save key is derived from the password entered at login.
        Assert.Equal(CryptoManager.DeriveKeyFromPassword("secret"), n.EncryptionKey);
        Assert.NotNull(Harness.Find<MainMenuUI>());
    }

    [Fact]
    public void QuitFromLoginAndFromTheMainMenu()
    {
        using Harness h = new Harness();
        h.Run("click Quit");
        // Quit sets the player's quit flag.
        Assert.True(Player.QuitRequested);
        h.Restart();
        SignIn(h);
        // After a restart the flag is clear again.
        Assert.False(Player.QuitRequested);
        h.Run("click Quit");
        Assert.True(Player.QuitRequested);
    }

    [Fact]
    public void GuestIsLockedOutOfSoloHostAndJoinAndALicenceUnlocks()
    {
        using Harness h = new Harness();
        using ClientWebSocket ws = h.Join("ROOM42", h.Token("carol"));
        SignIn(h);
        string screen = h.Show();
        Assert.Contains("Button Solo \"Solo\" (locked)", screen);
        Assert.Contains("Text LicenseStatus \"Status: GAST (Nur Beitreten)\"", screen);
        h.Run("click Solo; click Multiplayer; click Host; type JoinCode ROOM42; click Join");
        h.Frames(30);
        // None of the four actions leaves the menu without a licence.
        Assert.Equal("MainMenu", h.Scene);
        Assert.Contains("Lizenz abgelaufen! Aktion abgelehnt", h.Log.ToString());

        License(h);
        screen = h.Show();
        Assert.Contains("Text LicenseStatus \"Status: PRO (Aktiv)\"", screen);
        MainMenuUI menu = Harness.Find<MainMenuUI>();
        // With the licence, Solo and Host become usable.
        Assert.True(menu.btnSolo.interactable && menu.btnHost.interactable);
    }

    [Fact]
    public void SoloOpensAnOfflineBoardAsHost()
    {
        using Harness h = new Harness();
        SignIn(h);
        License(h);
        h.Run("click Solo");
        h.Until(() => h.Scene == "SampleScene", 20);
        // Solo opens an offline board as host.
        Assert.False(NetworkManager.Instance.IsMultiplayer);
        Assert.True(NetworkManager.Instance.IsHost);
    }

    [Fact]
    public void HostOpensARoomWithASixCharacterCode()
    {
        using Harness h = new Harness();
        SignIn(h);
        License(h);
        h.Run("click Multiplayer; click Host");
        h.Until(() => h.Scene == "SampleScene", 20);
        string code = NetworkManager.Instance.TargetSessionGUID;
        // The room code is six characters of uppercase hexadecimal.
        Assert.Matches("^[0-9A-F]{6}$", code);
        Assert.True(NetworkManager.Instance.IsHost && NetworkManager.Instance.IsMultiplayer);
        h.Until(() => h.Log.ToString().Contains("Verbindung hergestellt!"), 20);
        using HttpClient http = new HttpClient();
        // Once the program is connected, the server answers 200 for the room.
        Assert.Equal(HttpStatusCode.OK, http.GetAsync(h.Url + "/rooms/" + code).Result.StatusCode);
    }

    [Fact]
    public void JoinIgnoresShortCodesRefusesUnknownRoomsAndEntersALiveOne()
    {
        using Harness h = new Harness();
        using ClientWebSocket ws = h.Join("ROOM42", h.Token("carol"));
        SignIn(h);
        License(h);
        // A five-character code is ignored, with no lookup and no "not found" message.
        h.Run("click Multiplayer; type JoinCode ROOM4; click Join");
        h.Frames(30);
        Assert.Equal("MainMenu", h.Scene);
        Assert.DoesNotContain("Raum nicht gefunden!", h.Log.ToString());
        h.Run("type JoinCode ROOM43; click Join");
        // An unknown six-character code logs "Raum nicht gefunden!" and stays in the menu.
        h.Until(() => h.Log.ToString().Contains("Raum nicht gefunden!"), 20);
        h.Frames(5);
        Assert.Equal("MainMenu", h.Scene);
        h.Run("type JoinCode ROOM42; click Join");
        // The live room opens the board as a multiplayer client.
        h.Until(() => h.Scene == "SampleScene", 20);
        NetworkManager n = NetworkManager.Instance;
        Assert.False(n.IsHost);
        Assert.True(n.IsMultiplayer);
        Assert.Equal("ROOM42", n.TargetSessionGUID);
    }

    [Fact]
    public void BuyOpensTheCheckoutAndPaysNothing()
    {
        using Harness h = new Harness();
        SignIn(h);
        h.Run("click Buy");
        h.Until(() => h.Log.ToString().Contains("OpenURL: "), 20);
        h.Frames(5);
        // The checkout URL opened lies under the server URL.
        Assert.Contains("OpenURL: " + h.Url + "/checkout/", h.Log.ToString());
        // Opening the checkout does not turn the licence on.
        Assert.False(NetworkManager.Instance.IsLicenseActive);
    }

    [Fact]
    public void MenuPanelsOpenAndBackReturns()
    {
        using Harness h = new Harness();
        SignIn(h);
        MainMenuUI m = Harness.Find<MainMenuUI>();
        h.Run("click Multiplayer");
        Assert.True(m.multiplayerPanel.activeSelf);
        // The multiplayer panel replaces the button group, and Back swaps them back.
        Assert.False(m.buttonGroup.activeSelf);
        h.Run("click Back");
        Assert.False(m.multiplayerPanel.activeSelf);
        Assert.True(m.buttonGroup.activeSelf);
        Assert.False(m.settingsPanel.activeSelf);
        h.Run("click Settings");
        Assert.True(m.settingsPanel.activeSelf);
    }

    [Fact]
    public void LanguageChangesEveryTextAndIsKeptForTheNextStart()
    {
        using Harness h = new Harness();
        SignIn(h);
        // Language index 1 switches every text to German.
        h.Run("click Settings; type Language 1");
        string screen = h.Show();
        Assert.Contains("Button Multiplayer \"Mehrspieler\"", screen);
        Assert.Contains("Button Settings \"Einstellungen\"", screen);
        Assert.Contains("Text LicenseInfo \"Lizenz gültig bis: unknown\"", screen);
        // The settings toggle label follows the language too.
        Assert.Equal("Automatisch speichern", Harness.Find<SettingsMenuController>().autoSaveToggle.GetComponentInChildren<TMPro.TMP_Text>().text);
        h.Run("click Close; click Multiplayer");
        Assert.Contains("Button Host \"Raum erstellen\"", h.Show());
        h.Restart();
        h.Frames(2);
        screen = h.Show();
        // After a restart the login screen is still in German.
        Assert.Contains("Text Title \"Anmelden\"", screen);
        Assert.Contains("Button Register \"Registrieren\"", screen);
    }

    [Fact]
    public void SettingsTogglesAreKeptAndSettingsCloseByButtonAndEscape()
    {
        using Harness h = new Harness();
        SignIn(h);
        h.Run("click Settings");
        string screen = h.Show();
        Assert.Contains("Text LicenseInfo \"License valid until: unknown\"", screen);
        // Cloud sync starts switched on.
        Assert.Contains("Toggle CloudSync on", screen);
        // Switches all three toggles, then Escape closes settings.
        h.Run("click AutoSave; click CloudSync; click ControlTips; key Escape");
        Assert.False(Harness.Find<MainMenuUI>().settingsPanel.activeSelf);
        h.Restart();
        SignIn(h, "alice", "Login");
        h.Run("click Settings");
        screen = h.Show();
        // After a restart and login, all three toggles stay off.
        Assert.Contains("Toggle AutoSave off", screen);
        Assert.Contains("Toggle CloudSync off", screen);
        Assert.Contains("Toggle ControlTips off", screen);
        h.Run("click Close");
        Assert.False(Harness.Find<MainMenuUI>().settingsPanel.activeSelf);
    }
}
