/*
 * Lets the user draw a rope on the board. StartDrawing spawns an empty rope at the origin. Each
 * left click on the board adds a control point and a pole, and undo removes the last pair. A right
 * click or FinishDrawing turns the result into a registered board object and sends it as a spawn
 * message through RealtimeManager. _tempPoints and _tempPoles grow and shrink together, one pole
 * per point. The poles are children of the rope, so destroying the rope removes them too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RopePlacer : MonoBehaviour
{
    [Header("Referenzen")]
    public BoardObjectController boardObjectController;

    [Header("UI Panels")]
    public GameObject mainMenuPanel;

    [Header("Prefabs & Materials")]
    public GameObject ropePrefab;
    public GameObject polePrefab; 
    public Material ropeMaterial;

    [Header("Ebenen")]
    public LayerMask boardLayerMask;

    private bool _isDrawing = false;
    private GameObject _currentRopeObj;
    private ProceduralRope _currentRopeScript;
    private List<Vector3> _tempPoints = new List<Vector3>();
    private List<GameObject> _tempPoles = new List<GameObject>();

    public bool IsDrawing { get { return _isDrawing; } }



    void Update()
    {
        if (_isDrawing)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Clicks over UI are ignored, so pressing a button doesn't also drop a point.
                if (!EventSystem.current.IsPointerOverGameObject()) AddControlPoint();
            }
            if (Input.GetMouseButtonDown(1))
            {
                FinishDrawing();
            }

            // Undo responds to Y alone or to Ctrl+Z with either Control key.
            if (Input.GetKeyDown(KeyCode.Y) || (Input.GetKeyDown(KeyCode.Z) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))))
            {
                UndoLastPoint();
            }
        }
    }

    private void UndoLastPoint()
    {
        // Undo does nothing when there are no points. Undoing down to one point leaves the rope
        // without a mesh, since ProceduralRope needs two.
        if (_tempPoints.Count > 0)
        {
            // Letzten Punkt aus Liste entfernen
            _tempPoints.RemoveAt(_tempPoints.Count - 1);

            // Letzten Pfosten entfernen
            if (_tempPoles.Count > 0)
            {
                Destroy(_tempPoles[_tempPoles.Count - 1]);
                _tempPoles.RemoveAt(_tempPoles.Count - 1);
            }

            // Seil visuell aktualisieren (wird kürzer)
            if (_currentRopeScript != null)
            {
                _currentRopeScript.UpdatePoints(_tempPoints);
            }
        }
    }

    public void StartDrawing()
    {
        mainMenuPanel.SetActive(false);

        // An unfinished rope is thrown away first, so at most one is being drawn.
        if (_currentRopeObj != null)
        {
            CancelDrawing();
        }

        _isDrawing = true;
        _tempPoints.Clear();
        _tempPoles.Clear();

        _currentRopeObj = Instantiate(ropePrefab);

        // With the rope at the origin and unrotated, the world-space hit points serve directly as
        // its local points.
        _currentRopeObj.transform.position = Vector3.zero;
        _currentRopeObj.transform.rotation = Quaternion.identity;

        MeshRenderer rend = _currentRopeObj.GetComponent<MeshRenderer>();
        if (rend != null)
        {
            rend.material = ropeMaterial;
        }

        _currentRopeScript = _currentRopeObj.GetComponent<ProceduralRope>();
    }

    private void AddControlPoint()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // Only hits within 200 units on boardLayerMask count; a miss adds nothing.
        if (Physics.Raycast(ray, out hit, 200f, boardLayerMask))
        {

            // The rope runs 1.05 units above the hit while the pole stands on it; RealtimeManager
            // subtracts the same 1.05 when rebuilding poles for a received rope.
            Vector3 ropePoint = hit.point + Vector3.up * 1.05f;
            _tempPoints.Add(ropePoint);

            GameObject newPole = Instantiate(polePrefab, hit.point, Quaternion.identity);

            if (_currentRopeObj != null)
            {
                // Parenting the pole lets RecenterPivot shift it and lets destroying the rope take
                // it along.
                newPole.transform.SetParent(_currentRopeObj.transform);
            }

            _tempPoles.Add(newPole); 

            if (_currentRopeScript != null)
            {
                _currentRopeScript.UpdatePoints(_tempPoints);
            }
        }
    }

    public void CancelDrawing()
    {
        _isDrawing = false;

        if (_currentRopeObj != null)
        {
            Destroy(_currentRopeObj);
            _currentRopeObj = null;
        }

        _currentRopeScript = null;
        _tempPoints.Clear();
        // The poles need no separate destroy here, because they go with their parent rope.
        _tempPoles.Clear();
    }

    public void FinishDrawing()
    {
        // A finish without an active drawing is ignored.
        if (!_isDrawing) return;

        _isDrawing = false;

        // Two or more points make a rope; with fewer, the object is discarded.
        if (_currentRopeObj != null && _tempPoints.Count > 1)
        {
            // Pivot des Seils in die Mitte verschieben
            if (_currentRopeScript != null)
            {
                // After recentring, the points are relative to the new pivot.
                _currentRopeScript.RecenterPivot();
                // Update temp points, da sie sich geändert haben (lokal verschoben)
                _tempPoints = _currentRopeScript.GetPoints();
            }

            BoardObject boardObj = _currentRopeObj.GetComponent<BoardObject>();
            if (boardObj == null)
            {
                boardObj = _currentRopeObj.AddComponent<BoardObject>();
            }

            // Daten setzen
            BoardObjectData data = new BoardObjectData();
            data.objectId = Guid.NewGuid().ToString();
            data.prefabId = "rope";
            data.objectName = "Seil";
            // Receivers instantiate the rope prefab at this position, rotation and scale, then
            // apply ropePoints, so the points must be relative to this pivot.
            data.position = _currentRopeObj.transform.position; // Pivot liegt nach RecenterPivot in der Mitte
            data.rotation = Quaternion.identity;
            data.scale = Vector3.one;
            data.color = Color.white;
            data.ropePoints = new List<Vector3>(_tempPoints);

            boardObj.Data = data;

            if (_currentRopeObj.GetComponent<Selectable>() == null)
            {
                _currentRopeObj.AddComponent<Selectable>();
            }

            if (boardObjectController != null)
            {
                // The spawn message goes out only after local registration, and only when a
                // controller is assigned.
                boardObjectController.RegisterObject(_currentRopeObj, data);
                if (RealtimeManager.Instance != null)
                {
                    string json = JsonUtility.ToJson(data);
                    RealtimeManager.Instance.SendSpawnUpdate(json);
                }
            }
            else
            {
                Debug.LogError("BoardObjectController im RopePlacer nicht zugewiesen!");
            }
        }
        else if (_currentRopeObj != null)
        {
            Destroy(_currentRopeObj);
        }

        // Dropping the references lets the next StartDrawing begin without cancelling the finished
        // rope.
        _currentRopeObj = null;
        _currentRopeScript = null;
    }

    public void ClearRopes()
    {
        // Only the rope in progress is discarded; finished ropes are untouched.
        CancelDrawing();
    }
}
