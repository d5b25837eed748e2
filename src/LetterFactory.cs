/*
 * Instantiates the alphabets entry at the given index, optionally at a position and rotation, and
 * returns it cast to GameObject.
 */
using System;
using UnityEngine;

public class LetterFactory : MonoBehaviourSingleton<LetterFactory>
{
    public UnityEngine.Object[] alphabets;

    public GameObject GetLetter(int index)
    {
        return Instantiate(alphabets[index]) as GameObject;
    }

    public GameObject GetLetter(int index, Vector3 position, Quaternion rotation)
    {
        return Instantiate(alphabets[index], position, rotation) as GameObject;
    }
}
