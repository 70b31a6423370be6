/*
 * Maps prefab ids to prefabs: Awake copies the inspector list into a dictionary, and GetPrefabById
 * looks ids up there, logging an error and returning null for unknown ones.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrefabEntry
{
    public string prefabId; 
    public GameObject prefab; 
}

public class ObjectDatabase : MonoBehaviour
{
    public List<PrefabEntry> prefabList;
    private Dictionary<string, GameObject> _prefabDictionary;

    private void Awake()
    {
        // Liste in ein Dictionary umwandeln für schnellen Zugriff
        _prefabDictionary = new Dictionary<string, GameObject>();
        foreach (var entry in prefabList)
        {
            // Add throws on a repeated prefabId, which stops filling the dictionary at that entry.
            _prefabDictionary.Add(entry.prefabId, entry.prefab);
        }
    }

    public GameObject GetPrefabById(string id)
    {
        if (_prefabDictionary.ContainsKey(id))
        {
            return _prefabDictionary[id];
        }
        Debug.LogError($"Prefab mit der ID '{id}' nicht in der Datenbank gefunden!");
        return null;
    }
}
