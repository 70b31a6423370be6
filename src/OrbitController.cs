using UnityEngine;

using TMPro;
using UnityEngine.EventSystems;

public class OrbitController : MonoBehaviour
{
    public float moveSpeed = 5.0f;
    public float mouseSensitivity = 100.0f; // 100 default

    public float minYHeight = 1.0f; // KLARE GRENZE: Mindesthöhe über dem Boden

    private float xRotation;
    private float yRotation;
    private Vector3 initialPosition;
    private Quaternion initialRotation;

    private Vector3 lastMousePosition;

    void Start()
    {
        initialPosition = transform.position;
        initialRotation = transform.rotation;

        // Startrotation aus dem Transform übernehmen
        Vector3 currentObserversEuler = transform.eulerAngles;
        yRotation = currentObserversEuler.y;
        // Unity liefert 0..360: eine Neigung nach oben (z.B. 350) als -10 übernehmen, sonst klemmt Clamp sie auf 90
        xRotation = currentObserversEuler.x > 180f ? currentObserversEuler.x - 360f : currentObserversEuler.x;
    }

    void OnEnable()
    {
        // Beim Aktivieren des Orbital-Modus sicherstellen, dass der Cursor frei ist
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void Update()
    {
        bool isTyping = false;

        // Prüfen ob irgendein Input-Field gerade fokussiert ist (z.B. field written in currently)
        if (EventSystem.current.currentSelectedGameObject != null &&
            EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
        {
            isTyping = true;
        }

        // 3. Den Block nur bei Abwesenheit von Text ausführen:
        if (isTyping)
        {
            return; // Bricht hier ab, wenn der Benutzer schreibt
        }
        // ==========================================
        // PRÜFUNG DER INTERFACE-EINGABE
        // ==========================================
        bool isTypingInInputField = false;
        
        // Prüfen, ob gerade ein Eingabefeld fokussiert ist
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null &&
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<TMPro.TMP_InputField>() != null)
        {
            isTypingInInputField = true;
        }

        // Prüfen, ob der Mauszeiger über einem Element des Legenden-Panels (UI) schwebt
        bool isHoveringOverUI = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        // ==========================================

        // ==========================================
        // MOUSELOOK
        // ==========================================
        if (Input.GetMouseButtonDown(1))
        {
            // Cursor beansprucht (exklusiver View)
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        // Die eigentliche Rotationsbewegung fliessend und beim halten
        if (Input.GetMouseButton(1) && !isTypingInInputField && !isHoveringOverUI)
        {
            yRotation += Input.GetAxis("Mouse X") * mouseSensitivity / 200f;
            xRotation -= Input.GetAxis("Mouse Y") * mouseSensitivity / 200f;
            xRotation = Mathf.Clamp(xRotation, -90f, 90f);
            
            transform.rotation = Quaternion.Euler(xRotation, yRotation, 0f);
        }

        if (Input.GetMouseButtonUp(1))
        {
            // MAUS FREIGEBEN
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        // ==========================================

        // ==========================================
        // KAMERA-BEWEGUNG DURCH WASD
        // ==========================================
        if (!isTypingInInputField)
        {
            float moveX = Input.GetAxis("Horizontal"); // A/D
            float moveZ = Input.GetAxis("Vertical");   // W/S

            Vector3 movement = transform.right * moveX + transform.forward * moveZ;
            
            // boost with shift
            if (Input.GetKey(KeyCode.LeftShift))
            {
                movement *= 2f;
            }
            
            // movement on ground plane
            transform.position += movement * moveSpeed * Time.deltaTime;

            // camera up and down
            if (Input.GetKey(KeyCode.Space)) {
                transform.Translate(Vector3.up * moveSpeed * Time.deltaTime, Space.World);
            }
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) {
                transform.Translate(Vector3.down * moveSpeed * Time.deltaTime, Space.World);
            }
        }
    }

    void LateUpdate()
    {
        // Harte Absturzsicherung: Zwingt die Kamera VOR dem Rendern auf die Mindesthöhe
        Vector3 safePosition = transform.position;
        if (safePosition.y < minYHeight)
        {
            safePosition.y = minYHeight;
            transform.position = safePosition;
        }
    }

    public void ResetCamera()
    {
        // Position und Rotation auf Standardwerte zurücksetzen
        transform.position = initialPosition;
        transform.rotation = initialRotation;

        // Interne Rotationswinkel mit Unitys aktueller Startrotation synchronisieren
        // Sonst springt die Kamera beim ersten Maus-Klick auf alte Interna zurück
        Vector3 euler = transform.eulerAngles;
        yRotation = euler.y;
        xRotation = euler.x > 180f ? euler.x - 360f : euler.x;
    }


}
