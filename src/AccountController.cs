using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// Reacts to logout and child-selection events from RenterelInterface, and caches the selected child's
/// avatar before showing the connect screen.
/// </summary>
public class AccountController : MonoBehaviour
{
    RenterelInterface m_interface;
    UserDataManager m_userDataManager;
    InGameUICanvas m_inGameUICanvas;
    string m_strChildProfileURL;
    string m_strChildProfileID;

    /// <summary>
    /// If no "RenterelInterface" object exists, no events are subscribed and OnClickChildList and
    /// OnClickLogout will fail on a null m_interface.
    /// </summary>
    void Awake()
    {
        GameObject interfaceObj = GameObject.Find("RenterelInterface");
        if (interfaceObj != null)
        {
            m_interface = interfaceObj.GetComponent<RenterelInterface>();
            if (m_interface != null)
            {
                m_interface.OnSuccessLogoutEvent += OnSuccessLogout;
                m_interface.OnDidSelectedChildEvent += OnDidSelectedChild;
            }
        }
        m_userDataManager = GameObject.FindObjectOfType<UserDataManager>();
        m_inGameUICanvas = GameObject.FindObjectOfType<InGameUICanvas>();
    }

    public void OnClickChildList()
    {
        m_interface.OnClickChildList();
    }

    public void OnClickLogout()
    {
        m_interface.OnClickLogout ();
        //stop audio
        AudioManager.Instance.ForceStop();
    }

    /// <summary>
    /// Clearing the current user on logout is the only state change made here.
    /// </summary>
    void OnSuccessLogout(string p_message)
    {
        m_interface.SetCurrentUser(string.Empty);
    }
    /// <summary>
    /// The message must be JSON with a "ChildInfo" object holding "childId"; it is parsed again in
    /// GetChildProfileURL, which also needs "profileImageURLString".
    /// </summary>
    void OnDidSelectedChild(string p_message)
    {
        // Get Child ID
        JsonData jsonData = JsonMapper.ToObject(p_message);
        JsonData jsonChild = jsonData["ChildInfo"];
        m_interface.SetCurrentUser(jsonChild["childId"].ToString());
        GetChildProfileURL(p_message);

    }

    /// <summary>
    /// With an empty profile URL the connect screen is still shown after one second, so the child
    /// can continue without an avatar.
    /// </summary>
    void GetChildProfileURL(string p_message)
    {
        JsonData jsonData = JsonMapper.ToObject(p_message);
        JsonData jsonChild = jsonData["ChildInfo"];
        Utils.Log("=============================================================================");
        Utils.Log("Child Profile Info: " + p_message);
        m_strChildProfileURL = jsonChild["profileImageURLString"].ToString();
        m_strChildProfileID = jsonChild["childId"].ToString();
        Utils.Log(m_strChildProfileURL + " URL =======================");
        if (!string.IsNullOrEmpty(m_strChildProfileURL))
        {
            CheckDownloadedAvatar();
        }
        else
        {
            Utils.Log("======================== PROFILE URL IS NULL " + m_strChildProfileURL);
            Invoke("GoToConnectScreen", 1f);
        }

    }

    /// <summary>
    /// The cache is checked again here because another download may have saved this URL since
    /// CheckDownloadedAvatar ran.
    /// </summary>
    IEnumerator DownloadChildProfile()
    {
        // Kept apart from the field, which the next selection may change during the download.
        string url = m_strChildProfileURL;
        if (url != null)
        {
            if (m_userDataManager.GetChildAvatarByURL(url) == null)
            {
                Utils.Log("Downloading " + url);
                WWW www = new WWW(url);
                yield return www;
                Utils.Log("Download complete");
                StopCoroutine("DownloadChildProfile");
                // A failed or empty download is not saved, so the next selection tries again.
                if (string.IsNullOrEmpty(www.error) && www.bytes.Length > 0)
                {
                    m_userDataManager.SaveChildAvatar(www.bytes, url);
                }
                www.Dispose();
                Invoke("GoToConnectScreen", 1f);
            }
            else
            {
                StopCoroutine("DownloadChildProfile");
                Invoke("GoToConnectScreen", 1f);
            }
        }
    }

    /// <summary>
    /// Both fields are cleared after the avatar is loaded, so a second invoke before the next
    /// selection, such as the one of an earlier selection's download, does nothing.
    /// </summary>
    public void GoToConnectScreen()
    {
        Utils.Log("GoToConnectScreen");
        if (m_strChildProfileURL == null)
        {
            return;
        }
        m_inGameUICanvas.LoadAvatarByURL(m_strChildProfileURL);
        m_strChildProfileID = null;
        m_strChildProfileURL = null;
    }
    /// <summary>
    /// Every branch ends by invoking GoToConnectScreen one second later, whether the avatar is
    /// cached or downloaded.
    /// </summary>
    void CheckDownloadedAvatar()
    {
        Utils.Log("CheckDownloadedAvatar called");
        if (m_userDataManager.HasAvatar(m_strChildProfileURL))
        {
            Utils.Log("==================================================================== IMAGE FOUND");
            Invoke("GoToConnectScreen", 1f);
        }
        else
        {
            Utils.Log("==================================================================== IMAGE NOT FOUND");
            // Started from the enumerator, so the name-based stop in one download leaves the
            // others running.
            StartCoroutine(DownloadChildProfile());
        }
    }
}
