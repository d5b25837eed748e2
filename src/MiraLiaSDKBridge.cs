/*
 * Forwards game calls to an Android Java object through Unity's AndroidJavaClass and
 * AndroidJavaObject. Each public method logs its name and arguments with Utils.Log, then calls the
 * Java method of the same name with those arguments in the same order. The object is read from the
 * static field instance of the class named in Awake, so Awake must run first and that field must
 * be set on the Java side. Results come back through Call<bool> or Call<string>.
 */
using UnityEngine;

public class MiraLiaSDKBridge: MonoBehaviour
{
    AndroidJavaClass _class;

    /// <summary>
    /// The field is read on every access rather than cached, so each call reaches whatever object
    /// the Java field holds at that moment.
    /// </summary>
    AndroidJavaObject instance
    {
        get
        {
            return _class.GetStatic<AndroidJavaObject>("instance");
        }
    }

    void Awake()
    {
        // The class is looked up by its full Java name. If the instance check below fails, it only
        // logs an error and leaves the component enabled.
        _class = new AndroidJavaClass("com.miralia.BowlingGame.MiraLiaActivity");
        if (_class == null)
        {
            Utils.LogError("MiraLiaSDKBridge: Java class is null!");
        }

        if (instance == null) { 
            Utils.LogError("MiraLiaSDKBridge: Java instance is null!");
        }
    }

    // PLAYSET METHODS
    public void SetLEDsStatus(string status)
    {
        Utils.Log("MiraLiaSDKBridge.SetLEDsStatus(" + status + ")");
        // Call builds the Java signature from the runtime types of the object array, so a C#
        // string matches a Java String parameter.
        instance.Call("SetLEDsStatus", new object[1] { status });
    }

    public void DisconnectPlayset()
    {
        Utils.Log("MiraLiaSDKBridge.DisconnectPlayset()");
        // Calls without arguments look up a Java method that takes no parameters.
        instance.Call("DisconnectPlayset");
    }

    public void GetPlaysetVersion()
    {
        Utils.Log("MiraLiaSDKBridge.GetPlaysetVersion()");
        instance.Call("GetPlaysetVersion");
    }

    public void GetLettersFromBoard()
    {
        Utils.Log("MiraLiaSDKBridge.GetLettersFromBoard()");
        instance.Call("GetLettersFromBoard");
    }

    public void GetLEDsStatus()
    {
        Utils.Log("MiraLiaSDKBridge.GetLEDsStatus()");
        instance.Call("GetLEDsStatus");
    }

    public void GetBatteryStatus()
    {
        Utils.Log("MiraLiaSDKBridge.GetBatteryStatus()");
        instance.Call("GetBatteryStatus");
    }

    public void CalibratePlayset()
    {
        Utils.Log("MiraLiaSDKBridge.CalibratePlayset()");
        instance.Call("CalibratePlayset");
    }

    public void RenamePlayset(string name)
    {
        Utils.Log("MiraLiaSDKBridge.RenamePlayset(" + name + ")");
        instance.Call("RenamePlayset", new object[1] { name });
    }

    // INTERFACE METHODS
    public bool IsPlaysetConnected()
    {
        Utils.Log("MiraLiaSDKBridge.IsPlaysetConnected()");
        // Call<bool> looks up a Java method that returns boolean, so the Java return type must
        // match.
        return instance.Call<bool>("IsPlaysetConnected");
    }

    public void ShowAlertWarning(string title, string msg, string btnText, string methodName)
    {
        Utils.Log("MiraLiaSDKBridge.ShowAlertWarning(" + title + ", " + msg + ", " + btnText + ", " + methodName + ")");
        // The four strings are passed in this order, so the Java parameters must follow the same
        // order.
        instance.Call("ShowAlertWarning", new object[4] { title, msg, btnText, methodName });
    }

    public void ShowAlert(string title, string msg, string btnText1, string btnText2, string methodName1, string methodName2)
    {
        Utils.Log("MiraLiaSDKBridge.ShowAlert(" + title + ", " + msg + ", " + btnText1 + ", " + btnText2 + ", " + methodName1 + ", " + methodName2 + ")");
        // Six strings in this order: title, message, two button texts, then two method names.
        instance.Call("ShowAlert", new object[6] { title, msg, btnText1, btnText2, methodName1, methodName2 });
    }
    public bool IsInternetConnected()
    {
        Utils.Log("MiraLiaSDKBridge.IsInternetConnected()");
        return instance.Call<bool>("IsInternetConnected");
    }

    public string GetOmittedWords(string methodNameOnResponse, string methodNameOnFailure)
    {
        Utils.Log("MiraLiaSDKBridge.GetOmittedWords(" + methodNameOnResponse + ", " + methodNameOnFailure + ")");
        // The two method names are passed as plain strings, and the string the Java method returns
        // is handed back as it is.
        return instance.Call<string>("GetOmittedWords", new object[2] { methodNameOnResponse, methodNameOnFailure });
    }

    public string GetPrivateWords(string methodNameOnResponse, string methodNameOnFailure)
    {
        Utils.Log("MiraLiaSDKBridge.GetPrivateWords(" + methodNameOnResponse + ", " + methodNameOnFailure + ")");
        return instance.Call<string>("GetPrivateWords", new object[2] { methodNameOnResponse, methodNameOnFailure });
    }

