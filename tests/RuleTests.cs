/*
 * Checks single classes directly, without the menus: encryption, the save path, rope meshes, the
 * board's colour list and translation lookup. The Unity-side tests create a Harness and reset the
 * player data folder before adding components to new GameObjects.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Rules that the jobs rest on, through the first commit's own classes.
public class RuleTests
{
    [Fact]
    public void CryptoRoundTripsAndAWrongKeyFails()
    {
        byte[] key = CryptoManager.DeriveKeyFromPassword("secret");
        string cipher = CryptoManager.Encrypt("{\"guid\":\"a\"}", key);
        // The plaintext must not show through in the ciphertext.
        Assert.DoesNotContain("guid", cipher);
        Assert.Equal("{\"guid\":\"a\"}", CryptoManager.Decrypt(cipher, key));
        // Encrypting the same text twice must give different ciphertexts.
        Assert.NotEqual(cipher, CryptoManager.Encrypt("{\"guid\":\"a\"}", key));
        // Decrypting with a key derived from another password must throw.
        Assert.ThrowsAny<System.Exception>(() => CryptoManager.Decrypt(cipher, CryptoManager.DeriveKeyFromPassword("other")));
    }

    [Fact]
    public void SavePathStaysInTheSaveFolder()
    {
        using Harness h = new Harness(false);
        Player.Reset(h.DataPath);
        // GetSaveFilePath is private and static, so the test reaches it through reflection.
        MethodInfo path = typeof(SaveLoadManager).GetMethod("GetSaveFilePath", BindingFlags.NonPublic | BindingFlags.Static);
        // A plain name maps to name.json in the full persistent data path.
        Assert.Equal(Path.Combine(Path.GetFullPath(Application.persistentDataPath), "abc.json"), path.Invoke(null, new object[] { "abc" }));
        // A name that climbs out of the folder, and an empty name, both give null instead of a
        // path.
        Assert.Null(path.Invoke(null, new object[] { "../outside" }));
        Assert.Null(path.Invoke(null, new object[] { "" }));
    }

    [Fact]
    public void RopeMeshFollowsItsPointsAndRecenterKeepsThemInPlace()
    {
        using Harness h = new Harness(false);
        Player.Reset(h.DataPath);
        ProceduralRope rope = new GameObject("rope").AddComponent<ProceduralRope>();
        Mesh mesh = rope.GetComponent<MeshFilter>().mesh;
        rope.UpdatePoints(new List<Vector3> { new Vector3(0, 1, 0) });
        // One point is too few for a rope, so the mesh stays empty and the collider gets no mesh.
        Assert.Equal(0, mesh.vertexCount);
        Assert.Null(rope.GetComponent<MeshCollider>().sharedMesh);

        GameObject pole = new GameObject("pole");
        pole.transform.SetParent(rope.transform);
        pole.transform.position = new Vector3(4, 0, 0);
        rope.UpdatePoints(new List<Vector3> { new Vector3(0, 1, 0), new Vector3(4, 1, 2) });
        // Each of the 1 + curveSegments rings has ropeSides vertices, and each quad between rings
        // needs 6 triangle indices. With 2 segments and 4 sides, that is 12 vertices and 48
        // indices.
        Assert.Equal((1 + rope.curveSegments) * rope.ropeSides, mesh.vertexCount);
        Assert.Equal(rope.curveSegments * rope.ropeSides * 6, mesh.triangles.Length);
        Assert.Same(mesh, rope.GetComponent<MeshCollider>().sharedMesh);

        rope.RecenterPivot();
        // The new pivot sits under the midpoint of (0,1,0) and (4,1,2) at height 0, which is
        // (2,0,1).
        Assert.Equal(new Vector3(2, 0, 1), rope.transform.position);
        // Recentering moves the pivot but keeps every point and child at its world position.
        Assert.Equal(new Vector3(4, 1, 2), rope.transform.TransformPoint(rope.GetPoints()[1]));
        Assert.Equal(new Vector3(4, 0, 0), pole.transform.position);
        // A second recenter changes nothing.
        rope.RecenterPivot();
        Assert.Equal(new Vector3(2, 0, 1), rope.transform.position);
    }

    [Fact]
    public void DistinctColoursDropDestroyedObjects()
    {
        using Harness h = new Harness(false);
        Player.Reset(h.DataPath);
        BoardObjectController controller = new GameObject("controller").AddComponent<BoardObjectController>();
        GameObject a = Coloured(controller, "a", Color.red), b = Coloured(controller, "b", Color.red), c = Coloured(controller, "c", Color.blue);
        // Two red objects and one blue one give two distinct colours.
        Assert.Equal(2, controller.GetDistinctColorsOnBoard().Count);
        Object.Destroy(c);
        // Unity destroys an object at the end of the frame, so the check waits one frame.
        h.Frames(1);
        // The destroyed object is dropped from every query.
        Assert.Equal(2, controller.GetAllBoardObjects().Count);
        Assert.Equal(new List<Color> { Color.red }, controller.GetDistinctColorsOnBoard());
        Assert.Null(controller.GetObjectById("c"));
    }

    /// <summary>
    /// Builds an object whose child carries a ColoredTag and a renderer of the given colour, then
    /// registers it under id.
    /// </summary>
    static GameObject Coloured(BoardObjectController controller, string id, Color color)
    {
        GameObject go = new GameObject(id);
        GameObject part = new GameObject("part");
        part.transform.SetParent(go.transform);
        part.AddComponent<ColoredTag>();
        part.AddComponent<MeshRenderer>().material.color = color;
        controller.RegisterObject(go, new BoardObjectData { objectId = id });
        return go;
    }

    [Fact]
    public void MissingTranslationAnswersWithTheKey()
    {
        using Harness h = new Harness(false);
        Player.Reset(h.DataPath);
        LocalizationManager loc = new GameObject("loc").AddComponent<LocalizationManager>();
        Assert.Equal("Log in", loc.GetTranslation("button_login"));
        // A key with no translation comes back unchanged.
        Assert.Equal("NO_SUCH_KEY", loc.GetTranslation("NO_SUCH_KEY"));
    }
}
