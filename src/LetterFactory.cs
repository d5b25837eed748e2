using System;
using UnityEngine;

public class LetterFactory : MonoBehaviourSingleton<LetterFactory>
{
    public UnityEngine.Object[] alphabets;

    /// <summary>
    /// The index must lie within alphabets. An entry that is not a GameObject yields null.
    /// </summary>
    public GameObject GetLetter(int index)
    {
        GameObject is_obj = Instantiate(alphabets[index]) as GameObject;

        return is_obj;
    }

    public GameObject GetLetter(int index, Vector3 position, Quaternion rotation)
    {
        GameObject is_obj = Instantiate(alphabets[index], position, rotation) as GameObject;

        return is_obj;
    }
}
