/*
 * Holds one Unity Vector3 rotation inside a small value type.
 */
using UnityEngine;
public struct AlphabetRotation
{
    /// <summary>
    /// Vector3 is a struct, so this value is copied whenever the struct is assigned.
    /// </summary>
    public Vector3 rotation;
}
