using System;
using UnityEngine;

#if (UNITY_IPHONE || UNITY_IOS || UNITY_TVOS)
#endif

#if (UNITY_ANDROID && !UNITY_EDITOR)
#endif

public class RenterelInterface : UniqueAndPersistent {

#region Events
    public Action<string> OnZPadDiscoveredPadsEvent;
    public Action<string> OnZPadUpdateCharactersEvent;
    public Action<string> OnZPadConnectedEvent;
    public Action<string> OnZPadDisconnectedEvent;
    public Action<string> OnZPadConnectionErrorEvent;
    public Action<string> OnZPadScanErrorEvent;
    public Action<string> OnZPadLowBatteryEvent;
    public Action<string> OnZPadFinishSDKFlowEvent;
    public Action<string> OnZPadFinishSDKUserConfigEvent;
    public Action<string> OnNavigateToMainMenuEvent;
    public Action<string> OnDefaultLoginModeSuccesswithProfileEvent;
    public Action<string> OnSuccessLogoutEvent;
    public Action<string> OnDidSelectedChildEvent;
    public Action<string> OnGetPrivateWordsEvent;
    public Action<string> OnGetLostCharactersEvent;

    public Action<string> OnLockScreenUnlockedEvent;
    public Action<string> OnLockScreenCancelledEvent;
    public Action<byte[]>  OnUploadFileWithPathEvent;
    public Action<byte[]>  OnUploadFileWithDataEvent;
    public Action<byte[]> OnDownloadFileEvent;
#endregion

    string m_currentName = string.Empty;

	string m_currentChildId = string.Empty;

    bool m_calledInitialize = false;
    bool m_hasActivity = false;

    string[] m_lightStates;

	static MiraLiaSDKBridge m_androidBridge;

    protected override void Awake()
    {
        base.Awake();
        m_androidBridge = gameObject.AddComponent<MiraLiaSDKBridge>();
        m_currentName = string.Empty;
        m_calledInitialize = false;
        ResetLightStates();
        InitializeZPad();
    }

    public void ResetLightStates()
    {
        m_lightStates = new string[] { "0", "0", "0", "0", "0", "0", "0", "0" };
    }

	public void SetCurrentUser(string p_userId)
	{
        m_currentChildId = p_userId;
	}

	public string GetCurrentUser()
	{
        return m_currentChildId;
	}

	#region Zpad
    public void InitializeZPad()
    {
        if(m_calledInitialize == false)
        {
            InitRenterelPlugin();
            m_calledInitialize = true;
        }
    }

    public bool IsZPadConnected()
    {
        if (GetZPadConnected() == 0)
        {
            return false;
        }
        return true;
    }

    public string GetZPadName()
    {
        return m_currentName;
    }

    public void SetZPadLEDStatus(int p_ledIndex, ZpadLightType p_flashType)
    {
        if(p_ledIndex >= 0)
        switch(p_flashType)
        {
            case ZpadLightType.OFF:
                m_lightStates[p_ledIndex] = string.Empty + (int)p_flashType;
                break;
            case ZpadLightType.BLINK:
                m_lightStates[p_ledIndex] = string.Empty + (int)p_flashType + "-4";
                break;
            case ZpadLightType.SOLID:
                m_lightStates[p_ledIndex] = string.Empty + (int)p_flashType;
                break;
        }
        SetZPadLEDs(m_lightStates);
    }

    public void SetZPadLEDStatus()
    {
        SetZPadLEDStatus(-1, ZpadLightType.OFF);
    }

    public void PlayMovieForWord(string p_word)
    {
        PlayEndWordAnimationForWord(p_word);
    }
    
    public void CloseImageScreen()
    {
        CloseWordImageScreen();
    }

    public void ClearAllZPadLEDs()
    {
        ClearZPadLEDs();
    }

    /// Zpad callback functions
    public void OnFoundPads(string message)
    {
        if (OnZPadDiscoveredPadsEvent != null)
        {
            OnZPadDiscoveredPadsEvent(message);
        }
    }

    public void OnUpdateCharacters(string message)
    {
        if(OnZPadUpdateCharactersEvent != null)
        {
            OnZPadUpdateCharactersEvent(message);
        }
    }

    public void OnZPadConnected(string message)
    {
        m_currentName = message;
        if (OnZPadConnectedEvent != null)
        {
            OnZPadConnectedEvent(message);
        }
    }

