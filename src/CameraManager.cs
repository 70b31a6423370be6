using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraManager : MonoBehaviour
{
    public GameObject orbitCameraGO;
    public GameObject topDownCameraGO;
    public GameObject firstPersonCameraGO;
    // Referenz auf den Orbit-Controller
    public OrbitController orbitController; 

    private GameObject activeCameraGO;
    public SelectionManager selectionManager;

    // Referenz auf aktuell versteckte Figur
    private GameObject _hiddenFigure = null;
    // Variablen für die manuelle FPP-Steuerung
    private float _currentXRotation = 0f;
    private float _currentYRotation = 0f;
    // Empfindlichkeit der FPP-Maussteuerung
    public float lookSensitivity = 2f;
    // to track our view target
    private GameObject _currentViewTarget = null;


    void Start()
    {
        orbitCameraGO.SetActive(false);
        topDownCameraGO.SetActive(false);
        firstPersonCameraGO.SetActive(false);
        orbitCameraGO.SetActive(true);
        activeCameraGO = orbitCameraGO;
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
        // Switch to Orbit view
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            // Falls wir aus der Ego-Perspektive kommen, die Figur erst wieder einblenden
            if (_hiddenFigure != null)
            {
                ShowFigure(_hiddenFigure, true);
                _hiddenFigure = null;
            }

            if (activeCameraGO == orbitCameraGO)
            {
                orbitController.ResetCamera();
            } else {
                SwitchCamera(orbitCameraGO);
            }
        }
        // Switch to Top-Down view
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            if (_hiddenFigure != null)
            {
                ShowFigure(_hiddenFigure, true);
                _hiddenFigure = null;
            }

            SwitchCamera(topDownCameraGO);
        }
        // if 3 is pressed while figure is selected that has FPP component switch to FPP camera mode
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            if (selectionManager.SelectedObject != null && 
                selectionManager.SelectedObject.GetComponentInChildren<FirstPersonTag>() != null)
            {
                // check for previous objects and toggle back visibility before activating another one
                if (_hiddenFigure != null)
                {
                    ShowFigure(_hiddenFigure, true);
                }

                // Ausgewählte Figur als Blickziel merken
                _currentViewTarget = selectionManager.SelectedObject;

                // get our object form our selection
                GameObject ourFigure = selectionManager.SelectedObject;
                _hiddenFigure = ourFigure;

                // hide our figure
                ShowFigure(ourFigure, false);

                // place eye above the figure
                float eyeYHeight = 2.65f * ourFigure.transform.localScale.y;
                Vector3 eyePosition = ourFigure.transform.position + new Vector3(0f, eyeYHeight, 0f);
                
                // place camera
                firstPersonCameraGO.transform.position = eyePosition;
                firstPersonCameraGO.transform.rotation = ourFigure.transform.rotation;

                // reset look angles
                _currentXRotation = 0f;
                _currentYRotation = ourFigure.transform.eulerAngles.y;

                SwitchCamera(firstPersonCameraGO);
            } 
        }

    }

    private void SwitchCamera(GameObject newCameraGO)
    {
        if (activeCameraGO != null)
        {
            activeCameraGO.SetActive(false);
        }
        newCameraGO.SetActive(true);
        activeCameraGO = newCameraGO;
    }

    void LateUpdate()
    {
        if (activeCameraGO == firstPersonCameraGO && _currentViewTarget != null)
        {
            GameObject ourFigure = _currentViewTarget;
            // Ego-Kamera per LateUpdate immer schön in der Figur
            float eyeYHeight = 2.65f * ourFigure.transform.localScale.y;
            Vector3 eyePosition = ourFigure.transform.position + new Vector3(0f, eyeYHeight, 0f);
            firstPersonCameraGO.transform.position = eyePosition;

            // Manueller Maus-Look (HUD-Ausrichtung ohne Unity-Physik)
            if (Input.GetMouseButton(1))
            {
                float mouseX = Input.GetAxis("Mouse X") * lookSensitivity;
                float mouseY = Input.GetAxis("Mouse Y") * lookSensitivity;

                _currentYRotation += mouseX;
                _currentXRotation -= mouseY;
            }

            firstPersonCameraGO.transform.rotation = Quaternion.Euler(_currentXRotation, _currentYRotation, 0f);
        }
    }

    private void ShowFigure(GameObject figure, bool show)
    {
        Renderer[] allRenderers = figure.GetComponentsInChildren<Renderer>();
        foreach (var rend in allRenderers) {
            rend.enabled = show;
        }
    }
}
