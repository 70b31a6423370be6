/*
 * Component with empty Start and Update, adding no behaviour.
 */
using UnityEngine;

public class Selectable : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
