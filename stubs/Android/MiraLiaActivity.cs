// Stand-in for the MiraLia SDK's Android activity (sign-in screens, letter board, cloud store): prints the game's calls, keeps the state the user's actions set and replies through UnitySendMessage on a later frame, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace com.miralia.BowlingGame
{
    /// <summary>
    /// The activity the game reaches through AndroidJavaClass("com.miralia.BowlingGame.MiraLiaActivity").
    /// The host drives the user's side with UserAction and reads the printed calls from Printed.
    /// </summary>
    public class MiraLiaActivity
    {
        const string InterfaceObject = "RenterelInterface";

        /// <summary>The running activity, read by the game as the static field "instance".</summary>
        public static MiraLiaActivity instance = new MiraLiaActivity();

        /// <summary>One line per call the game makes: "sdk Method arg1 arg2 ...".</summary>
        public static event Action<string> Printed;

        /// <summary>Folder that holds the cloud store's files; created when first needed.</summary>
        public string cloudFolder;

        bool m_signedIn;
        string m_childId = string.Empty;
        bool m_boardConnected;
        string m_lostLetters;
        string m_privateWords;

        struct Reply
        {
            public string objectName;
            public string method;
            public string message;
            public int frame;
        }

        readonly Queue<Reply> m_replies = new Queue<Reply>();
        MiraLiaActivityPump m_pump;

        /// <summary>Host hook: a fresh activity with no state, e.g. for a new scene or a test.</summary>
        public static void Reset(string cloudFolder)
        {
            if (instance != null && instance.m_pump != null)
            {
                UnityEngine.Object.Destroy(instance.m_pump.gameObject);
            }
            instance = new MiraLiaActivity();
            instance.cloudFolder = cloudFolder;
        }

        /// <summary>
        /// Host hook: the user acts on the SDK's own screens or the letter board. The activity
        /// notes what it means for its state, then sends the message to the game on a later frame.
        /// </summary>
        public void UserAction(string method, string message)
        {
            switch (method)
            {
                case "OnDefaultLoginModeSuccesswithProfile":
                    m_signedIn = true;
                    break;
                case "OnSuccessLogout":
                    m_signedIn = false;
                    m_childId = string.Empty;
                    break;
                case "OnDidSelectedChild":
                    m_childId = ChildId(message);
                    break;
                case "OnZPadConnected":
                    m_boardConnected = true;
                    break;
                case "OnZPadDisconnected":
                    m_boardConnected = false;
                    break;
                case "OnGetLostCharacters":
                    m_lostLetters = message;
                    break;
                case "OnGetPrivateWords":
                    m_privateWords = message;
                    break;
            }
            Send(method, message);
        }

        static string ChildId(string message)
        {
            Match info = Regex.Match(message ?? string.Empty, "\"ChildInfo\"\\s*:\\s*\\{([^}]*)\\}");
            Match id = Regex.Match(info.Success ? info.Groups[1].Value : string.Empty, "\"childId\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            return id.Success ? Regex.Unescape(id.Groups[1].Value) : string.Empty;
        }

        // Playset (letter board)

        public void SetLEDsStatus(string status) { Print("SetLEDsStatus", status); }
        public void DisconnectPlayset() { Print("DisconnectPlayset"); }
        public void GetPlaysetVersion() { Print("GetPlaysetVersion"); }
        public void GetLettersFromBoard() { Print("GetLettersFromBoard"); }
        public void GetLEDsStatus() { Print("GetLEDsStatus"); }
        public void GetBatteryStatus() { Print("GetBatteryStatus"); }
        public void CalibratePlayset() { Print("CalibratePlayset"); }
        public void RenamePlayset(string name) { Print("RenamePlayset", name); }

        public bool IsPlaysetConnected()
        {
            Print("IsPlaysetConnected");
            return m_boardConnected;
        }

        // Interface

        public void ShowAlertWarning(string title, string msg, string btnText, string methodName)
        {
            Print("ShowAlertWarning", title, msg, btnText, methodName);
        }

        public void ShowAlert(string title, string msg, string btnText1, string btnText2, string methodName1, string methodName2)
        {
            Print("ShowAlert", title, msg, btnText1, btnText2, methodName1, methodName2);
        }

        public bool IsInternetConnected()
        {
            Print("IsInternetConnected");
            return true;
        }

        public string GetOmittedWords(string onResponse, string onFailure)
        {
            Print("GetOmittedWords", onResponse, onFailure);
            return string.Empty;
        }

        public string GetPrivateWords(string onResponse, string onFailure)
        {
            Print("GetPrivateWords", onResponse, onFailure);
            if (m_privateWords != null)
            {
                Send(onResponse, m_privateWords);
            }
            return string.Empty;
        }

        public string GetLostLetters(string onResponse, string onFailure)
        {
            Print("GetLostLetters", onResponse, onFailure);
            if (m_lostLetters != null)
            {
                Send(onResponse, m_lostLetters);
            }
            return string.Empty;
        }

        // Cloud store

        public void UploadFile(string filePath)
        {
            Print("UploadFile", filePath);
            string name = Path.GetFileName(filePath ?? string.Empty);
            string status;
            if (File.Exists(filePath))
            {
                File.Copy(filePath, Path.Combine(Cloud(), name), true);
                status = "uploaded " + name;
            }
            else
            {
                status = "upload failed: File " + name + " does not exist";
            }
            Send("OnUploadFileWithPath", Base64(Encoding.UTF8.GetBytes(status)));
        }

        public void DownloadFile(string fileName)
        {
            Print("DownloadFile", fileName);
            string name = Path.GetFileName(fileName ?? string.Empty);
            string stored = Path.Combine(Cloud(), name);
            byte[] bytes = name.Length > 0 && File.Exists(stored)
                ? File.ReadAllBytes(stored)
                : Encoding.UTF8.GetBytes("File " + name + " does not exist");
            Send("OnDownloadFile", Base64(bytes));
        }

        // Screens

        public void StartSplashScreenActivity() { Print("StartSplashScreenActivity"); }
        public void StartGameActivity() { Print("StartGameActivity"); }
        public void StartManagePlayerActivity() { Print("StartManagePlayerActivity"); }
        public void StartSelectPlayerActivity() { Print("StartSelectPlayerActivity"); }
        public void StartManagePlaysetActivity() { Print("StartManagePlaysetActivity"); }
        public void StartLostLettersActivity() { Print("StartLostLettersActivity"); }
        public void StartPlaygroundActivity() { Print("StartPlaygroundActivity"); }
        public void StartParentalCheckActivity() { Print("StartParentalCheckActivity"); }
        public void ShowPrivacyPolicy() { Print("ShowPrivacyPolicy"); }
        public void ShowTermsAndConditions() { Print("ShowTermsAndConditions"); }
        public void ShowCredits() { Print("ShowCredits"); }

        // Account

        public void LogoutUser()
        {
            Print("LogoutUser");
            m_signedIn = false;
            m_childId = string.Empty;
            Send("OnSuccessLogout", string.Empty);
        }

        public string GetSelectedPlayer()
        {
            Print("GetSelectedPlayer");
            return m_childId;
        }

        public bool HasUserCache()
        {
            Print("HasUserCache");
            return m_signedIn;
        }

        // Activities on the board

        public void StartNewActivityWithGameWord(string gameWord, string originalWord, string level)
        {
            Print("StartNewActivityWithGameWord", gameWord, originalWord, level);
        }

        public void UpdateOnBoardWithArray(string letters) { Print("UpdateOnBoardWithArray", letters); }
        public void EndActivity(string score) { Print("EndActivity", score); }
        public void RequestNewLetter(string letter, string requestType) { Print("RequestNewLetter", letter, requestType); }
        public void PlacedRequestedLetter() { Print("PlacedRequestedLetter"); }

        // Audio and app

        public void ToggleBGMPlay(bool shouldPlay) { Print("ToggleBGMPlay", shouldPlay); }
        public void ToggleBGMPlay(bool shouldPlay, float volume) { Print("ToggleBGMPlay", shouldPlay, volume); }
        public void SetBGMVolume(float volume) { Print("SetBGMVolume", volume); }

        public bool IsAppInBackground()
        {
            Print("IsAppInBackground");
            return false;
        }

        // Plumbing

        static void Print(string method, params object[] args)
        {
            StringBuilder line = new StringBuilder("sdk ").Append(method);
            foreach (object arg in args)
            {
                line.Append(' ').Append(Convert.ToString(arg, CultureInfo.InvariantCulture));
            }
            Action<string> printed = Printed;
            if (printed != null)
            {
                printed(line.ToString());
            }
        }

        static string Base64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        string Cloud()
        {
            string folder = string.IsNullOrEmpty(cloudFolder)
                ? Path.Combine(Application.persistentDataPath, "MiraLiaCloud")
                : cloudFolder;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Queues a UnitySendMessage to the game's interface object for a later frame.</summary>
        void Send(string method, string message)
        {
            if (string.IsNullOrEmpty(method))
            {
                return;
            }
            m_replies.Enqueue(new Reply { objectName = InterfaceObject, method = method, message = message ?? string.Empty, frame = Time.frameCount });
            if (m_pump == null)
            {
                GameObject go = new GameObject("MiraLiaActivityPump");
                UnityEngine.Object.DontDestroyOnLoad(go);
                m_pump = go.AddComponent<MiraLiaActivityPump>();
                m_pump.activity = this;
            }
        }

        /// <summary>
        /// Delivers, in order, the replies queued before this call on an earlier frame; the rest
        /// (including any queued while delivering) wait for the next frame.
        /// </summary>
        internal void Drain()
        {
            int count = m_replies.Count;
            int frame = Time.frameCount;
            for (int i = 0; i < count && m_replies.Count > 0 && m_replies.Peek().frame != frame; i++)
            {
                Reply reply = m_replies.Dequeue();
                GameObject target = GameObject.Find(reply.objectName);
                if (target != null)
                {
                    target.SendMessage(reply.method, reply.message, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>Hidden helper object whose Update hands the activity's replies to the game.</summary>
    public class MiraLiaActivityPump : MonoBehaviour
    {
        internal MiraLiaActivity activity;

        void Update()
        {
            if (activity != null)
            {
                activity.Drain();
            }
        }
    }
}