    public void OnZPadDisconnected(string message)
    {
        ResetLightStates();
        if (OnZPadDisconnectedEvent != null)
        {
            OnZPadDisconnectedEvent(message);
        }
    }

    public void OnZPadConnectionError(string message)
    {
        if (OnZPadConnectionErrorEvent != null)
        {
            OnZPadConnectionErrorEvent(message);
        }
    }

    public void OnZPadScanError(string message)
    {
        if (OnZPadScanErrorEvent != null)
        {
            OnZPadScanErrorEvent(message);
        }
    }

    public void OnZPadLowBattery(string message)
    {
        if (OnZPadLowBatteryEvent != null)
        {
            OnZPadLowBatteryEvent(message);
        }
    }

    public void OnZPadFinishSDKFlow(string message)
    {
        if(OnZPadFinishSDKFlowEvent != null)
        {
            OnZPadFinishSDKFlowEvent(message);
        }
    }

    public void OnZPadFinishSDKUserConfig(string message)
    {
        if (OnZPadFinishSDKUserConfigEvent != null)
        {
            OnZPadFinishSDKUserConfigEvent(message);
        }
    }

    public void OnNavigateToMainMenu(string message)
    {
        //clear event.
        OnLockScreenUnlockedEvent = null;
        if (OnNavigateToMainMenuEvent != null)
        {
            OnNavigateToMainMenuEvent(message);
        }
        Time.timeScale = 1;
    }
    #endregion

    #region callbacks
    public void OnDefaultLoginModeSuccesswithProfile(string p_str)
    {
        if (OnDefaultLoginModeSuccesswithProfileEvent != null)
        {
            OnDefaultLoginModeSuccesswithProfileEvent(p_str);
        }
    }

    public void OnSuccessLogout(string p_str)
    {

        if(OnSuccessLogoutEvent != null)
        {
            OnSuccessLogoutEvent(p_str);
        }
    }

    public void OnDidSelectedChild(string p_str)
    {
        if(OnDidSelectedChildEvent != null)
        {
            OnDidSelectedChildEvent(p_str);
            Time.timeScale = 1;
        }
    }

    public void OnGetPrivateWords(string p_str)
    {
        if(OnGetPrivateWordsEvent != null)
        {
            OnGetPrivateWordsEvent(p_str);
        }
    }

    public void OnGetLostCharacters(string p_str)
    {
        if(OnGetLostCharactersEvent != null)
        {
            OnGetLostCharactersEvent(p_str);
        }
    }

    public void OnLockScreenUnlocked(string p_str) {
        if(OnLockScreenUnlockedEvent != null)
        {
            OnLockScreenUnlockedEvent(p_str);
        }
    }

    public void OnLockScreenCancelled(string p_str) {
        if(OnLockScreenCancelledEvent != null)
        {
            OnLockScreenCancelledEvent(p_str);
        }
    }
    #endregion

    #region Buttons
    public void OnOpenSplashScreen()
    {
        ShowSplash();
    }

    public void OnClickTermsAndConditions()
    {
        ClickedOnTermsAndConditions();
    }

    public void OnClickPrivacy()
    {
        ClickedOnPrivacy();
    }

    public void OnClickCredits()
    {
        ClickedOnCredits();
    }

    public void OnClickChildList()
    {
        ClickedOnChildList();
    }

    public void OnClickManagePlayers()
    {
        ClickedOnManagePlayers();
    }

    public void OnClickLogout()
    {
        ClickedOnLogout();
    }

    public void OnClickLostLetters()
    {
        ClickedOnLostLetters();
    }

    public void OnClickManagePlayset()
    {
        ClickedOnManagePlayset();
    }

    public void GetUserPrivateWords()
    {
        GetPrivateWords();
    }

    public void GetUserLostCharacters()
    {
        GetLostCharacters();
    }

    public void OpenLockScreen()
    {
        ShowLockScreen();
    }

    public bool HasUserSession()
    {
        return HasUserCache();
    }

    public bool GetIsChildAvailable()
    {
        return IsChildAvailable();
    }

    #endregion

    #region Activities
    public void OnStartNewActivity(string p_word, string p_originalWord, string p_level)
    {
        m_hasActivity = true;
        StartNewActivityWithGameWord(p_word, p_originalWord, p_level);
    }

