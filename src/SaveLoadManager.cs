using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class SaveLoadManager : MonoBehaviour
{
    [Header("Manager-Referenzen")]
    public BoardObjectController boardObjectController;
    public ObjectDatabase objectDatabase;

    [Header("Auto-Save")]
    public bool enableAutoSave = true; 
    public float autoSaveInterval;

    public bool enableCloudSync = true;

    public GameObject polePrefab;

    // Speichert die aktuelle "Tabletop-Sitzung" (eindeutige GUID der aktuellen Partie)
    private string _currentSaveGUID;
    private string _currentSaveName;

    public Action OnFileListChanged;

    public bool IsCurrentSessionDraft
    {
        get
        {
            // Wir gehen von "Entwurf" aus, wenn kein Name gesetzt ist ODER der Name mit "Autosave" beginnt
            return string.IsNullOrEmpty(_currentSaveName) || _currentSaveName.StartsWith("Autosave");
        }
    }

    private void Start()
    {
        // 1. Daten holen
        bool isMulti = NetworkManager.Instance.IsMultiplayer;
        string sessionGuid = NetworkManager.Instance.TargetSessionGUID;
        bool isHost = NetworkManager.Instance.IsHost;

        // 2. Einstellungen laden
        enableCloudSync = PlayerPrefs.GetInt("CloudSync", 1) == 1;

        // 3. Name/GUID setzen
        if (isMulti)
        {
            _currentSaveGUID = sessionGuid;
            _currentSaveName = "Online Raum " + sessionGuid;
        }
        else
        {
            _currentSaveGUID = null;
            _currentSaveName = null;
        }

        // 4. Cloud-Sync (nur wenn online)
        if (enableCloudSync && NetworkManager.Instance != null && !string.IsNullOrEmpty(NetworkManager.Instance.CurrentAuthToken))
        {
            SyncAllSaves();
        }

        // --- MANAGER STARTEN ---
        if (isMulti)
        {
            Debug.Log("Verbinde zu Multiplayer Raum: " + sessionGuid + " als " + (isHost ? "Host" : "Client"));

            // Verbindung starten
            if (RealtimeManager.Instance != null)
            {
                RealtimeManager.Instance.ConnectToSession(sessionGuid);
            }
        }

        //  5. AUTO-SAVE (Lokales Backup) - Nur im Offline-Modus oder als Host!
        enableAutoSave = PlayerPrefs.GetInt("AutoSave", 1) == 1;

        // Wichtig: Wenn wir nicht Multiplayer sind, ODER wir hosten
        bool shouldAutoSave = !isMulti || isHost;

        if (shouldAutoSave)
        {
            StartCoroutine(AutoSaveLoop());
        }
        else
        {
            // Clients speichern niemals automatisch
            enableAutoSave = false;
        }
    }

    // SAVE 
    public void SaveCurrentSession()
    {
        // 1. GUID Check: Wenn wir noch keine haben (weil Auto-Save aus ist), erstellen wir jetzt eine!
        if (string.IsNullOrEmpty(_currentSaveGUID))
        {
            _currentSaveGUID = Guid.NewGuid().ToString();

            // Wir prüfen hier nochmal die Einstellung
            enableAutoSave = PlayerPrefs.GetInt("AutoSave", 1) == 1;


            // Namen setzen falls leer
            if (string.IsNullOrEmpty(_currentSaveName))
            {
                _currentSaveName = "Autosave " + DateTime.Now.ToString("dd.MM.yy HH:mm");
            }
        }

        Debug.Log("Führe Smart-Save durch...");

        SaveData data = CreateSaveDataFromBoard();
        data.guid = _currentSaveGUID;
        data.saveName = _currentSaveName;
        data.lastModified = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        string rawJson = JsonUtility.ToJson(data, true);

        // --- VERSCHLÜSSELUNG ---
        string jsonToSave = rawJson;
        if (NetworkManager.Instance.EncryptionKey != null)
        {
            // Wir verschlüsseln den JSON-String mit dem User-Key
            jsonToSave = CryptoManager.Encrypt(rawJson, NetworkManager.Instance.EncryptionKey);
        }
        else
        {
            Debug.LogError("ACHTUNG: Speichere unverschlüsselt (Kein Key vorhanden!)");
        }



        // 2. LOKAL SPEICHERN
        // Dateiname ist immer die GUID (z.B. "a1b2-c3d4.json")
        string filePath = GetSaveFilePath(_currentSaveGUID);
        if (filePath == null)
        {
            Debug.LogError($"Ungültige Sitzungs-ID für Dateinamen: {_currentSaveGUID}");
            return;
        }
        File.WriteAllText(filePath, jsonToSave);

        OnFileListChanged?.Invoke();
        Debug.Log($"Lokal gespeichert zu: {filePath}");

        // 3. CLOUD SYNC (Optional)
        if (enableCloudSync)
        {
            StartCoroutine(NetworkManager.Instance.UploadSaveGame(_currentSaveGUID, data.lastModified, _currentSaveName, jsonToSave, (success) =>
            {
                if (success) Debug.Log("Hintergrund-Upload erfolgreich.");
                else Debug.LogWarning("Hintergrund-Upload fehlgeschlagen (vielleicht offline?). Macht nichts, lokal ist sicher.");
            }));
        }
    }

    // CUSTOM COROUTINE
    private IEnumerator AutoSaveLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(autoSaveInterval);

            // Bedingung: Speichern nur wenn wir eingeloggt sind
            // und wenn wir etwas zum Speichern haben (nicht leeres Brett)
            bool canSave = !string.IsNullOrEmpty(NetworkManager.Instance.CurrentAuthToken);
            bool hasObjects = boardObjectController.GetAllBoardObjects().Count > 0;

            if (enableAutoSave && canSave && hasObjects)
            {
                SaveCurrentSession();
            }
        }
    }

    public void SetCurrentSession(string guid, string name)
    {
        _currentSaveGUID = guid;
        _currentSaveName = name;
    }

    // LOAD 
    public void LoadBoardState(string fileName)
    {
        string filePath = GetSaveFilePath(fileName);
        if (filePath != null && File.Exists(filePath))
        {
            Debug.Log($"Lade von: {filePath}");

            boardObjectController.ClearAll();
            string content = File.ReadAllText(filePath);
            RestoreBoardFromContent(content);
        }
        else
        {
            Debug.LogError($"Datei nicht gefunden: {filePath}");
        }

        // --- Multiplayer Connect Hook ---
        if (RealtimeManager.Instance != null)
        {
            RealtimeManager.Instance.ConnectToSession(_currentSaveGUID);
        }
    }

    public List<LocalSaveMeta> GetAllSaveFiles()
    {
        DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);
        if (!di.Exists)
        {
            di.Create();
        }

        FileInfo[] files = di.GetFiles("*.json");
        List<LocalSaveMeta> metaList = new List<LocalSaveMeta>();
        
        foreach (FileInfo f in files)
        {
            try
            {
                string encryptedContent = File.ReadAllText(f.FullName);
                string jsonContent = encryptedContent;
                
                //null-check für multiplayer
                if (NetworkManager.Instance != null && NetworkManager.Instance.EncryptionKey != null)
                {
                    try
                    {
                        // Wir versuchen zu entschlüsseln
                        jsonContent = CryptoManager.Decrypt(encryptedContent, NetworkManager.Instance.EncryptionKey);
                    }
                    catch
                    {
                        // Falls Entschlüsselung fehlschlägt (falscher Key oder Datei defekt), nutzen wir den Rohinhalt
                        // Das verhindert, dass die Liste komplett crasht
                    }
                }

                // Wir parsen das JSON (egal ob entschlüsselt oder Klartext)
                SaveData data = JsonUtility.FromJson<SaveData>(jsonContent);

                if (data != null)
                {
                    LocalSaveMeta meta = new LocalSaveMeta();

                    // Dateiname OHNE Endung (z.B. "a1b2...")
                    meta.fileName = Path.GetFileNameWithoutExtension(f.Name);

                    // Name aus dem JSON übernehmen, falls vorhanden
                    if (!string.IsNullOrEmpty(data.saveName))
                    {
                        meta.displayName = data.saveName;
                    }
                    // Falls kein Name vorhanden ist, nennen wir es "AutoSave"
                    else
                    {
                        meta.displayName = "AutoSave";
                    }

                    meta.lastModified = data.lastModified;
                    meta.fullPath = f.FullName;
                    metaList.Add(meta);
                }
            }
            catch
            {
                Debug.LogWarning($"Konnte Datei nicht lesen (falsches Passwort oder defekt): {f.Name}");
            }
        }
        return metaList;
    }

    public void DeleteSaveFile(string guid)
    {
        // 1. Lokal löschen
        string filePath = GetSaveFilePath(guid);
        if (filePath != null && File.Exists(filePath))
        {
            File.Delete(filePath);
            OnFileListChanged?.Invoke();
        }

        // 2. Cloud löschen
        if (enableCloudSync)
        {
            StartCoroutine(NetworkManager.Instance.DeleteCloudSave(guid, (success) =>
            {
                if (!success) Debug.LogWarning("Konnte Cloud-Save nicht löschen");
            }));
        }

        // --- State Management ---
        // Wenn die aktuell offene Sitzung gelöscht wird, lösen wir sie auf
        if (guid == _currentSaveGUID)
        {
            Debug.Log("Aktuell offene Sitzung wurde gelöscht. Setze Status zurück.");
            _currentSaveGUID = null;
            _currentSaveName = null;
        }
    }

    // --- HELPER ---

    // Baut den Pfad zur Speicherdatei und liefert null, wenn er außerhalb des Speicherordners liegen würde
    private static string GetSaveFilePath(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        string baseDir = Path.GetFullPath(Application.persistentDataPath);
        string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(baseDir, name + ".json"));
        return fullPath.StartsWith(prefix, StringComparison.Ordinal) ? fullPath : null;
    }

    private void ApplyDataToObject(GameObject obj, BoardObjectData data)
    {
        obj.name = data.objectName;
        ColoredTag[] colorableParts = obj.GetComponentsInChildren<ColoredTag>();
        foreach (var part in colorableParts)
        {
            part.GetComponent<Renderer>().material.color = data.color;
        }
        // Text beim Spawnen aktualisieren
        TMPro.TextMeshProUGUI label = obj.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        if (label != null)
        {
            label.text = data.objectName;
        }
    }

    private SaveData CreateSaveDataFromBoard()
    {
        SaveData data = new SaveData();
        List<BoardObject> objects = boardObjectController.GetAllBoardObjects();

        foreach (BoardObject obj in objects)
        {
            obj.Data.position = obj.transform.position;
            obj.Data.rotation = obj.transform.rotation;
            obj.Data.scale = obj.transform.localScale;

            data.allObjectData.Add(obj.Data);
        }
        return data;
    }

    // --- Laden direkt aus JSON-String (für Online-Maps) ---
    public void LoadBoardStateFromJson(string jsonContent)
    {
        Debug.Log("Lade Brett aus Cloud-Daten...");

        RestoreBoardFromContent(jsonContent);

        // Metadaten (Name, GUID) werden im UIController gesetzt, wo wir den Kontext haben
    }

    private void RestoreBoardFromContent(string rawContent)
    {
        // 1. ENTSCHLÜSSELN
        // Wir versuchen erst, es als Geheimtext zu lesen
        string jsonData = rawContent;

        if (NetworkManager.Instance.EncryptionKey != null)
        {
            try
            {
                // Versuch: Entschlüsselung mit User-Key
                jsonData = CryptoManager.Decrypt(rawContent, NetworkManager.Instance.EncryptionKey);
            }
            catch (Exception)
            {
                // Wenn Entschlüsselung fehlschlägt, ist es wohl Klartext (Fallback für alte Saves oder Multiplayer-Files)
                Debug.LogWarning("Entschlüsselung fehlgeschlagen oder nicht nötig. Versuche Klartext.");
                jsonData = rawContent;
            }
        }

        // 2. JSON PARSEN
        SaveData data = null;
        try
        {
            data = JsonUtility.FromJson<SaveData>(jsonData);
        }
        catch (Exception e)
        {
            Debug.LogError("JSON Parsing fehlgeschlagen: " + e.Message);
            return;
        }

        if (data == null) return;


        // --- TOTAL SYNC CLEAN (Nur wenn wir HOST sind) ---
        if (NetworkManager.Instance.IsMultiplayer && NetworkManager.Instance.IsHost)
        {
            // Wir senden einen Reset-Befehl an alle.
            // Da wir selbst Host sind, ignorieren wir das eigene Signal, aber die Clients 
            // empfangen es ("OnRemoteClearBoard") und löschen ihr Brett.
            RealtimeManager.Instance.SendClearBoard();
        }
        

        boardObjectController.ClearAll();

        // 3. METADATEN SICHERN
        if (!NetworkManager.Instance.IsMultiplayer)
        {
            _currentSaveGUID = data.guid;
            _currentSaveName = data.saveName;
        }
        else
        {
            _currentSaveName = data.saveName;
        }

        // 4. OBJEKTE SPAWNEN
        foreach (var savedObject in data.allObjectData)
        {
            GameObject prefab = objectDatabase.GetPrefabById(savedObject.prefabId);
            if (prefab != null)
            {
                GameObject newObj = Instantiate(prefab, savedObject.position, savedObject.rotation);
                newObj.transform.localScale = savedObject.scale;
                newObj.AddComponent<BoardObject>().Data = savedObject;

                // Component-Checks
                if (newObj.GetComponent<Selectable>() == null) newObj.AddComponent<Selectable>();

                // Apply Data (Name/Farbe)
                ApplyDataToObject(newObj, savedObject);

                // --- SEILE WIEDERHERSTELLEN ---
                ProceduralRope rope = newObj.GetComponent<ProceduralRope>();
                if (rope != null && savedObject.ropePoints != null && savedObject.ropePoints.Count > 0)
                {
                    rope.UpdatePoints(savedObject.ropePoints);

                    // --- Pfosten auch beim Client erstellen ---
                    if (polePrefab != null)
                    {
                        foreach (Vector3 point in savedObject.ropePoints)
                        {
                            // Point kommt auf Kopfhöhe. Bei -1.05 sitzt die Seilverankerung im Pfosten.
                            Vector3 polePos = point - new Vector3(0, 1.05f, 0);

                            GameObject newPole = Instantiate(polePrefab, newObj.transform.TransformPoint(polePos), Quaternion.identity);
                            newPole.transform.SetParent(newObj.transform);
                        }
                    }
                }
                // -------------------------------------------

                boardObjectController.RegisterObject(newObj, savedObject);

                // WICHTIG: Hier brauchen wir KEINE RPCs mehr!
                // Nur strikt: Wenn wir Host sind, schicken wir Spawn-Events raus,
                // damit die Clients die Objekte auch erstellen.
                if (NetworkManager.Instance.IsMultiplayer && NetworkManager.Instance.IsHost && RealtimeManager.Instance != null)
                {
                    // 1. Daten in einen String verwandeln (JSON)
                    string jsonPayload = JsonUtility.ToJson(savedObject);

                    // 2. Über den RealtimeManager an den Raum schicken
                    RealtimeManager.Instance.SendSpawnUpdate(jsonPayload);
                }
            }
        }

        Debug.Log("Brett erfolgreich wiederhergestellt.");
    }


    // --- GETTER/SETTER FÜR UI ---
    public string GetCurrentSaveName() => _currentSaveName;

    public void UpdateCurrentSaveName(string newName)
    {
        _currentSaveName = newName;
    }

    // Hook nach Laden einer Datei:
    public void SetCurrentSessionID(string guid, string name)
    {
        _currentSaveGUID = guid;
        _currentSaveName = name;
    }
    /// <summary>
    /// Holt alle Spielstände aus der Cloud, vergleicht sie mit den lokalen 
    /// und aktualisiert beide Seiten (Neueste gewinnt).
    /// </summary>
    public void SyncAllSaves()
    {
        Debug.Log("Starte Synchronisation...");

        // 1. Cloud-Daten besorgen (Liste der Meta-Daten)
        StartCoroutine(NetworkManager.Instance.GetCloudSaves((cloudList) =>
        {
            if (cloudList == null)
            {
                Debug.LogError("Sync fehlgeschlagen: Konnte Cloud-Liste nicht holen.");
                return;
            }

            // 2. Lokale Daten besorgen (wir brauchen die Pfade & Timestamps)
            List<LocalSaveMeta> localFiles = GetAllLocalSavesWithMetadata();

            // 3. Den Abgleich starten
            PerformSync(localFiles, cloudList);
        }));
    }

    private void PerformSync(List<LocalSaveMeta> localFiles, List<CloudSaveMeta> cloudFiles)
    {
        // Wir brauchen schnellen Zugriff, also nutzen wir Dictionaries (GUID als Key)
        Dictionary<string, LocalSaveMeta> localDict = localFiles.ToDictionary(x => x.fileName, x => x);
        Dictionary<string, CloudSaveMeta> cloudDict = cloudFiles.ToDictionary(x => x.guid, x => x);

        // --- SCHRITT 1: Alle LOKALEN Dateien prüfen (Uploads & Vergleiche) ---
        foreach (var local in localFiles)
        {
            if (cloudDict.ContainsKey(local.fileName))
            {
                // Datei existiert in BEIDEN Welten -> Wer ist neuer?
                CloudSaveMeta cloudMeta = cloudDict[local.fileName];

                
                if (local.lastModified > cloudMeta.last_modified)
                {
                    // LOKAL IST NEUER -> UPLOAD (PUT)
                    Debug.Log($"Lokal ist neuer ({local.displayName}). Lade hoch...");

                    // Inhalt lesen und hochladen
                    string content = File.ReadAllText(local.fullPath);
                    StartCoroutine(NetworkManager.Instance.UploadSaveGame(
                        local.fileName, 
                        local.lastModified, 
                        local.displayName, 
                        content, 
                        (s) => { /* Fertig */ }
                    ));
                }
                else if (cloudMeta.last_modified > local.lastModified)
                {
                    // CLOUD IST NEUER -> DOWNLOAD (GET)
                    Debug.Log($"Cloud ist neuer ({cloudMeta.save_name}). Lade herunter...");
                    DownloadAndSaveToDisk(cloudMeta.guid);
                }
                else
                {
                    // GLEICHER STAND -> NICHTSTUN
                     Debug.Log($"Synchron ({local.displayName}). Nichts zu tun.");
                }
            }
            else
            {
                // Datei existiert NUR LOKAL -> UPLOAD (PUT)
                // Das passiert z.B. nach einem Fresh Install
                Debug.Log($"Nur Lokal vorhanden ({local.displayName}). Lade hoch...");
                
                string content = File.ReadAllText(local.fullPath);
                StartCoroutine(NetworkManager.Instance.UploadSaveGame(
                    local.fileName, 
                    local.lastModified, 
                    local.displayName, 
                    content, 
                    (s) => { /* Fertig */ }
                ));
            }
        }

        // --- SCHRITT 2: Alle CLOUD Dateien prüfen (Downloads) ---
        // Wir gehen durch die Cloud und kümmern uns nur um das, was fehlt.
        foreach (var cloud in cloudFiles)
        {
            // Existiert die Datei lokal? Wenn nein -> Download!
            if (!localDict.ContainsKey(cloud.guid))
            {
                Debug.Log($"Nur Cloud vorhanden ({cloud.save_name}). Lade herunter...");
                DownloadAndSaveToDisk(cloud.guid);
            }
        }
    }

    // Kleiner Helfer: Holt die Datei von der Cloud und schreibt sie ins Dateisystem
    private void DownloadAndSaveToDisk(string guid)
    {
        StartCoroutine(NetworkManager.Instance.LoadCloudSaveContent(guid, (jsonContent) =>
        {
            if (!string.IsNullOrEmpty(jsonContent))
            {
                string path = GetSaveFilePath(guid);
                if (path == null)
                {
                    Debug.LogWarning($"Ungültige Cloud-ID, Datei wird nicht geschrieben: {guid}");
                    return;
                }
                File.WriteAllText(path, jsonContent);
                Debug.Log($"Datei aus Cloud auf Festplatte geschrieben: {guid}");
                
                // Liste im UI aktualisieren, damit der neue Save sofort sichtbar ist
                OnFileListChanged?.Invoke(); 
            }
        }));
    }

    // Eine erweiterte Version von GetAllSaveFiles, die die Logik für den Sync enthält
    private List<LocalSaveMeta> GetAllLocalSavesWithMetadata()
    {
        DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);
        if (!di.Exists) di.Create(); // Wir erstellen den Ordner, falls er fehlt

        List<LocalSaveMeta> metaList = new List<LocalSaveMeta>();

        if (NetworkManager.Instance == null)
        {
            Debug.LogError("NetworkManager fehlt!");
        }
        else if (NetworkManager.Instance.EncryptionKey == null)
        {
            Debug.LogError("KEIN VERSCHLÜSSELUNGS-KEY VORHANDEN! Hast du dich eingeloggt?");
        }
        else
        {
            Debug.Log("Encryption Key ist vorhanden.");
        }


        foreach (var f in di.GetFiles("*.json"))
        {
            // WICHTIG: Stille Fehlerbehandlung für Multiplayer
            try
            {
                string encryptedContent = File.ReadAllText(f.FullName);
                string jsonContent = encryptedContent;

                // Prüfen, ob die Datei verschlüsselt ist (kein Klartext-JSON)
                bool isEncrypted = !encryptedContent.Trim().StartsWith("{");
                if (NetworkManager.Instance.EncryptionKey != null)
                {
                    try
                    {
                        jsonContent = CryptoManager.Decrypt(encryptedContent, NetworkManager.Instance.EncryptionKey);
                    }
                    catch (Exception e)
                    {
                        // Fehler zeigen, damit wir sehen, ob der Key falsch ist!
                        Debug.LogError($"Entschlüsselung fehlgeschlagen bei {f.Name}: {e.Message}");

                        // Falls Entschlüsselung fehlschlägt, versuchen wir Klartext zu lesen (falls Legacy/Multi)
                        if (isEncrypted)
                        {
                            // Wenn es verschlüsselt ist, aber nicht entschlüsselt werden kann -> überspringen
                            continue;
                        }
                    }
                }
                else if (isEncrypted)
                {
                    // Datei ist verschlüsselt, aber wir haben keinen Key
                    Debug.LogError($"Datei {f.Name} ist verschlüsselt, aber wir haben keinen Key!");
                    continue;
                }

                SaveData data = JsonUtility.FromJson<SaveData>(jsonContent); // Wir lesen aus der Variable jsonContent

                if (data != null)
                {
                    metaList.Add(new LocalSaveMeta()
                    {
                        fileName = Path.GetFileNameWithoutExtension(f.Name),
                        displayName = !string.IsNullOrEmpty(data.saveName) ? data.saveName : f.Name,
                        lastModified = data.lastModified,
                        fullPath = f.FullName
                    });
                }
            }
            catch (Exception e)
            {
                // Datei ist evtl. verschlüsselt oder defekt -> ignorieren
                Debug.LogWarning($"Fehler beim Verarbeiten von {f.Name}: {e.Message}");
            }
            
        }
        return metaList;
    }
}

// Hilfsklasse für die Synchronisation
public class LocalSaveMeta
{
    public string fileName;
    public string displayName;
    public long lastModified;
    public string fullPath;
}
