/*
 * Persistent singleton that holds login state (token, license flags, save-encryption key) and the
 * session choice the menu sets before loading a scene. Its coroutines send HTTP requests to
 * BaseUrl and report each result through a callback instead of a return value. The token-bearing
 * calls depend on SendAuthRequest having stored CurrentAuthToken first; only UploadSaveGame and
 * DeleteCloudSave check for it.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances destroy themselves.
    /// </summary>
    public static NetworkManager Instance;

    /// <summary>
    /// Set only when a successful reply carries a non-empty token.
    /// </summary>
    public string CurrentAuthToken { get; private set; }
    public bool IsLicenseActive { get; private set; } = false;
    /// <summary>
    /// Null until SendAuthRequest gets a non-empty password.
    /// </summary>
    public byte[] EncryptionKey { get; private set; }
    public string LicenseExpirationDate { get; private set; }

    /// <summary>
    /// The dev URL is used only when useLocalServer is on and the build is a debug build; release
    /// builds always use _prodUrl.
    /// </summary>
    private string BaseUrl => (useLocalServer && Debug.isDebugBuild) ? _devUrl : _prodUrl;
    
    [SerializeField] private bool useLocalServer = false;
    private string _prodUrl = "https://api.boardapp.example";
    [SerializeField] private string _devUrl = "http://203.0.113.10";

    /// <summary>
    /// These session fields are written by the main menu and read after the scene change, which is
    /// why this object survives scene loads.
    /// </summary>
    public bool IsMultiplayer { get; set; } = false;
    public string TargetSessionGUID { get; set; }
    public bool IsHost { get; set; } = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps this object, and everything on it, alive across SceneManager.LoadScene calls.
            DontDestroyOnLoad(gameObject);
        }
        else Destroy(gameObject);
    }

    public IEnumerator SendAuthRequest(string endpoint, string username, string password, System.Action<string, bool> callback)
    {
        // 1. Key für Spielstände aus dem Passwort ableiten
        if (!string.IsNullOrEmpty(password))
        {
            // The key is derived before the request is sent, so it is replaced even when the login
            // then fails.
            EncryptionKey = CryptoManager.DeriveKeyFromPassword(password);
            Debug.Log("Verschlüsselungs-Key generiert.");
        }

        // 2. Anmeldedaten zusammenstellen
        AuthRequestData data = new AuthRequestData
        {
            username = username,
            password = password,
            hwid = SystemInfo.deviceUniqueIdentifier
        };
        string jsonBody = JsonUtility.ToJson(data);

        using UnityWebRequest request = new UnityWebRequest(BaseUrl + endpoint, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        // Covers both connection failures and HTTP error status codes; in the latter case the
        // server's body is still readable.
        if (request.result != UnityWebRequest.Result.Success)
        {
            // HIER IST DIE FEHLERANALYSE

            // 1. Gibt es eine spezielle Server-Nachricht im Body?
            // Express/Supabase senden z.B. { "message": "Invalid password" }
            if (!string.IsNullOrEmpty(request.downloadHandler.text))
            {
                // Wir fischen die Nachricht aus dem JSON raus (kein JSON, z.B. HTML-Fehlerseite eines Gateways: Verbindungsfehler)
                AuthResponseData errorResp;
                // JsonUtility.FromJson throws ArgumentException on text that is not JSON, such as
                // an HTML page. Valid JSON without a message field yields a null message.
                try { errorResp = JsonUtility.FromJson<AuthResponseData>(request.downloadHandler.text); }
                catch (ArgumentException) { errorResp = new AuthResponseData { message = "Verbindungsfehler: " + request.error }; }
                callback(errorResp.message, false);
            }
            else
            {
                // Wenn gar kein Body da ist, ist der Server vermutlich Offline 
                callback("Verbindungsfehler: " + request.error, false);
            }
        }
        else
        {
            // A transport success can still be a rejected login; the body's success flag decides.
            AuthResponseData resp = JsonUtility.FromJson<AuthResponseData>(request.downloadHandler.text);

            if (resp.success && !string.IsNullOrEmpty(resp.token))
            {
                CurrentAuthToken = resp.token;
                Debug.Log("Token empfangen und gespeichert.");

                // License and expiry change only together with a stored token; otherwise earlier
                // values stay as they were.
                IsLicenseActive = resp.license_active;
                LicenseExpirationDate = resp.expires_at;
            }

            // The server's message is passed on whether success is true or false.
            callback(resp.message, resp.success);
        }
    }

    // Speichern in der Cloud (Upload)
    public IEnumerator UploadSaveGame(string guid, long lastModified, string saveName, string jsonContent, Action<bool> callback)
    {
        // Fails at once, without sending anything, when no login has happened.
        if (string.IsNullOrEmpty(CurrentAuthToken))
        {
            Debug.LogError("Kann nicht speichern: Nicht eingeloggt!");
            callback(false);
            yield break;
        }

        // Body vorbereiten
        CloudSaveRequestData payload = new CloudSaveRequestData
        {
            guid = guid,
            last_modified = lastModified,
            save_name = saveName,
            save_data = jsonContent
        };

        string jsonBody = JsonUtility.ToJson(payload);

        // POST Request an /save
        using UnityWebRequest request = new UnityWebRequest(BaseUrl + "/save", "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        // WICHTIG: Header für Auth + JSON
        request.SetRequestHeader("Content-Type", "application/json");
        // Same Bearer scheme as the other authenticated calls.
        request.SetRequestHeader("Authorization", "Bearer " + CurrentAuthToken);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Cloud Upload erfolgreich!");
            callback(true);
        }
        else
        {
            Debug.LogError($"Cloud Upload fehlgeschlagen: {request.error} : {request.downloadHandler.text}");
            callback(false);
        }
    }

    // Liste der Saves holen (Metadaten)
    public IEnumerator GetCloudSaves(Action<List<CloudSaveMeta>> callback)
    {
        using UnityWebRequest request = UnityWebRequest.Get(BaseUrl + "/saves");
        // Unlike the upload, this sends the header even without a token, so the value is just
        // "Bearer ".
        request.SetRequestHeader("Authorization", "Bearer " + CurrentAuthToken);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // Supabase gibt ein Array [...] zurück. 
            // Hack für JsonUtility: Wrapping im JSON
            string json = request.downloadHandler.text;
            // JsonUtility cannot parse a top-level array, so the reply is wrapped: [{...},{...}]
            // becomes {"saves":[{...},{...}]} and fills wrapper.saves.
            CloudSaveListWrapper wrapper = JsonUtility.FromJson<CloudSaveListWrapper>("{\"saves\":" + json + "}");
            callback(new List<CloudSaveMeta>(wrapper.saves));
        }
        else
        {
            Debug.LogError("Fehler beim Laden der Liste: " + request.error);
            // Null signals failure, so callers must tell it apart from an empty list.
            callback(null);
        }
    }

    // Inhalt eines einzelnen Saves laden (Download)
    public IEnumerator LoadCloudSaveContent(string guid, Action<string> callback)
    {
        // GET /saves/:guid
        UnityWebRequest request = UnityWebRequest.Get(BaseUrl + "/saves/" + guid);
        // The body is handed back untouched, and parsing is left to the caller.
        request.SetRequestHeader("Authorization", "Bearer " + CurrentAuthToken);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // Wir nehmen die rohe Antwort und geben sie unverändert weiter.
            string rawJson = request.downloadHandler.text;
            callback(rawJson);
        }
        else
        {
            Debug.LogError("Fehler beim Laden des Inhalts: " + request.error);
            callback(null);
        }
    }

    // Cloud-Save löschen
    public IEnumerator DeleteCloudSave(string guid, Action<bool> callback)
    {
        // Fails at once, without sending anything, when no login has happened.
        if (string.IsNullOrEmpty(CurrentAuthToken))
        {
            callback(false);
            yield break;
        }

        // URL: /saves/GUID
        UnityWebRequest request = UnityWebRequest.Delete(BaseUrl + "/saves/" + guid);
        request.SetRequestHeader("Authorization", "Bearer " + CurrentAuthToken);
        // A buffer handler is attached so the reply body can be read.
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Cloud-Save gelöscht: " + guid);
            callback(true);
        }
        else
        {
            Debug.LogError("Fehler beim Löschen in Cloud: " + request.error);
            callback(false);
        }
    }

    // Prüft HTTP-Status Code auf dem GET-Endpunkt vom Referenzserver
    public IEnumerator CheckRoomExists(string roomId, System.Action<bool> callback)
    {
        // roomId is appended to the path as given; MainMenuUI only passes trimmed input of six or
        // more characters.
        UnityWebRequest request = UnityWebRequest.Get(BaseUrl + "/rooms/" + roomId);
        request.SetRequestHeader("Authorization", "Bearer " + CurrentAuthToken);
        yield return request.SendWebRequest();

        // Any failure, from 404 to no network at all, is reported as false, so the caller cannot
        // tell them apart.
        if (request.result == UnityWebRequest.Result.Success)
        {
            callback(true); // Status 200: Raum gefunden
        }
        else
        {
            callback(false);
        }
    }

    // Erstellt eine Checkout-Session und gibt die URL zurück
    public IEnumerator CreateCheckoutSession(string variantId, System.Action<string> callback)
    {
        // JSON manuell bauen, um Serialisierungsprobleme zu umgehen
        string json = "{\"variant_id\":\"" + variantId + "\"}";

        // The body is built by string joining, with variantId inserted as is.
        UnityWebRequest request = new UnityWebRequest(BaseUrl + "/create-checkout-session", "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        // WICHTIG: Auth-Header setzen
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + CurrentAuthToken);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // Der Server gibt einen JSON-String mit Anführungszeichen zurück, die weg müssen.
            string url = request.downloadHandler.text.Replace("\"", "");
            // Every double quote has already been removed; for example a body of "abc" with quotes
            // arrives here as abc.
            callback(url);
        }
        else
        {
            // Null tells the caller that no URL is available.
            Debug.LogError("Checkout-Fehler: " + request.downloadHandler.text);
            callback(null);
        }
    }
}
