using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;

public class MainMenuUI : MonoBehaviour
{
    [Header("Panels")]
    public GameObject selectionPanel;
    public GameObject multiplayerPanel;
    public GameObject settingsPanel;
    public GameObject buttonGroup;

    [Header("Multiplayer Inputs")]
    public TMP_InputField joinInput;

    [Header("Buttons (zum Sperren)")]
    public Button btnSolo;
    public Button btnHost;
    public Button btnJoin;
    public TMP_Text licenseStatusText; // Optional: Ein Text, der "PRO"/"GAST" anzeigt

    void Start()
    {
        ShowSelection();
        UpdateLicenseUI();
    }

    void UpdateLicenseUI()
    {
        // Wir fragen den NetworkManager nach dem Status
        bool isPro = NetworkManager.Instance.IsLicenseActive;

        // Solo & Host sperren, wenn nicht Pro
        if (btnSolo != null) btnSolo.interactable = isPro;
        if (btnHost != null) btnHost.interactable = isPro;

        // Beitreten bleibt IMMER offen
        if (btnJoin != null) btnJoin.interactable = true;

        // Visuelles Feedback
        if (licenseStatusText != null)
        {
            if (isPro)
            {
                licenseStatusText.text = "Status: PRO (Aktiv)";
                licenseStatusText.color = Color.green;
            }
            else
            {
                licenseStatusText.text = "Status: GAST (Nur Beitreten)";
                licenseStatusText.color = Color.yellow;
            }
        }
    }

    // Vom Hauptbuttons aufgerufen
    public void ShowSelection()
    {
        selectionPanel.SetActive(true);
        buttonGroup.SetActive(true);
        multiplayerPanel.SetActive(false);
        settingsPanel.SetActive(false);
    }

    // Vom "Multiplayer"-Button aufgerufen
    public void OnClick_OpenMultiplayer()
    {
        buttonGroup.SetActive(false);
        multiplayerPanel.SetActive(true);
    }

    public void OnClick_OpenSettings()
    {
        settingsPanel.SetActive(true); // sichtbar machen 
        Debug.Log("SettingsPanel geöffnet");
    }

    // Solo-Spiel starten
    public void OnClick_StartSolo()
    {
        if (CheckLicense())
        {
            NetworkManager.Instance.IsMultiplayer = false;
            NetworkManager.Instance.TargetSessionGUID = Guid.NewGuid().ToString();
            NetworkManager.Instance.IsHost = true;
            SceneManager.LoadScene("SampleScene");
        }
    }

    // Multiplayer-Raum erstellen
    public void OnClick_HostGame()
    {
        if (CheckLicense())
        {
            NetworkManager.Instance.IsMultiplayer = true;
            NetworkManager.Instance.IsHost = true;
            string randomCode = GenerateRoomCode(); // Zufälligen Code statt Username

            NetworkManager.Instance.TargetSessionGUID = randomCode;
            SceneManager.LoadScene("SampleScene");
        }
    }

    // Multiplayer-Raum beitreten
    public void OnClick_JoinGame()
    {
        if (CheckLicense())
        {
            string roomId = joinInput.text.Trim();
            if (string.IsNullOrEmpty(roomId) || roomId.Length < 6) 
                return;

            StartCoroutine(NetworkManager.Instance.CheckRoomExists(roomId, (exists) =>
            {
                if (exists)
                {
                    // Raum gefunden -> Eintreten
                    NetworkManager.Instance.IsMultiplayer = true;
                    NetworkManager.Instance.IsHost = false;
                    NetworkManager.Instance.TargetSessionGUID = roomId; // Zeigt auf den existierenden Raum
                    SceneManager.LoadScene("SampleScene");
                }
                else
                {
                    Debug.LogError("Raum nicht gefunden!");
                }
            }));
        }
    }


    public void OnClick_Quit()
    {
#if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
#else
        Application.Quit();
#endif
    }

    private string GenerateRoomCode()
    {
        // Generiert einen kurzen Code (6 Zeichen) aus einer GUID
        return System.Guid.NewGuid().ToString().Substring(0, 6).ToUpper();
    }

    // Methode für den Button Upgrade(Kaufen)
    public void OnClick_BuySubscription()
    {
        // Starte Checkout Session mit der VariantenID
        StartCoroutine(NetworkManager.Instance.CreateCheckoutSession("YOUR_VARIANT_ID", (url) =>
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Browser öffnen
                Application.OpenURL(url);
            }
        }));
    }

    // Lizenzprüfung für kritische Aktionen bevor Szenenwechsel erfolgt
    bool CheckLicense()
    {
        if (NetworkManager.Instance.IsLicenseActive)
        {
            return true;
        }

        // Normalerweise sperren wir die Buttons vorher aber zur Sicherheit bushaltend
        Debug.Log("Lizenz abgelaufen! Aktion abgelehnt");
        return false;
    }
}
