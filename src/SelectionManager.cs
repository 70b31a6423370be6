/*
 * Lets the user select, move, rotate, scale, delete and open the editor for board objects with the
 * mouse and keyboard, and keeps a selection ring under the selected object. Update runs one branch
 * per frame: an active rotation, an active drag, or click handling in HandleInitialClick, which
 * only sets the _isRotating or _isDragging flags that later frames act on. Every move, rotate,
 * scale and delete is sent through RealtimeManager when an instance exists. _selectedObject and
 * _currentRingInstance are set in SelectObject and cleared together in DeselectObject; code that
 * reads one assumes the other matches.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class SelectionManager : MonoBehaviour
{
    [Header("Manager-Referenzen")]
    public UIManager uiManager;
    public BoardObjectController boardObjectController;
    public Collider boardCollider;

    [Header("Prefabs")]
    public GameObject selectionRingPrefab;

    [Header("Layer-Masken")]
    public LayerMask objectLayerMask;
    public LayerMask boardLayerMask;
    public LayerMask ringLayerMask;

    [Header("Steuerungs-Parameter")]
    public float dragThreshold = 10f;
    public float doubleClickTime = 0.3f;
    public float scaleSpeed = 0.1f;
    public float minScale = 0.1f;
    public float maxScale = 5f;
    public float ringScaleMultiplier = 1.5f;
    public float ringYOffset = 0.1f;

    // Status-Variablen
    private GameObject _selectedObject;
    /// <summary>
    /// Object under the pressed mouse button, waiting for either a drag past dragThreshold or a
    /// release that selects it; it is also the target of MoveDraggedObject.
    /// </summary>
    private GameObject _potentialObject;
    private GameObject _currentRingInstance;
    private float _lastClickTime = -1f;
    private bool _isDragging;
    private bool _isRotating;
    /// <summary>
    /// Set when a click landed on the ring with a selectable object behind it, so a following drag
    /// rotates instead of moving that object.
    /// </summary>
    private bool _ringClickPending;
    private Vector3 _mouseDragStartPosition;

    public GameObject SelectedObject => _selectedObject;

    private void Update()
    {
        // Objekt von außen zerstört (Laden, Clear) -> Ring abbauen
        if (_selectedObject == null && _currentRingInstance != null) DeselectObject();

        if (Input.GetKeyDown(KeyCode.Delete))
        {
            if (_selectedObject != null)
            {
                // merke dir die Referenz, auch wenn wir gleich _selected... = null setzen
                GameObject toDelete = _selectedObject;

                // 1) Realtime-Delete schicken
                if (RealtimeManager.Instance != null)
                    RealtimeManager.Instance.SendObjectUpdate(toDelete, "delete");

                // 2) Local-Cleanup
                
                    var bo = toDelete.GetComponent<BoardObject>();
                    if (bo != null)
                    
                        FindObjectOfType<BoardObjectController>()
                           .UnregisterObject(bo.Data.objectId);
                      // Runs before Destroy so the ring and the selection are cleared while
                      // toDelete still holds the object.
                      DeselectObject();          // baut Ring ab und setzt _selected=null

                Destroy(toDelete);
            }
        }
        

        float mouseMove = Input.GetAxis("Mouse ScrollWheel");
        if (mouseMove != 0f && _selectedObject != null)
        {
            // 1) skalieren
            float scaleFactor = 1f + mouseMove * scaleSpeed;
            // All axes are multiplied by the same factor and then each is clamped on its own, e.g.
            // scroll 0.5 with scaleSpeed 0.1 gives factor 1.05, and an axis at 4.9 becomes 5.145
            // and is clamped to 5.
            _selectedObject.transform.localScale *= scaleFactor;
            var s = _selectedObject.transform.localScale;
            _selectedObject.transform.localScale = new Vector3(
                Mathf.Clamp(s.x, minScale, maxScale),
                Mathf.Clamp(s.y, minScale, maxScale),
                Mathf.Clamp(s.z, minScale, maxScale)
            );


            // 2) Ring nachziehen
            if (_selectedObject != null && _currentRingInstance != null)
                UpdateRingTransform();

            // 3) Netzwerk-Sync
            if (RealtimeManager.Instance != null)
                RealtimeManager.Instance.SendObjectUpdate(_selectedObject, "scale");
        }



        // A press only starts rotation or dragging, so both branches end on the mouse-up of the
        // same press; the frame of that release does not run HandleInitialClick, so a dragged
        // object is left unselected.
        if (_isRotating)
        {
            PerformPreciseRotation();
            if (Input.GetMouseButtonUp(0)) _isRotating = false;
        }
        else if (_isDragging)
        {
            MoveDraggedObject();
            if (Input.GetMouseButtonUp(0))
            {
                _isDragging = false;
                _potentialObject = null;
            }
        }
        else HandleInitialClick();
    }



    /// <summary>
    /// Keeps the ring at the object's X/Z but a fixed height, and sizes it from the object's X
    /// scale.
    /// </summary>
    private void UpdateRingTransform()
    {
        if (_selectedObject == null || _currentRingInstance == null)
            return;

        // Kopiere nur die XZ-Position, behalte den konfigurierten Y-Wert
        Vector3 objPos = _selectedObject.transform.position;
        _currentRingInstance.transform.position = new Vector3(
            objPos.x,
            ringYOffset,
            objPos.z
        );

        // Skalierung wie gehabt
        float s = _selectedObject.transform.localScale.x;
        float baseSize = 1.5f;
        Previewable prev = _selectedObject.GetComponent<Previewable>();
        if (prev != null) baseSize = prev.baseRingSize;
        // With no Previewable, baseSize stays 1.5, so an object with X scale 2 and multiplier 1.5
        // gets a ring of 1.5 × 2 × 1.5 = 4.5; Z stays 1.
        float r = baseSize * s * ringScaleMultiplier;
        _currentRingInstance.transform.localScale = new Vector3(r, r, 1f);
    }
    private void HandleInitialClick()
    {
        // Clicks over UI elements are ignored, so buttons and panels do not change the selection.
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            _mouseDragStartPosition = Input.mousePosition;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // ringHit is given a value because the short-circuit below may skip the Raycast that
            // assigns it.
            RaycastHit objHit, ringHit = new RaycastHit();
            bool objHitSuccess = Physics.Raycast(ray, out objHit, 100f, objectLayerMask);
            // The ring is only tested while something is selected, since a ring exists only then.
            bool ringHitSuccess = _selectedObject != null
                                  && Physics.Raycast(ray, out ringHit, 100f, ringLayerMask);

            bool clickedOnEmpty = false;
            bool clickedOnBoard = false;

            // 1) Ring zuerst?
            if (ringHitSuccess && objHitSuccess)
            {
                // das getroffene Object über den Selectable-Komponent
                var selHit = objHit.transform.GetComponentInParent<Selectable>();
                var hitObj = selHit != null ? selHit.gameObject : null;

                if (hitObj != null)
                {
                    // When both rays hit, the nearer collider wins; at equal distance the ring
                    // path is taken.
                    if (objHit.distance < ringHit.distance)
                    {
                        // Objekt ist näher → Board-Pfad
                        clickedOnBoard = true;
                    }
                    else
                    {
                        // Ring ist näher oder gleich weit weg, es gibt ein Objekt dahinter
                        if (hitObj == _selectedObject
                            && Time.time - _lastClickTime < doubleClickTime)
                        {
                            // Doppelklick auf bereits selektierten Ring → Editor öffnen
                            uiManager.ActivateEditingPanel(_selectedObject);
                            _potentialObject = null;
                            _lastClickTime = -1f;
                            DeselectObject();
                        }
                        else
                        {
                            // Erst Ping-Phase für Ring→Objekt-Drag
                            _ringClickPending = true;
                            _potentialObject = hitObj;
                            _lastClickTime = Time.time;
                        }
                    }
                }
                else
                {
                    // Ring getroffen, aber kein Objekt → Drehen starten
                    clickedOnEmpty = true;
                }
            }
            else if (ringHitSuccess)
            {
                // Ring getroffen, Object-Ray hat nichts → Drehen starten
                clickedOnEmpty = true;
            }
            else if (objHitSuccess)
            {
                // Kein Ring, direkt Object-Logik
                clickedOnBoard = true;
            }

            // 2) Ring ohne Objekt → Drehen
            if (clickedOnEmpty)
            {
                _isRotating = true;
                _potentialObject = null;
            }
            else if (clickedOnBoard)
            {
                // ➊ erst das getroffene Objekt aus dem Transform ziehen
                var selHit = objHit.transform.GetComponentInParent<Selectable>();
                if (selHit != null)
                {
                    GameObject hitObj = selHit.gameObject;

                    // ➋ dann wie gewohnt Doppelklick-/Drag-Logik
                    if (Time.time - _lastClickTime < doubleClickTime
                        && hitObj == _selectedObject)
                    {
                        uiManager.ActivateEditingPanel(_selectedObject);
                        _potentialObject = null;
                        _lastClickTime = -1f;
                        DeselectObject();
                    }
                    else
                    {
                        _potentialObject = hitObj;
                        _lastClickTime = Time.time;
                    }
                }
            }
            else if (!_ringClickPending)
            {
                // Empty-Click ohne Ring → Selection lösen
                DeselectObject();
                _potentialObject = null;
            }
        }

        // 3) Drag-Move-Threshold verarbeiten
        if (Input.GetMouseButton(0)
            && _potentialObject != null
            && !_isDragging
            && Vector3.Distance(_mouseDragStartPosition, Input.mousePosition) > dragThreshold)
        {
            if (_ringClickPending)
            {
                // Drag von Ring startet → direkt Drehen
                _isRotating = true;
                _potentialObject = null;
                _ringClickPending = false;
            }
            else
            {
                // echter Object-Drag
                _isDragging = true;
                // A real drag drops the selection and the ring, so UpdateRingTransform in
                // MoveDraggedObject returns early during the drag.
                DeselectObject();
            }
        }

        // 4) MouseUp → Objekt selektieren
        if (Input.GetMouseButtonUp(0) && _potentialObject != null)
        {
            SelectObject(_potentialObject);
            _potentialObject = null;
            _ringClickPending = false;
        }
    }




    /// <summary>
    /// Moves the pressed object to the cursor's point on the board each frame while dragging and
    /// keeps its height.
    /// </summary>
    private void MoveDraggedObject()
    {
        if (_potentialObject == null) return;

        // 1) den gewünschten Y-Wert merken
        float yOffset = _potentialObject.transform.position.y;

        // 2) Maus→Board-Position holen
        Vector3 targetPos = GetInputWorldPosition();

        // 3) X/Z clampen an die Board-Bounds
        if (boardCollider != null)
        {
            // The 0.1 inset keeps the object's centre just inside the board bounds; the height is
            // restored only in this block, so without boardCollider the hit point's Y is used.
            targetPos.x = Mathf.Clamp(targetPos.x, boardCollider.bounds.min.x + 0.1f,
                     boardCollider.bounds.max.x - 0.1f);
            targetPos.z = Mathf.Clamp(targetPos.z, boardCollider.bounds.min.z + 0.1f,
                        boardCollider.bounds.max.z - 0.1f);
            // 4) y wieder auf den gewünschten Wert setzen
            targetPos.y = yOffset;
        }

        // 5) direkt setzen
        _potentialObject.transform.position = targetPos;
        UpdateRingTransform();
        if (RealtimeManager.Instance != null)
            RealtimeManager.Instance.SendObjectUpdate(_potentialObject, "move");
    }

    private void SelectObject(GameObject obj)
    {
        // Re-selecting the current object keeps its ring instead of rebuilding it.
        if (_selectedObject == obj) return;
        DeselectObject();
        _selectedObject = obj;
        _currentRingInstance = Instantiate(selectionRingPrefab);
        // Only position and scale are set later, so the ring keeps the prefab's orientation.
        _currentRingInstance.transform.rotation = selectionRingPrefab.transform.rotation;
        UpdateRingTransform();
    }

    public void DeselectObject()
    {
        if (_selectedObject != null || _currentRingInstance != null)
        {
            Destroy(_currentRingInstance);
            _selectedObject = null;
            _currentRingInstance = null;
        }
    }

    /// <summary>
    /// Turns the selected object about its vertical axis to face the cursor's board position.
    /// </summary>
    private void PerformPreciseRotation()
    {
        if (_selectedObject == null)
            return;

        // 1) Weltposition des Mauszeigers auf der Tischebene holen
        Vector3 hitPoint = GetInputWorldPosition();

        // 2) Ziel-Position nur in X/Z, aber auf die Y-Höhe des Objekts fixieren
        //    (damit es auf dem Tisch bleibt und nicht in die Luft schaut)
        hitPoint.y = _selectedObject.transform.position.y;

        // 3) Zielfixierung um die eigene Achse: 
        //    LookAt rotiert das Objekt so, 
        //    dass seine +Z-Achse auf die Richtung
        //    (hitPoint – position) zeigt; übernommen wird nur die Drehung
        //    um die Hochachse, die Neigung (liegende Tische) bleibt
        Vector3 tilt = _selectedObject.transform.eulerAngles;
        _selectedObject.transform.LookAt(hitPoint);
        // LookAt can also pitch or roll, so only its resulting yaw is kept and the previous X and
        // Z angles are restored.
        _selectedObject.transform.rotation = Quaternion.Euler(tilt.x, _selectedObject.transform.eulerAngles.y, tilt.z);

        // 4) Netzwerk-Sync wie gehabt
        if (RealtimeManager.Instance != null)
            RealtimeManager.Instance.SendObjectUpdate(_selectedObject, "rotate");
    }

    /// <summary>
    /// Tells the board controller about the deletion, destroys the object and its ring, and clears
    /// every selection reference.
    /// </summary>
    private void DeleteObject(GameObject obj)
    {
        boardObjectController.DeleteObject(obj);
        Destroy(obj.gameObject);
        Destroy(_currentRingInstance.gameObject);
        _potentialObject = null;
        _selectedObject = null;
        _currentRingInstance = null;
    }

    /// <summary>
    /// Returns the cursor's point on the board layer within 100 units, otherwise its point on the
    /// plane y = 0, and Vector3.zero when the ray never reaches that plane.
    /// </summary>
    private Vector3 GetInputWorldPosition()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out var hit, 100f, boardLayerMask))
            return hit.point;
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        if (plane.Raycast(ray, out float enter))
            return ray.GetPoint(enter);
        return Vector3.zero;
    }
}
