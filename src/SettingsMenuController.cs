using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class SettingsMenuController : MonoBehaviour
{
    [Header("UI Elemente")]
    public Toggle autoSaveToggle;
    public TMP_Dropdown languageDropdown; // das ist das auswahlmenü oben auf der status leiste
    public TMP_Text licenseInfoText; // stellt infos bereit hier um die gültigkeit der lizenz
    public Toggle cloudSyncToggle;
    public Toggle controlTipsToggle;

    // Liste der verfügbaren Sprachcodes in der Reihenfolge des Dropdowns
    // WICHTIG: Die Reihenfolge hier muss exakt zur Reihenfolge im Dropdown im Unity Editor passen! dh DE und EN an stelle 0 und 1 etc stark abhängig von MainDigitalBoad
    private List<string> _languageCodes = new List<string> { "en", "de", "fr", "es", "it" };

    // wird ausgeführt wenn settingspanel ordnungsgemäß geöffnet
    void OnEnable()
    {
        try 
        {
            RefreshUI();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Fehler im SettingsMenu: {e.Message}\n{e.StackTrace}");
        }
    }

    void Update()
    {
        // Allgemeines Menü Schließen, falls einzelne ALT F4 esc bestätigung nicht registriert wird 
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClick_Close();
        }
    }

    // aktualisiert des Menü
    void RefreshUI()
    {
        // automatische Speicherung ein oder aus
        bool isAutoSave = PlayerPrefs.GetInt("AutoSave", 1) == 1;

        // checkt zusätzlich nochmal die savemanager einstellung
        SaveLoadManager slManager = FindObjectOfType<SaveLoadManager>();
        if (slManager != null)
        {
            isAutoSave = slManager.enableAutoSave;
        }

        if (autoSaveToggle != null)
        {
            autoSaveToggle.isOn = isAutoSave;
        }

        // cloud Synchonization ein oder aus
        bool isCloudSync = PlayerPrefs.GetInt("CloudSync", 1) == 1;
        if (cloudSyncToggle != null)
        {
            cloudSyncToggle.SetIsOnWithoutNotify(isCloudSync);
        }
        
        // Steuerungshinweise anzeigen oder nicht
        bool showControlTips = PlayerPrefs.GetInt("ControlTips", 1) == 1;
        if (controlTipsToggle != null)
        {
            controlTipsToggle.SetIsOnWithoutNotify(showControlTips);
        }    

        // Sprache
        if (LocalizationManager.Instance != null && languageDropdown != null)
        {
            string current = LocalizationManager.Instance.GetCurrentLanguage();
            int index = _languageCodes.IndexOf(current);
            // wenn Sprache nicht in der Liste ist, nimm Index 0
            languageDropdown.value = index != -1 ? index : 0; 
        }   

        // Lizenzinfo aktualisieren
        UpdateLicenseInfoText();
    }

    public void OnControlTipsToggled(bool isOn)
    {
        PlayerPrefs.SetInt("ControlTips", isOn ? 1 : 0);
        PlayerPrefs.Save();

        UIManager ui = FindObjectOfType<UIManager>();
        if (ui != null)
        {
            ui.UpdateInstructions();
        }
    }

    public void OnCloudSyncToggled(bool isOn)
    {
        PlayerPrefs.SetInt("CloudSync", isOn ? 1 : 0);
        PlayerPrefs.Save();

        SaveLoadManager slManager = FindObjectOfType<SaveLoadManager>();
        if (slManager != null)
        {
            slManager.enableCloudSync = isOn;
            if (isOn) slManager.SyncAllSaves(); // Wenn eingeschaltet, direkt abgleichen
        }
    }

    void UpdateLicenseInfoText()
    {
        if (licenseInfoText != null)
        {
            // Basis-Text holen (z.B. "License valid until: " / "Lizenz gültig bis: ")
            string label = "License valid until:"; // Fallback
            if (LocalizationManager.Instance != null)
            {
                label = LocalizationManager.Instance.GetTranslation("text_license_expiration_date");
            }

            string dateInfo = "unknown";
            if (NetworkManager.Instance != null)
            {
                dateInfo = string.IsNullOrEmpty(NetworkManager.Instance.LicenseExpirationDate)
                    ? "unknown"
                    : NetworkManager.Instance.LicenseExpirationDate;
            }

            licenseInfoText.text = label + dateInfo;
        }
    }

    // Methode für Auto-Save Toggle (OnValueChanged im Editor verknüpfen)
    public void OnAutoSaveToggled(bool isOn)
    {
        PlayerPrefs.SetInt("AutoSave", isOn ? 1 : 0);
        PlayerPrefs.Save();

        SaveLoadManager slManager = FindObjectOfType<SaveLoadManager>();
        if (slManager != null)
        {
            slManager.enableAutoSave = isOn;
        }
    }

    // Methode für Language Dropdown (OnValueChanged im Editor verknüpfen)
    public void OnLanguageChanged(int index)
    {
        if (index >= 0 && index < _languageCodes.Count)
        {
            string newCode = _languageCodes[index];
            if (LocalizationManager.Instance != null)
            {
                LocalizationManager.Instance.SetLanguage(newCode);

                // Text muss explizit aktualisiert werden, da beim SetLanguage 
                // der Event feuert, aber diese UI nicht onDestroy hat
                UpdateLicenseInfoText();
            }
        }
    }

    public void OnClick_Close()
    {
        // Settings-Panel schließen
        gameObject.SetActive(false);
    }
}
