/*
 * Loads, merges and saves a child's progress and the word list as hand-built JSON text, keeping a
 * local file and a server file for each. Start reads the local word list as a cache and requests
 * the remote one; choosing a child does the same for that child's file. Every download arrives
 * through CheckDownloadedFile, which uses the current flags to pass it either to the server-copy
 * loader or to both the child and word-list loaders. Timeout coroutines fall back to the cached
 * text or to a default profile or word list. A child save may first fetch the server copy, then
 * merges score counts, writes and uploads the file. Only after the word list has loaded is the
 * child handed to LessonManager.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Syncs one child's progress file and the shared word list between local files under SAVE_PATH and
/// the server via RenterelInterface, and hands the loaded results to LessonManager.
/// </summary>
public class ServerAccess : MonoBehaviour {
	/// <summary>
	/// Set in Awake to the persistent data folder plus "/UserData". File names are appended with no
	/// separator, so a child's file is &lt;folder&gt;/UserData&lt;childId&gt;.bin, whose last part
	/// matches the remote name passed to DownloadFile.
	/// </summary>
	private static string SAVE_PATH;
	private const string USER_DATA = "sample.bin";
	/// <summary>
	/// Appended both to SAVE_PATH and to the "UserData" prefix, so the local file and the remote
	/// name both end in UserDatawordlist.bin.
	/// </summary>
	private const string WORDLIST_DATA = "wordlist.bin";

	/// <summary>
	/// Keys of the child JSON that SaveChildData writes and the two LoadJSONTo methods read back.
	/// Every value is stored as a JSON string, including numbers and booleans, and is parsed back
	/// from that string.
	/// </summary>
	private const string CHILD_JSON_CHILD_ID_KEY = "childId";
	private const string CHILD_JSON_SAVE_ID_KEY = "saveId";
	private const string CHILD_JSON_LAST_UPDATED_KEY = "lastUpdated";
	private const string CHILD_JSON_LAST_WORDLIST_VERSION_KEY = "lastWordlistVersion";
	private const string CHILD_JSON_LAST_LESSON_KEY = "lastLesson";
	private const string CHILD_JSON_LAST_WORD_KEY = "lastWord";
	private const string CHILD_JSON_TUTORIAL_DONE = "tutorialDone";
	private const string CHILD_JSON_LESSONS_DONE = "lessonsDone";
	private const string CHILD_JSON_WORDS_KEY = "words";
	/// <summary>
	/// Score sheets are stored as numbered objects named wordEntry0, wordEntry1 and so on inside
	/// the words object, not as a JSON array.
	/// </summary>
	private const string CHILD_JSON_WORD_ENTRY_KEY = "wordEntry";
	private const string CHILD_JSON_WORD_KEY = "word";
	private const string CHILD_JSON_CURRICULUM_KEY = "curriculum";
	private const string CHILD_JSON_FAMILY_KEY = "family";
	private const string CHILD_JSON_SCORE_KEY = "score";
	private const string CHILD_JSON_CORRECT_KEY = "correct";
	private const string CHILD_JSON_INCORRECT_KEY = "incorrect";

	/// <summary>
	/// Keys of the word-list JSON; its entries are numbered the same way as in the child JSON.
	/// </summary>
	private const string WORDLIST_JSON_VERSION_KEY = "version";
	private const string WORDLIST_JSON_LAST_UPDATED_KEY = "lastUpdated";
	private const string WORDLIST_JSON_WORDS_KEY = "words";
	private const string WORDLIST_JSON_WORD_ENTRY_KEY = "wordEntry";
	private const string WORDLIST_JSON_WORD_KEY = "word";
	private const string WORDLIST_JSON_LESSON_KEY = "lesson";
	private const string WORDLIST_JSON_CURRICULUM_KEY = "curriculum";
	private const string WORDLIST_JSON_FAMILY_KEY = "family";

	/// <summary>
	/// Text of the child's local file, or of the last JSON SaveChildData wrote. Its lastUpdated is
	/// compared with a download's to pick the newer copy, and its emptiness decides whether a
	/// failed load falls back to a default profile.
	/// </summary>
	private string m_cachedChildData = string.Empty;
	/// <summary>
	/// Local profile in play. ReloadChildData sets its childId, and every load, update and merge
	/// writes into it.
	/// </summary>
	private ChildData m_childData = new ChildData();
	/// <summary>
	/// Set only by InitChildData; while it is false, each SaveChildData restarts InitChildData.
	/// </summary>
	private bool m_childLoaded = false;

	/// <summary>
	/// Server copy of the child, or the JSON just saved, which SaveChildData uses to choose header
	/// values and to merge score counts.
	/// </summary>
	private ChildData m_serverChildData = new ChildData();
	/// <summary>
	/// True once LoadServerChildData has parsed a child JSON. While it is false, a non-forced save
	/// of a child with a saveId fetches the server copy first.
	/// </summary>
	private bool m_serverChildLoaded = false;

	// for www compatibility with bowling 1.0
	private string m_v1p0LastLesson = string.Empty;
	/// <summary>
	/// Legacy progress captured in ReloadChildData when no local file exists. UpdateChildData
	/// applies it once and ResetV1p0Data clears it.
	/// </summary>
	private bool m_v1p0LessonsDone;
	private bool m_v1p0TutorialDone;
	/// <summary>
	/// Upper bounds of old lesson numbers, in ascending order. ConvertOldLessonToNew returns the
	/// 1-based position of the first bound not below the old lesson. Example: old lesson 10 is past
	/// 3, 6 and 9 and stops at 12, the fourth bound, giving "4".
	/// </summary>
	private int[] m_v1p0OldToNewLessonBreakpoints = new int[]{
		3, 6, 9, 12, 15, 18, 21, 28, 32, 39, 49, 55, 61, 71, 76, 83
	};

	/// <summary>
	/// Text of the local word-list file or of the last saved word list; it plays the same role as
	/// m_cachedChildData.
	/// </summary>
	private string m_cachedWordListData = string.Empty;
	private List<WordList> m_wordListEntries = new List<WordList>();
	/// <summary>
	/// Word-list version as read from JSON or passed to UpdateWordlistData; SaveWordlistData writes
	/// it back.
	/// </summary>
	private int m_version;
	private DateTime m_wordListLastUpdate = DateTime.UtcNow;
	/// <summary>
	/// Set in SaveWordlistData; InitChildData waits for it before it hands child data to
	/// LessonManager.
	/// </summary>
	private bool m_wordListLoaded = false;

	/// <summary>
	/// While true, CheckDownloadedFile sends every download to LoadServerChildData instead of the
	/// child and word-list loaders. ReloadServerChildData and the retry coroutine set it;
	/// StopServerChildDownloadTimer clears it.
	/// </summary>
	private bool m_attemptingToDownloadServerChild = false;

	private RenterelInterface m_interface;
	private LessonManager m_lessonManager;

	private Coroutine m_childDownloadCoroutine;
	/// <summary>
	/// Once true, CheckDownloadedFile stops passing downloads to LoadChildData;
	/// StopChildDownloadTimer sets it back to false.
	/// </summary>
	private bool m_childDownloadHasTimedOut = false;
	private float m_childDownloadTimer = 2f; // seconds

	private Coroutine m_serverChildDownloadCoroutine;
	private bool m_serverChildDownloadHasTimedOut = false;
	/// <summary>
	/// The retry coroutine waits m_serverChildDownloadTimer seconds per attempt and stops after
	/// m_serverChildDownloadAttemptsMax attempts. With 1 second and 2 attempts, it re-requests the
	/// file at about 1 and 2 seconds and then gives up.
	/// </summary>
	private int m_serverChildDownloadAttempts = 0;
	private int m_serverChildDownloadAttemptsMax = 2;
	private float m_serverChildDownloadTimer = 1f;
	/// <summary>
	/// True when a server copy is known to exist. A successful server or child load sets it;
	/// reloads clear it. When the server saveId is empty, it decides whether SaveChildData merges,
	/// and it gates the upload after a forced save.
	/// </summary>
	private bool m_serverDataExists = false;

	private Coroutine m_wordListDownloadCoroutine;
	private bool m_wordListDownloadHasTimedOut = false;
	private float m_wordListDownloadTimer = 2f; // seconds

	private Coroutine m_initChildDataCoroutine;

	/// <summary>
	/// Raised after InitChildData hands the child to LessonManager, or after the child timeout
	/// coroutine has run its fallback.
	/// </summary>
	public Action OnChildDownloadSuccessEvent;
	public Action OnChildDownloadTimeoutEvent;

	public Action OnServerChildDownloadSuccessEvent;
	public Action OnServerChildDownloadTimeoutEvent;

	public Action OnWordListDownloadSuccessEvent;
	public Action OnWordListDownloadTimeoutEvent;

	// Use this for initialization
	void Start() {
		// Both are looked up once, and every later method calls into them.
		m_interface = FindObjectOfType<RenterelInterface>();
		m_lessonManager = FindObjectOfType<LessonManager>();

		// All downloads, for any file, arrive through this one handler, which routes them by the
		// current flags.
		m_interface.OnDownloadFileEvent += CheckDownloadedFile;
		m_interface.OnUploadFileWithPathEvent += CheckUploadStatus;
		// Choosing a child passes that child's info JSON to ReloadChildData.
		m_interface.OnDidSelectedChildEvent += ReloadChildData;

		// The timer starts before the request, so a download that never arrives still ends in the
		// cached or default word list after 2 seconds.
		BeginWordListDownloadTimer();
		ReloadWordListData();
	}

	void OnDestroy() {
		m_interface.OnDownloadFileEvent -= CheckDownloadedFile;
		m_interface.OnUploadFileWithPathEvent -= CheckUploadStatus;
		m_interface.OnDidSelectedChildEvent -= ReloadChildData;
	}

	/// <summary>
	/// Unity runs Awake before Start, so SAVE_PATH is set before Start's ReloadWordListData builds
	/// file paths from it.
	/// </summary>
	void Awake() {
		SAVE_PATH = Application.persistentDataPath + "/UserData";
	}

	/// <summary>
	/// Parses a download as the server copy of the child. On success it stops the retry coroutine,
	/// fills m_serverChildData, marks it loaded and existing and, when p_saveChildData is true,
	/// runs the save that was waiting for it.
	/// </summary>
	private void LoadServerChildData(string data, bool p_saveChildData) {
		Utils.Log("LoadServerChildData: CALLED");

		JsonData completeParsedJson;

		try {
			// An empty string becomes text that is not valid JSON, so empty input takes the same
			// catch path as malformed input.
			if(data == string.Empty) {
				data = "a";
			}
			completeParsedJson = JsonMapper.ToObject(data);
		}
		catch(Exception e) {
			Utils.Log("LoadServerChildData: Failed to convert child data to json. Aborting function. Message: " + e.Message);
			// A reply that fails to parse but contains the text "exist" marks the server copy as
			// absent. Other failures leave the flag as it was, and the retry coroutine keeps
			// running.
			if(data.Contains("exist")) {
				m_serverDataExists = false;
			}
			return;
		}

		// Reading Keys throws when the parsed value is not a JSON object, which ends the call
		// before the retry coroutine is stopped.
		try {
			// Base the server ChildData's ID's off of it's own json, since it's already established
			if(completeParsedJson.Keys.Contains(CHILD_JSON_CHILD_ID_KEY) && completeParsedJson[CHILD_JSON_CHILD_ID_KEY].ToString() != string.Empty) {
				m_serverChildData.childId = completeParsedJson[CHILD_JSON_CHILD_ID_KEY].ToString();
			}

			if(completeParsedJson.Keys.Contains(CHILD_JSON_SAVE_ID_KEY) && completeParsedJson[CHILD_JSON_SAVE_ID_KEY].ToString() != string.Empty) {
				m_serverChildData.saveId = completeParsedJson[CHILD_JSON_SAVE_ID_KEY].ToString();
			}
		}
		catch(Exception e) {
			Utils.Log("LoadServerChildData: 'data' is not a child json! Aborting function. Message: " + e.Message);
			return;
		}

		// Stopping here also clears m_attemptingToDownloadServerChild, so later downloads go back
		// to the child and word-list loaders.
		StopServerChildDownloadTimer();

		LoadJSONToServerChildData(completeParsedJson);
		m_serverChildLoaded = true;
		m_serverDataExists = true;

		// SaveChildData returns early to request the server copy, and this call resumes that save.
		// SaveChildData passes false here when it re-reads its own output.
		if(p_saveChildData) {
			SaveChildData();
		}
	}

	/// <summary>
	/// Loads a downloaded child JSON into m_childData, using the cached local copy instead when its
	/// lastUpdated is later, and then saves. On failure, generateDefaultIfNull chooses a default
	/// profile. Otherwise loadCachedData retries once with the cached text, passing true and false,
	/// so the recursion is only one level deep.
	/// </summary>
	private void LoadChildData(string data, bool generateDefaultIfNull, bool loadCachedData) {
		Utils.Log("LoadChildData: CALLED");
		JsonData completeParsedJson;
			
		try {
			if(data == string.Empty) {
				data = "a";
			}
			completeParsedJson = JsonMapper.ToObject(data);
		}
		catch(Exception e) {
			if(generateDefaultIfNull) {
				// A default profile needs a child ID; before ReloadChildData has set one, the
				// failure is only logged.
				if(m_childData.childId == string.Empty) {
					Utils.Log("LoadChildData: Failed to convert child data to json. generateDefaultIfNull is true, but childId is empty, aborting function. Message: " + e.Message);
					return;
				}

				Utils.Log("LoadChildData: Failed to convert child data to json. Creating default profile for child. Message: " + e.Message);
				StopChildDownloadTimer();
				m_lessonManager.LoadDefaultChild(m_childData.childId);
				return;
			}
			else {
				if(loadCachedData) {
					Utils.Log("LoadChildData: Failed to convert child data to json. generateDefaultIfNull is false, loadCachedData is true, loading cached data. Message: " + e.Message);
					StopChildDownloadTimer();
					// Example: the timeout coroutine passes an empty string while a cache exists,
					// so parsing fails and this call loads the cached file text instead.
					LoadChildData(m_cachedChildData, true, false);
					return;
				}

				Utils.Log("LoadChildData: Failed to convert child data to json. generateDefaultIfNull and loadCachedData are false, aborting function. Message: " + e.Message);
				return;
			}
		}

		try {
			// Base the ChildData's ID's off of it's own json, since it's already established
			if(completeParsedJson[CHILD_JSON_CHILD_ID_KEY].ToString() != string.Empty) {
				m_childData.childId = completeParsedJson[CHILD_JSON_CHILD_ID_KEY].ToString();
			}

			// The two lastUpdated values are compared only when a local copy exists; if either
			// side lacks the key, the downloaded JSON is used.
			if(m_cachedChildData != string.Empty) {
				JsonData cachedParsedJson = JsonMapper.ToObject(m_cachedChildData);
				if(cachedParsedJson.Keys.Contains(CHILD_JSON_LAST_UPDATED_KEY)) {
					DateTime cachedData = DateTime.Parse(cachedParsedJson[CHILD_JSON_LAST_UPDATED_KEY].ToString());

					if(completeParsedJson.Keys.Contains(CHILD_JSON_LAST_UPDATED_KEY)) {
						DateTime downloadedData = DateTime.Parse(completeParsedJson[CHILD_JSON_LAST_UPDATED_KEY].ToString());

						// Example: cached 10:05 and downloaded 10:00, so the cached JSON replaces
						// the download; equal times keep the download.
						if(cachedData > downloadedData) {
							// The cached data is newer
							Utils.Log("LoadChildData: Offline child data is latest! Replacing downloaded child data with offline.");
							completeParsedJson = cachedParsedJson;
						}
						else {
							// The downloaded data is newer
							// (Or, in a very unlikely scenario, they're the same.)
							// In either case, continue with the main function
							Utils.Log("LoadChildData: Downloaded child data is latest! Using downloaded child data over offline.");
						}
					}
				}
			}
		}
		catch(Exception e) {
			if(generateDefaultIfNull) {
				Utils.Log("LoadChildData: 'data' is not a child json! Creating default profile for child. Message: " + e.Message);
				StopChildDownloadTimer();
				m_lessonManager.LoadDefaultChild(m_childData.childId);
				return;
			}
			else {
				Utils.Log("LoadChildData: 'data' is not a child json! generateDefaultIfNull is false, aborting function.");
				return;
			}
		}
		
		StopChildDownloadTimer();

		LoadJSONToChildData(completeParsedJson);

		// The server copy is rebuilt from the loaded local data, so the save below starts from the
		// same values. m_serverChildLoaded stays false, so if the child has a saveId the save
		// first requests the server file.
		m_serverChildData = new ChildData(m_childData.childId, m_childData.saveId, m_childData.childLastUpdate, m_childData.lastWordlistVersion, m_childData.lastLesson, m_childData.lastWord, m_childData.tutorialDone, m_childData.lessonsDone, m_childData.scoreSheets);
		m_serverDataExists = true;

		// The save writes the result back to disk and server, and starts InitChildData while the
		// child is not yet loaded.
		SaveChildData();
	}

	/// <summary>
	/// Copies each key that is present onto m_childData and leaves absent header fields unchanged.
	/// Score sheets are always cleared and rebuilt. A value that fails int.Parse, bool.Parse or
	/// DateTime.Parse throws out of this method.
	/// </summary>
	private void LoadJSONToChildData(JsonData p_jsonData) {
		if(p_jsonData.Keys.Contains(CHILD_JSON_CHILD_ID_KEY)) {
			m_childData.childId = p_jsonData[CHILD_JSON_CHILD_ID_KEY].ToString();
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_SAVE_ID_KEY)) {
			m_childData.saveId = p_jsonData[CHILD_JSON_SAVE_ID_KEY].ToString();
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_WORDLIST_VERSION_KEY)) {
			m_childData.lastWordlistVersion = int.Parse(p_jsonData[CHILD_JSON_LAST_WORDLIST_VERSION_KEY].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_UPDATED_KEY)) {
			m_childData.childLastUpdate = DateTime.Parse(p_jsonData[CHILD_JSON_LAST_UPDATED_KEY].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_LESSON_KEY)) {
			m_childData.lastLesson = int.Parse(p_jsonData[CHILD_JSON_LAST_LESSON_KEY].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_WORD_KEY)) {
			m_childData.lastWord = p_jsonData[CHILD_JSON_LAST_WORD_KEY].ToString();
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_TUTORIAL_DONE)) {
			m_childData.tutorialDone = bool.Parse(p_jsonData[CHILD_JSON_TUTORIAL_DONE].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LESSONS_DONE)) {
			m_childData.lessonsDone = bool.Parse(p_jsonData[CHILD_JSON_LESSONS_DONE].ToString());
		}

		m_childData.scoreSheets.Clear();
		if(p_jsonData.Keys.Contains(CHILD_JSON_WORDS_KEY)) {
			JsonData wordsParsedJson = p_jsonData[CHILD_JSON_WORDS_KEY];

			// These locals live outside the loop, so a field missing from one entry keeps the
			// value read for the previous entry.
			int i = 0;
			int correct = 0;
			int incorrect = 0;
			string word = string.Empty;
			string curriculum = string.Empty;
			string family = string.Empty;
			bool score = false;


			if(wordsParsedJson.Keys.Contains(CHILD_JSON_WORD_ENTRY_KEY + i)) {
				// Entries are read from wordEntry0 upward, and reading stops at the first missing
				// index, so an entry after a gap is not loaded.
				while(wordsParsedJson.Keys.Contains(CHILD_JSON_WORD_ENTRY_KEY + i)) {
					JsonData wordEntryParsedJson = wordsParsedJson[CHILD_JSON_WORD_ENTRY_KEY + i];
					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_WORD_KEY)) {
						word = wordEntryParsedJson[CHILD_JSON_WORD_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_CURRICULUM_KEY)) {
						curriculum = wordEntryParsedJson[CHILD_JSON_CURRICULUM_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_FAMILY_KEY)) {
						family = wordEntryParsedJson[CHILD_JSON_FAMILY_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_SCORE_KEY)) {
						score = bool.Parse(wordEntryParsedJson[CHILD_JSON_SCORE_KEY].ToString());
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_CORRECT_KEY)) {
						correct = int.Parse(wordEntryParsedJson[CHILD_JSON_CORRECT_KEY].ToString());
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_INCORRECT_KEY)) {
						incorrect = int.Parse(wordEntryParsedJson[CHILD_JSON_INCORRECT_KEY].ToString());
					}

					m_childData.scoreSheets.Add(new ScoreSheet {
						word = word,
						curriculum = curriculum,
						family = family,
						score = score,
						correct = correct,
						incorrect = incorrect
					});
					i++;
				}
			}
		}
	}

	/// <summary>
	/// Uses the same reading rules as LoadJSONToChildData, but fills m_serverChildData.
	/// </summary>
	private void LoadJSONToServerChildData(JsonData p_jsonData) {
		if(p_jsonData.Keys.Contains(CHILD_JSON_CHILD_ID_KEY)) {
			m_serverChildData.childId = p_jsonData[CHILD_JSON_CHILD_ID_KEY].ToString();
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_SAVE_ID_KEY)) {
			m_serverChildData.saveId = p_jsonData[CHILD_JSON_SAVE_ID_KEY].ToString();
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_WORDLIST_VERSION_KEY)) {
			m_serverChildData.lastWordlistVersion = int.Parse(p_jsonData[CHILD_JSON_LAST_WORDLIST_VERSION_KEY].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_UPDATED_KEY)) {
			m_serverChildData.childLastUpdate = DateTime.Parse(p_jsonData[CHILD_JSON_LAST_UPDATED_KEY].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_LESSON_KEY)) {
			m_serverChildData.lastLesson = int.Parse(p_jsonData[CHILD_JSON_LAST_LESSON_KEY].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LAST_WORD_KEY)) {
			m_serverChildData.lastWord = p_jsonData[CHILD_JSON_LAST_WORD_KEY].ToString();
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_TUTORIAL_DONE)) {
			m_serverChildData.tutorialDone = bool.Parse(p_jsonData[CHILD_JSON_TUTORIAL_DONE].ToString());
		}

		if(p_jsonData.Keys.Contains(CHILD_JSON_LESSONS_DONE)) {
			m_serverChildData.lessonsDone = bool.Parse(p_jsonData[CHILD_JSON_LESSONS_DONE].ToString());
		}

		m_serverChildData.scoreSheets.Clear();
		if(p_jsonData.Keys.Contains(CHILD_JSON_WORDS_KEY)) {
			JsonData wordsParsedJson = p_jsonData[CHILD_JSON_WORDS_KEY];

			int i = 0;
			int correct = 0;
			int incorrect = 0;
			string word = string.Empty;
			string curriculum = string.Empty;
			string family = string.Empty;
			bool score = false;


			if(wordsParsedJson.Keys.Contains(CHILD_JSON_WORD_ENTRY_KEY + i)) {
				while(wordsParsedJson.Keys.Contains(CHILD_JSON_WORD_ENTRY_KEY + i)) {
					JsonData wordEntryParsedJson = wordsParsedJson[CHILD_JSON_WORD_ENTRY_KEY + i];
					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_WORD_KEY)) {
						word = wordEntryParsedJson[CHILD_JSON_WORD_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_CURRICULUM_KEY)) {
						curriculum = wordEntryParsedJson[CHILD_JSON_CURRICULUM_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_FAMILY_KEY)) {
						family = wordEntryParsedJson[CHILD_JSON_FAMILY_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_SCORE_KEY)) {
						score = bool.Parse(wordEntryParsedJson[CHILD_JSON_SCORE_KEY].ToString());
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_CORRECT_KEY)) {
						correct = int.Parse(wordEntryParsedJson[CHILD_JSON_CORRECT_KEY].ToString());
					}

					if(wordEntryParsedJson.Keys.Contains(CHILD_JSON_INCORRECT_KEY)) {
						incorrect = int.Parse(wordEntryParsedJson[CHILD_JSON_INCORRECT_KEY].ToString());
					}

					m_serverChildData.scoreSheets.Add(new ScoreSheet {
						word = word,
						curriculum = curriculum,
						family = family,
						score = score,
						correct = correct,
						incorrect = incorrect
					});
					i++;
				}
			}
		}
	}

	/// <summary>
	/// Default save: it is not forced, so the server copy is fetched first when needed, and a
	/// higher server lastLesson wins.
	/// </summary>
	private void SaveChildData() {
		SaveChildData(false, false);
	}

	/// <summary>
	/// Builds the child JSON from the local and server copies, merges score sheets, writes the
	/// local file, re-reads the result as the server copy and uploads it. p_forceSave skips waiting
	/// for the server copy; p_forceUpdate makes the local lastLesson and lastWord win.
	/// </summary>
	private void SaveChildData(bool p_forceSave, bool p_forceUpdate) {
		Utils.Log("SaveChildData: CALLED");
		// make sure to download server child data before saving
		if(!m_serverChildLoaded &&
			!p_forceSave &&
			m_childData.saveId != string.Empty) {
			// The save is dropped here. It runs again from LoadServerChildData when the server
			// file arrives, or forced from the retry coroutine after its last attempt.
			Utils.LogError("SaveChildData: server child data is null! Attempting to retrieve server before saving.");
			ReloadServerChildData(m_childData.childId);
			return;
		}

		string wordEntries = string.Empty;
		int counter = 0;

		string result = "{";
		result += JSONLineCreator(CHILD_JSON_CHILD_ID_KEY, m_childData.childId);
		// A non-empty server saveId wins over the local one.
		result += ",\n" + JSONLineCreator(CHILD_JSON_SAVE_ID_KEY, m_serverChildData.saveId != string.Empty ? m_serverChildData.saveId : m_childData.saveId);
		result += ",\n" + JSONLineCreator(CHILD_JSON_LAST_WORDLIST_VERSION_KEY, m_childData.lastWordlistVersion.ToString());
		// lastUpdated is always the current UTC time, and LoadChildData later compares this value
		// against a download.
		result += ",\n" + JSONLineCreator(CHILD_JSON_LAST_UPDATED_KEY, System.DateTime.UtcNow.ToString());
		// Example: server lastLesson 7 and local 5, not forced, writes 7 and the server's
		// lastWord. With p_forceUpdate, the local 5 and the local lastWord are written.
		result += ",\n" + JSONLineCreator(CHILD_JSON_LAST_LESSON_KEY, m_serverChildData.lastLesson > m_childData.lastLesson && !p_forceUpdate ? m_serverChildData.lastLesson.ToString() : m_childData.lastLesson.ToString());
		result += ",\n" + JSONLineCreator(CHILD_JSON_LAST_WORD_KEY, m_serverChildData.lastLesson > m_childData.lastLesson && !p_forceUpdate ? m_serverChildData.lastWord : m_childData.lastWord);
		// A true value on the server wins, otherwise the local value is written, so each flag is
		// true if either side has it.
		result += ",\n" + JSONLineCreator(CHILD_JSON_TUTORIAL_DONE, m_serverChildData.tutorialDone ? m_serverChildData.tutorialDone.ToString() : m_childData.tutorialDone.ToString());
		result += ",\n" + JSONLineCreator(CHILD_JSON_LESSONS_DONE, m_serverChildData.lessonsDone ? m_serverChildData.lessonsDone.ToString() : m_childData.lessonsDone.ToString());

		// Now structure the list
		wordEntries = string.Empty;
		counter = 0;
		
		Utils.LogError("server saveId: " + m_serverChildData.saveId + ", child saveId: " + m_childData.saveId);
		// If the save ids are the same or this is the first time created, just use the local data
		List<ScoreSheet> mergedScoreSheets;
		// Local sheets are used as they are when the server copy has no saveId and no server data
		// exists, or when both saveIds match.
		if((m_serverChildData.saveId == string.Empty && !m_serverDataExists)
			|| m_serverChildData.saveId == m_childData.saveId) {
			mergedScoreSheets = new List<ScoreSheet>(m_childData.scoreSheets);
		}
		// Otherwise, aggregate the scores of the duplicates
		else {
			string aggregateLog = string.Empty;
			// Each local sheet is matched to a server sheet by word, curriculum and family. A
			// match adds the local counts into the server sheet in place; otherwise the local
			// sheet is appended. Example: local cat with 2 correct and 1 incorrect, plus server
			// cat with 3 and 0, gives 5 and 1.
			for(int i=0; i<m_childData.scoreSheets.Count; i++) {
				int index = m_serverChildData.scoreSheets.FindIndex(delegate(ScoreSheet sheet) {
					return sheet.word == m_childData.scoreSheets[i].word
					&& sheet.curriculum == m_childData.scoreSheets[i].curriculum
					&& sheet.family == m_childData.scoreSheets[i].family;
				});

				if(index >= 0) {
					m_serverChildData.scoreSheets[index].correct += m_childData.scoreSheets[i].correct;
					m_serverChildData.scoreSheets[index].incorrect += m_childData.scoreSheets[i].incorrect;
					aggregateLog += m_childData.scoreSheets[i].word + 
									" aggregated! Correct changes from " + m_childData.scoreSheets[i].correct + 
									" to " + m_serverChildData.scoreSheets[index].correct +
									",incorrect changes from " + m_childData.scoreSheets[i].incorrect +
									" to " + m_serverChildData.scoreSheets[index].incorrect +
									"\n";
				}
				else {
					m_serverChildData.scoreSheets.Add(m_childData.scoreSheets[i]);
					aggregateLog += m_childData.scoreSheets[i].word + " added with correct score of " + m_childData.scoreSheets[i].correct +
									" and incorrect score of " + m_childData.scoreSheets[i].incorrect + "\n";
				}
			}
			Utils.Log(aggregateLog);
			mergedScoreSheets = new List<ScoreSheet>(m_serverChildData.scoreSheets);
		}

		// Remove empty score sheets
		mergedScoreSheets.RemoveAll(delegate(ScoreSheet sheet) {
			return sheet.correct == 0 && sheet.incorrect == 0;
		});
		
		// The merged list becomes the local list, so m_childData matches what is written.
		m_childData.scoreSheets = new List<ScoreSheet>(mergedScoreSheets);

		// Entries are renumbered from wordEntry0 in list order, so removed sheets leave no gap for
		// the loader.
		for(int i=0; i<mergedScoreSheets.Count; i++) {
			string[] keysArray = new string[] {
				CHILD_JSON_WORD_KEY,
				CHILD_JSON_CURRICULUM_KEY,
				CHILD_JSON_FAMILY_KEY,
				CHILD_JSON_SCORE_KEY,
				CHILD_JSON_CORRECT_KEY,
				CHILD_JSON_INCORRECT_KEY
			};

			string[] valuesArray = new string[] {
				mergedScoreSheets[i].word,
				mergedScoreSheets[i].curriculum,
				mergedScoreSheets[i].family,
				mergedScoreSheets[i].score.ToString(),
				mergedScoreSheets[i].correct.ToString(),
				mergedScoreSheets[i].incorrect.ToString()
			};

			wordEntries += JSONCreator(CHILD_JSON_WORD_ENTRY_KEY + counter, keysArray, valuesArray);
			// A comma follows every entry but the last.
			if(mergedScoreSheets.IndexOf(mergedScoreSheets[i]) != mergedScoreSheets.Count-1) {
				wordEntries += ",\n";
			}

			counter++;
		}

		result += ",\n" + JSONDictionaryLineCreator(CHILD_JSON_WORDS_KEY, wordEntries);

		result += "}";

		Utils.Log("SaveChildData: saving child data:\n");
		// The JSON is logged in batches of 50 segments, split at ",\n", which is the separator
		// this method writes between fields and between entries.
		string[] newlineSplitter = result.Split(new string[] {
					",\n"
				}, StringSplitOptions.None);
		string log = string.Empty;
		counter = 0;
		for(int i=0; i<newlineSplitter.Length; i++) {
			log += newlineSplitter[i] + ",\n";
			counter++;
			if(counter >= 50) {
				Utils.Log(log);
				log = string.Empty;
				counter = 0;
			}
		}
		Utils.Log(log);

		StopChildDownloadTimer();			
		// The local path ends in UserData<childId>.bin, the same name ReloadChildData downloads.
		string filePath = SAVE_PATH + m_childData.childId + ".bin";
		string fileName = "UserData" + m_childData.childId + ".bin";
		File.WriteAllText(filePath, result.ToString());
		m_cachedChildData = result.ToString();
		// Read before the reload below, which marks server data as existing.
		bool serverDataExists = m_serverDataExists;
		// Re-reading the saved JSON makes it the new server copy, so the next save compares
		// against what was just written.
		LoadServerChildData(result, false);
		// With matching saveIds, the next save takes the local sheets without adding counts
		// together.
		m_serverChildData.saveId = m_childData.saveId;

		// A forced save, which comes from the retry timeout, uploads only when no server copy was
		// found; every normal save uploads.
		if(!p_forceSave || !serverDataExists) {
			m_interface.UploadFile(filePath);
		}

		// The first save after a child is selected starts InitChildData, restarting it if one is
		// already waiting.
		if(!m_childLoaded) {
			if(m_initChildDataCoroutine != null) {
				StopCoroutine(m_initChildDataCoroutine);
			}
			m_initChildDataCoroutine = StartCoroutine(InitChildData());
		}
	}

	/// <summary>
	/// Clears every field except childId, for a child with no local file.
	/// </summary>
	private void ResetChildData() {
		m_childData.saveId = string.Empty;
		m_childData.lastWordlistVersion = 0;
		m_childData.childLastUpdate = DateTime.UtcNow;
		m_childData.lastLesson = 0;
		m_childData.lastWord = string.Empty;
		m_childData.tutorialDone = false;
		m_childData.lessonsDone = false;
		m_childData.scoreSheets = new List<ScoreSheet>();
	}

	private void ResetV1p0Data() {
		m_v1p0LastLesson = string.Empty;
		m_v1p0LessonsDone = false;
		m_v1p0TutorialDone = false;
	}

	/// <summary>
	/// Handles a newly selected child. p_str must be JSON with a ChildInfo object carrying childId
	/// and, when no local file exists, childLevel. Per-child flags and the server copy are cleared
	/// before the download is requested, so its reply goes to LoadChildData.
	/// </summary>
	private void ReloadChildData(string p_str) {
		Utils.Log("ReloadChildData: CALLED");
		m_childLoaded = false;
		m_serverChildLoaded = false;
		m_serverDataExists = false;
		m_childDownloadHasTimedOut = false;

		m_serverChildData = new ChildData();
		m_cachedChildData = string.Empty;
		StopServerChildDownloadTimer();

		JsonData completeParsedJson = JsonMapper.ToObject(p_str);
		JsonData childInfoParsedJson = completeParsedJson["ChildInfo"];

		m_childData.childId = childInfoParsedJson[CHILD_JSON_CHILD_ID_KEY].ToString();
		string filePath = SAVE_PATH + m_childData.childId + ".bin";
		string fileName = "UserData" + m_childData.childId + ".bin";
		Utils.Log("ReloadChildData: path is " + filePath + ", filename is " + fileName);
		// With no local file the cache stays empty, so a failed load later makes a default
		// profile. Legacy progress is read from childLevel and PlayerPrefs for UpdateChildData to
		// apply.
		if(!File.Exists(filePath)) {
			Utils.Log("ReloadChildData: NO CHILD DATA EXISTS");
			m_cachedChildData = string.Empty;
			ResetChildData();

			// for www compatibility with bowling 1.0
			m_v1p0LastLesson = ConvertOldLessonToNew(childInfoParsedJson["childLevel"].ToString());
			// The PlayerPrefs keys are the childId followed by ":LessonsDone" or ":TutorialDone";
			// any nonzero value means true.
			m_v1p0LessonsDone = PlayerPrefs.GetInt(m_childData.childId + ":LessonsDone", 0) == 0 ? false : true;
			m_v1p0TutorialDone = PlayerPrefs.GetInt(m_childData.childId + ":TutorialDone", 0) == 0 ? false : true;
			Utils.LogError("Bowling 1.0 save data for " + 
							m_childData.childId + 
							":\nlastLesson old: " + childInfoParsedJson["childLevel"].ToString() + 
							"\nlastLesson new: " + m_v1p0LastLesson +
							"\nlessonsDone: " + m_v1p0LessonsDone +
							"\ntutorialDone: " + m_v1p0TutorialDone);
			m_interface.DownloadFile(fileName);			
		}
		else {
			string data = File.ReadAllText(filePath);
			m_cachedChildData = data;
			m_interface.DownloadFile(fileName);
			Utils.Log("ReloadChildData: HAS CHILD DATA:\n" + m_cachedChildData);
		}
	}

	/// <summary>
	/// Maps an old lesson number to a new one as a string. Example: "5" is above 3 and at most 6,
	/// so it gives "2". A lesson above 83, a non-numeric value or an empty value gives an empty
	/// string, which UpdateChildData treats as no legacy data.
	/// </summary>
	private string ConvertOldLessonToNew(string s) {
		Utils.LogError("Converting lesson '" + s + "'");
		try {
			int lesson = int.Parse(s);

			for(int i=0; i<m_v1p0OldToNewLessonBreakpoints.Length; i++) {
				if(lesson <= m_v1p0OldToNewLessonBreakpoints[i]) {
					return (string.Empty + (i + 1));
				}
			}
		}
		catch(Exception e) {
			Utils.LogError("ConvertOldLessonToNew: Error converting old lesson to new! Message: " + e.Message);
		}
		return string.Empty;
	}

	/// <summary>
	/// Starts fetching the server copy. It clears that copy, routes incoming downloads to
	/// LoadServerChildData, resets the attempt count and starts the retry coroutine before the
	/// first request.
	/// </summary>
	private void ReloadServerChildData(string p_childId) {
		Utils.Log("ReloadServerChildData: CALLED");
		string fileName = "UserData" + p_childId + ".bin";
		m_serverChildLoaded = false;
		m_serverChildDownloadHasTimedOut = false;
		m_serverChildData = new ChildData();
		m_serverDataExists = false;
		m_attemptingToDownloadServerChild = true;
		m_serverChildDownloadAttempts = 0;

		BeginServerChildDownloadTimer(fileName);
		m_interface.DownloadFile(fileName);
	}

	/// <summary>
	/// Default update: a higher server lastLesson still wins in the save.
	/// </summary>
	public void UpdateChildData(ChildData p_childData) {
		UpdateChildData(p_childData, false);
	}

	/// <summary>
	/// Copies progress from the game into m_childData and saves it when a childId is known. The
	/// saveId is always taken from p_childData, even when it is empty, and childLastUpdate is set
	/// to now.
	/// </summary>
	public void UpdateChildData(ChildData p_childData, bool p_forceUpdate) {
		Utils.Log("UpdateChildData: CALLED");
		Utils.Log("UpdateChildData: m_childId: " + m_childData.childId + ", p_childId: " + p_childData.childId);
		if(p_childData.childId != string.Empty) {
			m_childData.childId = p_childData.childId;
		}
		   m_childData.saveId = p_childData.saveId;
		m_childData.childLastUpdate = System.DateTime.UtcNow;
		m_childData.lastWordlistVersion = p_childData.lastWordlistVersion;

		// compatibility for if the child has Bowling 1.0 data
		if(m_v1p0LastLesson != null && m_v1p0LastLesson != string.Empty) {
			try {
				if(m_v1p0LastLesson == string.Empty) {
					m_v1p0LastLesson = "a";
				}
				m_childData.lastLesson = int.Parse(m_v1p0LastLesson);
				m_childData.lessonsDone = m_v1p0LessonsDone;
				m_childData.tutorialDone = m_v1p0TutorialDone;

				List<ScoreSheet> convertedScoreSheets = m_lessonManager.GetClearedScoreSheets(m_childData.lessonsDone ? -1 : m_childData.lastLesson);
				convertedScoreSheets.RemoveAll(delegate(ScoreSheet sheet) {
					return sheet.correct == 0 && sheet.incorrect == 0;
				});
				m_childData.scoreSheets = new List<ScoreSheet>(convertedScoreSheets);
			}
			catch(Exception e) {
				// If the legacy lesson text fails to parse, or LessonManager throws, the passed
				// data is used as in the normal branch.
				Utils.LogError("UpdateChildData: Error in attempting to use Bowling v1.0 child data! Message: " + e.Message);

				m_childData.lastLesson = p_childData.lastLesson;
				m_childData.lessonsDone = p_childData.lessonsDone;
				m_childData.tutorialDone = p_childData.tutorialDone;
				m_childData.scoreSheets = new List<ScoreSheet>(p_childData.scoreSheets);
			}
		}
		else {
			m_childData.lastLesson = p_childData.lastLesson;
			m_childData.lessonsDone = p_childData.lessonsDone;
			m_childData.tutorialDone = p_childData.tutorialDone;
			m_childData.scoreSheets = new List<ScoreSheet>(p_childData.scoreSheets);
		}
		m_childData.lastWord = p_childData.lastWord;

		// Legacy data is cleared here, so it is applied only on the first update after selection.
		ResetV1p0Data();

		if(m_childData.childId != string.Empty) {
			SaveChildData(false, p_forceUpdate);
		}
	}

	/// <summary>
	/// Polls once a second until the word list has loaded, then hands the child to LessonManager,
	/// so child data never reaches it before the word list.
	/// </summary>
	IEnumerator InitChildData() {
		while(!m_wordListLoaded) {
			yield return new WaitForSeconds(1);
		}

		Utils.Log("InitChildData: CALLED");
		m_childLoaded = true;
		m_lessonManager.InitializeChildData(m_childData);

		Utils.LogError("Child download complete!");
		StopChildDownloadTimer();
		if(OnChildDownloadSuccessEvent != null) {
			OnChildDownloadSuccessEvent();
		}
	}

	/// <summary>
	/// Follows LoadChildData for the word list, with the same fallback flags and the same
	/// newer-timestamp choice against the cache. A missing version key throws in the second try and
	/// ends in the default word list or an abort.
	/// </summary>
	private void LoadWordListData(string data, bool generateDefaultIfNull, bool loadCachedData) {
		Utils.Log("LoadWordListData: CALLED");

		JsonData completeParsedJson;
			
		try {
			if(data == string.Empty) {
				data = "a";
			}
			completeParsedJson = JsonMapper.ToObject(data);
		}
		catch(Exception e) {
			if(generateDefaultIfNull) {
				Utils.Log("LoadWordListData: Failed to convert wordlist data to json. Loading default wordlist. Message: " + e.Message);
				StopWordListDownloadTimer();
				m_lessonManager.LoadDefaultWordlist();
				return;
			}
			else {
				if(loadCachedData) {
					Utils.Log("LoadWordListData: Failed to convert wordlist data to json. generateDefaultIfNull is false, loadCachedData is true, loading cached data. Message: " + e.Message);
					StopWordListDownloadTimer();
					LoadWordListData(m_cachedWordListData, true, false);
					return;
				}

				Utils.Log("LoadWordListData: Failed to convert wordlist data to json. generateDefaultIfNull and loadCachedData are false, aborting function. Message: " + e.Message);
				return;
			}
		}

		try {
			// Base the WordListData's ID's off of it's own json, since it's already established
			m_version = int.Parse(completeParsedJson[WORDLIST_JSON_VERSION_KEY].ToString());

			// Check last update time versus cached data
			if(m_cachedWordListData != string.Empty) {
				JsonData cachedParsedJson = JsonMapper.ToObject(m_cachedWordListData);
				if(cachedParsedJson.Keys.Contains(WORDLIST_JSON_LAST_UPDATED_KEY)) {
					DateTime cachedData = DateTime.Parse(cachedParsedJson[WORDLIST_JSON_LAST_UPDATED_KEY].ToString());

					if(completeParsedJson.Keys.Contains(WORDLIST_JSON_LAST_UPDATED_KEY)) {
						DateTime downloadedData = DateTime.Parse(completeParsedJson[WORDLIST_JSON_LAST_UPDATED_KEY].ToString());

						if(cachedData > downloadedData) {
							// The cached data is newer
							Utils.Log("LoadWordListData: Offline wordlist data is latest! Replacing downloaded wordlist data with offline.");
							completeParsedJson = cachedParsedJson;
							m_version = int.Parse(completeParsedJson[WORDLIST_JSON_VERSION_KEY].ToString());
						}
						else {
							// The downloaded data is newer
							// (Or, in a very unlikely scenario, they're the same.)
							// In either case, continue with the main function
							Utils.Log("LoadWordListData: Downloaded wordlist data is latest! Using downloaded wordlist data over offline.");
						}
					}
				}
			}
		}
		catch(Exception e) {
			if(generateDefaultIfNull) {
				Utils.Log("LoadWordListData: 'data' is not a wordlist json! Loading default wordlist. Message: " + e.Message);
				StopWordListDownloadTimer();
				m_lessonManager.LoadDefaultWordlist();
				return;
			}
			else {
				Utils.Log("LoadWordListData: 'data' is not a wordlist json! generateDefaultIfNull is false, aborting function.");
				return;
			}
		}

		// ResetWordlistData zeroes m_version, so the parsed version is saved around it.
		int version = m_version;
		ResetWordlistData();
		m_version = version;
		
		StopWordListDownloadTimer();
		
		// m_wordListLastUpdate keeps the parsed time, while SaveWordlistData below writes the
		// current time instead.
		if(completeParsedJson.Keys.Contains(WORDLIST_JSON_LAST_UPDATED_KEY)) {
			m_wordListLastUpdate = DateTime.Parse(completeParsedJson[WORDLIST_JSON_LAST_UPDATED_KEY].ToString());
		}

		// Entries from wordEntry0 upward are appended to the freshly reset list. Fields missing
		// from an entry keep the previous entry's values, and reading stops at the first missing
		// index.
		if(completeParsedJson.Keys.Contains(WORDLIST_JSON_WORDS_KEY)) {
			JsonData wordsParsedJson = completeParsedJson[WORDLIST_JSON_WORDS_KEY];

			int i = 0;
			int lesson = 0;
			string word = string.Empty;
			string curriculum = string.Empty;
			string family = string.Empty;

			if(wordsParsedJson.Keys.Contains(WORDLIST_JSON_WORD_ENTRY_KEY + i)) {
				while(wordsParsedJson.Keys.Contains(WORDLIST_JSON_WORD_ENTRY_KEY + i)) {
					JsonData wordEntryParsedJson = wordsParsedJson[WORDLIST_JSON_WORD_ENTRY_KEY + i];
					if(wordEntryParsedJson.Keys.Contains(WORDLIST_JSON_WORD_KEY)) {
						word = wordEntryParsedJson[WORDLIST_JSON_WORD_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(WORDLIST_JSON_LESSON_KEY)) {
						lesson = int.Parse(wordEntryParsedJson[WORDLIST_JSON_LESSON_KEY].ToString());
					}

					if(wordEntryParsedJson.Keys.Contains(WORDLIST_JSON_CURRICULUM_KEY)) {
						curriculum = wordEntryParsedJson[WORDLIST_JSON_CURRICULUM_KEY].ToString();
					}

					if(wordEntryParsedJson.Keys.Contains(WORDLIST_JSON_FAMILY_KEY)) {
						family = wordEntryParsedJson[WORDLIST_JSON_FAMILY_KEY].ToString();
					}


					m_wordListEntries.Add(new WordList {
						word = word,
						lesson = lesson,
						curriculum = curriculum,
						family = family
					});
					i++;
				}
			}
		}

		// SaveWordlistData writes back, uploads and passes on to LessonManager every successful
		// load.
		SaveWordlistData();
	}

	/// <summary>
	/// Writes the version, the current UTC time and all entries as JSON, saves and caches it and
	/// uploads it. It then marks the list loaded, so a waiting InitChildData can go on, and
	/// initializes LessonManager.
	/// </summary>
	private void SaveWordlistData() {
		Utils.Log("SaveWordlistData: CALLED");
		string wordEntries = string.Empty;
		int counter = 0;

		string result = "{";
		result += JSONLineCreator(WORDLIST_JSON_VERSION_KEY, m_version.ToString());
		result += ",\n" + JSONLineCreator(WORDLIST_JSON_LAST_UPDATED_KEY, System.DateTime.UtcNow.ToString());
		// Now structure the list
		for(int i=0; i<m_wordListEntries.Count; i++) {
			string[] keysArray = new string[] {
				WORDLIST_JSON_WORD_KEY,
				WORDLIST_JSON_LESSON_KEY,
				WORDLIST_JSON_CURRICULUM_KEY,
				WORDLIST_JSON_FAMILY_KEY
			};

			string[] valuesArray = new string[] {
				m_wordListEntries[i].word,
				m_wordListEntries[i].lesson.ToString(),
				m_wordListEntries[i].curriculum,
				m_wordListEntries[i].family
			};

			wordEntries += JSONCreator(WORDLIST_JSON_WORD_ENTRY_KEY + counter, keysArray, valuesArray);
			// A comma follows every entry but the last.
			if(m_wordListEntries.IndexOf(m_wordListEntries[i]) != m_wordListEntries.Count-1) {
				wordEntries += ",\n";
			}

			counter++;
		}

		result += ",\n" + JSONDictionaryLineCreator(WORDLIST_JSON_WORDS_KEY, wordEntries);

		result += "}";

		Utils.Log("SaveWordlistData: saving wordlist data:\n");
		string[] newlineSplitter = result.Split(new string[] {
					",\n"
				}, StringSplitOptions.None);
		string log = string.Empty;
		counter = 0;
		for(int i=0; i<newlineSplitter.Length; i++) {
			log += newlineSplitter[i] + ",\n";
			counter++;
			if(counter >= 50) {
				Utils.Log(log);
				log = string.Empty;
				counter = 0;
			}
		}
		Utils.Log(log);
		StopWordListDownloadTimer();
		string filePath = SAVE_PATH + WORDLIST_DATA;
		File.WriteAllText(filePath, result.ToString());
		m_cachedWordListData = result.ToString();
		m_interface.UploadFile(filePath);

		// InitChildData polls this flag, so it must be set for any child hand-off to happen.
		m_wordListLoaded = true;
		m_lessonManager.InitializeWordlistData(m_version, m_wordListEntries);

		Utils.LogError("Word list download complete!");
		if(OnWordListDownloadSuccessEvent != null) {
			OnWordListDownloadSuccessEvent();
		}
	}

	/// <summary>
	/// Used before a fresh parse and when no local word-list file exists.
	/// </summary>
	private void ResetWordlistData() {
		m_version = 0;
		m_wordListLastUpdate = System.DateTime.UtcNow;
		m_wordListEntries = new List<WordList>();
	}

	/// <summary>
	/// Replaces the word list with a new list holding p_wordEntries and saves it; the list object
	/// passed in is not kept.
	/// </summary>
	public void UpdateWordlistData(int p_version, List<WordList> p_wordEntries) {
		Utils.Log("UpdateWordlistData: CALLED. " + p_wordEntries.Count + " entries.");
		m_version = p_version;
		m_wordListLastUpdate = System.DateTime.UtcNow;
		m_wordListEntries = new List<WordList>(p_wordEntries);

		SaveWordlistData();
	}

	/// <summary>
	/// Restarts the child timeout; ReloadChildData does not start it.
	/// </summary>
	public void BeginChildDownloadTimer() {
		StopChildDownloadTimer();
		m_childDownloadCoroutine = StartCoroutine(ChildDownloadTimer(m_childDownloadTimer));
	}
	
	/// <summary>
	/// Clears the timed-out flag as well as stopping the coroutine, so after any load path that
	/// calls this, CheckDownloadedFile again passes downloads to LoadChildData.
	/// </summary>
	private void StopChildDownloadTimer() {
		Utils.Log("StopChildDownloadTimer: attempting to stop timer");
		m_childDownloadHasTimedOut = false;
		if(m_childDownloadCoroutine != null) {
			Utils.Log("StopChildDownloadTimer: timer stopped");
			StopCoroutine(m_childDownloadCoroutine);
		}
	}
	
	/// <summary>
	/// After p_timer seconds, runs LoadChildData on empty input. With no cache and a known childId
	/// this makes a default profile; with a cache it loads the cached text.
	/// </summary>
	IEnumerator ChildDownloadTimer(float p_timer) {
		Utils.Log("ChildDownloadTimer: starting timer");
		yield return new WaitForSeconds(p_timer);
		Utils.LogError("Child download timeout!");
		m_childDownloadHasTimedOut = true;
		LoadChildData(string.Empty, m_cachedChildData == string.Empty ? true : false, true);
		
		if(OnChildDownloadTimeoutEvent != null) {
			OnChildDownloadTimeoutEvent();
		}
	}

	
	/// <summary>
	/// Restarts the retry coroutine for the given remote file name.
	/// </summary>
	private void BeginServerChildDownloadTimer(string p_filename) {
		StopServerChildDownloadTimer();
		m_serverChildDownloadCoroutine = StartCoroutine(ServerChildDownloadTimer(m_serverChildDownloadTimer, p_filename));
	}
	
	private void StopServerChildDownloadTimer() {
		Utils.Log("StopServerChildDownloadTimer: attempting to stop timer");
		m_serverChildDownloadHasTimedOut = false;
		// Clearing this flag sends later downloads back to the child and word-list loaders.
		m_attemptingToDownloadServerChild = false;
		if(m_serverChildDownloadCoroutine != null) {
			Utils.Log("StopServerChildDownloadTimer: timer stopped");
			StopCoroutine(m_serverChildDownloadCoroutine);
		}
	}
	
	/// <summary>
	/// Re-requests the file after each wait until the attempt limit is reached, then gives up. A
	/// successful LoadServerChildData stops this coroutine first.
	/// </summary>
	IEnumerator ServerChildDownloadTimer(float p_timer, string p_filename) {
		Utils.Log("ServerChildDownloadTimer: starting timer");
		m_attemptingToDownloadServerChild = true;
		while(m_serverChildDownloadAttempts < m_serverChildDownloadAttemptsMax) {
			yield return new WaitForSeconds(p_timer);
			Utils.LogError("Server child download timeout! Attempt " + m_serverChildDownloadAttempts);
			m_serverChildDownloadAttempts++;
			m_interface.DownloadFile(p_filename);
		}
		
		m_serverChildDownloadHasTimedOut = true;
		Utils.LogError("Server child download total timeout! Server data is now set to null.");
		// The server copy is cleared and the save forced. Local progress is still written, and
		// because no server data exists it is also uploaded.
		m_serverChildData = new ChildData();
		m_attemptingToDownloadServerChild = false;
		SaveChildData(true, false);
			if(OnServerChildDownloadTimeoutEvent != null) {
			OnServerChildDownloadTimeoutEvent();
		}
	}

	/// <summary>
	/// Restarts the 2-second word-list timeout.
	/// </summary>
	private void BeginWordListDownloadTimer() {
		StopWordListDownloadTimer();
		m_wordListDownloadCoroutine = StartCoroutine(WordListDownloadTimer(m_wordListDownloadTimer));
	}
	
	private void StopWordListDownloadTimer() {
		Utils.Log("StopWordListDownloadTimer: attempting to stop timer");
		m_wordListDownloadHasTimedOut = false;
		if(m_wordListDownloadCoroutine != null) {
			Utils.Log("StopWordListDownloadTimer: timer stopped");
			StopCoroutine(m_wordListDownloadCoroutine);
		}
	}
	
	/// <summary>
	/// After p_timer seconds, runs LoadWordListData on empty input. With no cache this loads the
	/// default word list; with a cache it loads the cached text.
	/// </summary>
	IEnumerator WordListDownloadTimer(float p_timer) {
		Utils.Log("WordListDownloadTimer: starting timer");
		yield return new WaitForSeconds(p_timer);
		Utils.LogError("Word list download timeout!");
		m_wordListDownloadHasTimedOut = true;
		LoadWordListData(string.Empty, m_cachedWordListData == string.Empty ? true : false, true);

		if(OnWordListDownloadTimeoutEvent != null) {
			OnWordListDownloadTimeoutEvent();
		}
	}

	/// <summary>
	/// Routes each download by state. While a server fetch is active, it goes to the server-copy
	/// loader; otherwise it goes to both the child and word-list loaders, each of which rejects
	/// JSON lacking its own ID or version key. A loader is skipped while its timeout flag is set.
	/// </summary>
	private void CheckDownloadedFile(byte[] p_str) {
		string result = Encoding.UTF8.GetString(p_str);
		Utils.Log("CheckDownloadedFile: DOWNLOADED FILE: "+result);

		if(m_attemptingToDownloadServerChild) {
			LoadServerChildData(result, true);
		}
		else {
			if(!m_childDownloadHasTimedOut) {
				// The cache decides the fallback: with no cache a failed parse creates the
				// default, and with one the cached text is loaded.
				LoadChildData(result, m_cachedChildData == string.Empty ? true : false, true);
			}

			if(!m_wordListDownloadHasTimedOut) {
				LoadWordListData(result, m_cachedWordListData == string.Empty ? true : false, true);
			}
		}
	}

	/// <summary>
	/// Upload replies are only logged.
	/// </summary>
	private void CheckUploadStatus(byte[] p_str) {
		string parseStr = Encoding.UTF8.GetString(p_str);
		Utils.Log("CheckUploadStatus: "+parseStr);
	}

	/// <summary>
	/// Reads the local word list into the cache if it exists, then always requests the remote one;
	/// the download's reply is handled by LoadWordListData.
	/// </summary>
	private void ReloadWordListData() {
		Utils.Log("ReloadWordListData: CALLED");
		m_wordListLoaded = false;
		m_wordListDownloadHasTimedOut = false;
		string filePath = SAVE_PATH + WORDLIST_DATA;
		string fileName = "UserData" + WORDLIST_DATA;
		Utils.Log("ReloadWordListData: path is " + filePath + ", filename is " + fileName);
		if(!File.Exists(filePath)) {
			Utils.Log("ReloadWordListData: NO WORDLIST DATA EXISTS");
			m_cachedWordListData = string.Empty;
			m_wordListLoaded = false;
			ResetWordlistData();
			m_interface.DownloadFile(fileName);
		}
		else {
			Utils.Log("ReloadWordListData: HAS WORDLIST DATA");
			string data = File.ReadAllText(filePath);
			m_cachedWordListData = data;
			m_interface.DownloadFile(fileName);
		}
	}

	/// <summary>
	/// Writes "key":"value" with both as JSON strings and no escaping, so values must not contain
	/// quotes or backslashes for the output to parse.
	/// </summary>
	string JSONLineCreator(string p_key, string p_value) {
		string lineWriteOut = string.Empty;
		lineWriteOut += "\"" + p_key + "\":\"" + p_value + "\"";
		return lineWriteOut;
	}

	/// <summary>
	/// Writes "key":{value}; p_value must already be comma-separated members.
	/// </summary>
	string JSONDictionaryLineCreator(string p_key, string p_value) {
		string lineWriteOut = string.Empty;
		lineWriteOut += "\"" + p_key + "\":{" + p_value + "}"; 
		return lineWriteOut;
	}

	/// <summary>
	/// Writes "root":{"k0":"v0","k1":"v1"}, pairing keys and values by index. Mismatched lengths
	/// give null, which string concatenation adds as nothing.
	/// </summary>
	string JSONCreator(string p_strRootKey, string[] p_keys, string[] p_values) {
		string lineWriteOut = string.Empty;

		if(p_keys.Length != p_values.Length) {
			return null;
		}

		lineWriteOut += "\"" + p_strRootKey + "\":{";
		for(int i=0; i<p_keys.Length; i++) {
			lineWriteOut += "\"" + p_keys[i] + "\":\""+p_values[i]+"\"";
			if(i != p_keys.Length-1) {
				lineWriteOut += ",";
			}
		}
		lineWriteOut += "}";
		return lineWriteOut;
	}

	/// <summary>
	/// Produces the same layout as JSONCreator from a dictionary, in its enumeration order; a null
	/// dictionary gives an empty string.
	/// </summary>
	string DictionaryJSONCreator(string p_strRootKey, Dictionary<string, string> p_dict) {
		string lineWriteOut = string.Empty;

		if(p_dict == null) {
			return string.Empty;
		}

		lineWriteOut += "\"" + p_strRootKey + "\":{";
		int i = 0;
		foreach(KeyValuePair<string, string> kvp in p_dict) {
			lineWriteOut += "\"" + kvp.Key + "\":\""+kvp.Value+"\"";
			if(i != p_dict.Count-1) {
				lineWriteOut += ",";
			}
			i++;
		}
		lineWriteOut += "}";
		return lineWriteOut;
	}
}
