/*
 * On Start, sets the attached Scrollbar's handle size to 0.3 and value to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarScript : MonoBehaviour {
 void Start() {
        GetComponent<Scrollbar>().size = 0.3f;
        GetComponent<Scrollbar>().value = 0;
    }
}
