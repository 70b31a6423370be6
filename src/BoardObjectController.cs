using System.Collections.Generic;
using UnityEngine;

public class BoardObjectController : MonoBehaviour
{
    // das herz des speichermanagements
    // enthält alle objects, die aktuell in der scene existieren
    private Dictionary<string, GameObject> _allObjects = new Dictionary<string, GameObject>();

    // nimmt spawn info und holt tatsächliche gameobject an 
    public void RegisterObject(GameObject obj, BoardObjectData data)
    {
        if (!_allObjects.ContainsKey(data.objectId))
        {
            _allObjects.Add(data.objectId, obj);
        }
        else 
        {
            _allObjects[data.objectId] = obj;
        }
    }

    // delete object unregisterd in den dictionary
    public void DeleteObject(GameObject obj)
    {
        BoardObject bObject = obj.GetComponent<BoardObject>();
        if (bObject != null)
        {
            _allObjects.Remove(bObject.Data.objectId);
        }
    }

    public void ClearAll()
    {
        // Alle Objekte in der Szene zerstören
        foreach (var kvp in _allObjects)
        {
            Destroy(kvp.Value);
        }
        // Speicher leeren
        _allObjects.Clear();
    }
    
    // gibt alle unterschiedlichen Farben auf dem Brett zurück
    public List<Color> GetDistinctColorsOnBoard()
    {
        Dictionary<string, Color> distinctMap = new Dictionary<string, Color>();
        List<string> deadKeys = new List<string>(); // Liste für kaputte Einträge

        foreach (var kvp in _allObjects)
        {
            // WICHTIG: Prüfen, ob das GameObject in der Szene noch existiert
            if (kvp.Value == null)
            {
                deadKeys.Add(kvp.Key); // Schlüssel zur Löschliste hinzufügen
                continue;
            }

            ColoredTag coloredTag = kvp.Value.GetComponentInChildren<ColoredTag>();
            if (coloredTag != null)
            {
                Renderer rend = coloredTag.GetComponent<Renderer>();
                if (rend != null)
                {
                    Color col = rend.material.color;
                    string colorKeyHex = ColorUtility.ToHtmlStringRGBA(col);

                    if (!distinctMap.ContainsKey(colorKeyHex))
                    {
                        distinctMap.Add(colorKeyHex, col);
                    }
                }
            }
        }

        // Alle defekten Einträge nachträglich aus dem Dictionary entfernen
        foreach (string deadKey in deadKeys)
        {
            _allObjects.Remove(deadKey);
        }

        return new List<Color>(distinctMap.Values);
    }
    
    // gibt komplette liste aller aktiven BoardObject components zurück
    public List<BoardObject> GetAllBoardObjects()
    {
        List<BoardObject> allObjs = new List<BoardObject>();

        // gehe alle gamobjects uns schau nach BoardObject compoents
        foreach (var obj in _allObjects.Values)
        {
            if (obj == null) continue; // zerstört, aber nicht abgemeldet
            allObjs.Add(obj.GetComponent<BoardObject>());
        }
        return allObjs;
    }

    public GameObject GetObjectById(string id)
    {
        if (_allObjects.ContainsKey(id))
        {
            return _allObjects[id];
        }
        return null;
    }

    public void UnregisterObject(string id)
    {
        if (_allObjects.ContainsKey(id))
        {
            _allObjects.Remove(id);
        }
    }
}
