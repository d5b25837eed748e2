/*
 * Runs a letter-bowling word game. A rolled ball knocks pins, each first pin hit spawns the next
 * letter of the current word into a slot, and the board string reported by the ZPad is checked
 * against the spelled-so-far prefix. A tutorial machine and a main machine take turns in
 * m_currentFsm, which Update ticks every frame; a third, background machine only receives
 * connection and battery events. Init must run before play: it registers the ball callbacks,
 * builds the machines and starts them in the UI state. Board reports flow through
 * OnZPadUpdateCharacters into HandleBoardStateChanged, which updates m_latestWord and the per-slot
 * states and fires the continue or completed transitions. m_currentWordObjects,
 * m_currentLetterIndex and m_prevContinueStates are shared by the spawning, feedback and reset
 * paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using BELVITOR;

/// <summary>
/// SerializeField references are assigned in the Unity inspector. The machines, letter lists and
/// word state are filled at runtime by Start, Init and the state actions defined below.
/// </summary>
public class MainGameManager : MonoBehaviour {
    // Events
    private const string ON_UI = "OnUI";
    // Backgrounds
    private const string PREPARING_GAME = "PreparingGame";
    /// <summary>
    /// These are the main machine's state names. The tutorial machine reuses PREPARING_GAME,
    /// WAITING_FOR_SHOT, WAITING_FOR_SHOT_RESULT and WAITING_FOR_LETTERS, so name checks elsewhere,
    /// such as GetName() == WAITING_FOR_LETTERS, apply to whichever machine is current.
    /// </summary>
    private const string WAITING_FOR_SHOT = "WaitingForShot";
    private const string WAITING_FOR_SHOT_RESULT = "WaitingForShotResult";
    private const string WAITING_FOR_LETTERS = "WaitingForLetters";
    private const string SHOWING_FINISHED_FEEDBACK = "ShowingFinishedFeedback";
    private const string WAITING_FOR_VOICE = "WaitingForVoice";
    private const string WAITING_FOR_BOARD_CLEAR = "WaitingForBoardClear";
    private const string RESETTING_GAME = "ResettingGame";
    // Background Events
    private const string IDLE = "BackgroundIdle";
    /// <summary>
    /// This value equals ON_BATTERY_LOW. The background machine also uses this constant as the
    /// event of its idle-to-battery-low transition, so triggering either name on that machine takes
    /// the same transition.
    /// </summary>
    private const string BATTERY_IS_LOW = "OnBatteryLow";
    private const string SHOWING_DEVICE_LIST = "ShowingDeviceList";
    // Tutorial States
    private const string WELCOME_SCREEN = "WelcomeScreen";
    private const string PRACTICING_SWIPE = "PracticeSwipe";
    private const string TUTORIAL_DONE = "TutorialDone";
    private const string LOADING_MAIN = "LoadingMain";

    /// <summary>
    /// These event names are passed to TriggerEvent and TimedEventTrigger. In the main machine,
    /// every non-UI state returns to the UI state on ON_BACK_TO_MAIN_MENU and on
    /// ON_ZPAD_DISCONNECTED. The tutorial machine does the same for every state except
    /// loading-main.
    /// </summary>
    private const string ON_GAME_START = "OnGameStart";
    private const string ON_TUTORIAL_DONE = "OnTutorialDone";
    private const string ON_BACK_TO_MAIN_MENU = "OnBackToMainMenu";
    private const string ON_FINISHED_PREPARING = "OnFinishedPreparing";
    private const string ON_BALL_THROWN = "OnBallThrown";
    private const string ON_BALL_HIT = "OnBallHit";
    private const string ON_BALL_MISS = "OnBallMiss";
    private const string ON_LETTER_PLACED = "OnLetterPlaced";
    private const string ON_LETTER_REMOVED = "OnLetterRemoved";
    private const string ON_FEEDBACK_FINISHED = "OnFeedBackFinished";
    private const string ON_WORD_COMPLETED = "OnWordCompleted";
    private const string ON_WORD_INCOMPLETE = "OnWordIncomplete";
    private const string ON_WORD_CONTINUE = "OnWordContinue";
    private const string ON_WORD_WRONG = "OnWordWrong";
    private const string ON_VOICE_RECORD = "OnVoiceRecord";
    private const string ON_FINISHED_RESETTING = "OnFinishedResetting";
    private const string ON_FINISHED_BOARD_CLEAR = "OnFinishedBoardClear";
    private const string ON_BATTERY_LOW = "OnBatteryLow";
    private const string ON_IDLE = "OnIdle";
    private const string ON_ZPAD_CONNECTED = "OnZpadConnected";
    private const string ON_ZPAD_DISCONNECTED = "OnZpadDisconnected";
    private const string ON_WELCOME_DONE = "OnWelcomeDone";
    private const string ON_SWIPE = "OnSwipe";

    /// <summary>
    /// Only m_currentFsm is ticked by Update, and it points at either the tutorial machine or the
    /// main machine. The background machine is built once and moves only when events are triggered
    /// on it.
    /// </summary>
    private FSM m_gameFsm;
    private FSM m_backgroundFsm;
    private FSM m_tutorialFsm;
    private FSM m_currentFsm;

    [SerializeField] private BowlingObjectsManager m_objectManager;
    [SerializeField] private BowlingBallController m_bowlingBall;
    [SerializeField] private FireworksController m_fireworks;

    /// <summary>
    /// Set when fireworks play for a roll whose pin hits reach the word length. Entering the main
    /// ready state clears it, so each roll can fire once.
    /// </summary>
    private bool m_fireworksHasPlayed = false;
    [SerializeField] private AudioSource m_strike;

    [SerializeField] private CanvasGroup m_blockerCanvas;

    GameObject m_currentLetter = null;

    /// <summary>
    /// Overwritten from the lesson manager when the welcome or preparing state is entered. Spawning
    /// indexes it by m_currentLetterIndex and subtracts 65 from each character, so it is expected
    /// to hold uppercase A–Z.
    /// </summary>
    private string m_currentWord = "CAT";

    /// <summary>
    /// Position of the next letter to animate in the end-of-word sequence.
    /// PlayEndWordLetterAnimation advances it, and ResetSceneObjects and the feedback state set it
    /// back to 0.
    /// </summary>
    private int m_currentAnimatingLetterIndex = 0;
    /// <summary>
    /// Word position of the next letter to spawn. SpawnLetterAtPosition increments it after each
    /// spawn and ResetSceneObjects returns it to 0, so after spawning two letters it is 2 and the
    /// last spawned letter is at 1.
    /// </summary>
    private int m_currentLetterIndex = 0;

    /// <summary>
    /// Spawned letters, ordered by word position, which is also the slot index. It stays null until
    /// Init creates it. A falling letter sets its entry to null instead of removing it, so the
    /// indices keep matching the slots.
    /// </summary>
    private List<GameObject> m_currentWordObjects = null;

    /// <summary>
    /// Holds one state per board slot, eight in all, matching the PadRight(8) in
    /// HandleBoardStateChanged. It is replaced by each call's result, and comparing against it lets
    /// audio and greying fire only when a slot's state changes.
    /// </summary>
    private ContinueState[] m_prevContinueStates = new ContinueState[]{ContinueState.NoChange, ContinueState.NoChange, ContinueState.NoChange, ContinueState.NoChange, ContinueState.NoChange, ContinueState.NoChange, ContinueState.NoChange, ContinueState.NoChange};

    /// <summary>
    /// Start fills both lists with the default multiset, and OnGetLostCharacters may replace them.
    /// The waiting-for-letters entry checks the current list to decide whether to re-run the board
    /// check at once.
    /// </summary>
    [HideInInspector] public List<char> m_totalAvailableLetters = new List<char>();
    [HideInInspector] public List<char> m_currentAvailableLetters = new List<char>();

    /// <summary>
    /// Count of surplus tiles on the board. It is recomputed on every board change. When non-zero,
    /// the idle prompt asks to remove extras: the singular clip for 1, the plural clip for more.
    /// </summary>
    private int m_latestWordExtraLetters = 0;

    /// <summary>
    /// m_isBlockerActive stops the tap handlers from acting. m_isSDKScreenActive is set on
    /// disconnect and cleared in OnGameStart, and while it is set the idle timers and the per-frame
    /// ready and placement checks do not run.
    /// </summary>
    private bool m_isBlockerActive = false;
    private bool m_isSDKScreenActive = false;

    /// <summary>
    /// Both idle prompts repeat every 10 seconds of inactivity. Each timer is reset on state entry
    /// and after each prompt.
    /// </summary>
    private float m_rollIdleDuration = 10f;
    private float m_rollIdleTimer = 0f;

    private float m_placeIdleDuration = 10f;
    private float m_placeIdleTimer = 0f;

    /// <summary>
    /// One flag per board slot, passed by reference to the lesson manager's boardStateChanged,
    /// which may change it. In the board-clear state, flagged slots are blanked in m_latestWord
    /// before the comparison. Both preparing states clear it.
    /// </summary>
    private bool[] m_shouldIgnoreSlot = new bool[8];

    [SerializeField] private AudioSource m_backgroundSource;

    [SerializeField] private Text m_gameStateText;

    public bool m_removedLetter = false;

    /// <summary>
    /// When the current spawn covers a listed di/trigraph, these hold the flag and the phonic
    /// string. Letter requests, hints and blend audio then treat the group as a unit.
    /// </summary>
    private bool m_isDiTrigraph = false;
    private string m_currentDiTrigraph;
    private List<string> m_diTrigraphs = new List<string>();

    /// <summary>
    /// The last board string, or the lesson manager's adjusted word. Its default of eight spaces
    /// matches the board width, and the preparing states restore it.
    /// </summary>
    private string m_latestWord = "        ";
    /// <summary>
    /// Letters skipped through OnSkipLetterClicked; the list is handed to the lesson manager. A
    /// fully spelled word empties it.
    /// </summary>
    private List<SkippedLetters> m_skippedLetters = new List<SkippedLetters>();

    private PrivateWord[] privateWords = null;

    /// <summary>
    /// TutorialSetup and GameStateSetup both call RenterelInterfaceSetup, and this flag keeps the
    /// ZPad events from being subscribed twice.
    /// </summary>
    private bool m_interfaceIsInitialized = false;

    // Interface
    [SerializeField] private Dashboard m_startMenu;
    [SerializeField] private RenterelInterface m_interface;

    // Game Objects
    [SerializeField] private GameObject m_bowlingObject;

    // Lessons
    [SerializeField] private LessonManager m_lessonManager;
    [SerializeField] private UIFlowManager m_uiFlowManager;

    // Server 
    [SerializeField] private ServerAccess m_serverAccess;

    // Audio
    [SerializeField] private AudioManager m_audioManager;

    // ================================================================================================
    // MONOBEHAVIOUR COMPONENT LIFECYCLE                                            ===================
    // ================================================================================================

    void Start ()
    {
        // Subscribes to the UI flow, interface and server events. The machines are not built here;
        // Init builds them on the first OnGameStart.
        InitDelegates ();
        InitDiTrigraphs ();
        // Background music is on only when the interface reports a user session.
        CheckIfBGMShouldPlay (string.Empty);

        // Each character counts as many times as it is listed, for example three E and three R
        // entries but one J. Both available-letter lists start as this multiset.
        char[] alphabet = new char[] { 'A', 'A', 'B', 'B', 'C', 'C', 'D', 'D',
                                        'E', 'E', 'E', 'F', 'F', 'G', 'G', 'H',
                                        'H', 'I', 'I', 'J', 'K', 'L', 'L', 'M',
                                        'M', 'N', 'N', 'O', 'O', 'P', 'P', 'Q',
                                        'R', 'R', 'R', 'S', 'S', 'T', 'T', 'U',
                                        'U', 'V', 'W', 'W', 'X', 'Y', 'Z' };

        // The two lists get identical contents, but they are separate List instances.
        for (int i = 0; i < alphabet.Length; i++)
        {
            m_totalAvailableLetters.Add (alphabet[i]);
            m_currentAvailableLetters.Add (alphabet[i]);
        }

        // The world stays disabled until a machine first enters its UI state, which enables it.
        m_objectManager.DisableWorld ();
        m_objectManager.Reset();
    }

    // SETUP

    void InitDiTrigraphs ()
    {
        // The entries are lowercase. OnBallCollide tests the lesson's phonic string with Contains,
        // so a phonic counts as a di/trigraph only when it matches an entry exactly, including
        // case.
        m_diTrigraphs.AddRange (new string[]{
            "bl", "br", "ch", "ck", "cl", "cr", "dr", "ff",
            "fl", "fr", "ft", "gg", "gr", "lb", "lf", "lk",
            "ll", "lm", "lt", "mp", "nch", "nd", "ng", "nk",
            "nt", "pl", "qu", "sh", "sk", "sl", "sn", "sp",
            "squ", "ss", "st", "sw", "th", "tch", "tr", "tw", "xt"
        });
    }

    /// <summary>
    /// Pairs with OnDestroy, which removes these same handlers. OnGameStart calls OnDestroy and
    /// then this method, so the handlers are not doubled when everything is rebuilt.
    /// </summary>
    void InitDelegates ()
    {
        m_uiFlowManager.m_onIngameEvent += OnGameStart;
        m_uiFlowManager.m_onBackEvent += OnBackToMainMenu;
        m_uiFlowManager.m_onReconnect += OnReconnect;
        m_uiFlowManager.m_onLostLetters += OnLostLetters;
        m_uiFlowManager.m_onBlockerActivate += OnBlockerActivate;
        m_uiFlowManager.m_onBlockerDeactivate += OnBlockerDeactivate;
        m_uiFlowManager.m_onResumeEvent += OnResume;

        m_interface.OnDefaultLoginModeSuccesswithProfileEvent += ToggleBGMOn;
        m_interface.OnSuccessLogoutEvent += ToggleBGMOff;
        m_interface.OnZPadFinishSDKUserConfigEvent += ToggleBGMOn;
        m_interface.OnZPadFinishSDKFlowEvent += ToggleBGMOn;
        m_interface.OnZPadFinishSDKFlowEvent += CloseImageScreen;
        m_interface.OnDidSelectedChildEvent += OnDidSelectedChildMainGameManager;
        m_interface.OnGetPrivateWordsEvent += OnGetPrivateWords;
        m_interface.OnGetLostCharactersEvent += OnGetLostCharacters;

        // Child download success and timeout both lead to OnResume, which lifts the blocker that
        // OnDidSelectedChildMainGameManager set.
        m_serverAccess.OnChildDownloadSuccessEvent += OnResume;
        m_serverAccess.OnChildDownloadTimeoutEvent += OnResume;
    } 

    /// <summary>
    /// Called by Unity when the object is destroyed, and also directly by OnGameStart before a
    /// rebuild. The handlers that RenterelInterfaceSetup adds stay subscribed;
    /// m_interfaceIsInitialized stays true, so they are not added again.
    /// </summary>
    void OnDestroy ()
    {
        // Cleanup Bowling Callbacks
        m_bowlingBall.RemoveOnCollideCallback (OnBallCollide);
        // The launch callback is removed here as well as on state exit, so none remains registered
        // after teardown.
        m_bowlingBall.RemoveOnStopCallback (OnBallStop);

        // Unsubscribe from events
        // Bowling ball
        m_bowlingBall.RemoveOnLaunchCallback (OnBallLaunch);
        // UI Flow
        m_uiFlowManager.m_onIngameEvent -= OnGameStart;
        m_uiFlowManager.m_onBackEvent -= OnBackToMainMenu;
        m_uiFlowManager.m_onReconnect -= OnReconnect;
        m_uiFlowManager.m_onLostLetters -= OnLostLetters;
        m_uiFlowManager.m_onBlockerActivate -= OnBlockerActivate;
        m_uiFlowManager.m_onBlockerDeactivate -= OnBlockerDeactivate;
        m_uiFlowManager.m_onResumeEvent -= OnResume;
        // ZPad SDK
        m_interface.OnDefaultLoginModeSuccesswithProfileEvent -= ToggleBGMOn;
        m_interface.OnSuccessLogoutEvent -= ToggleBGMOff;
        m_interface.OnZPadFinishSDKUserConfigEvent -= ToggleBGMOn;
        m_interface.OnZPadFinishSDKFlowEvent -= ToggleBGMOn;
        m_interface.OnZPadFinishSDKFlowEvent -= CloseImageScreen;
        m_interface.OnDidSelectedChildEvent -= OnDidSelectedChildMainGameManager;
        m_interface.OnGetPrivateWordsEvent -= OnGetPrivateWords;
        m_interface.OnGetLostCharactersEvent -= OnGetLostCharacters;
        // Touch (static)
        EasyTouch.On_SimpleTap -= CheckPinTapped;
        // EasyTouch.On_SimpleTap is a static event, so a handler left on it would keep a reference
        // to this instance after destruction.
        EasyTouch.On_SimpleTap -= CheckTreeTapped;
        EasyTouch.On_SimpleTap -= CheckCoconutTapped;
        EasyTouch.On_SimpleTap -= CheckFrontCoconutTapped;
        EasyTouch.On_SimpleTap -= CheckShrubTapped;
        EasyTouch.On_SimpleTap -= CheckSkyTapped;
        EasyTouch.On_SimpleTap -= CheckAlphabetTapped;
        EasyTouch.On_SimpleTap -= CheckWordPictureTapped;

        // These mirror the two server subscriptions made in InitDelegates.
        m_serverAccess.OnChildDownloadSuccessEvent -= OnResume;
        m_serverAccess.OnChildDownloadTimeoutEvent -= OnResume;

    }

    /// <summary>
    /// Until Init runs, m_currentFsm is null and nothing updates. Afterwards, the current state's
    /// name is written to m_gameStateText every frame.
    /// </summary>
    void Update ()
    {
        if (m_currentFsm != null)
        {
            // The current state's per-frame action runs here, for example the idle prompt timers.
            m_currentFsm.Update ();
            m_gameStateText.text = m_currentFsm.GetCurrentState().GetName();
        }
    }

    // ================================================================================================
    // GAMEPLAY FUNCTIONALITIES                                                     ===================
    // ================================================================================================

    void TutorialSetup ()
    {
        // Create the main FSM.
        m_tutorialFsm = new FSM ("TutorialGameController");

        // Create the states.
        FSMState onUIState = m_tutorialFsm.AddState (ON_UI);
        // The tutorial flows through welcome, swipe practice, preparing, shooting, shot result,
        // letter placement, done and loading-main. Swipe practice has only ON_BALL_MISS as a
        // forward transition.
        FSMState welcomeScreenState = m_tutorialFsm.AddState (WELCOME_SCREEN);
        FSMState practiceSwipeState = m_tutorialFsm.AddState (PRACTICING_SWIPE);
        FSMState preparingState = m_tutorialFsm.AddState (PREPARING_GAME);
        FSMState readyToShootState = m_tutorialFsm.AddState (WAITING_FOR_SHOT);
        FSMState validatingShotState = m_tutorialFsm.AddState (WAITING_FOR_SHOT_RESULT);
        FSMState waitingForLetterState = m_tutorialFsm.AddState (WAITING_FOR_LETTERS);
        FSMState tutorialDoneState = m_tutorialFsm.AddState (TUTORIAL_DONE);
        FSMState loadingMainState = m_tutorialFsm.AddState (LOADING_MAIN);

        // Safe to call from both setup methods, because the guard inside subscribes only once.
        RenterelInterfaceSetup ();

        // OnUI State
        onUIState.AddAction (FSMAction.Create (
            delegate () {
                // Initialize enters this state with no previous state, which takes the else branch
                // and turns scenery taps on. Any later return from play takes the first branch and
                // tears the scene down.
                if (m_currentFsm.GetPreviousState () != null)
                {
                    // Queued audio is stopped and playback is unpaused, so the next session starts
                    // with a clean audio state.
                    MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();
                    MonoBehaviourSingleton<AudioManager>.Instance.Pause (false);

                    m_bowlingBall.DisableBowlingBall ();
                    m_bowlingBall.Reset ();
                    m_objectManager.DisableWorld ();
                    m_objectManager.Reset ();

                    ResetSceneObjects ();

                    EasyTouch.On_SimpleTap -= CheckPinTapped;
                    EasyTouch.On_SimpleTap -= CheckTreeTapped;
                    EasyTouch.On_SimpleTap -= CheckCoconutTapped;
                    EasyTouch.On_SimpleTap -= CheckFrontCoconutTapped;
                    EasyTouch.On_SimpleTap -= CheckShrubTapped;
                    EasyTouch.On_SimpleTap -= CheckSkyTapped;

                }
                else
                {
                    // Entered only on the first UI entry. The scenery tap handlers stay subscribed
                    // through play until a return to UI removes them.
                    m_objectManager.EnableWorld ();

                    EasyTouch.On_SimpleTap += CheckPinTapped;
                    EasyTouch.On_SimpleTap += CheckTreeTapped;
                    EasyTouch.On_SimpleTap += CheckCoconutTapped;
                    EasyTouch.On_SimpleTap += CheckFrontCoconutTapped;
                    EasyTouch.On_SimpleTap += CheckShrubTapped;
                    EasyTouch.On_SimpleTap += CheckSkyTapped;
                }

                // LED and light states are cleared on every UI entry, whichever branch ran.
                m_interface.ResetLightStates ();
                m_interface.ClearAllZPadLEDs ();
            },
            null,
            null
        )
        );

        // WelcomeScreenState
        welcomeScreenState.AddAction (FSMAction.Create (
            delegate()
            {
                // Cancels pending coroutines, including timed triggers from an earlier run, so a
                // stale event cannot move the new session.
                StopAllCoroutines ();

                // Show the bowlingPins and the slots and start TTS prompt "Welcome! I want you to help me find a word with something to drink in it."
                DashboardCanvasManager.instance.HideAll (false);
                // The welcome prompt's text in the comment above is the clip content. The state
                // leaves on its own after that clip plus half a second.
                m_uiFlowManager.TransitionToTutorial ();

                AudioClip welcomeClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_WELCOME);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (welcomeClip);

                // The word is read before the slots are created, since the slot layout depends on
                // it through the object manager.
                m_currentWord = m_lessonManager.GetCurrentWord ();
                m_objectManager.EnableWorld();
                m_objectManager.SetupSlotPositions ();
                m_objectManager.CreateSlots (0);

                // The lost-characters result arrives later through OnGetLostCharacters and may
                // replace the available-letter lists.
                m_interface.GetUserLostCharacters ();

                // For example, a 4-second welcome clip moves on to swipe practice after 4.5
                // seconds.
                StartCoroutine (m_tutorialFsm.TimedEventTrigger (ON_WELCOME_DONE, null, welcomeClip.length + 0.5f));
            },
            null,
            delegate
            {
                //Set return position to slot 0.
                m_bowlingBall.SetReturnPosition (m_objectManager.GetSlots ()[0].transform.position, true);
            }
            )
        );

        // HowToPlayState
        practiceSwipeState.AddAction (FSMAction.Create (
            delegate()
            {
                // Registered so that OnBallLaunch can see the practice state, give praise and stop
                // the swipe guide.
                m_bowlingBall.AddOnLaunchCallback (OnBallLaunch);

                AudioClip howToUseAudio = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.INFO_COCONUT);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (howToUseAudio);

                // The guide points at slot 0, where the welcome exit placed the ball's return
                // position, and it runs for the instruction clip's length.
                StartCoroutine (m_objectManager.SetupSwipeGuideAtPosition (m_objectManager.GetSlots()[0].transform.position, howToUseAudio.length));

                // The half-second delay runs through a coroutine, so a StopAllCoroutines during
                // that wait keeps the ball disabled.
                StartCoroutine (EnableBowlingBall (0.5f));
            },
            null,
                delegate()
                {
                    // Stops the guide and ball-enable coroutines and removes the launch callback,
                    // so later launches are handled only by the shooting state's subscription.
                    StopAllCoroutines ();

                    m_objectManager.HideSwipeGuide ();
                    m_bowlingBall.DisableBowlingBall ();

                    // Unsubscribe from events
                    m_bowlingBall.RemoveOnLaunchCallback (OnBallLaunch);
                }
            )
        );

        // PreparingState
        preparingState.AddAction (FSMAction.Create (
            delegate()
            {
                // Sets up the single tutorial word and its slots, then moves to shooting a tenth
                // of a second later.
                AudioClip waitingForBowl = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.INFO_ROCKS);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (waitingForBowl);

                // Start Level 1
                m_lessonManager.Reset ();
                // The lesson manager is reset and switched to the tutorial word before
                // m_currentWord is read from it.
                m_lessonManager.SetTutorialWord ();
                // Ignore flags from any earlier word would otherwise blank slots in the
                // board-clear comparison.
                for (int i = 0; i < m_shouldIgnoreSlot.Length; i++)
                {
                    m_shouldIgnoreSlot[i] = false;
                }
                m_currentWord = m_lessonManager.GetCurrentWord ();
                // Both the board memory and the extra-tile count restart, so prompts from the
                // previous word are not repeated.
                m_latestWord = "        ";
                m_latestWordExtraLetters = 0;
                m_startMenu.UpdateCurrentWordDebug (m_currentWord);
                m_objectManager.InitializeWithWord (m_currentWord);

                // The tutorial reports its activity with lesson number "0".
                m_interface.OnStartNewActivity (string.Empty, m_currentWord, "0");

                m_objectManager.CreateSlots (0);
                // Moves to shooting after a tenth of a second.
                StartCoroutine (m_tutorialFsm.TimedEventTrigger (ON_FINISHED_PREPARING, null, 0.1f));
            },
            null,
            null
            )
        );

        // ReadyState
        readyToShootState.AddAction (FSMAction.Create (
            delegate()
            {
                // Pins are frozen for the aim phase.
                m_objectManager.FreezePins (true);

                m_bowlingBall.AddOnLaunchCallback (OnBallLaunch);

                // The ball becomes usable one second after entry, through a coroutine that
                // StopAllCoroutines can cancel.
                StartCoroutine (EnableBowlingBall (1f));

                m_rollIdleTimer = 0.0f;
                EasyTouch.On_SimpleTap += CheckAlphabetTapped;
            },
            delegate() 
            {
                // While the device screen is up, the refresh and the idle timer pause, and the
                // timer keeps its value.
                if (m_isSDKScreenActive)
                {
                    return;
                }

                // The tutorial refreshes the object manager every frame while waiting for a shot;
                // the main machine refreshes once on entry.
                m_objectManager.Refresh();

                // With a 10-second limit, the roll prompt plays at 10, 20, 30 seconds and so on
                // while no ball is launched.
                m_rollIdleTimer += Time.deltaTime;
                if (m_rollIdleTimer >= m_rollIdleDuration)
                {
                    AudioClip rollClipToQueue = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_ROLL);
                    MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (rollClipToQueue);

                    m_rollIdleTimer = 0f;
                }
            },
            delegate ()
            {
                // Both subscriptions are removed on exit, because every entry adds them again.
                m_bowlingBall.RemoveOnLaunchCallback (OnBallLaunch);
                EasyTouch.On_SimpleTap -= CheckAlphabetTapped;
            }
        )
        );

        // WaintingForLetterState
        waitingForLetterState.AddAction (FSMAction.Create (
            delegate ()
            {
                // Fireworks play when the roll's pin hits reach the word length, for example 3
                // hits for a three-letter word, and only once per roll.
                if (!m_fireworksHasPlayed && m_bowlingBall.GetCurrentRollHits ().Count >= m_currentWord.Length) {
                    m_fireworks.PlayAllFireworks ();
                    m_fireworksHasPlayed = true;
                }

                // The last spawned letter is the one just earned, and it is requested from the
                // device as a visual hint.
                Alphabet tutorialLetterComponent = m_currentWordObjects [m_currentWordObjects.Count - 1].GetComponent<Alphabet> ();
                char newLetter = tutorialLetterComponent.GetLetter ();
                m_interface.OnRequestNewLetter (string.Empty + newLetter, RequestType.VISUAL_HINT);

                // Place the letters here if the ball hits
                m_bowlingBall.DisableBowlingBall ();

                // Letter taps stay active during placement and are removed on exit.
                EasyTouch.On_SimpleTap += CheckAlphabetTapped;

                m_placeIdleTimer = 0.0f;

                // If the device's letter set lacks the needed letter, the last board string is fed
                // back in at once instead of waiting for a new report.
                if (!m_currentAvailableLetters.Contains (newLetter)) {
                    OnZPadUpdateCharacters (m_latestWord);
                }
            },
            delegate()
            {
                if (m_isSDKScreenActive)
                {
                    return;
                }

                if (!m_fireworksHasPlayed && m_bowlingBall.GetCurrentRollHits().Count >= m_currentWord.Length) {
                    m_fireworks.PlayAllFireworks ();
                    m_fireworksHasPlayed = true;
                }

                m_placeIdleTimer += Time.deltaTime;

                if (m_placeIdleTimer >= m_placeIdleDuration)
                {
                    // Prompts are held back while any clip is playing, but the timer still resets
                    // below, so the next try is another full 10 seconds later.
                    if (!MonoBehaviourSingleton<AudioManager>.Instance.IsPlaying ())
                    {
                        // With no surplus tiles the child is steered toward the needed letter;
                        // otherwise the remove prompt plays.
                        if (m_latestWordExtraLetters == 0)
                        {
                            // The slot at m_currentLetterIndex - 1 holds the letter spawned by the
                            // last hit. If its state has not changed since the last board report,
                            // the blinking prompt plays; any other state plays the find prompt and
                            // the letter's clip.
                            if (m_prevContinueStates[m_currentLetterIndex - 1] == ContinueState.NoChange)
                            {
                                AudioClip blinkingClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_BLINKING2);
                                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (blinkingClip);
                            }
                            else
                            {
                                AudioClip findPromptClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_FIND);
                                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (findPromptClip);

                                Alphabet tutorialLetterComponent = m_currentWordObjects [m_currentWordObjects.Count - 1].GetComponent<Alphabet> ();
                                AudioClip findClip = MonoBehaviourSingleton<AudioManager>.Instance.GetInfoClipForLetter (tutorialLetterComponent.GetLetter ());
                                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (findClip);
                            }
                        }
                        else
                        {
                            // Uses the plural clip when more than one extra tile is counted, for
                            // example 2, and the singular clip for exactly 1.
                            AudioClip removeClip = (m_latestWordExtraLetters > 1) ? MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_REMOVE_EXTRAS) : MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_REMOVE_EXTRA);
                            MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (removeClip);
                        }
                    }
                        
                    // Reset after every 10-second check, whether or not a prompt was queued.
                    m_placeIdleTimer = 0.0f;
                }
            },
            delegate()
            {
                EasyTouch.On_SimpleTap -= CheckAlphabetTapped;
            }
        )
        );

        // TutorialDone
        tutorialDoneState.AddAction (FSMAction.Create (
            delegate ()
            {
                // Three clips queue back to back, and the hand-over waits their summed length.
                AudioClip readyClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_READY);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (readyClip);

                AudioClip knockClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_KNOCK);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (knockClip);

                AudioClip waitClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.INFO_PICTURE);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (waitClip);

                // For example, clips of 2, 3 and 4 seconds trigger ON_TUTORIAL_DONE after 9
                // seconds.
                StartCoroutine (m_currentFsm.TimedEventTrigger (ON_TUTORIAL_DONE, null, readyClip.length + knockClip.length + waitClip.length));
            },
            null,
            null
        ));

        // LoadingMainState
        loadingMainState.AddAction (FSMAction.Create (
            delegate() 
            {
                // Count is used as an index, so with one letter spawned the ball goes to slot 1,
                // ready for the next letter.
                m_bowlingBall.transform.position = m_objectManager.GetSlots ()[m_currentWordObjects.Count].transform.position;
                m_bowlingBall.Reset ();

                // The main machine was already built by Init, because the tutorial branch of Init
                // runs GameStateSetup as well.
                m_currentFsm = m_gameFsm;

                m_uiFlowManager.TransitionToMainGame ();

                // Starts the main machine directly in shooting, skipping preparing, so the word
                // and spawned letters carry over. That entry sees no previous state and places the
                // ball at the next slot.
                m_gameFsm.Initialize (WAITING_FOR_SHOT);

                // After this the tutorial machine is dropped, and m_currentFsm is never equal to a
                // null m_tutorialFsm once the main machine is current.
                m_tutorialFsm = null;
            }, 
            null, 
            null
        )
        );

        // Main Transition
        onUIState.AddTransition (ON_GAME_START, welcomeScreenState);

        // The welcome state leaves by its timed event; the other transitions send it back to UI.
        welcomeScreenState.AddTransition (ON_WELCOME_DONE, practiceSwipeState);
        welcomeScreenState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // Practice has no hit or thrown transition, so only a reported miss moves it on.
        practiceSwipeState.AddTransition (ON_BALL_MISS, preparingState);
        practiceSwipeState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        preparingState.AddTransition (ON_FINISHED_PREPARING, readyToShootState);
        preparingState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        readyToShootState.AddTransition (ON_BALL_THROWN, validatingShotState);
        readyToShootState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // The result of a shot decides the path: a hit goes to letter placement, a miss returns to
        // shooting.
        validatingShotState.AddTransition (ON_BALL_HIT, waitingForLetterState);
        validatingShotState.AddTransition (ON_BALL_MISS, readyToShootState);
        validatingShotState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        waitingForLetterState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);
        // The tutorial leaves placement only on ON_WORD_CONTINUE, which HandleBoardStateChanged
        // fires when the spelled prefix is shorter than the whole word.
        waitingForLetterState.AddTransition (ON_WORD_CONTINUE, tutorialDoneState);

        tutorialDoneState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);
        tutorialDoneState.AddTransition (ON_TUTORIAL_DONE, loadingMainState);

        // ZPad disconnected
        welcomeScreenState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        // Disconnect transitions mirror the back-to-menu ones, except for loading-main.
        practiceSwipeState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        preparingState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        readyToShootState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        validatingShotState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        waitingForLetterState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        tutorialDoneState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);

        // The call returns at once if the background machine already exists, which it does when
        // GameStateSetup runs after TutorialSetup.
        InitializeBackgroundFSM ();
    }

    void GameStateSetup ()
    {
        // The main loop runs preparing, shooting, shot result and letter placement, repeating per
        // letter. A finished word then goes through feedback, voice, board clear and resetting.
        m_gameFsm = new FSM ("MainGameController");

        // Create the states.
        FSMState onUIState = m_gameFsm.AddState (ON_UI);
        // Several state names match the tutorial machine's, so string checks elsewhere work for
        // both.
        FSMState preparingState = m_gameFsm.AddState (PREPARING_GAME);
        FSMState readyToShootState = m_gameFsm.AddState (WAITING_FOR_SHOT);
        FSMState validatingShotState = m_gameFsm.AddState (WAITING_FOR_SHOT_RESULT);
        FSMState waitingForLetterState = m_gameFsm.AddState (WAITING_FOR_LETTERS);
        FSMState showingFinishedFeedbackState = m_gameFsm.AddState (SHOWING_FINISHED_FEEDBACK);
        FSMState waitingForVoiceState = m_gameFsm.AddState (WAITING_FOR_VOICE);
        FSMState waitingForBoardClearState = m_gameFsm.AddState (WAITING_FOR_BOARD_CLEAR);
        FSMState resettingGameState = m_gameFsm.AddState (RESETTING_GAME);

        RenterelInterfaceSetup ();

        // OnUI State
        onUIState.AddAction (FSMAction.Create (
            delegate () {
                    // Same first-entry rule as the tutorial UI state: the first entry turns
                    // scenery taps on, later entries tear the scene down.
                    if (m_currentFsm.GetPreviousState () != null)
                    {
                        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();
                        MonoBehaviourSingleton<AudioManager>.Instance.Pause (false);

                        m_bowlingBall.DisableBowlingBall ();
                        m_bowlingBall.Reset ();
                        m_objectManager.DisableWorld ();
                        m_objectManager.Reset ();

                        ResetSceneObjects ();

                        EasyTouch.On_SimpleTap -= CheckPinTapped;
                        EasyTouch.On_SimpleTap -= CheckTreeTapped;
                        EasyTouch.On_SimpleTap -= CheckCoconutTapped;
                        EasyTouch.On_SimpleTap -= CheckFrontCoconutTapped;
                        EasyTouch.On_SimpleTap -= CheckShrubTapped;
                        EasyTouch.On_SimpleTap -= CheckSkyTapped;
                    }
                    else
                    {
                        m_objectManager.EnableWorld ();

                        EasyTouch.On_SimpleTap += CheckPinTapped;
                        EasyTouch.On_SimpleTap += CheckTreeTapped;
                        EasyTouch.On_SimpleTap += CheckCoconutTapped;
                        EasyTouch.On_SimpleTap += CheckFrontCoconutTapped;
                        EasyTouch.On_SimpleTap += CheckShrubTapped;
                        EasyTouch.On_SimpleTap += CheckSkyTapped;
                }

                m_interface.ResetLightStates ();
                m_interface.ClearAllZPadLEDs ();
            },
            null,
            null
        )
        );

        // PreparingState
        preparingState.AddAction (FSMAction.Create (
            delegate()
            {
                // Cancels leftover coroutines, such as timed triggers or an end-word animation
                // chain, before the new word starts.
                StopAllCoroutines ();

                // Do visual transition
                DashboardCanvasManager.instance.HideAll (false);
                // Picks the tutorial or main screen transition from the lesson manager's tutorial
                // flag.
                if (m_lessonManager.GetTutorialDone ()) {
                    m_uiFlowManager.TransitionToMainGame ();
                } else {
                    m_uiFlowManager.TransitionToTutorial ();
                }

                // Plays the instruction sound, then resets the lesson state and reads the current
                // word from it.
                MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudioFor (SFX.INSTRUCTION);

                // Start Level 1
                m_lessonManager.Reset ();

                // The board memory, the extra-tile count and the ignore flags all restart for the
                // new word.
                m_latestWord = "        ";
                m_latestWordExtraLetters = 0;

                for (int i = 0; i < m_shouldIgnoreSlot.Length; i++)
                {
                    m_shouldIgnoreSlot[i] = false;
                }

                // The word is shown in the debug display and handed to the object manager before
                // the slots are built.
                m_currentWord = m_lessonManager.GetCurrentWord ();
                m_startMenu.UpdateCurrentWordDebug (m_currentWord);

                m_objectManager.InitializeWithWord (m_currentWord);

                // The first entry into the UI state has subscribed these already, so any earlier
                // set is removed first.
                EasyTouch.On_SimpleTap -= CheckPinTapped;
                EasyTouch.On_SimpleTap -= CheckTreeTapped;
                EasyTouch.On_SimpleTap -= CheckCoconutTapped;
                EasyTouch.On_SimpleTap -= CheckFrontCoconutTapped;
                EasyTouch.On_SimpleTap -= CheckShrubTapped;
                EasyTouch.On_SimpleTap -= CheckSkyTapped;
                // Removing a delegate that is not subscribed does nothing, so this pair leaves
                // exactly one subscription per handler either way.
                EasyTouch.On_SimpleTap += CheckPinTapped;
                EasyTouch.On_SimpleTap += CheckTreeTapped;
                EasyTouch.On_SimpleTap += CheckCoconutTapped;
                EasyTouch.On_SimpleTap += CheckFrontCoconutTapped;
                EasyTouch.On_SimpleTap += CheckShrubTapped;
                EasyTouch.On_SimpleTap += CheckSkyTapped;

                m_rollIdleTimer = 0.0f;

                // The lesson number is turned into a string by concatenation, so lesson 3 is sent
                // as "3".
                m_interface.OnStartNewActivity (string.Empty, m_currentWord, string.Empty + m_lessonManager.currentLessonNumber);
                m_objectManager.CreateSlots (1.0f);
                m_interface.GetUserLostCharacters ();
                // Slots are created with a 1-second argument, and the state moves to shooting
                // after 1 second.
                StartCoroutine (m_gameFsm.TimedEventTrigger (ON_FINISHED_PREPARING, null, 1.0f));
            },
            null,
            delegate() {
                // On exit the ball sits on the slot at m_currentLetterIndex, which is 0 after the
                // scene reset. The null check skips this when that slot is missing.
                if (m_objectManager != null && m_objectManager.GetSlots ()[m_currentLetterIndex] != null) {
                    m_bowlingBall.transform.position = m_objectManager.GetSlots()[m_currentLetterIndex].transform.position;
                }
            }
        )
        );

        // ReadyState
        readyToShootState.AddAction (FSMAction.Create (
            delegate()
            {   
                // Each new roll may play fireworks again.
                m_fireworksHasPlayed = false;
                
                // Reset the pins after a missed shot
                if (m_currentFsm.GetPreviousState () != null && m_currentFsm.GetPreviousState ().GetName () == WAITING_FOR_SHOT_RESULT && 
                    m_bowlingBall.GetCurrentRollHits ().Count == 0)
                    {
                        // Reached only after a miss: the previous state was the shot result and
                        // the roll hit no pins.
                        m_objectManager.MockPins();
                    }

                // Runs after the miss check, which needs the previous state and hit count.
                m_objectManager.FreezePins (true);
                
                m_objectManager.Refresh ();

                // The hits are cleared only after the miss check above has read them; clearing
                // first would make every return look like a miss.
                m_bowlingBall.GetCurrentRollHits ().Clear();

                // The ball is moved only on first entry, after letter placement or after a reset.
                // After a miss it keeps the return position OnBallStop set. With two letters
                // spawned it goes to slot 2.
                if (m_gameFsm.GetPreviousState () == null || (m_gameFsm.GetPreviousState () != null && (m_gameFsm.GetPreviousState ().GetName () == WAITING_FOR_LETTERS || m_gameFsm.GetPreviousState ().GetName () == RESETTING_GAME))) {
                    m_bowlingBall.transform.position = m_objectManager.GetSlots()[m_currentWordObjects.Count].transform.position;
                    m_bowlingBall.Reset ();
                }

                // Letter taps and the launch callback are added on every entry and removed on
                // exit, so each stays single.
                EasyTouch.On_SimpleTap += CheckAlphabetTapped;

                m_bowlingBall.AddOnLaunchCallback (OnBallLaunch);

                // The ball enables after one second, through a coroutine that later
                // StopAllCoroutines calls can cancel.
                StartCoroutine (EnableBowlingBall (1f));

                m_rollIdleTimer = 0.0f;
            },
            delegate() 
            {
                // While the device screen is showing, the idle timer is frozen at its current
                // value.
                if (m_isSDKScreenActive)
                {
                    return;
                }

                m_rollIdleTimer += Time.deltaTime;
                if (m_rollIdleTimer >= m_rollIdleDuration)
                {
                    // The main game picks a random idle clip each time, where the tutorial repeats
                    // a fixed roll prompt.
                    AudioClip clipToQueue = MonoBehaviourSingleton<AudioManager>.Instance.GetRandomClipForIdleEvent();
                    MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (clipToQueue);

                    m_rollIdleTimer = 0f;
                }
            },
            delegate()
            {
                // Exit removes what entry added; entering again without this would double the
                // launch and tap handlers.
                m_bowlingBall.RemoveOnLaunchCallback (OnBallLaunch);
                EasyTouch.On_SimpleTap -= CheckAlphabetTapped;
            }
            )
        );

        // WaintingForLetterState
        waitingForLetterState.AddAction (FSMAction.Create (
            delegate()
            {
                // Same once-per-roll fireworks rule as in the tutorial, checked on entry and every
                // frame.
                if (!m_fireworksHasPlayed && m_bowlingBall.GetCurrentRollHits ().Count >= m_currentWord.Length) {
                    m_fireworks.PlayAllFireworks ();
                    m_fireworksHasPlayed = true;
                }

                // The last list entry is the most recently spawned letter. For a di/trigraph it is
                // the group's last letter.
                Alphabet letterComponent = m_currentWordObjects[m_currentWordObjects.Count - 1].GetComponent<Alphabet>();
                char newLetter = letterComponent.GetLetter();

                // For a di/trigraph the whole group is requested as one uppercase string, for
                // example "ng" becomes "NG".
                if (m_isDiTrigraph) {
                    string diTrigraphToRequest = string.Empty;
                    for (int i = 0; i < m_currentDiTrigraph.Length; i++) {
                        diTrigraphToRequest += m_currentDiTrigraph[i];
                    }
                    diTrigraphToRequest = diTrigraphToRequest.ToUpper ();
                    m_interface.OnRequestNewLetter(diTrigraphToRequest, RequestType.VISUAL_HINT);

                    Utils.Log(string.Format ("Requesting {0}", diTrigraphToRequest));
                } else {
                    m_interface.OnRequestNewLetter(string.Empty + newLetter, RequestType.VISUAL_HINT);

                    Utils.Log(string.Format ("Requesting {0}", newLetter));
                }

                // Place the letters here if the ball hits
                m_bowlingBall.DisableBowlingBall ();

                EasyTouch.On_SimpleTap += CheckAlphabetTapped;

                m_placeIdleTimer = 0.0f;

                // If any letter of the group is missing from the device's set, the board check is
                // re-run once and the loop stops.
                if (m_isDiTrigraph) {
                    for (int i = 0; i < m_currentDiTrigraph.Length; i++) {
                        if (!m_currentAvailableLetters.Contains (m_currentDiTrigraph [i])) {
                            OnZPadUpdateCharacters (m_latestWord);
                            break;
                        }
                    }
                } else {
                    if (!m_currentAvailableLetters.Contains (newLetter)) {
                        OnZPadUpdateCharacters (m_latestWord);
                    }
                }
            },
            delegate()
            {
                if (m_isSDKScreenActive)
                {
                    return;
                }

                if (!m_fireworksHasPlayed && m_bowlingBall.GetCurrentRollHits ().Count >= m_currentWord.Length) {
                    m_fireworks.PlayAllFireworks ();
                    m_fireworksHasPlayed = true;
                }

                m_placeIdleTimer += Time.deltaTime;

                if (m_placeIdleTimer >= m_placeIdleDuration)
                {
                    if (!MonoBehaviourSingleton<AudioManager>.Instance.IsPlaying ())
                    {
                        if (m_latestWordExtraLetters == 0)
                        {
                            // For a group, placement audio is queued for each of its letters, all
                            // with the index of the group's last letter.
                            if (m_isDiTrigraph) {
                                for (int i = 0; i < m_currentDiTrigraph.Length; i++) {
                                    MonoBehaviourSingleton<AudioManager>.Instance.QueuePlacementAudioClipForLetter (m_currentDiTrigraph [i], m_currentWordObjects.Count - 1);
                                }
                            } else {
                                // Same choice as the tutorial: the blinking prompt when the last
                                // spawned slot's state has not changed, and that letter's
                                // placement audio otherwise.
                                if (m_prevContinueStates[m_currentLetterIndex-1] == ContinueState.NoChange)
                                {
                                    AudioClip findClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog(DIALOG.PROMPT_BLINKING2);
                                    MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio(findClip);
                                }
                                else
                                {
                                    Alphabet letterComponent = m_currentWordObjects[m_currentWordObjects.Count - 1].GetComponent<Alphabet>();
                                    MonoBehaviourSingleton<AudioManager>.Instance.QueuePlacementAudioClipForLetter(letterComponent.GetLetter(), m_currentWordObjects.Count - 1);
                                }
                            }
                        }
                        else
                        {
                            // Surplus tiles take priority over letter prompts, with the singular
                            // clip for 1 and the plural clip for more.
                            AudioClip removeClip = (m_latestWordExtraLetters > 1) ? MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_REMOVE_EXTRAS) : MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_REMOVE_EXTRA);
                            MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (removeClip);
                        }
                    }
                        
                    m_placeIdleTimer = 0.0f;
                }
            },
            delegate()
            {
                EasyTouch.On_SimpleTap -= CheckAlphabetTapped;
            }
        )
        );

        // ShowingFinishedFeedbackState
        showingFinishedFeedbackState.AddAction (FSMAction.Create (
            delegate()
            {
                // The word's score is reported as "1" or "0".
                if (m_lessonManager.GetCurrentWordScore ()) {
                    m_interface.OnEndActivity ("1");
                } else {
                    m_interface.OnEndActivity ("0");
                }
                
                // The end-word sequence starts at the first letter after 3 seconds. Each step
                // schedules the next until every letter has been played.
                m_currentAnimatingLetterIndex = 0;
                StartCoroutine (PlayEndWordLetterAnimation (3.0f));
            },
            null,
            null
            )
        );

        // WaitingForVoiceState
        waitingForVoiceState.AddAction (FSMAction.Create (
            delegate()
            {
                // The word's clip plays on entry, and any tap replays it through
                // CheckWordPictureTapped.
                AudioClip currentWordAudioClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForWord (m_currentWord);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueWordAudioForWord (currentWordAudioClip);

                EasyTouch.On_SimpleTap += CheckWordPictureTapped;

                m_placeIdleTimer = 0.0f;
                // The blocker stays on through the movie. finishedEndWordAnimation lifts it and
                // sends ON_VOICE_RECORD to move on.
                OnBlockerActivate ();

                m_interface.PlayMovieForWord (m_currentWord.ToLower ());
                // Sets the audio manager's message-recording flag.
                MonoBehaviourSingleton<AudioManager>.Instance.m_shouldRecordMessage = true;
            },
            null,
            delegate()
            {
                EasyTouch.On_SimpleTap -= CheckWordPictureTapped;
            }
            )
        );

        // WaitingForBoardClearState
        waitingForBoardClearState.AddAction (FSMAction.Create (
            delegate()
            {
                // Each spawned letter either falls or jumps, depending on whether the remembered
                // board still matches the word at its slot.
                for (int i = 0; i < m_currentWordObjects.Count; i++)
                {
                    // This is for the f and x guard in the state manager.
                    if (m_shouldIgnoreSlot [i]) {
                        // A flagged slot is blanked, so it counts as a mismatch and its letter
                        // falls.
                        char[] latestWordChars = m_latestWord.ToCharArray ();
                        latestWordChars [i] = ' ';
                        m_latestWord = new string (latestWordChars);
                    }

                    // Both strings are trimmed and padded to the letter count. For the word "CAT"
                    // and a board of "CA", that compares "CA " with "CAT", so only the T falls.
                    if (m_latestWord.TrimEnd (' ').PadRight (m_currentWordObjects.Count) [i] != m_currentWord.TrimEnd (' ').PadRight (m_currentWordObjects.Count) [i] &&
                        m_currentWordObjects [i] != null)
                    {
                        // A falling letter greys out, and its slot and LED turn off. OnLetterFall
                        // later nulls its entry.
                        m_currentWordObjects[i].GetComponent<Alphabet>().GreyOut();
                        m_currentWordObjects[i].GetComponent<Alphabet>().FallDown();
                        m_objectManager.SetSlotActiveStatus(i, false);
                        m_interface.SetZPadLEDStatus (i, ZpadLightType.OFF);
                    }
                    else
                    {
                        // Matching letters celebrate by jumping instead of falling.
                        m_currentWordObjects[i].GetComponent<Alphabet>().JumpUpAndDown();
                    }
                }

                // The fall sound is queued once for the whole pass.
                MonoBehaviourSingleton<AudioManager>.Instance.QueueLettersFallDown ();
            },
            null,
            delegate()
            {
            }
        )
        );

        // ResettingState
        resettingGameState.AddAction (FSMAction.Create (
            delegate()
            {
                // Destroy/Reset game objects
                if (m_gameFsm.GetPreviousState().GetName() == WAITING_FOR_BOARD_CLEAR)
                {
                    // Resetting does work only when it follows board clear. ResetGame picks the
                    // next word and restarts through OnResume, which does nothing while the device
                    // is disconnected.
                    ResetGame ();
                }
            },
            null,
            null
            )
        );

        // Transitions

        // PreparingState
        onUIState.AddTransition (ON_GAME_START, preparingState);

        // Preparing always leads to shooting after its timed event.
        preparingState.AddTransition (ON_FINISHED_PREPARING, readyToShootState);
        preparingState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // ReadyState
        readyToShootState.AddTransition (ON_BALL_THROWN, validatingShotState);
        readyToShootState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // ValidtingState
        validatingShotState.AddTransition (ON_BALL_HIT, waitingForLetterState);
        validatingShotState.AddTransition (ON_BALL_MISS, readyToShootState);
        validatingShotState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // WaitingForLetterState
        waitingForLetterState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);
        // A fully spelled word goes to feedback. A correct partial prefix continues back to
        // shooting for the next letter.
        waitingForLetterState.AddTransition (ON_WORD_COMPLETED, showingFinishedFeedbackState);
        waitingForLetterState.AddTransition (ON_WORD_CONTINUE, readyToShootState);

        // ShowingFinishedFeedbackState
        showingFinishedFeedbackState.AddTransition (ON_FEEDBACK_FINISHED, waitingForVoiceState);
        showingFinishedFeedbackState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // WaitingForVoiceState
        waitingForVoiceState.AddTransition (ON_VOICE_RECORD, waitingForBoardClearState);
        waitingForVoiceState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // WaitForBoardClear
        waitingForBoardClearState.AddTransition (ON_FINISHED_BOARD_CLEAR, resettingGameState);
        waitingForBoardClearState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // ResettingState
        resettingGameState.AddTransition (ON_FINISHED_RESETTING, readyToShootState);
        resettingGameState.AddTransition (ON_BACK_TO_MAIN_MENU, onUIState);

        // ZPad disconnected
        preparingState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        readyToShootState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        validatingShotState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        waitingForLetterState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        showingFinishedFeedbackState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        waitingForVoiceState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        waitingForBoardClearState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);
        resettingGameState.AddTransition (ON_ZPAD_DISCONNECTED, onUIState);

        // Builds the background machine if the tutorial setup has not already done so.
        InitializeBackgroundFSM ();
    }

    void InitializeBackgroundFSM ()
    {
        // Both setup methods call this, so the background machine is built only once.
        if (m_backgroundFsm != null)
        {
            return;
        }

        // The background machine has three states: idle, battery low and device list.
        m_backgroundFsm = new FSM ("IdleController");

        // Create the states.
        FSMState idleState = m_backgroundFsm.AddState (IDLE);
        FSMState batteryLowState = m_backgroundFsm.AddState (BATTERY_IS_LOW);
        FSMState deviceListState = m_backgroundFsm.AddState (SHOWING_DEVICE_LIST);

        // While the device list shows, a ball waiting to be shot is disabled and its launch
        // callback removed; leaving the list restores both. This checks m_gameFsm, which Init
        // builds in both of its branches.
        deviceListState.AddAction (FSMAction.Create (
            delegate() {
                if (m_gameFsm.GetCurrentState() != null && m_gameFsm.GetCurrentState().GetName() == WAITING_FOR_SHOT)
                {
                    m_bowlingBall.DisableBowlingBall ();
                    m_bowlingBall.RemoveOnLaunchCallback (OnBallLaunch);
                }
            },
            null,
            delegate() {
                if (m_gameFsm.GetCurrentState() != null && m_gameFsm.GetCurrentState().GetName() == WAITING_FOR_SHOT)
                {
                    m_bowlingBall.AddOnLaunchCallback (OnBallLaunch);
                    m_bowlingBall.EnableBowlingBall ();
                }
            }
        ));

        // Transitions
        // Connected/Idle
        idleState.AddTransition (BATTERY_IS_LOW, batteryLowState);
        // Disconnect shows the device list, and reconnect returns to idle. Battery low returns
        // only on ON_IDLE.
        idleState.AddTransition (ON_ZPAD_DISCONNECTED, deviceListState);

        // Device list
        deviceListState.AddTransition (ON_ZPAD_CONNECTED, idleState);

        // Battery low
        batteryLowState.AddTransition (ON_IDLE, idleState);

        // Initialize background state machine
        m_backgroundFsm.Initialize (IDLE);
    }

    // ================================================================================================
    // EVENTS                                                                       ===================
    // ================================================================================================

    void Init ()
    {
        // The collide and stop callbacks are added once per Init. OnDestroy removes them before
        // any re-Init, so they stay single.
        m_bowlingBall.AddOnCollideCallback (OnBallCollide);
        m_bowlingBall.AddOnStopCallback (OnBallStop);
        // A fresh list is created on every Init.
        m_currentWordObjects = new List<GameObject> ();
        // Private words arrive later through OnGetPrivateWords.
        m_interface.GetUserPrivateWords ();

        // Start game
        if (m_lessonManager.GetTutorialDone()) {
            // With the tutorial done, only the main machine is built and made current.
            GameStateSetup ();
            m_currentFsm = m_gameFsm;
            m_uiFlowManager.TransitionToMainGame ();
            m_currentFsm.Initialize (ON_UI);
        } else {
            // Both machines are built, because loading-main later switches m_currentFsm to the
            // main machine without building it.
            TutorialSetup ();
            GameStateSetup ();
            m_currentFsm = m_tutorialFsm;
            m_currentFsm.Initialize (ON_UI);
        }
        
        // Initialize has just run the UI entry, which enabled the world and scenery taps; this
        // event starts the first session.
        m_currentFsm.TriggerEvent (ON_GAME_START);
    }

    /// <summary>
    /// Starts play from the UI or rebuilds everything. The lesson manager's tutorial flag must
    /// match the active machine, otherwise this tears down and re-runs Init so the right machine
    /// becomes current.
    /// </summary>
    void OnGameStart ()
    {
        if (m_currentFsm != null)
        {
            // Spawned letters are destroyed and the ball, slots and LEDs reset whatever the
            // current state is, before the UI check.
            ResetSceneObjects ();
                
            // Outside the UI state no event is sent, so only the scene reset and the flag clear
            // below take effect.
            if (m_currentFsm.GetCurrentState () != null && m_currentFsm.GetCurrentState ().GetName () == ON_UI) {
                if (m_lessonManager.GetTutorialDone ()) {
                    if (m_currentFsm == m_gameFsm) {
                        m_currentFsm.TriggerEvent (ON_GAME_START);
                    } else {
                        // A rebuild, for example when the tutorial flag has flipped while the
                        // tutorial machine is current. Handlers are removed and re-added, then
                        // Init builds new machines.
                        OnDestroy ();
                        InitDelegates ();
                        Init ();
                    }
                } else {
                    if (m_currentFsm == m_tutorialFsm) {
                        m_currentFsm.TriggerEvent (ON_GAME_START);
                    } else {
                        OnDestroy ();
                        InitDelegates ();
                        Init ();
                    }
                }
            }
            
        }
        else
        {
            // The first call creates everything.
            Init ();
        }
        
        // Clearing this lets the idle timers run again after a disconnect.
        m_isSDKScreenActive = false;
    }

    void OnBackToMainMenu ()
    {
        // Before any game has started there is no machine to send it to.
        if (m_currentFsm != null) {
            m_currentFsm.TriggerEvent (ON_BACK_TO_MAIN_MENU);
        }
    }

    /// <summary>
    /// Every launch sends ON_BALL_THROWN. In swipe practice there is no transition for it; that
    /// state moves on only when OnBallStop reports a miss.
    /// </summary>
    void OnBallLaunch ()
    {
        // In practice the first launch counts as success: praise plays, the guide coroutines stop
        // and the ball is disabled.
        if (m_currentFsm == m_tutorialFsm && m_currentFsm.GetCurrentState ().GetName () == PRACTICING_SWIPE) {
            AudioClip c = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.GREAT);
            MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (c);

            StopAllCoroutines ();

            m_objectManager.HideSwipeGuide();
            m_bowlingBall.DisableBowlingBall();
        }
        // A launch counts as activity, so the roll idle prompt restarts its 10 seconds.
        m_rollIdleTimer = 0.0f;
        m_currentFsm.TriggerEvent (ON_BALL_THROWN);
    }

    void OnBallCollide (Collision p_info)
    {
        // Only objects tagged BowlingPin count; other collisions are ignored.
        if (!p_info.gameObject.tag.Equals ("BowlingPin"))
        {
            return;
        }

        // Every pin collision is reported to the object manager, even when no letter spawns.
        m_objectManager.OnPinDown();

        // A letter spawns only while the roll's hit list is still empty, so at most one spawn
        // happens per roll.
        if (m_bowlingBall.GetCurrentRollHits ().Count > 0)
        {
            return;
        }

        // Check if this letter is actually the start of a phoneme (e.g. "ng", "qu", "ch")
        string[] phonics = m_lessonManager.GetCurrentWordPhonics ();
        string spawnString = string.Empty;
        // The flag is recomputed on each spawning collision, so it reflects only the newest spawn.
        m_isDiTrigraph = false;
        // For the word "RING" at index 2 with phonic "ng", the first letters match, "NG" is
        // collected and equals the phonic, so both letters spawn. A phonic whose letters do not
        // all match is cleared, and the next one is tried.
        if (phonics.Length > 0) {
            for (int i = 0; i < phonics.Length; i++)
            {
                // Only phonics whose first letter matches the next word letter are tried.
                if (m_currentWord[m_currentLetterIndex] != phonics[i].ToUpper()[0])
                {
                    continue;
                }

                // Matching letters are appended and mismatches skipped. The loop stops at the
                // word's end, so a phonic running past the last letter can never equal the
                // collected string.
                for (int j = 0; j < phonics [i].Length; j++) {
                    if (m_currentLetterIndex + j >= m_currentWord.Length) {
                        break;
                    }
                    if (m_currentWord[m_currentLetterIndex+j] == phonics [i].ToUpper()[j]) {
                        spawnString += m_currentWord [m_currentLetterIndex + j];
                    }
                }

                if (spawnString == phonics [i].ToUpper()) {
                    for (int j = 0; j < spawnString.Length; j++) {
                        // Each spawn advances m_currentLetterIndex, so the group fills consecutive
                        // slots. The letters start 10 units apart vertically above the pin.
                        SpawnLetterAtPosition (p_info.gameObject.transform.position + Vector3.up * 10 * j);
                    }

                    // m_currentDiTrigraph is stored even when the phonic is not in the list, but
                    // the flag is true only for listed entries.
                    m_isDiTrigraph = m_diTrigraphs.Contains (phonics [i]);
                    m_currentDiTrigraph = phonics [i];

                    return;
                } else {
                    spawnString = string.Empty;
                }
            }
        }

        // Without a matching phonic, the single next letter spawns at the pin's position.
        SpawnLetterAtPosition (p_info.gameObject.transform.position);
    }

    void OnLetterFall (Alphabet p_letter)
    {
        // The entry is nulled rather than removed, so later indices still match their slots. The
        // object itself is destroyed 2 seconds later.
        m_currentWordObjects[m_currentWordObjects.IndexOf(p_letter.gameObject)] = null;
        Destroy (p_letter.gameObject, 2);

        // Once every entry is null, board clear finishes 2 seconds later. The event goes to the
        // main machine, the only one with that state.
        if (m_currentWordObjects.TrueForAll (obj => obj == null)) {
            StartCoroutine (m_gameFsm.TimedEventTrigger (ON_FINISHED_BOARD_CLEAR, null, 2f));
        }
    }

    void OnBallStop ()
    {
        // Any recorded pin hit makes the roll a hit, even if the ball stopped elsewhere.
        bool isHit = m_bowlingBall.GetCurrentRollHits().Count > 0;
        
        // The return target is the slot for the next letter, and the bounds and null checks skip
        // it past the last slot. The second argument is true only after a miss.
        if(m_currentLetterIndex < m_objectManager.GetSlots().Length && (m_objectManager.GetSlots()[m_currentLetterIndex]!= null)){
            Vector3 pos = m_objectManager.GetSlots()[m_currentLetterIndex].transform.position;
            m_bowlingBall.SetReturnPosition(pos, !isHit);
        }
        
        // A zero-delay coroutine still delivers the event through TimedEventTrigger, like the
        // other timed transitions.
        StartCoroutine (m_currentFsm.TimedEventTrigger (isHit ? ON_BALL_HIT : ON_BALL_MISS, null, 0));
    }

    /// <summary>
    /// Each letter calls this on reaching its slot: it queues that letter's placement audio and
    /// blinks the slot's LED.
    /// </summary>
    void OnAlphabetReachedSlot (int p_index, char p_letter)
    {
        MonoBehaviourSingleton<AudioManager>.Instance.QueuePlacementAudioClipForLetter (p_letter, p_index);
        m_interface.SetZPadLEDStatus (p_index, ZpadLightType.BLINK);
    }

    // ================================================================================================
    // USER INPUT FUNCTIONALITIES                                                   ===================
    // ================================================================================================

    void CheckAlphabetTapped (Gesture p_gesture)
    {
        // Every tap handler except the picture one does nothing while the blocker is up.
        if (m_isBlockerActive)
        {
            return;
        }

        // Each tap handler casts a ray from the tap position through the main camera against a
        // single layer, then acts only if the hit object has the expected component.
        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "Letters" })))
        {
            Alphabet alphabet = hit.transform.gameObject.GetComponent <Alphabet> ();
            if (alphabet)
            {
                MonoBehaviourSingleton<AudioManager>.Instance.QueueLetterAudioForLetter (alphabet.GetLetter (), true);
            }
        }
    }

    /// <summary>
    /// A tap on a palm tree makes it wiggle; the handler adds no sound of its own.
    /// </summary>
    void CheckTreeTapped (Gesture p_gesture)
    {
        if (m_isBlockerActive)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "PalmTree" })))
        {
            TreeWiggleAnimation wiggle = hit.transform.gameObject.GetComponent<TreeWiggleAnimation> ();
            if (wiggle)
            {
                wiggle.OnTouch ();
            }
        }
    }

    /// <summary>
    /// Coconut, front coconut, shrub, sky and pin taps also queue the pin feedback sound after
    /// triggering the object.
    /// </summary>
    void CheckCoconutTapped (Gesture p_gesture)
    {
        if (m_isBlockerActive)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "FallableCoconut" })))
        {
            CoconutFallAnimation coconut = hit.transform.gameObject.GetComponent<CoconutFallAnimation> ();
            if (coconut)
            {
                coconut.OnTouch ();
                MonoBehaviourSingleton<AudioManager>.Instance.QueuePinFeedback();
            }
        }
    }

    void CheckFrontCoconutTapped (Gesture p_gesture)
    {
        if (m_isBlockerActive)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "FrontCoconut" })))
        {
            CoconutRollAnimation coconut = hit.transform.gameObject.GetComponent<CoconutRollAnimation> ();
            if (coconut)
            {
                coconut.OnTouch ();
                MonoBehaviourSingleton<AudioManager>.Instance.QueuePinFeedback();
            }
        }
    }

    void CheckShrubTapped (Gesture p_gesture)
    {
        if (m_isBlockerActive)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "ShakableShrub" })))
        {
            ShrubShakeAnimation shrub = hit.transform.gameObject.GetComponent<ShrubShakeAnimation> ();
            if (shrub)
            {
                shrub.OnTouch ();
                MonoBehaviourSingleton<AudioManager>.Instance.QueuePinFeedback();
            }
        }
    }

    void CheckSkyTapped (Gesture p_gesture)
    {
        if (m_isBlockerActive)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "InteractiveSky" })))
        {
            SpawnShootingStar star = hit.transform.gameObject.GetComponent<SpawnShootingStar> ();
            if (star)
            {
                star.OnTouch ();
                MonoBehaviourSingleton<AudioManager>.Instance.QueuePinFeedback();
            }
        }
    }

    /// <summary>
    /// Unlike the other handlers it has no blocker check and no raycast. The voice state turns the
    /// blocker on when it subscribes this, so a tap anywhere replays the word.
    /// </summary>
    void CheckWordPictureTapped (Gesture p_gesture)
    {
        AudioClip currentWordAudioClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForWord (m_currentWord);
        MonoBehaviourSingleton<AudioManager>.Instance.QueueWordAudioForWord (currentWordAudioClip);
    }

    /// <summary>
    /// Only objects on the BowlingPins layer with a BowlingPin component react.
    /// </summary>
    void CheckPinTapped (Gesture p_gesture)
    {
        if (m_isBlockerActive)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay (new Vector3 (p_gesture.position.x, p_gesture.position.y));
        RaycastHit hit;
        if (Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask (new string[] { "BowlingPins" })))
        {
            BowlingPin pin = hit.transform.gameObject.GetComponent<BowlingPin> ();
            if (pin)
            {
                pin.OnTouch ();
                MonoBehaviourSingleton<AudioManager>.Instance.QueuePinFeedback();
            }
        }
    }

    // ================================================================================================
    // HELPER FUNCTIONS                                                             ===================
    // ================================================================================================

    void SpawnLetterAtPosition(Vector3 p_position)
    {
        // In the tutorial every spawn also queues praise, the hidden prompt and the info clip for
        // the letter C, in that order.
        if(m_currentFsm == m_tutorialFsm){
            AudioClip promptClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_HIDDEN);
            AudioClip niceClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.NICE);
            AudioClip soundClip = MonoBehaviourSingleton<AudioManager>.Instance.GetInfoClipForLetter ('C');
            MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio(niceClip);
            MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio(promptClip);
            MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio(soundClip);
        }

        // The character code gives the factory index, since 'A' is 65; for example 'C' gives 2.
        int letterIndex = m_currentWord[m_currentLetterIndex] - 65;
        m_currentLetter = MonoBehaviourSingleton<LetterFactory>.Instance.GetLetter(letterIndex, p_position, Quaternion.identity);
        // The letter starts flipped 180° on X; its own rotation is applied in world space once it
        // is initialized.
        m_currentLetter.transform.eulerAngles = new Vector3 (180f, 0f, 0f);

        // Letters of five-letter words are scaled by 0.8, so a scale of 1 becomes 0.8.
        if (m_currentWord.Length == 5) {
            Vector3 scale = m_currentLetter.transform.localScale;
            m_currentLetter.transform.localScale = scale * 0.8f;
        }

        Alphabet tutorialLetter = m_currentLetter.GetComponent<Alphabet>();

        // Added before the index increments, so the list position equals the word position.
        m_currentWordObjects.Add(m_currentLetter);

        // Obtain target position from slot
        Vector3 endPos = m_objectManager.GetSlots()[m_currentLetterIndex].transform.position;
        // The target is the slot position moved 3 units along Z.
        Vector3 targetPosOffset = new Vector3(0, 0.0f, 3);

        // Initialize Letter
        tutorialLetter.InitializeWithCallback(m_currentLetterIndex, m_currentWord[m_currentLetterIndex], OnAlphabetReachedSlot);
        tutorialLetter.SetEndPosition(endPos + targetPosOffset);
        tutorialLetter.SetupTrajectory(m_currentWord.Length, m_currentLetterIndex);
        tutorialLetter.SetOnFallCallback(OnLetterFall);

        // Rotate the object to its original state
        Vector3 originalRotation = tutorialLetter.GetRotation();
        // Rotate is relative, so it adds the letter's rotation to the 180° X flip set above.
        m_currentLetter.transform.Rotate(originalRotation.x, originalRotation.y, originalRotation.z, Space.World);
        
        // The index advances and the lesson manager's pending count grows by one per spawned
        // letter.
        m_currentLetterIndex++;
        m_lessonManager.pendingCount++;
    }

    /// <summary>
    /// Records the first letter not yet placed correctly as skipped, then moves on to the next
    /// enabled word.
    /// </summary>
    public void OnSkipLetterClicked ()
    {
        Utils.Log ("OnSkipLetterClicked");
        // Nothing to skip before any letter has spawned.
        if (m_currentWordObjects == null || m_currentWordObjects.Count == 0) {
            return;
        }

        // Finds the first unplaced letter; if the first two are placed and the third is not, idx
        // is 2.
        int idx = 0;
        while (idx < m_currentWordObjects.Count && m_currentWordObjects [idx].GetComponent<Alphabet> ().m_letterPlacedCorrectly)
        {
            Utils.Log ("Forloop entered." + m_currentWordObjects [idx].GetComponent<Alphabet> ().m_letterPlacedCorrectly);
            idx++;
        }
        // Every spawned letter is placed, so there is none to skip.
        if (idx == m_currentWordObjects.Count) {
            return;
        }

        Utils.Log ("AddToSkippedLetters");
        // The skipped letter is the first character of the object's string form.
        m_skippedLetters.Add (new SkippedLetters ()
        {
            letter = m_currentWordObjects [idx].ToString () [0]
        });

        m_lessonManager.SetSkippedWords (m_skippedLetters);

        // Skipping ends the word: the next enabled word is chosen and play restarts through
        // OnResume.
        DebugResetGame ();
    }

    /// <summary>
    /// Destroys spawned letters and resets the ball, slots, indices and LEDs. It leaves
    /// m_latestWord and m_prevContinueStates as they are.
    /// </summary>
    private void ResetSceneObjects ()
    {
        // Nulled entries from falling letters are still passed to Destroy here.
        for (int i = 0; i < m_currentWordObjects.Count; i++)
        {
            Destroy (m_currentWordObjects[i]);
            
        }

        m_currentWordObjects.Clear ();

        m_bowlingBall.Reset ();
        m_bowlingBall.ReturnToInitialPosition ();

        m_objectManager.Reset ();

        // Both indices return to 0, so the next spawn fills slot 0.
        m_currentLetterIndex = 0;
        m_currentAnimatingLetterIndex = 0;

        m_interface.ResetLightStates ();
        m_interface.ClearAllZPadLEDs ();
    }

    /// <summary>
    /// Public entry for moving to the next word. It does nothing before Init or while the UI state
    /// is current.
    /// </summary>
    public void ResetGame ()
    {
        if (m_currentFsm == null || m_currentFsm.GetCurrentState ().GetName () == ON_UI) {
            return;
        }

        // The lesson manager advances first, then audio stops and OnResume restarts play.
        GetNextWord ();

        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();
        OnResume ();
    }

    /// <summary>
    /// Jumps to a lesson step and restarts with its word, restoring normal time scale first.
    /// </summary>
    public void OnSelectStepTapped(int step){
        
        m_lessonManager.GoToStep (step);
        m_currentWord = m_lessonManager.GetCurrentWord ();

        //Reset and Stop any sounds from playing.
        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();
        Time.timeScale = 1.0f;
        OnResume ();
    }

    public void DebugResetGame ()
    {
        // The lesson advances at least once, then keeps going past disabled words.
        do {
            m_lessonManager.NextWord ();
        } while(!m_lessonManager.GetCurrentWordIsEnabled());

        m_currentWord = m_lessonManager.GetCurrentWord ();

        //Reset and Stop any sounds from playing.
        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop();
        OnResume ();
    }

    /// <summary>
    /// Moves to the next lesson number and restarts with its current word.
    /// </summary>
    public void DebugSkipLesson() {
        m_lessonManager.GoToLesson (m_lessonManager.currentLessonNumber + 1);
        m_currentWord = m_lessonManager.GetCurrentWord ();

        //Reset and Stop any sounds from playing.
        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop();
        OnResume ();
    }

    public void ResetGameFor(string p_string)
    {
        p_string = p_string.ToUpper ();

        // The word is uppercased and cut to five letters, so "elephant" becomes "ELEPH".
        if (p_string.Length > 5)
        {
            p_string = p_string.Substring (0, 5);
        }

        // The lesson manager's returned entry supplies the word actually used.
        m_currentWord = m_lessonManager.SetCurrentWord (p_string).word;

        //Reset and Stop any sounds from playing.
        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();
        OnResume();
    }

    private void GetNextWord()
    {
        // The first word finished while the tutorial flag is off marks the tutorial done and
        // removes the tutorial word. Later words advance to the next enabled one.
        if (!m_lessonManager.GetTutorialDone()) {
            m_lessonManager.SetTutorialDone (true);
            m_lessonManager.RemoveTutorialWord ();
            m_currentWord = m_lessonManager.GetCurrentWord ();
        } else {
            do {
                // Go to next word in sequence.
                m_lessonManager.NextWord ();
            } while(!m_lessonManager.GetCurrentWordIsEnabled());

            m_currentWord = m_lessonManager.GetCurrentWord ();
        }
    }

    public void finishedEndWordAnimation(string gameChoice){
        /*
            This function is callled from the state manager when the post voice sequence has finished playing.
            eg: Great job! Wanna play again? or Nice try! Wanna play again?
        */

        Time.timeScale = 1.0f;		
        // The blocker set by the voice state is lifted and the background sound resumes.
        OnBlockerDeactivate();
        m_backgroundSource.Play();

        // ON_VOICE_RECORD moves voice to board clear.
        m_currentFsm.TriggerEvent (ON_VOICE_RECORD);

    }

    // ================================================================================================
    // ZPAD SDK COMMUNICATION FUNCTIONALITIES                                       ===================
    // ================================================================================================ 

    private void RenterelInterfaceSetup ()
    {
        // A single set of ZPad subscriptions is kept for the object's lifetime. OnDestroy leaves
        // them in place, and the flag stops Init's setups from adding them again.
        if (m_interface != null && m_interfaceIsInitialized == false) {
            m_interfaceIsInitialized = true;

            m_interface.OnZPadUpdateCharactersEvent += OnZPadUpdateCharacters;
            m_interface.OnZPadConnectedEvent += OnZPadConnected;
            m_interface.OnZPadDisconnectedEvent += OnZPadDisconnected;
            m_interface.OnZPadConnectionErrorEvent += OnZPadConnectionError;
            m_interface.OnZPadScanErrorEvent += OnZPadScanError;
        }
    }

    /// <summary>
    /// This is a big state driven method that deals with the logic for how the state manager responds
    /// to changes in the board, and acts accordingly on the ball launcher and bowling pins etc. This is
    /// also responsible for the triggering the "YOU GOT IT" / "TRY AGAIN" type transitions in the
    /// state manager FSM.
    /// </summary>
    /// <param name="p_boardString">Board string.</param>
    /// <param name="p_expectedWord">Expected word.</param>
    private void HandleBoardStateChanged (string p_boardString, string p_expectedWord, ref bool[] p_shouldIgnoreSlot, bool p_shouldRecordStats)
    {
        string adjustedWord;
        // Both strings are padded to the 8-slot width, so "CA" is sent as "CA" plus six spaces.
        // The lesson manager returns per-slot states, may change the ignore flags and may return
        // an adjusted word.
        ContinueState[] continueStates = m_lessonManager.boardStateChanged (p_boardString.PadRight (8, ' '), p_expectedWord.PadRight (8, ' '), ref p_shouldIgnoreSlot, p_shouldRecordStats, out adjustedWord);

        // This is for visual feedback.
        if (m_currentFsm.GetCurrentState ().GetName () == WAITING_FOR_BOARD_CLEAR) {
            // An empty board forces every state to AllDown and drops every remaining letter.
            if (p_boardString.Trim () == string.Empty) {
                for (int i = 0; i < continueStates.Length; i++) {
                    continueStates [i] = ContinueState.AllDown;
                }

                for (int i = 0; i < m_currentWordObjects.Count; i++) {
                    if (m_currentWordObjects [i] != null) {
                        m_currentWordObjects [i].GetComponent<Alphabet> ().GreyOut ();
                        m_currentWordObjects [i].GetComponent<Alphabet> ().FallDown ();
                        m_objectManager.SetSlotActiveStatus (i, false);
                        m_interface.SetZPadLEDStatus (i, ZpadLightType.OFF);
                    }
                }
            } else {
                // Otherwise each slot that held a character in m_latestWord and is now blank drops
                // its letter. With "CAT" remembered and a board of "C T", the A falls. This must
                // run before m_latestWord is overwritten below.
                int index = -1;
                string paddedBoard = p_boardString.PadRight (m_latestWord.Length, ' ');
                for (int i = 0; i < m_latestWord.Length; i++) {
                    if (paddedBoard [i] != m_latestWord [i] && paddedBoard [i] == ' ') {
                        index = i;
                        if (m_currentWordObjects.Count > index && m_currentWordObjects [index] != null) {
                            m_currentWordObjects [index].GetComponent<Alphabet> ().GreyOut ();
                            m_currentWordObjects [index].GetComponent<Alphabet> ().FallDown ();
                            m_objectManager.SetSlotActiveStatus (index, false);
                            m_interface.SetZPadLEDStatus (index, ZpadLightType.OFF);
                        }
                    }
                }
            }
        }

        // The adjusted word is stored without trailing spaces; otherwise the raw board string is
        // kept.
        if (adjustedWord != null) {
            m_latestWord = adjustedWord.TrimEnd (' ');
        } else {
            m_latestWord = p_boardString;
        }

        // The first pass updates visuals for every slot before the reactions below.
        for (int i = 0; i < continueStates.Length; i++)
        {
            ContinueState contState = continueStates [i];

            // Visual feedback.
            if (i < m_currentWordObjects.Count && contState != ContinueState.UpsideDownLetter && !m_lessonManager.correctPositions.Contains (i) && m_currentFsm.GetCurrentState ().GetName () != WAITING_FOR_BOARD_CLEAR) {
                // A letter loses its arrow and wriggle unless it is upside down or its index
                // appears in correctPositions, so the letter an arrow points at keeps wriggling.
                // Board clear skips this.
                ResetLetter (i);
            }

            // Visual feedback. 
            if (continueStates [i] == ContinueState.RemovedLetter || (m_prevContinueStates [i] == ContinueState.NoChange && continueStates [i] != m_prevContinueStates [i] && continueStates [i] != ContinueState.ExcessLetter && i < m_currentWordObjects.Count && m_currentFsm.GetCurrentState ().GetName () != WAITING_FOR_BOARD_CLEAR)) {
                // Greys a letter whose slot reports a removal, or whose slot changes from NoChange
                // to anything other than ExcessLetter. GreyOutLetter greys only letters already
                // placed correctly.
                GreyOutLetter (i);
            }
        }
        
        // Surplus tiles are recounted from zero on every call.
        m_latestWordExtraLetters = 0;
		// True when the board starts with the expected prefix. For the prefix "CA", "CAT" gives
		// true and "C" gives false.
		bool b_startsWithExpectedWord = ((m_latestWord.Length >= p_expectedWord.Length) && m_latestWord.Substring (0, p_expectedWord.Length).PadRight(p_expectedWord.Length, ' ').Equals (p_expectedWord)) ?  true : false;
        
        for (int i = 0; i < continueStates.Length; i++)
        {
           
            ContinueState contState = continueStates[i];

            // Reactions happen only in letter placement; other states get only the visual passes
            // above.
            if (m_currentFsm.GetCurrentState ().GetName () == WAITING_FOR_LETTERS) {
                switch (contState) {
                // The slot lights solid. A letter not yet marked as placed celebrates and plays
                // its sounds.
                case ContinueState.AllClear:
                    m_objectManager.SetSlotActiveStatus (i, true);
                    m_interface.SetZPadLEDStatus (i, ZpadLightType.SOLID);

                    GameObject currentLetter = m_currentWordObjects [i];
                    if (!currentLetter.GetComponent<Alphabet> ().m_letterPlacedCorrectly) {
                        currentLetter.GetComponent<Alphabet> ().Celebrate ();

                        // Scans every spawned letter's placed flag after Celebrate. The result
                        // decides whether a blend clip may follow that letter's sounds.
                        bool isIncomplete = false;
                        for (int j = 0; j < m_currentWordObjects.Count; j++) {
                            if (m_currentWordObjects [j].GetComponent<Alphabet> ().m_letterPlacedCorrectly == false) {
                                isIncomplete = true;
                                break;
                            }
                        }

                        StartCoroutine (PlayEndLetterAnimationForIndex (i, 0.1f, isIncomplete));
                    }
                    break;
                case ContinueState.IncorrectLetter:
                    // Plays only when the state is new for this slot and some letter has spawned.
                    // It is silent when the board starts with the expected prefix, so a tile after
                    // a correct prefix is not called wrong.
                    if (m_prevContinueStates [i] != ContinueState.IncorrectLetter && m_currentLetter != null && !b_startsWithExpectedWord && m_currentFsm.GetCurrentState ().GetName () != WAITING_FOR_BOARD_CLEAR) {
                        MonoBehaviourSingleton<AudioManager>.Instance.QueueAnnouncementAudio (MonoBehaviourSingleton<AudioManager>.Instance.GetInfoClipForLetter (m_latestWord [i]), true);
                        MonoBehaviourSingleton<AudioManager>.Instance.QueuePlacementErrorAudioClip (contState, false);
                    }
                    break;
                case ContinueState.IncorrectPosition:
                    if (m_prevContinueStates [i] != ContinueState.IncorrectPosition && m_currentFsm.GetCurrentState ().GetName () != WAITING_FOR_BOARD_CLEAR) {
                        // A target slot of 0 plays the first-position prompt; any other slot plays
                        // the blinking prompt.
                        if (m_lessonManager.correctPositions [i] == 0) {
                            MonoBehaviourSingleton<AudioManager>.Instance.QueueErrorAudio (MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_FIRST), true);
                        } else {
                            MonoBehaviourSingleton<AudioManager>.Instance.QueueErrorAudio (MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_BLINKING), true);
                        }

                        // The target letter is reset, then given an arrow, a wriggle and a
                        // blinking LED.
                        ResetLetter (m_lessonManager.correctPositions [i]);

                        m_objectManager.SetArrowAt (m_currentWordObjects [m_lessonManager.correctPositions [i]],m_lessonManager.correctPositions[i]);
                        GameObject correctPosLetter = m_currentWordObjects [m_lessonManager.correctPositions [i]];
                        correctPosLetter.GetComponent<Alphabet> ().ToggleWriggle (true);

                        m_interface.SetZPadLEDStatus (m_lessonManager.correctPositions [i], ZpadLightType.BLINK);
                    }
                    break;
                case ContinueState.UpsideDownLetter:
                    // Visual feedback.
                    if (m_currentFsm.GetCurrentState ().GetName () != WAITING_FOR_BOARD_CLEAR) {
                        if (i < m_currentWordObjects.Count) {
                            ResetLetter (i);

                            GameObject upsideDownLetter = m_currentWordObjects [i];
                            Vector3 letterOriginalRotation = upsideDownLetter.GetComponent<Alphabet> ().GetRotation ();
                            // Shows the letter turned 180° on Z from its original rotation, with a
                            // wriggle.
                            upsideDownLetter.transform.eulerAngles = letterOriginalRotation + new Vector3 (0, 0, 180);
                            upsideDownLetter.GetComponent<Alphabet> ().ToggleWriggle (true);
                        }

                        MonoBehaviourSingleton<AudioManager>.Instance.QueuePlacementErrorAudioClip (contState, true);
                    }
                    break;
                // Counted here and added to any surplus found after the prefix below.
                case ContinueState.ExcessLetter:
                    m_latestWordExtraLetters++;
                    break;
                }
            }
        }

        Utils.Log(string.Format("MGM board and expected: \"{0}\", \"{1}\"", m_latestWord.TrimEnd(' ').PadRight (p_expectedWord.Length, ' '), p_expectedWord));
        if (adjustedWord != null) {
            Utils.Log(string.Format ("adjusted word is: {0}", adjustedWord));
        }

        // Completion is checked only during letter placement, after trailing spaces are trimmed
        // and the board padded to the prefix length.
        if (m_currentFsm.GetCurrentState ().GetName () == WAITING_FOR_LETTERS) {
            if (m_latestWord.TrimEnd (' ').PadRight (p_expectedWord.Length, ' ') == p_expectedWord) {
                m_latestWordExtraLetters = 0;

                // A prefix shorter than the word continues after 1 second. The tutorial adds a
                // found prompt first.
                if (p_expectedWord.Length < m_lessonManager.GetCurrentWord ().Length) {
                    m_objectManager.Refresh ();

                    if (m_currentFsm == m_tutorialFsm) {
                        AudioClip foundClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForDialog (DIALOG.PROMPT_FOUND);
                        MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (foundClip);
                    }

                    m_interface.OnPlacedRequestedLetter ();
                    StartCoroutine (m_currentFsm.TimedEventTrigger (ON_WORD_CONTINUE, null, 1));
                } else {
                    // For the full word, every letter not yet placed lights solid, celebrates and
                    // animates. index counts them for the completion delay.
                    int index = 0;
                    for (int i = 0; i < m_currentWordObjects.Count; i++) {
                        if (!m_currentWordObjects [i].GetComponent<Alphabet> ().m_letterPlacedCorrectly) {
                            m_interface.SetZPadLEDStatus (m_currentWordObjects.IndexOf (m_currentWordObjects [i]), ZpadLightType.SOLID);

                            bool isComplete = true;
                            // This value becomes p_givenIsIncomplete. False for a group's last
                            // letter lets its blend play, and true suppresses the blend for the
                            // other letters.
                            if (m_isDiTrigraph && (m_currentWordObjects.IndexOf (m_currentWordObjects [i]) == (m_currentWordObjects.Count - 1))) {
                                isComplete = false;
                            }

                            m_currentWordObjects [i].GetComponent<Alphabet> ().Celebrate ();
                            StartCoroutine (PlayEndLetterAnimationForIndex (m_currentWordObjects.IndexOf (m_currentWordObjects [i]), 0.1f, isComplete));

                            index++;
                        }
                    }

                    // We want to play this so that it plays nicely after the last letter animation.
                    StartCoroutine (PlayPlacementAudioClip (0.11f));

                    m_skippedLetters = new List<SkippedLetters> ();
                    m_interface.OnPlacedRequestedLetter ();
                    // For example, three letters still unplaced give 1.5 seconds before
                    // ON_WORD_COMPLETED.
                    StartCoroutine (m_currentFsm.TimedEventTrigger (ON_WORD_COMPLETED, null, 0.5f * index));
                }
            } else {
                // The board holds the prefix plus more. For the prefix "CA" and a board of "CAT",
                // one extra character is counted.
                if (b_startsWithExpectedWord) {
                    m_latestWordExtraLetters += m_latestWord.Substring (p_expectedWord.Length).Trim (' ').Length;
                }
            }
        }

        // The new states become the baseline for detecting changes on the next call.
        m_prevContinueStates = continueStates;
    }
    /// <summary>
    /// Reset this specific letter.
    /// </summary>
    /// <param name="i">The index.</param>
    private void ResetLetter(int i)
    {
        // Indices past the spawned letters are ignored. The arrow is cleared before the null
        // check, so an empty slot's arrow still goes.
        if (i >= m_currentWordObjects.Count)
        {
            return;
        }

        m_objectManager.ClearArrow(i);

        GameObject letter = m_currentWordObjects[i];

        // A nulled entry from a falling letter stops here.
        if (letter == null || letter.GetComponent<Alphabet>() == null)
        {
            return;
        }

        Alphabet a = letter.GetComponent<Alphabet>();
        Vector3 originalRotation = a.GetRotation();
        a.ToggleWriggle(false);
        // Restores the rotation from the letter's own record, undoing any upside-down turn.
        letter.transform.eulerAngles = originalRotation;
    }

    /// <summary>
    /// Grey out this specific letter.
    /// </summary>
    /// <param name="i">The Index</param>
    private void GreyOutLetter(int i)
    {
        // Letters not spawned or already nulled are skipped.
        if (i >= m_currentWordObjects.Count)
        {
            return;
        }

        GameObject letter = m_currentWordObjects[i];

        if (letter == null || letter.GetComponent<Alphabet>() == null)
        {
            return;
        }

        Alphabet alphabet = letter.GetComponent<Alphabet>();
        // Every letter reaching here is marked removed; only correctly placed ones are greyed,
        // with the slot off and the LED blinking.
        alphabet.m_removedLetter = true;
        if (alphabet.m_letterPlacedCorrectly)
        {
            alphabet.GetComponent<Alphabet>().GreyOut();
            m_objectManager.SetSlotActiveStatus(i, false);
            m_interface.SetZPadLEDStatus(i, ZpadLightType.BLINK);
        }
    }

    /// <summary>
    /// Each run plays one letter or one phonic group, then starts itself again after that clip.
    /// When every letter has played, it speaks the word and sends ON_FEEDBACK_FINISHED. For "CAT"
    /// with no phonics, that is three steps, then the word.
    /// </summary>
    public IEnumerator PlayEndWordLetterAnimation(float p_delay)
    {
        yield return new WaitForSeconds(p_delay);

        // Waits in 0.1-second steps until all audio has finished before the next step.
        while (MonoBehaviourSingleton<AudioManager>.Instance.IsPlaying())
        {
            yield return new WaitForSeconds (0.1f);
        }

        if (m_currentWordObjects.Count == m_currentAnimatingLetterIndex)
        {
            // The word plays only if feedback is still current, so an earlier exit to UI ends the
            // chain silently.
            if (m_currentFsm.GetCurrentState ().GetName () == SHOWING_FINISHED_FEEDBACK) {

                AudioClip currentWordAudioClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForWord (m_currentWord);
                MonoBehaviourSingleton<AudioManager>.Instance.QueueWordAudioForWord (currentWordAudioClip);

                // The feedback state lasts as long as the word clip.
                StartCoroutine (m_currentFsm.TimedEventTrigger (ON_FEEDBACK_FINISHED, null, currentWordAudioClip.length));
            }

            yield break;
        }

        string[] phonics = m_lessonManager.GetCurrentWordPhonics ();
        string spawnString = string.Empty;

        // Uses the same phonic matching as OnBallCollide, so a group animates together and its
        // blend clip plays.
        if (phonics.Length > 0) {
            for (int i = 0; i < phonics.Length; i++)
            {
                if (m_currentWord[m_currentAnimatingLetterIndex] != phonics[i].ToUpper()[0])
                {
                    continue;
                }

                for (int j = 0; j < phonics [i].Length; j++) {
                    if (m_currentAnimatingLetterIndex + j >= m_currentWord.Length) {
                        break;
                    }
                    if (m_currentWord[m_currentAnimatingLetterIndex+j] == phonics [i].ToUpper()[j]) {
                        spawnString += m_currentWord [m_currentAnimatingLetterIndex + j];
                    }
                }

                if (spawnString == phonics [i].ToUpper())
                {
                    // Every letter of the group animates at once and the index jumps past all of
                    // them.
                    for (int j = 0; j < spawnString.Length; j++)
                    {
                        Alphabet letter = m_currentWordObjects [m_currentAnimatingLetterIndex].GetComponent<Alphabet> ();
                        letter.EndWordAction ();
                        m_currentAnimatingLetterIndex++;
                    }

                    AudioClip blendClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForBlend (spawnString);
                    if (blendClip != null)
                    {
                        MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (blendClip);
                        // The next step waits for the blend clip plus 0.3 seconds, or just 0.3
                        // seconds when there is no clip.
                        StartCoroutine(PlayEndWordLetterAnimation(blendClip.length + 0.3f));
                    } else {
                        StartCoroutine(PlayEndWordLetterAnimation(0.3f));
                    }

                    yield break;
                } else {
                    spawnString = string.Empty;
                }
            }
        }

        GameObject letterObject = m_currentWordObjects[m_currentAnimatingLetterIndex];
        Alphabet letter2 = letterObject.GetComponent<Alphabet>();

        AudioClip clip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForLetter (letter2.GetLetter ());
        MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (clip);

        letter2.EndWordAction();
        m_currentAnimatingLetterIndex++;

        // A single letter plays its clip, and the next step waits its length plus 0.4 seconds.
        StartCoroutine(PlayEndWordLetterAnimation(clip.length + 0.4f));
    }

    /// <summary>
    /// After the delay it queues the letter's info clip, then its sound clip, or for a group the
    /// blend when the flag allows it, and plays the letter's end action.
    /// </summary>
    private IEnumerator PlayEndLetterAnimationForIndex (int p_index, float p_delay, bool p_givenIsIncomplete = false)
    {
        yield return new WaitForSeconds (p_delay);

        Alphabet letter = m_currentWordObjects[p_index].GetComponent<Alphabet>();

        // Letter
        AudioClip clip = MonoBehaviourSingleton<AudioManager>.Instance.GetInfoClipForLetter (letter.GetLetter());
        MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (clip);

        // Phoneme, but only if we are not a diTrigraph
        if (!m_isDiTrigraph) {
            // Outside a di/trigraph, the letter's own sound follows its info clip.
            AudioClip phonemeClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForLetter (letter.GetLetter ());
            MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (phonemeClip, true);
        } else if (!p_givenIsIncomplete) {
            // Blend, if value of currentDiTrigraph is found (this means we are a diTrigraph) and complete
            AudioClip blendClip = MonoBehaviourSingleton<AudioManager>.Instance.GetClipForBlend (m_currentDiTrigraph);
            if (blendClip != null) {
                MonoBehaviourSingleton<AudioManager>.Instance.QueueSuccessAudio (blendClip);
            }
        }
        
        // The end action runs whether or not any clip was found.
        letter.EndWordAction();
    }

    /// <summary>
    /// Called when zPad has been connected
    /// </summary>
    /// <param name="message">Message.</param>
    public void OnZPadConnected(string message)
    {
        // Forwarded to both machines; states without a matching transition ignore it.
        if (m_currentFsm != null)
        {
            m_currentFsm.TriggerEvent(ON_ZPAD_CONNECTED);
        }

        if (m_backgroundFsm != null)
        {
            m_backgroundFsm.TriggerEvent (ON_ZPAD_CONNECTED);
        }

        // Slots 5, 6 and 7 are set to blink on every connect.
        m_interface.SetZPadLEDStatus (5, ZpadLightType.BLINK);
        m_interface.SetZPadLEDStatus (6, ZpadLightType.BLINK);
        m_interface.SetZPadLEDStatus (7, ZpadLightType.BLINK);
    }

    /// <summary>
    /// Called when zPad has been disconnected
    /// </summary>
    /// <param name="message">Message.</param>
    public void OnZPadDisconnected(string message)
    {
        // Audio stops before the machines return to UI and the device list.
        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();

        if (m_currentFsm != null)
        {
            m_currentFsm.TriggerEvent(ON_ZPAD_DISCONNECTED);
        }

        if (m_backgroundFsm != null)
        {
            m_backgroundFsm.TriggerEvent (ON_ZPAD_DISCONNECTED);
        }

        // Pauses the idle timers and per-frame ready and placement checks until OnGameStart clears
        // it.
        m_isSDKScreenActive = true;
    }

    public void OnZPadConnectionError(string message)
    {
    }

    public void OnZPadScanError(string message)
    {
        
    }

    /// <summary>
    /// Routes a board report by the current state. Placement and board clear run the full check,
    /// while voice, shot result and feedback only remember the string for later.
    /// </summary>
    public void OnZPadUpdateCharacters(string p_boardString)
    {
        // Reports are ignored while the time scale is not 1.
        if (Time.timeScale != 1f) {
            return;
        }

        if (m_currentFsm.GetCurrentState ().GetName () == WAITING_FOR_BOARD_CLEAR) {
            // The expected string is the word cut to the spawned letter count, so "CAT" with two
            // letters spawned expects "CA". Stats are not recorded during board clear.
            HandleBoardStateChanged (p_boardString, m_currentWord.Substring (0, m_currentWordObjects.Count), ref m_shouldIgnoreSlot, false);

        } else if (m_currentFsm.GetCurrentState ().GetName () == WAITING_FOR_LETTERS) {
            
            // Stored first, so even a report that changes nothing is kept for a later re-feed.
            m_latestWord = p_boardString;

            // During placement the lesson manager records stats for this report.
            HandleBoardStateChanged (p_boardString, m_currentWord.Substring(0, m_currentWordObjects.Count), ref m_shouldIgnoreSlot, true);
        } else if(m_currentFsm.GetCurrentState().GetName() == WAITING_FOR_VOICE || m_currentFsm.GetCurrentState().GetName() == WAITING_FOR_SHOT_RESULT || m_currentFsm.GetCurrentState().GetName() == SHOWING_FINISHED_FEEDBACK){
            m_latestWord = p_boardString;
      }
    }

    public void OnGetPrivateWords(string p_str)
    {
        privateWords = PrivateWordsManager.ProcessPrivateWords (p_str);
        // A null parse result is replaced with an empty array, so the lesson manager always
        // receives an array.
        m_lessonManager.AssignPrivateWords (privateWords ?? new PrivateWord[0]);
    }

    public void OnGetLostCharacters(string p_str)
    {

        if (p_str == null || p_str == string.Empty) {
            return;
        }

        // An empty list, which gives null, keeps the default tile set too.
        List<char> letters = LostCharactersManager.ProcessLostCharacters (p_str);
        if (letters == null) {
            return;
        }

        // The total list takes the parsed list object, while the current list is refilled as a
        // separate copy.
        m_totalAvailableLetters = letters;
        m_currentAvailableLetters.Clear ();
        m_currentAvailableLetters.AddRange (m_totalAvailableLetters);
    }

    public void OnReconnect ()
    {
    }

    public void OnLostLetters ()
    {
        OnSkipLetterClicked ();
    }

    /// <summary>
    /// The blocker flag, the ball controller's static blocker and the blocking canvas always change
    /// together.
    /// </summary>
    private void OnBlockerActivate ()
    {
        m_isBlockerActive = true;
        BowlingBallController.SetBlockerActive (true);
        m_blockerCanvas.gameObject.SetActive (true);

    }

    private void OnBlockerDeactivate ()
    {
        m_isBlockerActive = false;
        BowlingBallController.SetBlockerActive (false);
        m_blockerCanvas.gameObject.SetActive (false);
    }

    /// <summary>
    /// Turns background music on when a user session exists and off otherwise; the string argument
    /// is not read.
    /// </summary>
    private void CheckIfBGMShouldPlay (string p_str)
    {
        if (m_interface.HasUserSession ()) {
            m_interface.ToggleBGM (true);
        } else {
            m_interface.ToggleBGM (false);
        }
    }

    private void ToggleBGMOn (string p_str)
    {
        m_interface.ToggleBGM (true);
    }

    private void ToggleBGMOff (string p_str)
    {
        m_interface.ToggleBGM (false);
    }

    /// <summary>
    /// Closing the image screen also lifts the blocker.
    /// </summary>
    private void CloseImageScreen (string p_str)
    {
        m_interface.CloseImageScreen ();
        OnBlockerDeactivate ();
    }

    private void OnDidSelectedChildMainGameManager (string p_str)
    {
        // Ignored before play, in the UI state or while the device is disconnected.
        if (m_currentFsm == null || m_currentFsm.GetCurrentState ().GetName () == ON_UI || !m_interface.IsZPadConnected ()) {
            return;
        }

        MonoBehaviourSingleton<AudioManager>.Instance.ForceStop ();

        Utils.Log("MainGameManager: OnDidSelectedChildMainGameManager: activating blocker");
        OnBlockerActivate ();
        // The blocker stays up until the child download succeeds or times out, and both lead to
        // OnResume.
        m_serverAccess.BeginChildDownloadTimer ();
    }

    /// <summary>
    /// Restores normal time scale unless the main machine is in its UI state.
    /// </summary>
    private void OnLockScreenCancelled (string p_str)
    {
        if (m_gameFsm.GetCurrentState ().GetName () == ON_UI) {
            return;
        }

        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// Restarts the current word cleanly. It ignores calls before play, in UI or while
    /// disconnected. Otherwise it lifts the blocker, sends the machine to UI, which resets the
    /// scene, then calls OnGameStart to begin again.
    /// </summary>
    private void OnResume()
    {
        if (m_currentFsm == null || m_currentFsm.GetCurrentState ().GetName () == ON_UI || !m_interface.IsZPadConnected ()) {
            return;
        }

        Utils.Log ("MainGameManager: OnResume: deactivating blocker");
        OnBlockerDeactivate ();
        // Must come before OnGameStart, which sends ON_GAME_START only when the UI state is
        // current.
        m_currentFsm.TriggerEvent (ON_BACK_TO_MAIN_MENU);
        OnGameStart ();
    }

    private IEnumerator PlayPlacementAudioClip(float p_delay)
    {
        yield return new WaitForSeconds (p_delay);

        // The 0.11-second delay places this just after the 0.1-second letter animations queue
        // their clips.
        MonoBehaviourSingleton<AudioManager>.Instance.QueuePlacementCompletionAudioClip (false);
    }

    /// <summary>
    /// Enabling runs inside a coroutine so that StopAllCoroutines on a state exit can cancel it.
    /// </summary>
    private IEnumerator EnableBowlingBall(float p_delay)
    {
        yield return new WaitForSeconds (p_delay);
		
        m_bowlingBall.EnableBowlingBall ();
    }
}