    public void OnUpdateBoardWord(string p_word)
    {
        if(m_hasActivity)
        {
            string[] res = new string[p_word.Length];
            for(int z=0;z<p_word.Length;++z)
            {
                res[z] = p_word[z].ToString();
            }

            UpdateOnBoardWithArray(res);
        }
    }

    public void OnEndActivity(string p_score)
    {
        if(m_hasActivity)
        {
            m_hasActivity = false;
            EndActivity(p_score);
        }
    }

    /// <summary>
    /// requesting a new letter to cloud and to send the temporary movie to zpad
    /// </summary>
    /// <param name="p_letter">lower case string of the letter we are looking for i.e. a</param>
    /// <param name="p_requestType">these are the types we are supporting as of 07/02/2016</param>
    public void OnRequestNewLetter(string p_letter, RequestType p_requestType)
    {
        if(m_hasActivity)
        {
            string l_str = string.Empty;
            switch(p_requestType)
            {
                case RequestType.NONE:
                    l_str = string.Empty;
                    break;
                case RequestType.VISUAL_NORMAL:
                    l_str = "1a";
                    break;
                case RequestType.VISUAL_HINT:
                    l_str = "1b,2a";
                    break;
                case RequestType.AUDIO_LETTER_NAME:
                    l_str = "2a";
                    break;
                case RequestType.AUDIO_PHONEME:
                    l_str = "2b";
                    break;
            }
            RequestNewLetter(p_letter, l_str);
        }
    }

    /// <summary>
    /// verifiying if we did place the last requested letter
    /// </summary>
    public void OnPlacedRequestedLetter()
    {
        if(m_hasActivity)
        {
            PlacedRequestedLetter();
        }
    }
    #endregion

    #region Listeners
    public void AddLockScreenUnlockedListener(Action<string> p_action)
    {
        //clear out existing before.
        OnLockScreenUnlockedEvent = null;

        if (p_action != null)
        {
            OnLockScreenUnlockedEvent += p_action;
        }
    }

    #endregion

    #region Uploader/downloader

    public void UploadFile(string path)
    {
        UploadFileWithPath(path);
    }

    public void UploadFile(byte[] bytes, string filename)
    {
        UploadFileWithData(bytes, filename);
    }

    public void DownloadFile(string filename)
    {
        DownloadFileWithName(filename);
    }

    public void OnUploadFileWithPath(string p_str)
    {
        System.Byte[] b = Convert.FromBase64String(p_str);
        if(OnUploadFileWithPathEvent != null)
        {
            OnUploadFileWithPathEvent(b);
        }
    }

    public void OnUploadFileWithData(string p_str)
    {
        System.Byte[] b = Convert.FromBase64String(p_str);
        if (OnUploadFileWithDataEvent != null)
        {
            OnUploadFileWithDataEvent(b);
        }
    }

    public void OnDownloadFile(string p_str)
    {
        System.Byte[] b = Convert.FromBase64String(p_str);
        if(OnDownloadFileEvent != null)
        {
            OnDownloadFileEvent(b);
        }
    }

    #endregion

    #region Audio

    /// <summary>
    /// toggle BGM to continue playing or not.
    /// </summary>
    /// <param name="p_shouldPlay">set true to continue playing</param>
    public void ToggleBGM(bool p_shouldPlay)
    {
        ToggleBackgroundMusic(p_shouldPlay);
    }

    public void ToggleBGM(bool p_shouldPlay, float volume)
    {
        ToggleBackgroundMusic(p_shouldPlay, volume);
    }

    public void SetBGMVolume(float volume)
    {
        SetBackgroundMusicVolume(volume); 
    }

    #endregion

    public bool IsAppPaused()
    {
        return IsAppInBackground();
    }

    public void StartPlayground()
    {
        StartPlaygroundActivity();
    }

    #region Basic functions
    private static void InitRenterelPlugin()
    {
    }


    private static int GetZPadConnected()
    {
        if (m_androidBridge.IsPlaysetConnected())
        {
            return 1;
        }
        return 0;
    }

    private static void SetZPadLEDs(string[] values)
    {
        string s = string.Empty;
        for (int i = 0; i < values.Length; ++i )
        {
            s = s + values[i];
            if(i != values.Length - 1)
            {
                s = s + ",";
            }
        }
        m_androidBridge.SetLEDsStatus(s);
    }

