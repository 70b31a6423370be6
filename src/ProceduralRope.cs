/*
 * Turns a list of local-space control points into a tube mesh that is both drawn and used as the
 * collider. UpdatePoints copies new points in and rebuilds. RecenterPivot moves the transform to
 * the points' centre, shifts the points and children back by the same amount, then rebuilds. A
 * rebuild smooths the points with a Catmull-Rom spline, places a ring of vertices around each
 * smoothed point and stitches neighbouring rings into quads. Awake must run first, since a rebuild
 * refills the mesh it creates.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
public class ProceduralRope : MonoBehaviour
{
    [Header("Einstellungen")]
    public float ropeRadius = 0.05f;
    public int ropeSides = 8;
    public int curveSegments = 20;
    /// <summary>
    /// Added to the UV y coordinate per unit of rope length, so the texture winds around the tube;
    /// 0 keeps it straight.
    /// </summary>
    public float ropeTwist = 1f; // Faktor für das Verdrehen der UVs

    private List<Vector3> _points = new List<Vector3>();
    private Mesh _mesh;
    private MeshCollider _meshCollider;

    private void Awake()
    {
        _mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = _mesh;
        _meshCollider = GetComponent<MeshCollider>();
    }

    public List<Vector3> GetPoints()
    {
        // Returns the live list, not a copy, so anything the caller does to it changes the rope's
        // points.
        return _points;
    }

    public void RecenterPivot()
    {
        if (_points.Count == 0) return;

        // 1. Berechne den geometrischen Mittelpunkt (Durchschnittsposition)
        Vector3 center = Vector3.zero;
        foreach (var p in _points)
        {
            center += p;
        }

        center /= _points.Count;
        center = transform.TransformPoint(center); // Punkte sind lokal: Mittelpunkt in Weltkoordinaten

        // Only x and z follow the centre, so the pivot moves horizontally. Example: with the rope
        // at the origin and points averaging (2, 1.05, 4), the pivot moves to (2, 0, 4).
        center.y = transform.position.y;

        // 2. Berechne die Differenz: Wie weit weg ist der Pivot von der Mitte?
        // diff zeigt in die Richtung der Mitte
        Vector3 diff = center - transform.position;

        // 3. Setze den Pivot (transform) auf den Mittelpunkt
        transform.position = center;

        // 4. Verschiebe die Kontrollpunkte um den negativen Unterschied,
        // damit die Punkte relativ zum neuen Pivot gleich bleiben.
        // Die Welt-Positionen der Punkte bleiben somit identisch.

        for (int i = 0; i < _points.Count; i++)
        {
            // diff is measured in world space and subtracted unchanged from these local points.
            // With the pivot at the origin and no rotation, as RopePlacer creates it, each point
            // in the example moves by (-2, 0, -4).
            _points[i] -= diff;
        }

        foreach (Transform child in transform)
        {
            // Children such as poles are pushed back in world space, so moving the parent doesn't
            // carry them along.
            child.position -= diff;
        }

        // 5. Mesh neu generieren basierend auf den neuen lokalen Koordinaten
        UpdateRopeMesh();
    }

    public void UpdatePoints(List<Vector3> newPoints)
    {
        // Copying keeps later edits to the caller's list out of the rope until the next call.
        _points = new List<Vector3>(newPoints);
        UpdateRopeMesh();
    }

    private void UpdateRopeMesh()
    {
        // Fewer than two points form no segment, so the mesh is emptied and the collider detached.
        if (_points.Count < 2)
        {
            if (_mesh != null) _mesh.Clear();
            if (_meshCollider != null) _meshCollider.sharedMesh = null;
            return;
        }

        // 1. Spline-Punkte berechnen (Glatter Verlauf)
        List<Vector3> smoothedPoints = new List<Vector3>();
        // The start point is added once here because each segment's loop runs from j = 1 to t = 1,
        // which lands exactly on p2. n points give 1 + (n-1)·curveSegments smoothed points, e.g.
        // 41 for 3 points and 20 segments.
        smoothedPoints.Add(_points[0]);

        for (int i = 0; i < _points.Count - 1; i++)
        {
            // At either end the missing neighbour is replaced by the endpoint itself, so the curve
            // still starts and ends on the first and last points.
            Vector3 p0 = (i == 0) ? _points[i] : _points[i - 1];
            Vector3 p1 = _points[i];
            Vector3 p2 = _points[i + 1];
            Vector3 p3 = (i == _points.Count - 2) ? _points[i + 1] : _points[i + 2];

            for (int j = 1; j <= curveSegments; j++)
            {
                float t = j / (float)curveSegments;
                smoothedPoints.Add(CatmullRom(t, p0, p1, p2, p3));
            }
        }

        // 2. Mesh-Daten vorbereiten
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Vector2> uvs = new List<Vector2>();

        float currentLength = 0f;

        for (int i = 0; i < smoothedPoints.Count; i++)
        {
            // Länge des bisherigen Pfades berechnen
            if (i > 0)
            {
                float dist = Vector3.Distance(smoothedPoints[i], smoothedPoints[i - 1]);
                currentLength += dist;
            }

            Vector3 forward = Vector3.zero;
            // The sum of the incoming and outgoing segments tilts inner rings halfway between
            // them; the first and last rings use their single segment.
            if (i < smoothedPoints.Count - 1) forward += smoothedPoints[i + 1] - smoothedPoints[i];
            if (i > 0) forward += smoothedPoints[i] - smoothedPoints[i - 1];
            forward.Normalize();

            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;
            Vector3 up = Vector3.Cross(forward, right).normalized;

            for (int s = 0; s < ropeSides; s++)
            {
                // Spreads the sides evenly over a full turn, offset by 0.4π; with 8 sides
                // neighbouring vertices are 45 degrees apart.
                float angle = ((float)s / ropeSides) * Mathf.PI * 2f - (0.4f * Mathf.PI);
                Vector3 offset = (Mathf.Sin(angle) * up + Mathf.Cos(angle) * right) * ropeRadius;
                vertices.Add(smoothedPoints[i] + offset);

                // UV-Berechnung
                // X = Länge (skaliert)
                // Y = Umfang + Twist * Länge
                float uSide = (float)s / (ropeSides - 1);
                // uSide runs from 0 at the first side to 1 at the last. Example: 0.5 units along,
                // twist 1, side 0 gives UV (2, 0.5).
                float uv_X = currentLength * 4f;
                float uv_Y = uSide + (currentLength * ropeTwist);

                uvs.Add(new Vector2(uv_X, uv_Y));
            }
        }

        for (int i = 0; i < smoothedPoints.Count - 1; i++)
        {
            for (int s = 0; s < ropeSides; s++)
            {
                int currentRing = i * ropeSides;
                // Ring i starts at vertex i·ropeSides; the modulo joins the last side back to
                // vertex 0, closing the tube, and the ends get no caps.
                int nextSide = (s + 1) % ropeSides;
                int c1 = currentRing + s;
                int c2 = currentRing + nextSide;
                int n1 = currentRing + s + ropeSides;
                int n2 = currentRing + nextSide + ropeSides;

                triangles.Add(c1); triangles.Add(c2); triangles.Add(n1);
                triangles.Add(c2); triangles.Add(n2); triangles.Add(n1);
            }
        }

        // Clearing first drops the old triangles, so a smaller vertex array can be assigned
        // without stale indices.
        _mesh.Clear();
        _mesh.vertices = vertices.ToArray();
        _mesh.triangles = triangles.ToArray();
        _mesh.uv = uvs.ToArray();
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();

        if (_meshCollider != null)
        {
            // Detaching and reattaching makes the collider rebuild from the changed mesh.
            _meshCollider.sharedMesh = null;
            _meshCollider.sharedMesh = _mesh;
        }
    }

    /// <summary>
    /// Uniform Catmull-Rom: gives p1 at t = 0 and p2 at t = 1, with p0 and p3 shaping the tangents.
    /// </summary>
    private Vector3 CatmullRom(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        return 0.5f * (
           (2f * p1) +
           (-p0 + p2) * t +
           (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
           (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
       );
    }
}
