using UnityEngine;
using UnityEngine.EventSystems; // Wichtig für Pointer Events
using TMPro; // Falls du TextMeshPro nutzt

public class TextColorButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("Referenz")]
    public TextMeshProUGUI targetText; // Der Buttontext

    [Header("Farben")]
    public Color normalColor = new Color(0.63f, 0.68f, 0.75f, 1f); // Passtheme
    public Color hoverColor = new Color(0.99f, 0.5f, 0.5f, 1f); // Red Passtheme
    public Color pressedColor = new Color(0.8f, 0.3f, 0.3f, 1f);

    private bool _isHovering = false;

    void Start()
    {
        // Falls im Inspektor kein Text zugewiesen wurde, suche im Kind-Objekt
        if (targetText == null)
            targetText = GetComponentInChildren<TextMeshProUGUI>();

        ResetColor();
    }

    void OnEnable()
    {
        // Setze Farbe zurück, wenn das Menü geöffnet wird 
        ResetColor();
    }

    // Wird aufgerufen, wenn die Maus den Button betritt
    public void OnPointerEnter(PointerEventData eventData)
    {
        _isHovering = true;
        if (targetText != null) targetText.color = hoverColor;
    }

    // Wird aufgerufen, wenn die Maus den Button verlässt
    public void OnPointerExit(PointerEventData eventData)
    {
        _isHovering = false;
        if (targetText != null) targetText.color = normalColor;
    }

    // Wird aufgerufen, wenn man klickt (Maus gedrückt)
    public void OnPointerDown(PointerEventData eventData)
    {
        if (targetText != null) targetText.color = pressedColor;
    }

    // Wird aufgerufen, wenn man die Maus loslässt
    public void OnPointerUp(PointerEventData eventData)
    {
        // Wenn die Maus noch auf dem Button ist -> HoverFarbe, wenn nicht -> Normal
        if (_isHovering)
        {
            if (targetText != null) targetText.color = hoverColor;
        }
        else
        {
            if (targetText != null) targetText.color = normalColor;
        }
    }

    private void ResetColor()
    {
        _isHovering = false;
        if (targetText != null) targetText.color = normalColor;
    }

}
