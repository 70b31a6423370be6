using UnityEngine;

public class Previewable : MonoBehaviour
{
    [Header("Preview Adjustments")]
    public Vector3 previewRotation = Vector3.zero; // Standardmäßig keine Rotation
    public float previewYOffset; // Oft mit Ring-Höhe verwendet
    public float previewScaleMultiplier = 1.0f; // Objekt kleiner machen in Vorschau

    [Header("Spawn Settings")]
    public Vector3 spawnRotationOffset = Vector3.zero; // Wichtig: Liegend für Tische (90,0,0)!

    [Header("In-Game Adjustments")]
    public float baseRingSize = 1.5f;
}
