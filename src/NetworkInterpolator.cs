using UnityEngine;

public class NetworkInterpolator : MonoBehaviour
{
    [Header("Einstellungen")]
    public float smoothSpeed = 10f;
    public float snapDistance = 2f; // Wenn weiter weg, sofort hinbeamen (Teleport)

    private Vector3 _targetPosition;
    private Quaternion _targetRotation;
    private Vector3 _targetScale;
    private bool _hasTarget = false;

    void Awake()
    {
        // Wir initialisieren auf die aktuelle Position, damit es beim Spawnen nicht ruckelt
        _targetPosition = transform.position;
        _targetRotation = transform.rotation;
        _targetScale = transform.localScale;
    }

    // Methode vom NetworkManager aufgerufen
    public void SetTargetTransform(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        _targetPosition = pos;
        _targetRotation = rot;
        _targetScale = scale;
        _hasTarget = true;
    }

    // Ziel, das noch aussteht, sonst die aktuelle Lage (Nachrichten tragen nur einen Teil)
    public Vector3 TargetPosition => _hasTarget ? _targetPosition : transform.position;
    public Quaternion TargetRotation => _hasTarget ? _targetRotation : transform.rotation;
    public Vector3 TargetScale => _hasTarget ? _targetScale : transform.localScale;

    void Update()
    {
        if (!_hasTarget) return;

        // 1. Position interpolieren (Glätten)
        if (Vector3.Distance(transform.position, _targetPosition) > snapDistance)
        {
            // Zu weit weg -> Teleportieren
            transform.position = _targetPosition;
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, _targetPosition, Time.deltaTime * smoothSpeed);
        }

        // 2. Rotation & Scale glätten
        transform.rotation = Quaternion.Slerp(transform.rotation, _targetRotation, Time.deltaTime * smoothSpeed);
        transform.localScale = Vector3.Lerp(transform.localScale, _targetScale, Time.deltaTime * smoothSpeed);

        // 3. Ziel erreicht -> loslassen, damit lokale Änderungen danach bleiben
        if (transform.position == _targetPosition && transform.rotation == _targetRotation && transform.localScale == _targetScale)
        {
            transform.position = _targetPosition;
            transform.rotation = _targetRotation;
            transform.localScale = _targetScale;
            _hasTarget = false;
        }
    }
}
