using UnityEngine;
using UnityEngine.UI; // Für RawImage
using TMPro; // Für das Namensfeld

public class PreviewController : MonoBehaviour
{
    public Camera previewCamera;
    public RawImage targetRawImage;
    public Canvas mainCanvas; // Das Haupt-Interface zur Ermittlung der Skalierung

    private GameObject _currentPreviewInstance;
    private RenderTexture _renderTexture;

    void Start()
    {
        // 1. Hole die echte Breite/Höhe des RawImage-Platzhalters
        RectTransform rawImageRect = targetRawImage.rectTransform;

        // 2. Berechne den aktuellen Faktor, um den Canvas zum Monitor skaliert wird
        float scaleFactor = mainCanvas.scaleFactor;

        // 3. Ermittle die echte Pixelzahl auf deinem Bildschirm
        int resWidth = Mathf.RoundToInt(rawImageRect.rect.width * scaleFactor);
        int resHeight = Mathf.RoundToInt(rawImageRect.rect.height * scaleFactor);

        // Erstellt die Textur passend zur Größe deines Platzhalters im Spiel!
        _renderTexture = new RenderTexture(resWidth, resHeight, 24);
        
        previewCamera.targetTexture = _renderTexture;
        targetRawImage.texture = _renderTexture;
    }

    // Wird aufgerufen, wenn in der Liste ein Objekt neu angeklickt wird
    public void ShowPreview(GameObject prefab, Color color, string name)
    {
        if (_currentPreviewInstance != null) 
            Destroy(_currentPreviewInstance);

        // 1. Das Objekt als Kind (Child) DIREKT unter diesem PreviewController-Skript plazieren!
        _currentPreviewInstance = Instantiate(prefab, transform);
        
        // 2. Position NUR relativ nullen (Ursprung relativ zum Parent Picture-Studio)
        _currentPreviewInstance.transform.localPosition = Vector3.zero;
        
        // ==========================================
        // DYNAMISCHER OFFSET AUS DEM PREFAB ANMISCHEN (DRAUFSICHT-KOMPENSATION)
        // ==========================================
        Previewable prefabPreviewable = prefab.GetComponent<Previewable>();
        if (prefabPreviewable != null)
        {
            _currentPreviewInstance.transform.localPosition = new Vector3(
                0f, 
                prefabPreviewable.previewYOffset, 
                0f
            );
            _currentPreviewInstance.transform.localEulerAngles = prefabPreviewable.previewRotation;
            _currentPreviewInstance.transform.localScale *= prefabPreviewable.previewScaleMultiplier;
        }
        // ==========================================

        // 3. Ein vorhandenes Billboard auf die Vorschau-Kamera ausrichten
        Billboard billboard = _currentPreviewInstance.GetComponentInChildren<Billboard>();
        if (billboard != null)
        {
            billboard.targetCamera = previewCamera;
        }

        UpdatePreviewColor(color);
        UpdatePreviewName(name);
    }

    public void UpdatePreviewColor(Color newColor)
    {
        if (_currentPreviewInstance == null) return;

        // Sucht in der 3D-Preview nach dem ColoredTag und ändert das Material
        ColoredTag[] colorableParts = _currentPreviewInstance.GetComponentsInChildren<ColoredTag>();
        foreach (var part in colorableParts)
        {
            Renderer rend = part.GetComponent<Renderer>();
            if (rend != null)
            {
                rend.material.color = newColor;
            }
        }
    }

    public void UpdatePreviewName(string newName)
    {
        if (_currentPreviewInstance == null) return;

        // Sucht nach der 3D-Schrift im Vorschau-Objekt und aktualisiert sie
        TextMeshProUGUI textObj = _currentPreviewInstance.GetComponentInChildren<TextMeshProUGUI>();
        if (textObj != null)
        {
            textObj.text = newName;
        }
    }

    public void ClearPreview()
    {
        if (_currentPreviewInstance != null) 
            Destroy(_currentPreviewInstance);
    }

    private void OnDestroy()
    {
        if (_renderTexture != null)
        {
            _renderTexture.Release();
            Destroy(_renderTexture);
        }
    }
}
