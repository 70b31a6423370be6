// Nameable.cs
using UnityEngine;
/// <summary>
/// Declares no members, so attaching it adds nothing beyond its presence.
/// </summary>
public class Nameable : MonoBehaviour { }
