using UnityEngine;

public class BoardObject : MonoBehaviour
{
    // Diese GameObjects repräsentieren ALLE objects auf dem board
    public BoardObjectData Data;
}
