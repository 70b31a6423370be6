/*
 * Tracks one object being created: StartCreation builds a fresh blueprint named "Neues Objekt" in
 * red, the setters edit it, ConfirmBlueprint marks it as waiting for a placement click, and
 * FinishPlacement or CancelCreation drop it.
 */
using UnityEngine;

public class CreationManager : MonoBehaviour
{
    // aktueller blueprint
    public BoardObjectData currentBlueprint { get; private set; }
    // flag to signify that we are waiting for user input
    public bool isPendingPlacement { get; private set; } = false;

    // call to start creation process
    public void StartCreation(string prefabId)
    {
        currentBlueprint = new BoardObjectData();
        currentBlueprint.prefabId = prefabId;
        currentBlueprint.objectName = "Neues Objekt";
        currentBlueprint.color = Color.red;

        // Each new start clears the pending flag, so an earlier confirmation never carries over to
        // the new blueprint.
        isPendingPlacement = false;
        Debug.Log("Starte Erstellung für Typ: " + prefabId);
    }

    public void SetBlueprintColor(Color color)
    {
        if (currentBlueprint != null)
        {
            currentBlueprint.color = color;
        }
    }
    
    public void SetBlueprintName(string name)
    {
        if (currentBlueprint != null)
        {
            currentBlueprint.objectName = name;
        }
    }

    public void ConfirmBlueprint()
    {
        // Without a blueprint this does nothing, so the flag is true only while a blueprint
        // exists.
        if (currentBlueprint != null)
        {
            isPendingPlacement = true;
        }
    }

    public void FinishPlacement()
    {
        isPendingPlacement = false;
        currentBlueprint = null;
    }

    public void CancelCreation()
    {
        isPendingPlacement = false;
        currentBlueprint = null;
    }
}
