using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public class ObjectPlacer : MonoBehaviour
{
    public CreationManager creationManager;
    public ObjectDatabase objectDatabase;
    public BoardObjectController objectController;
    // layermask to hit the board
    public LayerMask boardLayer;

    private const float baseYOffset = 0.01f;     // Startwert der Erhebung
    private const float yOffsetIncrement = 0.0001f; // Erhöhung pro Stack-Ebene
    private const float maxYOffset = 0.02f;      // Maximale Tiefe vor Reset
    private static int placementCounter = 0;

    void Update()
    {
        // poll for click for our player / object spawn
        if (creationManager.isPendingPlacement && Input.GetMouseButtonDown(0))
        {
            // ignore if player has clicked on UI
            if (EventSystem.current.IsPointerOverGameObject()) return;

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 200f, boardLayer))
            {
                // hit board -> take blueprint
                BoardObjectData finalData = creationManager.currentBlueprint;

                // new data with exakt raycast position and generated objectGuid (can use system libary)
                // only manipulate rotation / position right here, do not check prefabID as if
                // it did not exist alreday, something would be wrong w/ the gamestate restore
                finalData.position = hit.point;
                finalData.rotation = Quaternion.identity;
                finalData.objectId = System.Guid.NewGuid().ToString();

                GameObject prefab = objectDatabase.GetPrefabById(finalData.prefabId);
                if (prefab != null)
                {
                    // Berechne den dynamischen YOffset für diesen spezifischen Klick
                    float currentYOffset = baseYOffset + (placementCounter * yOffsetIncrement);
                    
                    // Falls die maximale Tiefe überschritten wird, Zähler zurücksetzen
                    if (currentYOffset > maxYOffset)
                    {
                        placementCounter = 0;
                        currentYOffset = baseYOffset;
                    }
                    
                    // Damit der NÄCHSTE Klick sofort einen anderen Offset bekommt
                    placementCounter++; 

                    // finalData.position berechnen
                    Vector3 spawnPosition = new Vector3(finalData.position.x, finalData.position.y + currentYOffset, finalData.position.z);
                    
                    // default rotation
                    Quaternion spawnRotation = Quaternion.identity;
                    Previewable prefabPreviewable = prefab.GetComponent<Previewable>();
                    if (prefabPreviewable != null)
                    {
                        spawnRotation = Quaternion.Euler(prefabPreviewable.spawnRotationOffset);
                    }

                    // fixe Position spawnen (flach und etwas angehoben)
                    GameObject figure = Instantiate(prefab, spawnPosition, spawnRotation);
                    // give it a BoardObject type component for reference
                    BoardObject newBoardObject = figure.AddComponent<BoardObject>();
                    newBoardObject.Data = finalData;

                    // copy name info from our GameObject into a user given name
                    figure.name = finalData.objectName;

                    // Namen in die 3D-Textanzeige schreiben
                    TMPro.TextMeshProUGUI label = figure.GetComponentInChildren<TMPro.TextMeshProUGUI>();
                    if (label != null)
                    {
                        label.text = finalData.objectName;
                    }
                    
                    // Farbe auf das Material anwenden, falls markiert
                    ColoredTag[] colorableParts = figure.GetComponentsInChildren<ColoredTag>();
                    foreach (var part in colorableParts) {
                        Renderer rend = part.GetComponent<Renderer>();
                        if (rend != null) {
                            rend.material.color = finalData.color;
                        }
                    }

                    // take over current thransform ncale from our instantiated object
                    finalData.scale = figure.transform.localScale;
                    newBoardObject.Data = finalData;

                    // register our board object in our dictionary
                    objectController.RegisterObject(figure, finalData);
            
                    // Echtzeit-Update an den Raum senden (Spawn für Mitspieler)
                    if (RealtimeManager.Instance != null)
                    {
                        string jsonUpdate = JsonUtility.ToJson(finalData);
                        RealtimeManager.Instance.SendSpawnUpdate(jsonUpdate);
                    }
                     
                    // complete spawn operation
                    creationManager.FinishPlacement();
                }
            }
        }
    }
}
