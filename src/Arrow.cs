/*
 * Bobs the object vertically in world space, 0.015 units per frame, reversing direction every 51
 * frames.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{

    int frame = 0;
    float modifier = -0.015f;

    void Update()
    {
        if (frame > 50)
        {
            frame = 0;
            modifier = -modifier;
        }

        frame += 1;
        this.transform.Translate(0, modifier, 0, Space.World);
    }
}