    private static void ClearZPadLEDs()
    {
        int l_numLights = 8;
        string l_str = "{";
        for (int i = 0; i < l_numLights; ++i)
        {
            l_str += "\"0\"";
            if(i != l_numLights - 1)
            {
                l_str += ",";
            }

        }
        l_str += "}";
        m_androidBridge.SetLEDsStatus(l_str);
    }

    private static void PlayEndWordAnimationForWord(string word)
    {
        GameObject.FindObjectOfType<WordImageCanvas>().OpenWordImageCanvas(word);
    }

    private static void CloseWordImageScreen()
    {
        GameObject.FindObjectOfType<WordImageCanvas>().CloseWordImageCanvas();
    }

    private static void ShowSplash()
    {
        m_androidBridge.StartSplashScreenActivity();
        
    }

    private static void ClickedOnPrivacy()
    {
        m_androidBridge.ShowPrivacyPolicy();
    }

    private static void ClickedOnTermsAndConditions()
    {
        m_androidBridge.ShowTermsAndConditions();
    }

    private static void ClickedOnCredits()
    {
        m_androidBridge.ShowCredits();
    }

    private static void ClickedOnChildList()
    {
        m_androidBridge.StartSelectPlayerActivity();
    }

    private static void ClickedOnManagePlayers()
    {
        m_androidBridge.StartManagePlayerActivity();
    }

    private static void ClickedOnLogout()
    {
        m_androidBridge.LogoutUser();
    }

    private static void ClickedOnLostLetters()
    {
        m_androidBridge.StartLostLettersActivity();
    }

    private static void ClickedOnManagePlayset()
    {
        m_androidBridge.StartManagePlaysetActivity();
    }

    private static void GetPrivateWords()
    {
        m_androidBridge.GetPrivateWords("OnGetPrivateWords", "OnGetPrivateWords");
    }

    private static void GetLostCharacters()
    {
        m_androidBridge.GetLostLetters("OnGetLostCharacters", "OnGetLostCharacters");
    }

    private static void ShowLockScreen()
    {
        m_androidBridge.StartParentalCheckActivity();
    }

    private static bool HasUserCache()
    {
        return m_androidBridge.HasUserCache();

    }

    private static bool IsChildAvailable()
    {
        if(m_androidBridge.GetSelectedPlayer()!=string.Empty)
        {
            return true;
        }
        return false;
    }

    private static void StartNewActivityWithGameWord(string gameWord, string originalWord, string level)
    {
        m_androidBridge.StartNewActivityWithGameWord(gameWord, originalWord, level);
    }

    private static void UpdateOnBoardWithArray(string[] boardArray)
    {
        string l_toOut = string.Empty;

        for(int i=0; i < boardArray.Length; ++i)
        {
            l_toOut = l_toOut + boardArray[i];
            if(i != boardArray.Length - 1)
            {
                l_toOut = l_toOut + ",";
            }
        }
        m_androidBridge.UpdateOnBoardWithArray(l_toOut);
    }

    private static void EndActivity(string score)
    {
        m_androidBridge.EndActivity(score);
    }

    private static void RequestNewLetter(string letter, string requestType)
    {
        m_androidBridge.RequestNewLetter(letter, requestType);
    }

    private static void PlacedRequestedLetter()
    {
        m_androidBridge.PlacedRequestedLetter();
    }

    private static void UploadFileWithPath(string path)
    {
        m_androidBridge.UploadFile(path);
    }

    private static void UploadFileWithData(byte[] bytes, string filename)
    {
    }

    private static void DownloadFileWithName(string filename)
    {
        m_androidBridge.DownloadFile(filename);
    }

    private static void ToggleBackgroundMusic(bool shouldPlay)
    {
        m_androidBridge.ToggleBGMPlay(shouldPlay);
    }

    private static void ToggleBackgroundMusic(bool shouldPlay, float volume)
    {
        
        m_androidBridge.ToggleBGMPlay(shouldPlay, volume);
    }

    private static void SetBackgroundMusicVolume(float volume)
    {
        m_androidBridge.SetBGMVolume(volume);
    }

    private static bool IsAppInBackground()
    {
        return m_androidBridge.IsAppInBackground();
    }

    private static void StartPlaygroundActivity()
    {
        m_androidBridge.StartPlaygroundActivity();
    }

#endregion
}
