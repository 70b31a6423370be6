// What the three Unity scenes would hold, made in code: the objects, components, placeholder prefabs (blank art),
// field values and the button, toggle, input, dropdown and colour-picker bindings. Screen 1280x720, origin bottom left.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Stays null until the first Register call, so it also serves as the flag that layers and
    /// scenes are already set up. BuildLogin and BuildBoard read it when they run, so they use the
    /// URL from the latest Register call.
    /// </summary>
    static string _server;

    public static void Register(string serverUrl)
    {
        // Only the first call defines the layers and adds the scenes. A later call skips this
        // block and only replaces the server URL.
        if (_server == null)
        {
            // Layers 6, 7 and 8 give one bit each in the masks that BuildBoard gets from
            // LayerMask.GetMask: Board is 64, Figures 128 and Ring 256.
            Player.DefineLayer(6, "Board");
            Player.DefineLayer(7, "Figures");
            Player.DefineLayer(8, "Ring");
            Player.AddScene("Login", BuildLogin);
            Player.AddScene("MainMenu", BuildMainMenu);
            Player.AddScene("SampleScene", BuildBoard);
        }
        _server = serverUrl.TrimEnd('/');
    }

    // ---------- Login ----------
    static void BuildLogin()
    {
        NetworkManager network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // FromJsonOverwrite writes only the two fields named in the JSON into the component just
        // added. Every other field of the NetworkManager keeps its value.
        JsonUtility.FromJsonOverwrite("{\"useLocalServer\":true,\"_devUrl\":\"" + _server + "\"}", network);
        new GameObject("LocalizationManager").AddComponent<LocalizationManager>();

        LoginUI login = new GameObject("LoginUI").AddComponent<LoginUI>();
        // Each scene builds its own canvas sized to the screen, for example 1280x720. Every x and
        // y given below is an anchored position relative to the parent passed with it.
        Transform canvas = Canvas();
        Text("Title", canvas, 0, 200, "text_login_title");
        Text("UsernameLabel", canvas, -200, 100, "text_username");
        login.usernameField = Input("Username", canvas, 50, 100);
        Text("PasswordLabel", canvas, -200, 40, "text_password");
        login.passwordField = Input("Password", canvas, 50, 40);
        // With a null key the status text gets no LocalizedText, so its content comes only from
        // code that writes to statusText.
        login.statusText = Text("Status", canvas, 0, -20, null);
        Button("Login", canvas, -150, -100, "button_login", login.OnClick_Login);
        Button("Register", canvas, 50, -100, "button_register", login.OnClick_Register);
        Button("Quit", canvas, 0, -200, "button_quit", login.OnClick_Quit);
    }

    // ---------- MainMenu ----------
    static void BuildMainMenu()
    {
        MainMenuUI menu = new GameObject("MainMenuUI").AddComponent<MainMenuUI>();
        Transform canvas = Canvas();
        // The selection panel covers the whole 1280x720 canvas. It is the parent of the button
        // group, the licence text and the multiplayer panel, so hiding it hides all of them.
        menu.selectionPanel = Panel("SelectionPanel", canvas, 0, 0, 1280, 720);
        // ButtonGroup is a zero-size RectTransform with no image. It only gathers the five menu
        // buttons, which sit 75 apart from y 150 down to y -150.
        menu.buttonGroup = Group("ButtonGroup", menu.selectionPanel.transform);
        Transform group = menu.buttonGroup.transform;
        menu.btnSolo = Button("Solo", group, 0, 150, "button_solo", menu.OnClick_StartSolo);
        Button("Multiplayer", group, 0, 75, "button_multiplayer", menu.OnClick_OpenMultiplayer);
        Button("Settings", group, 0, 0, "button_settings", menu.OnClick_OpenSettings);
        Button("Buy", group, 0, -75, "button_buy", menu.OnClick_BuySubscription);
        Button("Quit", group, 0, -150, "button_quit", menu.OnClick_Quit);
        menu.licenseStatusText = Text("LicenseStatus", menu.selectionPanel.transform, 0, -300, null);

        // The multiplayer panel is nested inside the selection panel, not placed beside it, so it
        // can be seen only while the selection panel is active.
        menu.multiplayerPanel = Panel("MultiplayerPanel", menu.selectionPanel.transform, 0, 0, 500, 400);
        Transform mp = menu.multiplayerPanel.transform;
        menu.btnHost = Button("Host", mp, 0, 120, "button_host", menu.OnClick_HostGame);
        Text("JoinCodeLabel", mp, -150, 40, "text_join_code");
        menu.joinInput = Input("JoinCode", mp, 50, 40);
        menu.btnJoin = Button("Join", mp, 0, -40, "button_join", menu.OnClick_JoinGame);
        Button("Back", mp, 0, -120, "button_back", menu.ShowSelection);

        // The settings panel hangs directly off the canvas, so it stays visible while the
        // selection panel is hidden.
        menu.settingsPanel = SettingsPanel(canvas);
    }

    static GameObject SettingsPanel(Transform canvas)
    {
        GameObject panel = Panel("SettingsPanel", canvas, 0, 0, 600, 500);
        // The panel starts hidden. In Unity a component added to an inactive object gets its Awake
        // only when the object is first activated, and by then the fields set below are already
        // assigned.
        panel.SetActive(false);
        SettingsMenuController settings = panel.AddComponent<SettingsMenuController>();
        Transform p = panel.transform;
        Text("SettingsTitle", p, 0, 200, "text_settings_title");
        settings.autoSaveToggle = Toggle("AutoSave", p, 0, 130, "toggle_auto_save", settings.OnAutoSaveToggled);
        settings.cloudSyncToggle = Toggle("CloudSync", p, 0, 70, "toggle_cloud_sync", settings.OnCloudSyncToggled);
        settings.controlTipsToggle = Toggle("ControlTips", p, 0, 10, "toggle_control_tips", settings.OnControlTipsToggled);
        Text("LanguageLabel", p, -150, -60, "text_language");
        settings.languageDropdown = Element<TMP_Dropdown>("Language", p, 100, -60, 200, 40);
        // OnLanguageChanged receives the option index, so this order fixes the mapping: 0 English,
        // 1 Deutsch, 2 Français, 3 Español, 4 Italiano.
        foreach (string language in new[] { "English", "Deutsch", "Français", "Español", "Italiano" })
            settings.languageDropdown.options.Add(new TMP_Dropdown.OptionData(language));
        settings.languageDropdown.onValueChanged.AddListener(settings.OnLanguageChanged);
        settings.licenseInfoText = Text("LicenseInfo", p, 0, -130, null);
        Button("Close", p, 0, -200, "button_close", settings.OnClick_Close);
        return panel;
    }

    // ---------- SampleScene (the board) ----------
    static void BuildBoard()
    {
        // Of the three scene builders, only this one creates an EventSystem.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        // These masks depend on the layer names defined in Register. LayerMask.GetMask skips a
        // name that was never defined, and a mask of 0 lets ray tests hit nothing.
        int board = LayerMask.GetMask("Board"), figures = LayerMask.GetMask("Figures"), ring = LayerMask.GetMask("Ring");

        GameObject boardObject = new GameObject("Board");
        boardObject.layer = LayerMask.NameToLayer("Board");
        // The collider is 20 by 20 and 0.1 thick, centred at y -0.05. It therefore spans y -0.1 to
        // 0 with its top face at y 0, and x and z each run from -10 to 10.
        BoxCollider boardCollider = boardObject.AddComponent<BoxCollider>();
        boardCollider.size = new Vector3(20f, 0.1f, 20f);
        boardCollider.center = new Vector3(0f, -0.05f, 0f);
        boardObject.AddComponent<MeshRenderer>();

        // Prefabs (placeholders)
        GameObject pole = Player.CreatePrefab("pole");
        pole.AddComponent<MeshRenderer>();
        GameObject figure = Figure();
        GameObject table = Player.CreatePrefab("table");
        // Tables share the Figures layer with figures and ropes, so the single objectLayerMask
        // given to SelectionManager covers all three kinds.
        table.layer = LayerMask.NameToLayer("Figures");
        table.AddComponent<Selectable>();
        table.AddComponent<Previewable>().spawnRotationOffset = new Vector3(90f, 0f, 0f);
        BoxCollider tableCollider = table.AddComponent<BoxCollider>();
        // The box is centred at z -0.5 with depth 1. In local space it spans z -1 to 0, entirely
        // on the negative z side of the table's origin.
        tableCollider.size = new Vector3(2f, 2f, 1f);
        tableCollider.center = new Vector3(0f, 0f, -0.5f);
        table.AddComponent<MeshRenderer>();
        GameObject rope = Player.CreatePrefab("rope");
        rope.layer = LayerMask.NameToLayer("Figures");
        rope.AddComponent<ProceduralRope>();
        GameObject selectionRing = Player.CreatePrefab("SelectionRing");
        selectionRing.layer = LayerMask.NameToLayer("Ring");
        // Turning 90 degrees about X makes the ring's local z axis vertical. The collider's 0.02
        // side then stands upright, and the ring lies flat as a 1x1 plate.
        selectionRing.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        selectionRing.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.02f);
        selectionRing.AddComponent<MeshRenderer>();
        GameObject usedColor = Player.CreatePrefab("UsedColor");
        // Each used-colour entry is a 30x30 image with a Button on the same object.
        usedColor.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(30f, 30f);
        usedColor.AddComponent<Button>();
        GameObject saveSlot = SaveSlot();

        // Managers
        GameObject managers = new GameObject("Managers");
        UIManager ui = managers.AddComponent<UIManager>();
        CreationManager creation = managers.AddComponent<CreationManager>();
        ObjectDatabase database = managers.AddComponent<ObjectDatabase>();
        // These ids must match the strings the board menu passes to OnClick_StartCreation,
        // "figure" and "table". Rope has an entry as well, but the menu starts it through
        // RopePlacer.StartDrawing.
        database.prefabList = new System.Collections.Generic.List<PrefabEntry>
        {
            new PrefabEntry { prefabId = "figure", prefab = figure },
            new PrefabEntry { prefabId = "table", prefab = table },
            new PrefabEntry { prefabId = "rope", prefab = rope }
        };
        BoardObjectController controller = managers.AddComponent<BoardObjectController>();
        ObjectPlacer placer = managers.AddComponent<ObjectPlacer>();
        placer.creationManager = creation;
        placer.objectDatabase = database;
        placer.objectController = controller;
        // ObjectPlacer is given only the Board mask, while SelectionManager below gets all three
        // masks.
        placer.boardLayer = board;
        SelectionManager selection = managers.AddComponent<SelectionManager>();
        selection.uiManager = ui;
        selection.boardObjectController = controller;
        selection.boardCollider = boardCollider;
        selection.selectionRingPrefab = selectionRing;
        selection.objectLayerMask = figures;
        selection.boardLayerMask = board;
        selection.ringLayerMask = ring;
        RopePlacer ropePlacer = managers.AddComponent<RopePlacer>();
        ropePlacer.boardObjectController = controller;
        ropePlacer.ropePrefab = rope;
        ropePlacer.polePrefab = pole;
        ropePlacer.ropeMaterial = new Material();
        ropePlacer.boardLayerMask = board;
        SaveLoadManager saveLoad = managers.AddComponent<SaveLoadManager>();
        saveLoad.boardObjectController = controller;
        saveLoad.objectDatabase = database;
        saveLoad.autoSaveInterval = 60f;
        // This one pole prefab is also given to RopePlacer and RealtimeManager, so all three
        // managers build poles from the same object.
        saveLoad.polePrefab = pole;
        RealtimeManager realtime = managers.AddComponent<RealtimeManager>();
        realtime.polePrefab = pole;
        JsonUtility.FromJsonOverwrite("{\"serverUrl\":\"" + _server.Replace("http", "ws") + "/ws\"}", realtime);

        // Cameras
        CameraManager cameras = managers.AddComponent<CameraManager>();
        cameras.selectionManager = selection;
        // From (0, 10, -10), pitched 45 degrees down, the orbit camera's view line meets y 0 at z
        // 0, the board centre. The top-down camera sits 20 up and looks straight down. The
        // first-person camera starts at the origin with no rotation.
        cameras.orbitCameraGO = Camera("OrbitCamera", new Vector3(0f, 10f, -10f), new Vector3(45f, 0f, 0f));
        cameras.orbitController = cameras.orbitCameraGO.AddComponent<OrbitController>();
        cameras.topDownCameraGO = Camera("TopDownCamera", new Vector3(0f, 20f, 0f), new Vector3(90f, 0f, 0f));
        cameras.firstPersonCameraGO = Camera("FirstPersonCamera", Vector3.zero, Vector3.zero);

        GameObject studio = new GameObject("PreviewStudio");
        // The studio sits at x 100, far outside the board's x range of -10 to 10. Its camera at
        // (100, 1.5, -4) has no rotation, so it faces +z toward the studio origin.
        studio.transform.position = new Vector3(100f, 0f, 0f);
        PreviewController preview = studio.AddComponent<PreviewController>();
        preview.previewCamera = Camera("PreviewCamera", new Vector3(100f, 1.5f, -4f), Vector3.zero).GetComponent<Camera>();
        // Camera() tags every camera it makes MainCamera. The preview camera is set back to
        // Untagged so Unity's Camera.main cannot return it.
        preview.previewCamera.tag = "Untagged";

        // UI
        Transform canvas = Canvas();
        preview.mainCanvas = canvas.GetComponent<Canvas>();
        ui.creationManager = creation;
        ui.boardObjectController = controller;
        ui.previewController = preview;
        ui.objectDatabase = database;
        ui.saveLoadManager = saveLoad;
        ui.ropePlacer = ropePlacer;
        ui.selectionManager = selection;
        // An empty array, not null, so code that loops over actionButtons finds nothing.
        ui.actionButtons = new GameObject[0];
        ui.usedColorButtonPrefab = usedColor;
        ui.saveSlotPrefab = saveSlot;
        // The menu button sits at (-580, 320), near the top-left of the 1280x720 canvas. Only its
        // GameObject is stored.
        ui.openMainMenuButton = Button("MenuButton", canvas, -580, 320, "button_menu", ui.OnClick_ToggleMainMenu).gameObject;
        ui.roomIdText = Text("RoomId", canvas, 500, 320, null);
        ui.instructionContainer = Panel("InstructionContainer", canvas, 0, -330, 1000, 50);
        ui.instructionText = Text("Instructions", ui.instructionContainer.transform, 0, 0, "text_instructions_basic");
        // The full-screen backdrop is created after the menu button, room id text and instruction
        // bar, and before every panel that follows. In Unity UI later siblings draw on top, so
        // those panels cover the backdrop while it covers the earlier three.
        ui.backdrop = Panel("Backdrop", canvas, 0, 0, 1280, 720);
        ui.backdrop.AddComponent<Button>().onClick.AddListener(ui.OnBackdropClicked);

        ui.mainMenuPanel = Panel("MainMenuPanel", canvas, -440, 0, 300, 600);
        ropePlacer.mainMenuPanel = ui.mainMenuPanel;
        Transform m = ui.mainMenuPanel.transform;
        Button("NewFigure", m, 0, 240, "button_create_figure", () => ui.OnClick_StartCreation("figure"));
        Button("NewTable", m, 0, 180, "button_create_table", () => ui.OnClick_StartCreation("table"));
        // Unlike the other menu entries, DrawRope also turns the backdrop off as drawing starts.
        Button("DrawRope", m, 0, 120, "button_draw_rope", () => { ropePlacer.StartDrawing(); ui.backdrop.SetActive(false); });
        Button("Save", m, 0, 60, "button_save", ui.OpenSaveDialog);
        Button("Load", m, 0, 0, "button_load", ui.OpenLoadDialog);
        Button("Clear", m, 0, -60, "button_clear", ui.OnClick_ClearBoard);
        Button("Settings", m, 0, -120, "button_settings", ui.OnClick_OpenSettings);
        Button("BackToMenu", m, 0, -240, "button_back_to_menu", ui.OnClick_BackToMenu);

        ui.propertiesPanel = Panel("PropertiesPanel", canvas, 0, 0, 700, 600);
        Transform p = ui.propertiesPanel.transform;
        ui.propertiesTitle = Text("PropertiesTitle", p, 0, 260, "text_properties_panel_1_v1");
        ui.propertiesNameField = Input("NameField", p, 0, 200);
        // TMP_InputField raises onValueChanged on every edit, so OnNameChanged sees each
        // keystroke, not only the final name.
        ui.propertiesNameField.onValueChanged.AddListener(ui.OnNameChanged);
        preview.targetRawImage = Element<RawImage>("PreviewImage", p, -200, 20, 250, 250);
        ui.colorPickerGroup = Group("ColorPickerGroup", p);
        CustomColorPicker picker = ui.colorPickerGroup.AddComponent<CustomColorPicker>();
        ui.customColorPicker = picker;
        // A new event object is assigned first and the listener is added to it, so OnColorPicked
        // receives the picker's colour changes.
        picker.onColorChanged = new CustomColorPicker.ColorChangedEvent();
        picker.onColorChanged.AddListener(ui.OnColorPicked);
        Transform g = ui.colorPickerGroup.transform;
        picker.svBoxImage = Element<Image>("SVBox", g, 100, 50, 200, 200);
        // The SV box spans x 0 to 200 and the 30-wide hue slider spans x 215 to 245, so the slider
        // sits just right of the box at the same height.
        picker.hueSliderImage = Element<Image>("HueSlider", g, 230, 50, 30, 200);
        picker.colorPreview = Element<Image>("ColorPreview", g, 100, -90, 200, 40);
        Text("UsedColorsLabel", g, 100, -150, "text_used_colors");
        ui.usedColorContainer = Group("UsedColors", g).transform;
        ((RectTransform)ui.usedColorContainer).anchoredPosition = new Vector2(100f, -190f);
        Button("Accept", p, -100, -260, "button_accept", ui.OnClick_Accept);
        Button("Cancel", p, 100, -260, "button_cancel", ui.OnClick_Cancel);

        ui.saveLoadPanel = Panel("SaveLoadPanel", canvas, 0, 0, 700, 600);
        Transform s = ui.saveLoadPanel.transform;
        ui.saveLoadTitle = Text("SaveLoadTitle", s, 0, 260, "text_save_panel_1_v1");
        ui.saveLoadInput = Input("SaveLoadInput", s, 0, 200);
        ui.saveLoadInput.onValueChanged.AddListener(ui.OnSaveLoadInputChanged);
        ui.saveListContainer = Group("SaveList", s).transform;
        ui.confirmButton = Button("Confirm", s, -200, -260, "button_save_panel_accept_v1", ui.OnClick_ConfirmSaveLoad);
        // This finds the TextMeshProUGUI label that Button() created as the button's child.
        // TextMeshProUGUI derives from TMP_Text.
        ui.confirmButtonText = ui.confirmButton.GetComponentInChildren<TMP_Text>();
        Button("Cancel", s, 0, -260, "button_cancel", ui.OnClick_CancelSaveLoad);
        Button("Cloud", s, 200, -260, "button_cloud", ui.RefreshCloudSaveList);

        // The board scene builds its own settings panel, separate from the one in MainMenu.
        ui.settingsPanel = SettingsPanel(canvas);
    }

    static GameObject Figure()
    {
        GameObject figure = Player.CreatePrefab("figure");
        figure.layer = LayerMask.NameToLayer("Figures");
        figure.AddComponent<Nameable>();
        figure.AddComponent<Selectable>();
        figure.AddComponent<Previewable>();
        figure.AddComponent<NetworkInterpolator>();
        BoxCollider collider = figure.AddComponent<BoxCollider>();
        // The collider is centred at y 1 with height 2, so it spans y 0 to 2 and the figure's
        // origin is at its base. The Eye at 2.65 and the Label at 2.4 both sit above the
        // collider's top.
        collider.size = new Vector3(1f, 2f, 1f);
        collider.center = new Vector3(0f, 1f, 0f);
        GameObject body = Child("Body", figure.transform, Vector3.zero);
        body.AddComponent<ColoredTag>();
        body.AddComponent<MeshRenderer>();
        Child("Eye", figure.transform, new Vector3(0f, 2.65f, 0f)).AddComponent<FirstPersonTag>();
        GameObject label = Child("Label", figure.transform, new Vector3(0f, 2.4f, 0f));
        // A world-space canvas places the name label in the scene at the figure's head instead of
        // drawing it over the screen.
        label.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        label.AddComponent<Billboard>();
        Child("Text", label.transform, Vector3.zero).AddComponent<TextMeshProUGUI>();
        return figure;
    }

    static GameObject SaveSlot()
    {
        GameObject slot = Player.CreatePrefab("SaveSlot");
        SaveSlotItem item = slot.AddComponent<SaveSlotItem>();
        // The slot spans x -250 to 250. The main button at x -40, width 400, covers -240 to 160,
        // and the 40-wide delete button at x 220 covers 200 to 240.
        slot.AddComponent<RectTransform>().sizeDelta = new Vector2(500f, 40f);
        item.mainButton = Element<Button>("Main", slot.transform, -40, 0, 400, 40);
        item.mainButton.gameObject.AddComponent<Image>();
        // The name label is a child of the main button and has the same 400x40 size, so it fills
        // the button.
        item.nameLabel = Element<TextMeshProUGUI>("Label", item.mainButton.transform, 0, 0, 400, 40);
        item.deleteButton = Element<Button>("Delete", slot.transform, 220, 0, 40, 40);
        item.deleteButton.gameObject.AddComponent<Image>();
        return slot;
    }

    // ---------- building blocks ----------
    static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false the object keeps its local values, so the localPosition
        // set next is measured from the parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static GameObject Camera(string name, Vector3 position, Vector3 euler)
    {
        GameObject go = new GameObject(name);
        // Every camera from this helper is tagged MainCamera. A caller that needs a different tag
        // must change it afterwards, as BuildBoard does for the preview camera.
        go.tag = "MainCamera";
        go.transform.position = position;
        go.transform.eulerAngles = euler;
        go.AddComponent<Camera>();
        return go;
    }

    static Transform Canvas()
    {
        GameObject go = new GameObject("Canvas");
        go.AddComponent<Canvas>();
        ((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        return go.transform;
    }

    static T Element<T>(string name, Transform parent, float x, float y, float width, float height) where T : Component
    {
        GameObject go = new GameObject(name);
        // The RectTransform is added before parenting so that anchoredPosition and sizeDelta can
        // be set on it. With worldPositionStays false the position stays relative to the parent.
        RectTransform rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        // When T is RectTransform, the one just added is returned, because a GameObject holds only
        // one transform component. Any other T is added next to it.
        return typeof(T) == typeof(RectTransform) ? rect as T : go.AddComponent<T>();
    }

    static GameObject Group(string name, Transform parent) { return Element<RectTransform>(name, parent, 0, 0, 0, 0).gameObject; }
    static GameObject Panel(string name, Transform parent, float x, float y, float width, float height) { return Element<Image>(name, parent, x, y, width, height).gameObject; }

    static TextMeshProUGUI Text(string name, Transform parent, float x, float y, string key)
    {
        TextMeshProUGUI text = Element<TextMeshProUGUI>(name, parent, x, y, 300, 40);
        // Only a non-null key gets a LocalizedText. Texts built with null keep whatever content
        // code gives them.
        if (key != null) text.gameObject.AddComponent<LocalizedText>().key = key;
        return text;
    }

    static TMP_InputField Input(string name, Transform parent, float x, float y)
    {
        TMP_InputField field = Element<TMP_InputField>(name, parent, x, y, 300, 40);
        field.gameObject.AddComponent<Image>();
        return field;
    }

    static Button Button(string name, Transform parent, float x, float y, string key, UnityAction onClick)
    {
        Button button = Element<Button>(name, parent, x, y, 200, 50);
        button.gameObject.AddComponent<Image>();
        button.gameObject.AddComponent<TextColorButton>();
        // The label starts at Text's default 300x40 and is resized to 200x50, so it matches the
        // button and is centred on it.
        Text("Label", button.transform, 0, 0, key).rectTransform.sizeDelta = new Vector2(200f, 50f);
        button.onClick.AddListener(onClick);
        return button;
    }

    static Toggle Toggle(string name, Transform parent, float x, float y, string key, UnityAction<bool> onChanged)
    {
        Toggle toggle = Element<Toggle>(name, parent, x, y, 300, 40);
        toggle.gameObject.AddComponent<Image>();
        // The toggle's label keeps Text's default 300x40, the same size as the toggle itself.
        Text("Label", toggle.transform, 0, 0, key);
        toggle.onValueChanged.AddListener(onChanged);
        return toggle;
    }
}
