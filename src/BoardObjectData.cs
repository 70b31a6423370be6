using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Universeller Datencontainer für ein Objekt auf dem Brett.
/// MUSS [System.Serializable] sein für Netzwerk & JSON-Speicher!
/// </summary>
[System.Serializable]
public class BoardObjectData
{
    public string objectId; // Wichtig für Echtzeit-Updates
    public string prefabId;
    public string objectName;
    public Vector3 position;
    public Quaternion rotation;
    public Color color;
    public Vector3 scale;
    public List<Vector3> ropePoints;
}
