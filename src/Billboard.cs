using UnityEngine;

public class Billboard : MonoBehaviour
{
    public Camera targetCamera;

    // LateUpdate wird nach dem Kamera-Update ausgeführt, ideal für UI-Rotation
    private void LateUpdate()
    {
        // Wenn eine Zielkamera zugewiesen wurde (z.B. die 3D-Vorschau-Kamera)...
        if (targetCamera != null)
        {
            // ...dreht sich das Canvas so, dass es exakt zur Kamera zeigt.
            transform.rotation = targetCamera.transform.rotation;
        }
        // Ansonsten (im normalen Scan) nimmt es einfach die normale Hauptkamera.
        else if (Camera.main != null)
        {
            transform.rotation = Camera.main.transform.rotation;
        }
    }
}
