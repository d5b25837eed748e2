/*
 * Scene debug panel: on start it keeps the screen awake, shows the FPS counter and hides the basic
 * debug object. UpdateCurrentWordDebug writes the given string into the debug word label.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dashboard : MonoBehaviour {
    
	[SerializeField] private RenterelInterface m_interface;
    [SerializeField] private UserDataManager m_userDataManager;
    [SerializeField] private GameObject m_basicDebug;
    [SerializeField] private GameObject m_lessonDebug;
    [SerializeField] private GameObject m_fpsCounter;
    [SerializeField] private Text m_debugWord;
    [SerializeField] private GameObject m_textDebug;

    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        m_fpsCounter.SetActive(true);
        m_basicDebug.gameObject.SetActive(false);
    }

    public void UpdateCurrentWordDebug(string p_string)
    {
        m_debugWord.text = p_string;
    }
}
