using UnityEngine;

// blanko implementierung, wird nicht verwendet (MainDigitalBoad) hat es aber zwingend gebraucht, weil vorhanden erstellt

public class ColoredTag : MonoBehaviour
{
    // Startet einmal pro Leben von Objekt
    void Start()
    {

    }

    // startet pro visuellem Frame einmal
    void Update()
    {

    }
}
