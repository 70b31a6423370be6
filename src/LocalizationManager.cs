/*
 * Keeps one translation table for the whole app: the first instance becomes the static Instance
 * and survives scene loads, while later copies destroy themselves. The language code comes from
 * PlayerPrefs and defaults to "en". It names a JSON TextAsset under Resources/Localization whose
 * items list fills the table. SetLanguage stores the new code, reloads the table and raises
 * OnLanguageChanged so subscribers can refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance;
    
    private Dictionary<string, string> _localizedText;
    private string _currentLanguage;

    // Ereignis, das an alle Text-Komponenten gesendet wird
    public System.Action OnLanguageChanged;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // Gespeicherte Sprache laden (Standard: Englisch -> "en")
            _currentLanguage = PlayerPrefs.GetString("Language", "en"); 
            LoadLocalizedText(_currentLanguage);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void SetLanguage(string langCode)
    {
        _currentLanguage = langCode;
        // The code is saved before loading, so it is used on the next start even when no file
        // exists for it.
        PlayerPrefs.SetString("Language", langCode);
        LoadLocalizedText(langCode);
        
        // Alle an eine Änderung angehängten UI-Texte benachrichtigen
        OnLanguageChanged?.Invoke();
    }

    public string GetCurrentLanguage()
    {
        return _currentLanguage;
    }

    public string GetTranslation(string key)
    {
        if (_localizedText != null && _localizedText.ContainsKey(key))
        {
            return _localizedText[key];
        }
        return key; // Gibt den Schlüssel selbst zurück, falls die Übersetzung fehlt
    }

    private void LoadLocalizedText(string langCode)
    {
        // The table is replaced before loading, so a missing file leaves it empty and every lookup
        // then falls back to its key.
        _localizedText = new Dictionary<string, string>();
        // Die JSON-Datei liegt im Ordner Assets/Resources/Localization/en.json
        TextAsset jsonFile = Resources.Load<TextAsset>("Localization/" + langCode);

        if (jsonFile != null)
        {
            LocalizationData data = JsonUtility.FromJson<LocalizationData>(jsonFile.text);
            foreach (var entry in data.items)
            {
                // Indexer assignment means a key repeated in the file keeps its last value instead
                // of throwing.
                _localizedText[entry.key] = entry.value;
            }
            Debug.Log("Sprache geladen: " + langCode);
        }
        else
        {
            Debug.LogError("Sprachdatei nicht gefunden: " + langCode);
        }
    }

    // Hilfsklassen für die JSON-Sprachdateien
    [System.Serializable]
    public class LocalizationEntry
    {
        public string key;
        public string value;
    }

    [System.Serializable]
    public class LocalizationData
    {
        public List<LocalizationEntry> items;
    }
}