    public string GetLostLetters(string methodNameOnResponse, string methodNameOnFailure)
    {
        Utils.Log("MiraLiaSDKBridge.GetLostLetters(" + methodNameOnResponse + ", " + methodNameOnFailure + ")");
        return instance.Call<string>("GetLostLetters", new object[2] { methodNameOnResponse, methodNameOnFailure });
    }

    public void UploadFile(string filePath)
    {
        Utils.Log("MiraLiaSDKBridge.UploadFile(" + filePath + ")");
        instance.Call("UploadFile", new object[1] { filePath });
    }

    public void DownloadFile(string fileName)
    {
        Utils.Log("MiraLiaSDKBridge.DownloadFile(" + fileName + ")");
        instance.Call("DownloadFile", new object[1] { fileName });
    }

    public void StartSplashScreenActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartSplashScreenActivity()");
        instance.Call("StartSplashScreenActivity");
    }

    public void StartGameActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartGameActivity()");
        instance.Call("StartGameActivity");
    }

    public void StartManagePlayerActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartManagePlayerActivity()");
        instance.Call("StartManagePlayerActivity");
    }

    public void StartSelectPlayerActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartSelectPlayerActivity()");
        instance.Call("StartSelectPlayerActivity");
    }

    public void StartManagePlaysetActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartManagePlaysetActivity()");
        instance.Call("StartManagePlaysetActivity");
    }

    public void StartLostLettersActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartLostLettersActivity()");
        instance.Call("StartLostLettersActivity");
    }

    public void StartPlaygroundActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartPlaygroundActivity()");
        instance.Call("StartPlaygroundActivity");
    }

    public void StartParentalCheckActivity()
    {
        Utils.Log("MiraLiaSDKBridge.StartParentalCheckActivity()");
        instance.Call("StartParentalCheckActivity");
    }

    public void ShowPrivacyPolicy()
    {
        Utils.Log("MiraLiaSDKBridge.ShowPrivacyPolicy()");
        instance.Call("ShowPrivacyPolicy");
    }

    public void ShowTermsAndConditions()
    {
        Utils.Log("MiraLiaSDKBridge.ShowTermsAndConditions()");
        instance.Call("ShowTermsAndConditions");
    }

    public void ShowCredits()
    {
        Utils.Log("MiraLiaSDKBridge.ShowCredits()"); instance.Call("ShowCredits");
    }

    public void LogoutUser()
    {
        Utils.Log("MiraLiaSDKBridge.LogoutUser()"); instance.Call("LogoutUser");
    }

    public string GetSelectedPlayer()
    {
        Utils.Log("MiraLiaSDKBridge.GetSelectedPlayer()");
        // Returns whatever string the Java method gives back.
        return instance.Call<string>("GetSelectedPlayer");
    }

    public bool HasUserCache()
    {
        Utils.Log("MiraLiaSDKBridge.HasUserCache()");
        return instance.Call<bool>("HasUserCache");
    }

    public void StartNewActivityWithGameWord(string gameWord, string originalWord, string level)
    {
        Utils.Log("MiraLiaSDKBridge.StartNewActivityWithGameWord(" + gameWord + ", " + originalWord + ", " + level + ")");
        // The level is passed as a string, not as a number.
        instance.Call("StartNewActivityWithGameWord", new object[3] { gameWord, originalWord, level });
    }

    public void UpdateOnBoardWithArray(string letters)
    {
        Utils.Log("MiraLiaSDKBridge.UpdateOnBoardWithArray(" + letters + ")");
        // All letters go in one string argument.
        instance.Call("UpdateOnBoardWithArray", new object[1] { letters });
    }

    public void EndActivity(string score)
    {
        Utils.Log("MiraLiaSDKBridge.EndActivity(" + score + ")");
        // The score is passed as a string.
        instance.Call("EndActivity", new object[1] { score });
    }

    public void RequestNewLetter(string letter, string requestType)
    {
        Utils.Log("MiraLiaSDKBridge.RequestNewLetter(" + letter + ", " + requestType + ")");
        instance.Call("RequestNewLetter", new object[2] { letter, requestType });
    }

    public void PlacedRequestedLetter()
    {
        Utils.Log("MiraLiaSDKBridge.PlacedRequestedLetter()");
        instance.Call("PlacedRequestedLetter");
    }

    // AUDIO METHODS
    public void ToggleBGMPlay(bool shouldPlay)
    {
        Utils.Log("MiraLiaSDKBridge.ToggleBGMPlay(" + shouldPlay + ")");
        // A C# bool maps to a Java boolean, so this overload needs a Java ToggleBGMPlay that takes
        // one boolean.
        instance.Call("ToggleBGMPlay", new object[1] { shouldPlay });
    }

    public void ToggleBGMPlay(bool shouldPlay, float volume)
    {
        Utils.Log("MiraLiaSDKBridge.ToggleBGMPlay(" + shouldPlay + ", " + volume + ")");
        // Same Java name, but the float adds a float parameter, so the Java side needs a separate
        // boolean-and-float overload.
        instance.Call("ToggleBGMPlay", new object[2] { shouldPlay, volume });
    }

    public void SetBGMVolume(float volume)
    {
        Utils.Log("MiraLiaSDKBridge.SetBGMVolume(" + volume + ")");
        // The volume is passed as a Java float.
        instance.Call("SetBGMVolume", new object[1] { volume });
    }

    public bool IsAppInBackground()
    {
        Utils.Log("MiraLiaSDKBridge.IsAppInBackground()");
        return instance.Call<bool>("IsAppInBackground");
    }
}
