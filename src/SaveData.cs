/*
 * Serializable save record holding a guid, lastModified, saveName and every board object's data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveData
{
    public string guid;
    public long lastModified;
    public string saveName;
    public List<BoardObjectData> allObjectData = new List<BoardObjectData>();
}
