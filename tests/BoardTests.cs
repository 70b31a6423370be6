/*
 * Exercises the board scene end to end. Each test gets a harness through Board(), which registers
 * a user, waits for the main menu and loads the board as a single-player host. It then drives the
 * scene with console-device command strings and checks the objects found afterwards. At and P turn
 * board points into the "x y" screen text those commands take, and Centre does the same for UI
 * points by adding up rectangle offsets as the stub RectTransform does. Place relies on
 * BoardObjectController appending each new object to the end of its list, and disposing the
 * harness resets the player and deletes its save folder.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using Xunit;

// Jobs 12-17 and 26-28 on the board, behind the licence, driven through the console device.
public class BoardTests
{
    static Harness Board()
    {
        Harness h = new Harness();
        h.SignIn();
        h.OpenBoard();
        return h;
    }

    /// <summary>
    /// F0 with the invariant culture rounds each axis to a whole number with no grouping, so
    /// (512.4, 300.6) becomes "512 301".
    /// </summary>
    static string P(Vector2 s) { return s.x.ToString("F0", CultureInfo.InvariantCulture) + " " + s.y.ToString("F0", CultureInfo.InvariantCulture); }

    // Screen point of a world position (on the board unless y is given) under the active camera.
    static string At(float x, float z, float y = 0f) { return P(Camera.main.WorldToScreenPoint(new Vector3(x, y, z))); }

    // Screen centre of a UI element (the start's rectangles: offsets of centres from the parent's centre).
    static Vector2 Centre(Component c)
    {
        Vector2 p = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // Climbs from the element through each RectTransform parent, adding its centre offset, and
        // stops at the first parent that is not a RectTransform. With an 800x600 screen, a parent
        // at (0, -100) and the element at (50, 0), the result is (450, 200).
        for (Transform t = c.transform; t is RectTransform r; t = t.parent) p += r.anchoredPosition;
        return p;
    }

    static List<BoardObject> Objects() { return Harness.Find<BoardObjectController>().GetAllBoardObjects(); }

    /// <summary>
    /// Reads the material colour from the renderer on the object's ColoredTag child, which is what
    /// the colour picker is expected to change.
    /// </summary>
    static Color Colour(GameObject go) { return go.GetComponentInChildren<ColoredTag>().GetComponent<Renderer>().material.color; }

    /// <summary>
    /// Counts before and after, so a placement that silently fails is caught here. The new object
    /// is taken at the old count's index, so this breaks if new objects are not appended.
    /// </summary>
    static BoardObject Place(Harness h, string type, string at)
    {
        int before = Objects().Count;
        h.Run("click MenuButton; click " + type + "; click Accept; mouse 0 " + at);
        Assert.Equal(before + 1, Objects().Count);
        return Objects()[before];
    }

    [Fact]
    public void CreateNamedColouredObjectsStackCancelAndTable()
    {
        using Harness h = Board();
        UIManager ui = Harness.Find<UIManager>();
        CreationManager creation = Harness.Find<CreationManager>();
        h.Run("click MenuButton; click NewFigure");
        Assert.NotNull(ui.previewController.GetComponentInChildren<Nameable>());
        Vector2 hue = Centre(ui.customColorPicker.hueSliderImage), sv = Centre(ui.customColorPicker.svBoxImage);
        // The middle of the hue slider is hue 0.5, which is cyan at full saturation and value. The
        // point 99 units up and right of the box centre is expected to give that full saturation
        // and value, hence the checks below of red near 0 and blue near 1.
        h.Run("type NameField Alpha; mouse 0 " + P(hue) + "; mouse 0 " + P(sv + new Vector2(99f, 99f)) + "; click Accept");
        // Accept only arms placement; nothing exists until the board is clicked.
        Assert.True(creation.isPendingPlacement);
        h.Run("mouse 0 " + At(2f, 1f));
        BoardObject first = Assert.Single(Objects());
        Assert.Equal("Alpha", first.name);
        Assert.Equal("Alpha", first.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(2f, first.transform.position.x, 1);
        Assert.Equal(1f, first.transform.position.z, 1);
        Color cyan = Colour(first.gameObject);
        Assert.Equal(0f, cyan.r, 1);
        Assert.Equal(1f, cyan.b, 1);

        // Clicking the box centre first moves the colour away from cyan, so getting cyan back
        // proves the UsedColor swatch restores the earlier colour. Placing on the same spot must
        // stack the second figure above the first.
        h.Run("click MenuButton; click NewFigure; mouse 0 " + P(sv) + "; click UsedColor(Clone); click Accept; mouse 0 " + At(2f, 1f));
        BoardObject second = Objects()[1];
        Assert.Equal(cyan, Colour(second.gameObject));
        Assert.True(second.transform.position.y > first.transform.position.y);

        // After Cancel, a board click must place nothing and the pending blueprint must be gone.
        h.Run("click MenuButton; click NewFigure; click Cancel; mouse 0 " + At(0f, 0f));
        Assert.False(creation.isPendingPlacement);
        Assert.Null(creation.currentBlueprint);
        Assert.Equal(2, Objects().Count);

        // Tables take no name or colour, so both editors stay hidden.
        h.Run("click MenuButton; click NewTable");
        Assert.False(ui.propertiesNameField.gameObject.activeSelf);
        Assert.False(ui.colorPickerGroup.activeSelf);
        h.Run("click Accept; mouse 0 " + At(-3f, 0f));
        Assert.True(Objects()[2].transform.rotation == Quaternion.Euler(90f, 0f, 0f));
        // The ring turns only the heading: the table stays lying.
        Vector3 table = Objects()[2].transform.position;
        // The 0.4 s waits keep successive clicks apart so they do not form the double click that
        // opens the editor. The drag starts 1.1 units to the side at ring height 0.1, on the
        // selection ring, and must only change the heading, so the 90 degree tilt is kept.
        h.Run("wait 0.4; mouse 0 " + At(-3f, 0f, 1f) + "; wait 0.4; drag 0 " + At(table.x + 1.1f, table.z, 0.1f) + " " + At(table.x + 6f, table.z));
        Assert.True(Objects()[2].transform.rotation == Quaternion.Euler(90f, 90f, 0f), Objects()[2].transform.eulerAngles.ToString());
    }

    [Fact]
    public void SelectDragRotateScaleAndDelete()
    {
        using Harness h = Board();
        SelectionManager selection = Harness.Find<SelectionManager>();
        GameObject figure = Place(h, "NewFigure", At(0f, 0f)).gameObject;
        // A click on empty board must leave nothing selected and draw no ring. Clicking at height
        // 1 then hits the figure's body.
        h.Run("mouse 0 " + At(-6f, -6f));
        Assert.Null(selection.SelectedObject);
        Assert.DoesNotContain("SelectionRing", h.Show());
        h.Run("mouse 0 " + At(0f, 0f, 1f));
        Assert.Same(figure, selection.SelectedObject);
        Assert.Contains("Object SelectionRing(Clone) at (0.00, 0.10, 0.00)", h.Show());

        // Dragging from the ring turns the figure to a 90 degree heading without moving it.
        h.Run("wait 0.4; drag 0 " + At(1f, -1f) + " " + At(3f, 0f));
        Assert.Equal(90f, figure.transform.eulerAngles.y, 0);
        Assert.Equal(0f, figure.transform.position.x, 3);

        // Dragging the body moves the figure to the release point and ends the selection.
        h.Run("wait 0.4; drag 0 " + At(0f, 0f, 1f) + " " + At(3f, 2f));
        Assert.Equal(3f, figure.transform.position.x, 1);
        Assert.Equal(2f, figure.transform.position.z, 1);
        Assert.Null(selection.SelectedObject);

        // One scroll step gives scale 1.1. Steps of 100 either way are expected to stop at the
        // bounds of 5 and 0.1.
        h.Run("wait 0.4; mouse 0 " + At(3f, 2f, 1f) + "; scroll 1");
        Assert.Equal(1.1f, figure.transform.localScale.y, 3);
        h.Run("scroll 100");
        Assert.Equal(new Vector3(5f, 5f, 5f), figure.transform.localScale);
        h.Run("scroll -100");
        Assert.Equal(Vector3.one * 0.1f, figure.transform.localScale);

        // The wait lets the destruction take effect. figure == null uses Unity's equality, which
        // is true for a destroyed object.
        h.Run("key Delete; wait 0.05");
        Assert.True(figure == null);
        Assert.Empty(Objects());
        Assert.DoesNotContain("SelectionRing", h.Show());
    }

    [Fact]
    public void EditByDoubleClickAndCancelRestores()
    {
        using Harness h = Board();
        UIManager ui = Harness.Find<UIManager>();
        GameObject figure = Place(h, "NewFigure", At(0f, 0f)).gameObject;
        string body = At(0f, 0f, 1f);
        // The leading wait separates these clicks from the placement click, so only the two
        // back-to-back clicks count as a double click.
        h.Run("wait 0.4; mouse 0 " + body + "; mouse 0 " + body);
        Assert.True(ui.propertiesPanel.activeSelf);
        Assert.Equal("Figure", ui.propertiesNameField.text);
        // Edits apply live, to the name, the label and the saved data, before anything is
        // confirmed.
        h.Run("type NameField Beta; mouse 0 " + P(Centre(ui.customColorPicker.hueSliderImage)));
        Assert.Equal("Beta", figure.name);
        Assert.Equal("Beta", figure.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal("Beta", figure.GetComponent<BoardObject>().Data.objectName);
        Assert.Equal(0f, Colour(figure).r, 2);
        // Cancel must restore the values from before editing: the default name and red.
        h.Run("click Cancel");
        Assert.False(ui.propertiesPanel.activeSelf);
        Assert.Equal("Figure", figure.name);
        Assert.Equal("Figure", figure.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(Color.red, Colour(figure));
        Assert.Equal(Color.red, figure.GetComponent<BoardObject>().Data.color);
    }

    [Fact]
    public void DrawRopesWithUndoAndFinish()
    {
        using Harness h = Board();
        RopePlacer ropes = Harness.Find<RopePlacer>();
        h.Run("click MenuButton; click DrawRope");
        Assert.True(ropes.IsDrawing);
        Quaternion view = Camera.main.transform.rotation;
        // Y and Ctrl+Z each take back the latest point here, so of the four clicked points only
        // (-2,0) and (2,0) remain. The right click ends the rope and must not turn the camera.
        h.Run("mouse 0 " + At(-2f, 0f) + "; mouse 0 " + At(2f, 0f) + "; mouse 0 " + At(2f, 3f) + "; key Y; mouse 0 " + At(4f, 3f) + "; key LeftControl+Z; mouse 1 " + At(0f, 0f));
        Assert.True(Camera.main.transform.rotation == view);
        Assert.False(ropes.IsDrawing);
        BoardObject rope = Assert.Single(Objects());
        Assert.Equal(2, rope.Data.ropePoints.Count);
        // There are two point children, and the second sits at (2,0).
        Assert.Equal(2, rope.transform.childCount);
        Assert.True(rope.GetComponent<MeshFilter>().mesh.vertexCount > 0);
        Assert.Equal(2f, rope.transform.GetChild(1).position.x, 2);
        Assert.Equal(0f, rope.transform.GetChild(1).position.z, 2);

        // A rope of a single point is dropped when the right click ends it, so the count stays at
        // one and Show lists one rope.
        h.Run("click MenuButton; click DrawRope; mouse 0 " + At(1f, 1f) + "; mouse 1 " + At(0f, 0f) + "; wait 0.05");
        Assert.False(ropes.IsDrawing);
        Assert.Single(Objects());
        Assert.Equal(1, System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(h.Show().Split('\n'), l => l.Contains("Object rope"))));
    }

    /// <summary>
    /// TrueForAll is true on an empty array, so Shown and Hidden both hold for an object with no
    /// renderers.
    /// </summary>
    static bool Shown(GameObject go) { return System.Array.TrueForAll(go.GetComponentsInChildren<Renderer>(), r => r.enabled); }
    static bool Hidden(GameObject go) { return System.Array.TrueForAll(go.GetComponentsInChildren<Renderer>(), r => !r.enabled); }

    [Fact]
    public void OrbitTopDownAndFirstPersonCameras()
    {
        using Harness h = Board();
        CameraManager cameras = Harness.Find<CameraManager>();
        GameObject figure = Place(h, "NewFigure", At(0f, 0f)).gameObject;
        h.Run("wait 0.4; mouse 0 " + At(0f, 0f, 1f));
        Transform orbit = cameras.orbitCameraGO.transform;
        Vector3 start = orbit.position;
        // The orbit camera looks down, so moving forward raises z and lowers y. Shift must cover
        // over 1.5 times the distance of a plain walk in the same time.
        h.Run("key W 0.3");
        float walk = Vector3.Distance(start, orbit.position);
        Assert.True(orbit.position.z > start.z && orbit.position.y < start.y, orbit.position.ToString());
        Vector3 before = orbit.position;
        h.Run("key W+LeftShift 0.3");
        Assert.True(Vector3.Distance(before, orbit.position) > 1.5f * walk, walk + " " + Vector3.Distance(before, orbit.position));
        before = orbit.position;
        h.Run("key Space 0.2");
        Assert.True(orbit.position.y > before.y + 0.5f);
        // A 200 pixel right drag is expected to yaw the camera by 10 degrees.
        h.Run("drag 1 " + P(Input.mousePosition) + " " + P(Input.mousePosition + new Vector3(200f, 0f, 0f)));
        Assert.Equal(10f, orbit.eulerAngles.y, 0);
        // A long descent is expected to stop at height 1.
        h.Run("key LeftAlt+LeftShift+W 0.8");
        Assert.Equal(1f, orbit.position.y, 3);
        // Alpha1 must put the orbit camera back to its start position at a 45 degree pitch.
        h.Run("key Alpha1");
        Assert.True(orbit.position == start);
        Assert.True(orbit.rotation == Quaternion.Euler(45f, 0f, 0f));

        h.Run("key Alpha2");
        Assert.Same(cameras.topDownCameraGO, Camera.main.gameObject);
        h.Run("key Alpha3");
        Assert.Same(cameras.firstPersonCameraGO, Camera.main.gameObject);
        // The first-person view sits at height 2.66 and hides the selected figure's renderers.
        // Leaving it, whether to the orbit or the top-down view, shows them again.
        Assert.Equal(2.66f, Camera.main.transform.position.y, 2);
        Assert.True(Hidden(figure));
        h.Run("key Alpha1");
        Assert.Same(orbit.gameObject, Camera.main.gameObject);
        Assert.True(Shown(figure));
        h.Run("key Alpha3; key Alpha2");
        Assert.Same(cameras.topDownCameraGO, Camera.main.gameObject);
        Assert.True(Shown(figure));

        // A camera that starts looking up keeps its pitch on the first right drag.
        GameObject up = new GameObject("up");
        // A pitch of -10 reads back from eulerAngles as 350, since those angles lie in 0 to 360.
        up.transform.rotation = Quaternion.Euler(-10f, 0f, 0f);
        up.AddComponent<OrbitController>();
        h.Run("wait 0.1; drag 1 " + P(Input.mousePosition) + " " + P(Input.mousePosition + new Vector3(200f, 0f, 0f)));
        Assert.Equal(350f, up.transform.eulerAngles.x, 0);
    }

    [Fact]
    public void ClearTheBoard()
    {
        using Harness h = Board();
        Place(h, "NewFigure", At(0f, 0f));
        // The rope gets two points, so it counts as an object beside the figure.
        h.Run("click MenuButton; click DrawRope; mouse 0 " + At(2f, 2f) + "; mouse 0 " + At(4f, 2f) + "; mouse 1 " + At(4f, 2f));
        Assert.Equal(2, Objects().Count);
        // The wait lets destruction finish before Show is checked.
        h.Run("click MenuButton; click Clear; wait 0.05");
        Assert.Empty(Objects());
        Assert.DoesNotContain("Object Figure", h.Show());
        Assert.DoesNotContain("Object rope", h.Show());
    }

    [Fact]
    public void ControlTipsFollowTheStateAndRoomCodeShowsInMultiplayer()
    {
        using Harness h = Board();
        UIManager ui = Harness.Find<UIManager>();
        LocalizedText tip = ui.instructionText.GetComponent<LocalizedText>();
        Assert.Equal("text_instructions_basic", tip.key);
        Assert.True(ui.instructionContainer.activeInHierarchy && ui.instructionText.gameObject.activeInHierarchy);
        Assert.False(ui.roomIdText.gameObject.activeSelf);
        // Opening the menu hides both the container and the text.
        h.Run("click MenuButton; wait 0.05");
        Assert.False(ui.instructionContainer.activeSelf);
        Assert.False(ui.instructionText.gameObject.activeSelf);
        h.Run("click NewFigure; click Accept; wait 0.05");
        Assert.True(ui.instructionText.gameObject.activeInHierarchy);
        Assert.Equal("text_instructions_creation", tip.key);
        h.Run("mouse 0 " + At(0f, 0f) + "; wait 0.05");
        Assert.Equal("text_instructions_selected", tip.key);
        // The text shown must be the translation of the current key, not just the key.
        Assert.Equal(LocalizationManager.Instance.GetTranslation("text_instructions_selected"), ui.instructionText.text);
        h.Run("click MenuButton; click DrawRope; wait 0.05");
        Assert.Equal("text_instructions_rope", tip.key);
        // The right click ends the empty rope and the board click clears the selection, so the
        // basic tip returns.
        h.Run("mouse 1 " + At(0f, 0f) + "; mouse 0 " + At(-5f, -5f) + "; wait 0.05");
        Assert.Equal("text_instructions_basic", tip.key);

        // Reopening the board loads the scene anew, so the UIManager must be looked up again.
        h.OpenBoard(true, true, "ABC123");
        ui = Harness.Find<UIManager>();
        Assert.True(ui.roomIdText.gameObject.activeInHierarchy);
        Assert.Equal("ABC123", ui.roomIdText.text);
        Assert.Contains("Text RoomId \"ABC123\"", h.Show());
    }

    [Fact]
    public void BackdropAndEscapeClosePanelsAndMenuButtonToggles()
    {
        using Harness h = Board();
        UIManager ui = Harness.Find<UIManager>();
        h.Run("click MenuButton");
        Assert.True(ui.mainMenuPanel.activeSelf && ui.backdrop.activeSelf);
        h.Run("click MenuButton");
        Assert.False(ui.mainMenuPanel.activeSelf || ui.backdrop.activeSelf);
        // Each way of opening a panel must be fully closed by the backdrop, including the backdrop
        // itself. Closing the creation panel this way must also drop its blueprint.
        foreach (string open in new[] { "click MenuButton", "click MenuButton; click NewFigure", "click MenuButton; click Save", "click MenuButton; click Settings" })
        {
            h.Run(open + "; click Backdrop");
            Assert.False(ui.mainMenuPanel.activeSelf || ui.propertiesPanel.activeSelf || ui.saveLoadPanel.activeSelf || ui.settingsPanel.activeSelf || ui.backdrop.activeSelf, open);
        }
        Assert.Null(Harness.Find<CreationManager>().currentBlueprint);
        foreach (string open in new[] { "click MenuButton; click NewFigure", "click MenuButton; click Load" })
        {
            // Escape must close the creation and load panels along with the backdrop.
            h.Run(open + "; key Escape");
            Assert.False(ui.propertiesPanel.activeSelf || ui.saveLoadPanel.activeSelf || ui.backdrop.activeSelf, open);
        }
    }

    [Fact]
    public void LabelsFaceTheCameraAndButtonTextsFollowThePointer()
    {
        using Harness h = Board();
        Transform label = Place(h, "NewFigure", At(0f, 0f)).GetComponentInChildren<Billboard>().transform;
        Assert.True(label.rotation == Camera.main.transform.rotation);
        h.Run("key Alpha2");
        Assert.True(label.rotation == Camera.main.transform.rotation);
        // In the top-down view the label turns with the camera to face straight down.
        Assert.True(label.rotation == Quaternion.Euler(90f, 0f, 0f));

        h.Run("click MenuButton; click Clear");
        UIManager ui = Harness.Find<UIManager>();
        TextColorButton clear = null;
        foreach (TextColorButton b in ui.mainMenuPanel.GetComponentsInChildren<TextColorButton>()) if (b.name == "Clear") clear = b;
        // The pointer is still over Clear from the click, so its text shows the hover colour.
        Assert.Equal(clear.hoverColor, clear.targetText.color);
        Vector2 centre = Centre(clear);
        // Queuing the drag and stepping only two frames catches the button while it is held. The
        // empty Run then lets the drag finish with the pointer 300 units below, off the button.
        ConsoleDevice.Enqueue("drag 0 " + P(centre) + " " + P(centre + new Vector2(0f, -300f)));
        h.Frames(2);
        Assert.Equal(clear.pressedColor, clear.targetText.color);
        h.Run("");
        Assert.Equal(clear.normalColor, clear.targetText.color);
    }
}
