using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class UIManager : MonoBehaviour
{

    [Header("Manager-Skripte")]
    public CreationManager creationManager;
    public BoardObjectController boardObjectController;
    public PreviewController previewController;
    public ObjectDatabase objectDatabase;
    public CustomColorPicker customColorPicker;
    public SaveLoadManager saveLoadManager;
    public RopePlacer ropePlacer;
    public SelectionManager selectionManager;

    [Header("UI Panels")]
    public GameObject mainMenuPanel;
    public GameObject propertiesPanel;
    public GameObject[] actionButtons;

    [Header("UI Elemente (Properties Panel)")]
    public TMP_Text propertiesTitle;
    public TMP_InputField propertiesNameField;
    public GameObject openMainMenuButton;
    public GameObject usedColorButtonPrefab;   // Prefab für Farb-Button
    public Transform usedColorContainer;     // Container im Scroll View
    public GameObject colorPickerGroup;
    
    [Header("Save/Load UI")]
    public GameObject saveLoadPanel;
    public TMP_Text saveLoadTitle;
    public TMP_InputField saveLoadInput;
    public Transform saveListContainer;
    public GameObject saveSlotPrefab;
    public UnityEngine.UI.Button confirmButton; 
    public TMP_Text confirmButtonText; 

    [Header("Options UI")]
    public GameObject settingsPanel;

    [Header("Multiplayer UI")]
    public TMP_Text roomIdText;
    
    [Header("Backdrop")]
    public GameObject backdrop;

    [Header("Instructions")]
    public TMP_Text instructionText; // Das Textfeld, in dem stehen soll
    public GameObject instructionContainer; // Child von Text und das Baground enthält
    
    // --- INTERNAL ---
    private bool _isEditing = false;
    private GameObject _currentlyEditingObject = null;

    //internals for SaveLoad
    private bool _isSaveMode = false; 
    private string _selectedFileGUID; 

    //internals for onBackdropClick
    private string _originalName;
    private Color _originalColor;
    private LocalizedText _instructionLocComponent;
    private string _currentInstructionKey = "";
    
    // Zentrale Liste für flexibles Ein- und Ausschalten
    private List<GameObject> _allPanels;

    void Start()
    {
        // Initialisiere die Liste aller steuerbaren Panels
        _allPanels = new List<GameObject> 
        {
            mainMenuPanel, 
            propertiesPanel, 
            saveLoadPanel, 
            settingsPanel
        };
        
        // Stelle sicher, dass am Start alles zu ist
        CloseAllPanelsExcept(null);
        
        if (backdrop != null) backdrop.SetActive(false);
        if (saveLoadManager != null)
        {
            // Registriere UIManager für den Refresh-Event
            saveLoadManager.OnFileListChanged += HandleFileListChanged;
        }


        // Multiplayer UI initialisieren
        if (NetworkManager.Instance != null && NetworkManager.Instance.IsMultiplayer)
        {
            // 2. Schalte das Textfeld sichtbar
            roomIdText.gameObject.SetActive(true);
            
            // 3. Setze den Text
            // Wir nehmen einfach die GUID, die wir beim Login/Erstellen bekommen haben.
            // WICHTIG: Diese Variable muss im NetworkManager öffentlich sein!
            roomIdText.text = NetworkManager.Instance.TargetSessionGUID;
        }
        else
        {
            // Im Offline-Modus verstecken wir es sicherheitshalber
            if (roomIdText != null) roomIdText.gameObject.SetActive(false);
        }
    // Instruction Text initialisieren
        if (instructionText != null)
        {
            _instructionLocComponent = instructionText.GetComponent<LocalizedText>();
        }
    }

    void Update()
    {
        UpdateInstructions();

        if (Input.GetKeyDown(KeyCode.Escape)) // Escape-Taste
        {
            if (propertiesPanel.activeInHierarchy) 
            {
                OnClick_Cancel();
                return;
            }
            if (saveLoadPanel.activeInHierarchy) 
            {
                OnClick_CancelSaveLoad();
                return;
            }
        }
    }

    /// <summary>
    /// Die zentrale Methode zur Verwaltung der Sichtbarkeit des Backdrops.
    /// Deaktiviert alle Panels, außer dem optional übergebenen.
    /// </summary>
    /// <param name="panelToOpen">Das Panel, das offen bleiben soll.</param>
    private void CloseAllPanelsExcept(GameObject panelToOpen)
    {
        // Deaktivieren alle Panels
        foreach (GameObject panel in _allPanels)
        {
            if (panel != null && panel != panelToOpen)
            {
                panel.SetActive(false);
            }
        }
        if (backdrop != null)
        {
            // Backdrop ist aktiv, wenn ein Panel geöffnet wird
            backdrop.SetActive(panelToOpen != null);
        }
    }


    public void UpdateInstructions(){
         if (instructionText == null || _instructionLocComponent == null || PlayerPrefs.GetInt("ControlTips", 1) == 0)
        {
            if(instructionText != null && instructionText.gameObject.activeSelf) instructionText.gameObject.SetActive(false);
            if(instructionContainer != null && instructionContainer.activeSelf) instructionContainer.SetActive(false);
            return;
        }

        if (settingsPanel.activeInHierarchy || saveLoadPanel.activeInHierarchy || 
            propertiesPanel.activeInHierarchy || mainMenuPanel.activeInHierarchy)
        {   
            instructionText.gameObject.SetActive(false);
            if(instructionContainer != null) instructionContainer.SetActive(false);
            return;
        }
        else
        {
            if(!instructionText.gameObject.activeSelf) instructionText.gameObject.SetActive(true);
            if(instructionContainer != null && !instructionContainer.activeSelf) instructionContainer.SetActive(true);
        }

        string desiredKey = "text_instructions_basic";

        if (ropePlacer != null && ropePlacer.IsDrawing)
        {
            desiredKey = "text_instructions_rope";
        }
        else if (creationManager != null && creationManager.isPendingPlacement)
        {
            desiredKey = "text_instructions_creation";
        }
        else if (selectionManager != null && selectionManager.SelectedObject != null)
        {
            desiredKey = "text_instructions_selected";
        }
        if (desiredKey != _currentInstructionKey)
        {
            _instructionLocComponent.SetKey(desiredKey);
            _currentInstructionKey = desiredKey;
        }
    }

    // --- SETTINGS ---
    public void OnClick_OpenSettings()
    {
        CloseAllPanelsExcept(settingsPanel);
        settingsPanel.SetActive(true);
    }


    // --- PRIVATE HELPER METHODEN ---

    /// <summary>
    /// Konfiguriert das UI-Panel für eine NEUE Erstellung.
    /// </summary>
    private void OpenPanelForCreation(BoardObjectData blueprint)
    {
        _isEditing = false;

        openMainMenuButton.SetActive(false);
        
        foreach (GameObject actionButton in actionButtons)
            {
                if (actionButton!=null)
                {
                    actionButton.SetActive(false);
                }
            }

        propertiesPanel.SetActive(true);
        LocalizedText locComponent = propertiesTitle.GetComponent<LocalizedText>();
        if (locComponent != null) locComponent.SetKey("text_properties_panel_1_v1");

        // Name und Farbe aus dem Blueprint holen
        // LOKALISIERUNGS-LOGIK: 
        // statt blueprint.objectName direkt zu zeigen,
        // holen wir die lokalisierte Version aus der Datenbank
        if (LocalizationManager.Instance != null)
        {
            // Wir holen "Standard" (oder was auch immer in der JSON für diesen ID steht)
            string localizedName = LocalizationManager.Instance.GetTranslation("default_object_name");
            
            // Setze das Textfeld auf diesen name
            propertiesNameField.text = localizedName;
            
            // WICHTIG: Wir setzen auch den Blueprint im Creation Manager auf diesen Namen
            creationManager.SetBlueprintName(localizedName);
            
            // Und den Preview
            if(previewController != null)
                previewController.UpdatePreviewName(localizedName);
        }
        else
        {
            // Fallback (z.B. im Editor ohne LocManager)
            propertiesNameField.text = blueprint.objectName;
        }


        // Prüfen, ob das Objekt eine Farbe hat (z.B. nicht für den TIsch)
        GameObject prefab = objectDatabase.GetPrefabById(blueprint.prefabId);
        if (prefab != null)
        {
            // Ist das Objekt benennbar?
            bool hasName = prefab.GetComponent<Nameable>() != null;
            
            // Ist das Objekt färbbar?
            bool hasColor = prefab.GetComponentInChildren<ColoredTag>() != null;

            // colorPickerGroup ist die neue("einfache") UI
            if (hasColor)
            {
                // populate sets color buttons & custom Colorpicker set to white and 0-values
                colorPickerGroup.SetActive(true);
                PopulateUsedColors();
            }
            else
            {
                colorPickerGroup.SetActive(false);
            }
            // Steuere die Sichtbarkeit der UI-Elemente
            if (hasName)
            {
                propertiesNameField.gameObject.SetActive(true);
            }
            else
            {
                propertiesNameField.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Konfiguriert das UI-Panel zum Bearbeiten eines bestehenden Objekts.
    /// </summary>
    private void OpenPanelForEditing(GameObject objectToEdit)
    {
        _currentlyEditingObject = objectToEdit;
        LocalizedText locComponent = propertiesTitle.GetComponent<LocalizedText>();
        if (locComponent != null) locComponent.SetKey("text_properties_panel_1_v2");

        BoardObject boardObject = _currentlyEditingObject.GetComponent<BoardObject>();
        if (boardObject == null)
        {
            return;
        }

        BoardObjectData data = boardObject.Data;
        _originalName = data.objectName;
        _originalColor = data.color;
        GameObject prefab = objectDatabase.GetPrefabById(data.prefabId);
        if (prefab != null)
        {
            previewController.ShowPreview(prefab, data.color, data.objectName);
        }
        
        propertiesPanel.SetActive(true);
      
        foreach (GameObject actionButton in actionButtons)
        {
            if (actionButton!=null)
            {
                actionButton.SetActive(false);
            }
        }   

        // Objekt mit Namen? Setze Namensfeld + Titel.
        if (_currentlyEditingObject.GetComponent<Nameable>() != null)
        {
            propertiesNameField.gameObject.SetActive(true);
            propertiesNameField.text = data.objectName;
        }
        else
        {
            propertiesNameField.gameObject.SetActive(false);
        }
        // Objekt mit Farbe? Zeige color picker und setze Farbe.
        if (_currentlyEditingObject.GetComponentInChildren<ColoredTag>() != null)
        {
            colorPickerGroup.SetActive(true);
            PopulateUsedColors();   // lädt alle distinct colors
            customColorPicker.SetColor(data.color);
        }
        else
        {
            colorPickerGroup.SetActive(false);
        }

        _isEditing = true;
    }




    private void PopulateUsedColors()
    {
        // 1. Lösche alle alten Buttons
        foreach (Transform t in usedColorContainer)
        {
            Destroy(t.gameObject);
        }

        // 2. Hole distinct colors vom Controller
        List<Color> usedColors = boardObjectController.GetDistinctColorsOnBoard();

        // 3. Erzeuge neue Buttons
        foreach (Color c in usedColors)
        {
            GameObject btnObj = Instantiate(usedColorButtonPrefab, usedColorContainer);
            Image img = btnObj.GetComponent<Image>();
            if (img != null) img.color = c;

            // Button-Klick → Farbe übernehmen
            var btn = btnObj.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.AddListener(() =>
                {
                    OnColorPicked(c);
                    customColorPicker.SetColor(c);   // auch im Picker sichtbar machen
                });
            }
        }
    }

    // --- ÖFFENTLICHE METHODEN (für Buttons) ---

    /// <summary>
    /// Wird vom Haupt-Menu-Button aufgerufen, um die "Menu" Ansicht ein-/auszuschalten.
    /// </summary>
    public void OnClick_ToggleMainMenu()
    {
        bool isOpening = !mainMenuPanel.activeInHierarchy; 
        
        CloseAllPanelsExcept(mainMenuPanel); // Logik aus der Hilfsfunktion
        mainMenuPanel.SetActive(isOpening);

        if (backdrop != null) 
        {
            // Überschreibt den vom Helfer gesetzten Wert, falls der Öffnungsstatus sofort umschaltet
            backdrop.SetActive(isOpening); 
        }
    }

    /// <summary>
    /// Wird von den Menü-Buttons aufgerufen, um eine Erstellung zu starten.
    /// </summary>
    public void OnClick_StartCreation(string prefabId)
    {
        if (ropePlacer != null)
        {
            ropePlacer.CancelDrawing();
        }
        
        // 1. Sage dem CreationManager, dass er ein Blueprint erstellen soll.
        creationManager.StartCreation(prefabId);
        
        // 2. Wähle das Preview-Prefab aus und zeige es an.
        GameObject prefab = objectDatabase.GetPrefabById(prefabId);
        if (prefab != null)
        {
            previewController.ShowPreview(
                prefab, 
                creationManager.currentBlueprint.color,
                creationManager.currentBlueprint.objectName
            );
        }
    
        // 3. Öffne das leere Properties-Panel im 'Erstellungs'-Modus.
        OpenPanelForCreation(creationManager.currentBlueprint);
        mainMenuPanel.SetActive(false);
    }

    // --- METHODEN FÜR EIGENSCHAFTEN-UI (verarbeiten beide Modi) ---

    /// <summary>
    /// Wird vom Namens-Input-Feld aufgerufen (live).
    /// </summary>
    public void OnNameChanged(string newName)
    {
        // Grundsätzlich das Preview aktualisieren
        previewController.UpdatePreviewName(newName);

        if (_isEditing) // Modus ist "Editing"
        {
            // Daten im BoardObject anpassen
            BoardObject boardObject = _currentlyEditingObject.GetComponent<BoardObject>();
            if (boardObject != null) boardObject.Data.objectName = newName;


            

            //  GameObject Namen im Inspector anpassen
            _currentlyEditingObject.name = newName;
            
            // Textfeld auf dem Schild anpassen
            TextMeshProUGUI signageText = _currentlyEditingObject.GetComponentInChildren<TextMeshProUGUI>(true);
            if (signageText != null)
            {
                signageText.text = newName;
            }
            
            // Preview des Edit-Modus anpassen
            previewController.UpdatePreviewName(newName);
        }
        else // Modus ist "Creation"
        {
            // Blueprint im CreationManager anpassen
            creationManager.SetBlueprintName(newName);
        }


        // Update an Server senden
        if (_isEditing && _currentlyEditingObject != null)
        {
            RealtimeManager.Instance.SendNameUpdate(_currentlyEditingObject, newName);
        }
    }


    /// <summary>
    /// Wird vom Farbauswahl-Feld aufgerufen (live).
    /// </summary>
    public void OnColorPicked(Color color)
    {
        // 1. Preview in beiden Modi sofort updaten
        previewController.UpdatePreviewColor(color);

        if (_isEditing)
        {
            // Edit-Modus: BoardObject updaten
            BoardObject boardObject = _currentlyEditingObject.GetComponent<BoardObject>();
            if (boardObject != null) boardObject.Data.color = color;

            // Gehe durch alle ColoredTags im GameObject
            foreach (ColoredTag tag in _currentlyEditingObject.GetComponentsInChildren<ColoredTag>())
            {
                Renderer r = tag.GetComponent<Renderer>();
                if (r != null)
                {
                    r.material.color = color;
                }
            }

            previewController.UpdatePreviewColor(color);
        }
        else
        {
            // Create-Modus: Blueprint updaten
            creationManager.SetBlueprintColor(color);
        }

        // Update an Server senden
        if (_isEditing && _currentlyEditingObject != null)
        {
            RealtimeManager.Instance.SendColorUpdate(_currentlyEditingObject, color);
        }
    }


     /// <summary>
    /// Bestätigt die Aktion (platzieren ODER ändern) und schließt das Panel korrekt.
    /// </summary>
    public void OnClick_Accept()
    {
        if (_isEditing)
        {
            // 1. Im EDIT-Modus: 
            // Die Änderungen (Name, Farbe) liegen bereits im 'boardObject.Data'.
            _currentlyEditingObject = null; // Beende Edit-Modus
        }
        else
        {
            // Im Creation Mode: Erstellung des Objekts
            creationManager.ConfirmBlueprint();
        }

        propertiesPanel.SetActive(false);
        openMainMenuButton.SetActive(true);
        foreach (GameObject actionButton in actionButtons)
        {
            if (actionButton!=null)
            {
                actionButton.SetActive(true);
            }
        }        
        previewController.ClearPreview();
        if (backdrop != null) backdrop.SetActive(false);
    }
    
    /// <summary>
    /// Bricht die aktuelle Aktion ab.
    /// </summary>
    public void OnClick_Cancel()
    {
        if (_isEditing && _currentlyEditingObject != null)
        {
            // --- EDIT-MODE: ÄNDERUNGEN VERWERFEN ---
            
            // 1. Rücksetze den internen Zustand des BoardObjects auf die Originalwerte
            OnNameChanged(_originalName);
            OnColorPicked(_originalColor);

            // 2. Update UI: Das Panel wird beim Cancel nicht angefasst. 
            // Die Rücksetzung erfolgt implizit durch das Schließen des Panels.
            _isEditing = false;
        }
        else
        {
            //  Im Creation Mode: Wird abgebrochen, das temporäre Blueprint wird verworfen
            creationManager.CancelCreation();
        }

        // Allgemeine Schließ-Logik
        _currentlyEditingObject = null;
        propertiesPanel.SetActive(false);
        openMainMenuButton.SetActive(true);
        foreach (GameObject actionButton in actionButtons)
        {
            if (actionButton != null)
            {
                actionButton.SetActive(true);
            }
        }        
        previewController.ClearPreview();
        if (backdrop != null) backdrop.SetActive(false);
    }

    // --- METHODEN FÜR SELECTIONMANAGER (STEUERN) ---

    /// <summary>
    /// Wird vom SelectionManager aufgerufen, wenn ein Objekt ausgewählt wird.
    /// </summary>
    public void ActivateEditingPanel(GameObject objectToEdit)
    {
        openMainMenuButton.SetActive(false);
        OpenPanelForEditing(objectToEdit);
    }

    /// <summary>
    /// Wird vom SelectionManager aufgerufen, wenn ein Objekt deselektiert wird.
    /// </summary>
    public void DeactivateEditingPanel()
    {
        propertiesPanel.SetActive(false);
        openMainMenuButton.SetActive(true);
        foreach (GameObject actionButton in actionButtons)
        {
            if (actionButton!=null)
            {
                actionButton.SetActive(true);
            }
        }
        _currentlyEditingObject = null;
    }

    
    // --- SAVE/LOAD LOGIK ---
    // Die UI-Methoden, die das Laden/Speichern in SaveLoadManager delegieren
    
    // Methode zum Leeren des Bretts (wird vom 'Clear' Button aufgerufen)
    public void OnClick_ClearBoard()
    {
        // 1. Zustand beenden (Deselect)
        if (selectionManager != null)
        {
            selectionManager.DeselectObject(); 
        }

        // 2. local remove all GameObjects
        boardObjectController.ClearAll();

        if (ropePlacer != null)
        {
            ropePlacer.ClearRopes();
        }

        if (RealtimeManager.Instance != null)
        {
            RealtimeManager.Instance.SendClearBoard();
        }
    }

    public void OpenSaveDialog()
    {
        _isSaveMode = true; 

        // Vorausfüllen des Namens
        if (saveLoadManager.IsCurrentSessionDraft)
        {
            saveLoadInput.text = ""; // Draft = Empty
        }
        else
        {
            saveLoadInput.text = saveLoadManager.GetCurrentSaveName(); // Saved = Name
        }

        // Führt den gemeinsamen Teil (Schließen/Öffnen) aus
        SetupSaveLoadPanel("text_save_panel_1_v1", "button_save_panel_accept_v1"); 
    }

    public void OpenLoadDialog()
    {
        _isSaveMode = false; 

        SetupSaveLoadPanel("text_save_panel_1_v2", "button_save_panel_accept_v2"); 
    }

    private void SetupSaveLoadPanel(string titleKey, string buttonLabelKey)
    {
        CloseAllPanelsExcept(saveLoadPanel);
        saveLoadPanel.SetActive(true);
        
        //LokalisierungstechnischeAnpassung
        LocalizedText titleLoc = saveLoadTitle.GetComponent<LocalizedText>();
        if (titleLoc != null) titleLoc.SetKey(titleKey);

        LocalizedText btnLoc = confirmButtonText.GetComponent<LocalizedText>();
        if (btnLoc != null) btnLoc.SetKey(buttonLabelKey);

        if (!_isSaveMode) saveLoadInput.text = ""; 

        RefreshSaveList(); 
    }

    private void RefreshSaveList()
    {
        // Klare list container
        foreach (Transform child in saveListContainer) {
            Destroy(child.gameObject);
        }
        
        List<LocalSaveMeta> saveList = saveLoadManager.GetAllSaveFiles();

        foreach (LocalSaveMeta meta in saveList)
        {
            GameObject item = Instantiate(saveSlotPrefab, saveListContainer);
            SaveSlotItem slotScript = item.GetComponent<SaveSlotItem>();
            slotScript.Setup(meta.displayName, (clickedName) =>
            {
                OnSaveSlotClicked(meta.displayName, meta.fileName);
            }, (clickedName) =>
            {
                OnSaveSlotDelete(meta.fileName);
            }
            );
        }
    }

    private void OnSaveSlotClicked(string displayName, string fileNameGUID)
    {
        saveLoadInput.text = displayName;

        // Dies erlaubt uns, beim Bestätigen das exakte File zu überschreiben (oder zu laden)
        _selectedFileGUID = fileNameGUID; 
    }

    private void OnSaveSlotDelete(string fileName)
    {
        saveLoadManager.DeleteSaveFile(fileName);
        RefreshSaveList();
    }

    // Input Field filtert Save-Slots
    public void OnSaveLoadInputChanged(string text)
    {
        // Sobald du tippst, ist eine "manuelle" Auswahl ungültig
        _selectedFileGUID = null; 

        foreach (Transform child in saveListContainer)
        {
            SaveSlotItem slot = child.GetComponent<SaveSlotItem>();
            if (slot != null)
            {
                slot.Filter(text);
            }
        }
    }

    public void OnClick_ConfirmSaveLoad()
    {
        string nameFromInput = saveLoadInput.text;
        if (string.IsNullOrEmpty(nameFromInput)) return;

        if (_isSaveMode) // --- SAVE LOGIC ---
        {
            // 1. Wurde auf einen Slot geklickt?
            if (!string.IsNullOrEmpty(_selectedFileGUID))
            {
                saveLoadManager.SetCurrentSessionID(_selectedFileGUID, nameFromInput);
            }
            // 2. Kein Slot gewählt (Eingabefeld manipuliert oder neu)
            else
            {
                // Draft -> Saved 
                if (saveLoadManager.IsCurrentSessionDraft)
                {
                    saveLoadManager.UpdateCurrentSaveName(nameFromInput);
                }
                // Bestehende Session unter neuem Namen speichern
                else
                {
                    // Kein Slot gewählt -> Neue GUID (Save As)
                    string newGuid = System.Guid.NewGuid().ToString();
                    saveLoadManager.SetCurrentSessionID(newGuid, nameFromInput);
                }
            }

            saveLoadManager.SaveCurrentSession();
            RefreshSaveList();
        }
        // save mode end 
        else // ---  LOAD LOGIC ---
        {
            // Wenn wir einen Slot angeklickt hatten, laden.
            // (Mismatch-Handling bei Load: Einfachheitshalber laden wir nur, wenn angeklickt)
            if (!string.IsNullOrEmpty(_selectedFileGUID))
            {
                saveLoadManager.LoadBoardState(_selectedFileGUID);
            }
        }

        // UI schließen
        saveLoadPanel.SetActive(false);
        if (backdrop != null) backdrop.SetActive(false);
        _selectedFileGUID = null;
    }

    public void OnClick_CancelSaveLoad()
    {
        saveLoadPanel.SetActive(false);
        if (backdrop != null) backdrop.SetActive(false);
    }

    /// <summary>
    /// Wird von der Klick-Area im Hintergrund aufgerufen, um alle offenen Panels zu schließen.
    /// </summary>
public void OnBackdropClicked()
    {
        // WICHTIG: Wir nutzen objekt-spezifische Logik.
        
        if (propertiesPanel.activeInHierarchy)
        {
            // Fall A: Wir bearbeiten ein Objekt.
            // Ein Klick auf den Backdrop bedeutet: "Abbrechen".
            OnClick_Cancel(); 
        }
        else if (saveLoadPanel.activeInHierarchy)
        {
            // Fall B: File Dialog (Save/Load) offen -> Abbrechen
            OnClick_CancelSaveLoad();
        }
        else if (settingsPanel.activeInHierarchy)
        {
            // Fall C: Options Dialog offen -> Schließen
            settingsPanel.SetActive(false);
        }
        else if (mainMenuPanel.activeInHierarchy)
        {
            // Fall D: Hauptmenü offen -> Schließen
            mainMenuPanel.SetActive(false);
        }

        // GARANTIE: Der Backdrop wird IMMER ausgeschaltet.
        if (backdrop != null) backdrop.SetActive(false);
    }

/// <summary>
    /// Verlässt den Raum:
    /// 1. (Host) Schickt ein Signal an alle: "Room Closed".
    /// 2. (Alle) Trennt die Verbindung.
    /// 3. Wechselt zum Hauptmenü.
    /// </summary>
    public void OnClick_BackToMenu()
    {
        StartCoroutine(LeaveRoomRoutine());
    }

    private IEnumerator LeaveRoomRoutine()
    {
        // 1. Verbindung trennen
        if (RealtimeManager.Instance != null)
        {
            if (NetworkManager.Instance.IsHost)
            {
                Debug.Log("[HOST] Sende 'Room Closed' und warte kurz...");
                RealtimeManager.Instance.SendRoomClosed();
                yield return new WaitForSeconds(0.2f); // 200ms reichen meist
            }
            RealtimeManager.Instance.Disconnect();
        }

        // 2. Szene wechseln
        Debug.Log("Wechsle zum Hauptmenü...");
        SceneManager.LoadScene("MainMenu");
    }



    // --- CLOUD-SAVE (JOIN SESSION) ---

    public void RefreshCloudSaveList()
    {
        // Alte UI-Elemente löschen
        foreach (Transform child in saveListContainer) Destroy(child.gameObject);

        // Anfrage an den NetworkManager senden
        StartCoroutine(NetworkManager.Instance.GetCloudSaves(cloudSaves => {
            if (cloudSaves != null)
            {
                foreach (CloudSaveMeta save in cloudSaves)
                {
                    GameObject item = Instantiate(saveSlotPrefab, saveListContainer);
                    item.GetComponent<SaveSlotItem>().Setup(save.save_name, (name) => {
                        OnCloudSaveSlotClicked(save.guid, save.save_name);
                    }, (name) => {
                        Debug.Log("Löschen noch nicht möglich");
                    });
                }
            }
            else
            {
                Debug.LogError("Konnte Cloud-Saves nicht laden.");
            }
        }));
    }

    private void OnCloudSaveSlotClicked(string guid, string name)
    {
        saveLoadInput.text = name;

        // Wenn wir im "Load"-Modus sind -> Laden starten
        if (!_isSaveMode)
        {
            StartCoroutine(NetworkManager.Instance.LoadCloudSaveContent(guid, jsonContent => {
                if (!string.IsNullOrEmpty(jsonContent))
                {
                    // Hier rufen wir die neue Methode im SaveLoadManager auf. WICHTIG: Die Live-Session bleibt unverändert.
                    saveLoadManager.LoadBoardStateFromJson(jsonContent);
                    saveLoadPanel.SetActive(false);
                    if (backdrop != null) backdrop.SetActive(false);
                }
            }));
        }
    }

    /// <summary>
    /// Die Methode muss der Delegate-Signatur entsprechen: void HandleFileListChanged()
    /// </summary>
    private void HandleFileListChanged()
    {
        if (saveLoadPanel.activeSelf)
        {
            RefreshSaveList();
        }
    }

    private void OnDestroy()
    {
        // WICHTIG: Event abmelden, um Memory Leaks zu vermeiden (Zombies)!
        if (saveLoadManager != null)
        {
            saveLoadManager.OnFileListChanged -= HandleFileListChanged;
        }
    }
}
