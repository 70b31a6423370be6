using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CustomColorPicker : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    [Header("UI Referenzen")]
    public Image hueSliderImage;
    public Image svBoxImage;
    public Image colorPreview;

    [Header("Event")]
    public ColorChangedEvent onColorChanged;

    private float _currentHue = 0f;
    private float _currentSat = 1f;
    private float _currentVal = 1f;

    private void Start()
    {
        UpdateSVBoxColor();
        UpdateFinalColor();
    }

    // ==========================================
    // MAUS-INTERAKTIONEN
    // ==========================================
    public void OnPointerClick(PointerEventData eventData) => UpdateColor(eventData.position, eventData.pressEventCamera);
    public void OnDrag(PointerEventData eventData) => UpdateColor(eventData.position, eventData.pressEventCamera);

    // Zentrale Funktion zur Berechnung der Farbwerte anhand der Mausposition
    private void UpdateColor(Vector2 screenPosition, Camera eventCamera)
    {
        Vector2 localPoint;

        // Fall A: Wir haben auf den Regenbogen-Slider geklickt/gezogen
        if (RectTransformUtility.RectangleContainsScreenPoint(hueSliderImage.rectTransform, screenPosition, eventCamera))
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(hueSliderImage.rectTransform, screenPosition, eventCamera, out localPoint))
            {
                // Normalisierung der Y-Position auf einen Wert zwischen 0 und 1
                Rect rect = hueSliderImage.rectTransform.rect;
                float clampedY = Mathf.Clamp(localPoint.y, rect.yMin, rect.yMax);
                _currentHue = 1f - ((clampedY - rect.yMin) / rect.height);

                // Da sich der Farbton ändert, muss das Quadrat aktualisiert werden
                UpdateSVBoxColor();
            }
        }
        // Fall B: Wir haben in das weiße/schwarze Farbfeld geklickt/gezogen
        else if (RectTransformUtility.RectangleContainsScreenPoint(svBoxImage.rectTransform, screenPosition, eventCamera))
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(svBoxImage.rectTransform, screenPosition, eventCamera, out localPoint))
            {
                Rect rect = svBoxImage.rectTransform.rect;

                // Sättigung auf der X-Achse: 0 (ganz links, weiß) bis 1 (ganz rechts, pur)
                float x = Mathf.Clamp(localPoint.x, rect.xMin, rect.xMax);
                float rawSat = (x - rect.xMin) / rect.width;
                _currentSat = Mathf.Pow(rawSat, 1.5f); // 1.5 ist der optimale Exponent!

                // Helligkeit auf der Y-Achse: 0 (ganz unten, schwarz) bis 1 (ganz oben, pur)
                float y = Mathf.Clamp(localPoint.y, rect.yMin, rect.yMax);
                float rawVal = (y - rect.yMin) / rect.height;
                _currentVal = Mathf.Pow(rawVal, 0.45f);               // 0.45 zum schnellen Abdunkeln
            }
        }

        UpdateFinalColor();
    }

    // ==========================================
    // FARB-MATHEMATIK & EVENT-VERSAND
    // ==========================================
    private void UpdateSVBoxColor()
    {
        // Das Quadrat zeigt immer die pure Regenbogenfarbe (Sättigung 100%, Helligkeit 100%)
        svBoxImage.color = Color.HSVToRGB(_currentHue, 1f, 1f);
    }

    private void UpdateFinalColor()
    {
        // Finale Farbe berechnen
        Color finalColor = Color.HSVToRGB(_currentHue, _currentSat, _currentVal);

        // Vorschau einfärben
        colorPreview.color = finalColor;
        
        // Neue Farbe nach außen melden
        onColorChanged.Invoke(finalColor);
    }

    // ==========================================
    // DAUERHAFTE INITIALISIERUNG VON AUSSEN
    // ==========================================
    /// <summary>
    /// Stellt den gesamten Regler (Regenbogen + SV-Box + Vorschau) exakt auf die angegebene Farbe ein.
    /// </summary>
    public void SetColor(Color newColor)
    {
        // Rechnet die fertige RGB-Farbe direkt in unsere drei HSV-Koordinaten um
        Color.RGBToHSV(newColor, out _currentHue, out _currentSat, out _currentVal);

        // Malt das Quadrat im Hintergrund sofort in den neuen Soll-Farbton neu
        UpdateSVBoxColor();

        // Aktualisiert die Vorschau-Anzeige zur Sicherheit noch einmal final
        UpdateFinalColor();
    }

    // Ein einfaches Event, das nach außen meldet "Die Farbe hat sich geändert!"
    [System.Serializable]
    public class ColorChangedEvent : UnityEvent<Color> { }

}
