using UnityEngine;
using TMPro;

public class LocalizedText : MonoBehaviour
{
    // Der Übersetzungsschlüssel
    public string key;

    void Start()
    {
        UpdateText();
        // Abonnieren, um bei Sprachänderung aktualisiert zu werden
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged += UpdateText;
        }
    }

    void OnDestroy()
    {
        // Wichtig: Vom Event abmelden, um Fehler beim Szenenwechsel zu vermeiden
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= UpdateText;
        }
    }

    public void UpdateText()
    {
        if (LocalizationManager.Instance != null)
        {
            // Den Text aus dem Manager holen
            string translatedText = LocalizationManager.Instance.GetTranslation(key);
            
            // In dieses Textfeld schreiben
            GetComponent<TMP_Text>().text = translatedText;
        }
    }
    
    // Den Text per Code ändern (hilfreich für den Editor-Button)
    public void SetKey(string newKey)
    {
        key = newKey;
        UpdateText();
    }
}
