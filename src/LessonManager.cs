/*
 * Runs a spelling game's lesson flow. It loads a word list, orders the words into numbered lessons
 * grouped in three steps, grades each board state against the expected word, and keeps one score
 * sheet per word that it sends out through ServerAccess. Awake loads the list and builds the
 * sheets; Start or InitializeChildData then calls Initialize, which loads a lesson through
 * NextLesson and picks a first word through NextWord. Each board change goes through
 * boardStateChanged, which grades slots in howToContinueForWord, counts strikes and, once the word
 * is spelled, scores it and adds failed words to the supplementary and step lessons. At a lesson's
 * end, NextWord and moveToNextLevel choose among those extra lessons, a zero-points lesson and the
 * next lesson number, with an 80% pass check before moving from step 1 to 2 and from step 2 to 3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LessonManager : MonoBehaviour
{
	/// <summary>
	/// Lessons below 7 form step 1 (easy), 7 to 11 form step 2 (medium) and 12 to 16 form step 3
	/// (hard); lesson 0 holds family review words and custom words.
	/// </summary>
	public const int START_LVL_MEDIUM = 7;
	public const int START_LVL_HARD = 12;
	public const int END_LVL_HARD = 16;

	#region PRIVATE VARIABLES
	/// <summary>
	/// Master list of every playable word; Awake, InitializeWordlistData and AssignPrivateWords
	/// rebuild or change it, and each lesson is built by filtering it by lesson number.
	/// </summary>
	public List<WordList> words = new List<WordList>();
	/// <summary>
	/// Words of the lesson being played, in play order; currentWordIndex points into it.
	/// </summary>
	List<WordList> currentLesson = new List<WordList>();
	/// <summary>
	/// Failed words, each with one random family partner, played once after the normal lesson ends.
	/// </summary>
	List<WordList> supplementaryLesson = new List<WordList>();
	/// <summary>
	/// Distinct failed words, seeded from earlier failures or failed again during the supplementary
	/// lesson; it is replayed when a step's pass check fails, and a word leaves it when scored
	/// correct.
	/// </summary>
	List<WordList> stepLesson = new List<WordList>();
	/// <summary>
	/// Distinct family names outside the "rhyme" curriculum; they are matched as substrings against
	/// words to give them phonics.
	/// </summary>
	List<string> phonics = new List<string>();
	/// <summary>
	/// One sheet per distinct word/curriculum/family triple; every lookup matches on all three
	/// fields.
	/// </summary>
	List<ScoreSheet> scoreSheets = new List<ScoreSheet>();

	WordList currentWord;
	ScoreSheet currentScoreSheet;

	/// <summary>
	/// True once the current word is spelled correctly; while it is set, an empty board returns
	/// NoChange states without grading, so clearing the board between words records nothing.
	/// </summary>
	bool endRound = true;

	/// <summary>
	/// -1 means no word has been shown yet, so the next NextWord call lands on index 0 or on the
	/// saved last word.
	/// </summary>
	int currentWordIndex = -1;
	/// <summary>
	/// Eight spaces, one per board slot; howToContinueForWord indexes positions 0 to 7 of these
	/// strings.
	/// </summary>
	string latestAttemptedWord = "        ";
	string previouslyAttemptedWord = "        ";
	string latestExpectedWord = "        ";
	int timeRemaining = -1; // value of -1 means the timer is not running

	System.Random random;

	/// <summary>
	/// Strike counts for the current word, reset by ResetWordVariables and compared with the
	/// thresholds when the word is completed.
	/// </summary>
	int strikeIncLetter;
	int strikeIncPosition;
	int strikeOrientation;
	bool strikeTimer;
	/// <summary>
	/// Strike counts at which a finished word is scored incorrect, set per step in NextLesson:
	/// 3/4/2 (letter/position/orientation) for step 1, 2/3/2 for step 2 and 1/1/1 for step 3.
	/// </summary>
	int thresholdIncLetter;
	int thresholdIncPosition;
	int thresholdOrientation;

	bool playingSupplementaryLesson;
	/// <summary>
	/// While set, NextLesson keeps the zero-points or step lesson already in currentLesson instead
	/// of loading the lesson's own words.
	/// </summary>
	bool playingZeroPtsLesson;
	/// <summary>
	/// Cursor into the custom words; InsertCustomWords continues from it across lessons and wraps
	/// it to 0 once all of them were inserted.
	/// </summary>
	int customWordsPlayed;
	/// <summary>
	/// Step chosen through GoToStep; after all lessons are done, NextLesson cycles random lessons
	/// within that step, or across all 16 lessons while it is -1.
	/// </summary>
	int selectedStep = -1;

	/// <summary>
	/// Set at the end of NextLesson's normal path; UpdateChildData saves nothing until then.
	/// </summary>
	bool lessonManagerIsInitialized;
	#endregion

	#region PUBLIC VARIABLES
	/// <summary>
	/// Each slot holds the expected-word index its misplaced letter was matched to, or -1; the
	/// matching loop skips indices already claimed, so two board letters never claim the same
	/// expected letter.
	/// </summary>
	public int[] correctPositions = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };	// for deciding when to show words above/below sprites
	public int pendingCount;
	public string letter;
	public int currentLessonNumber;

	// Data Save 
	string childId = string.Empty;
	string saveId = string.Empty;
	int wordlistVersion = -1;
	string lastWord = string.Empty;
	bool tutorialDone = false;
	bool lessonsDone = false;
	/// <summary>
	/// When true, the next NextLesson call drops words that already have any correct or incorrect
	/// count and then clears the flag; only InitializeChildData sets it.
	/// </summary>
	bool removeAlreadyEncounteredWords;
	/// <summary>
	/// True only while GoToStep runs; it turns GoToLesson's save into a forced update.
	/// </summary>
	bool switchedStep = false;
	public bool islettersFallDown = false;
	#endregion

	#region UI VARIABLES
	[SerializeField]
	RenterelInterface m_interface;
	[SerializeField]
	MainGameManager m_mainGameManager;
	[SerializeField]
	UIFlowManager UIManager;
	[SerializeField]
	private ServerAccess m_serverAccess = null;

	public Text strikeCounter;
	string strikeCountersText;
	#endregion

	/// <summary>
	/// Unity calls Awake before Start, so the word list is already loaded here.
	/// </summary>
	void Start()
	{
		Initialize("1");
	}

	/// <summary>
	/// Rebuilds the strike debug text every frame; it reads currentWord and currentScoreSheet,
	/// which Initialize sets through NextWord.
	/// </summary>
	void Update()
	{
		strikeCountersText = "Incorrect Letter: " + strikeIncLetter + " / " + thresholdIncLetter + "\n" +
							 "Incorrect Position: " + strikeIncPosition + " / " + thresholdIncPosition + "\n" +
							 "Incorrect Orientation: " + strikeOrientation + " / " + thresholdOrientation;

		// The timer line appears only for step 3 words.
		if(currentWord.lesson >= START_LVL_HARD)
		{
			strikeCountersText += "\nTimer: " + timeRemaining;
		}

		if(currentScoreSheet.score)
		{
			strikeCountersText += "\nWord considered Correct!";
		}
		else if(!currentScoreSheet.score)
		{
			strikeCountersText += "\nWord considered Incorrect!";
		}

		strikeCounter.text = strikeCountersText;
	}

	/// <summary>
	/// Loads the bundled CSV word list. Each row's word is upper-cased so it compares directly with
	/// board letters and sheets, the lesson is cast from the parsed value, and every word starts
	/// enabled with an empty phonics list.
	/// </summary>
	void Awake()
	{
		List<Dictionary<string, object>> listWords = CSVReader.Read("WordsList/WordList");
		words.Clear();

		for (int i = 0; i < listWords.Count; i++)
		{
			words.Add(new WordList
			{
				word = listWords[i]["word"].ToString().ToUpper(),
				lesson = (int)listWords[i]["lesson"],
				curriculum = listWords[i]["curriculum"].ToString(),
				family = listWords[i]["family"].ToString(),
				phonics = new List<string>(),
				isEnabled = true
			});
		}

		PopulatePhonicsList();
		// Score sheets are rebuilt from the new list, so any loaded progress is dropped here;
		// InitializeChildData reapplies it.
		ClearScoreSheets();
	}

	/// <summary>
	/// Picks the starting lesson and the first word. A null lesson, "0", or text that int.Parse
	/// rejects all fall back to lesson 1; for example "abc" throws a FormatException, which is
	/// caught.
	/// </summary>
	public void Initialize(string lesson)
	{
		random = new System.Random();
		selectedStep = -1;

		if (lesson != null && lesson != "0")
		{
			try
			{
				NextLesson(int.Parse(lesson));
			}
			catch (Exception) { NextLesson(1); }
		}
		else { NextLesson(1); }

		// NextWord advances from currentWordIndex, so it lands on the lesson's first word only
		// while the index is -1 (its startup value, also set by InitializeChildData), unless a
		// saved last word takes priority.
		currentWord = NextWord();
		UpdateChildData();
		Reset();
	}

	public void Reset()
	{
		endRound = false;
		latestAttemptedWord = "        ";
		previouslyAttemptedWord = "        ";
		latestExpectedWord = "        "; 
	}

	//* INITIALIZE CHILD DATA USING SERVER OR LOCAL DATA * /
	public void InitializeChildData(ChildData p_child)
	{
		// Initialize Child Data
		childId = p_child.childId;
		saveId = p_child.saveId;

		// Apply scoreSheets
		ClearScoreSheets();
		// Saved progress is copied onto fresh sheets by matching word, curriculum and family, so
		// saved sheets for words no longer in the list are dropped and new words start at zero.
		for (int i = 0; i < words.Count; i++)
		{
			int index = p_child.scoreSheets.FindIndex(sheet => sheet.word == words[i].word && sheet.curriculum == words[i].curriculum && sheet.family == words[i].family);
			if (index >= 0)
			{
				int index2 = scoreSheets.FindIndex(sheet => sheet.word == words[i].word && sheet.curriculum == words[i].curriculum && sheet.family == words[i].family);
				scoreSheets[index2].score = p_child.scoreSheets[index].score;
				scoreSheets[index2].correct = p_child.scoreSheets[index].correct;
				scoreSheets[index2].incorrect = p_child.scoreSheets[index].incorrect;
			}
		}

		// The saved resume word is used only when it was saved against the same word list version;
		// otherwise play starts at the lesson's beginning.
		if (wordlistVersion == p_child.lastWordlistVersion)
		{
			lastWord = p_child.lastWord;
		}

		// Apply tutorial and lessons done
		tutorialDone = p_child.tutorialDone;
		lessonsDone = p_child.lessonsDone;

		// Generate lessons based on child's scoresheets
		playingSupplementaryLesson = false;
		// The extra lessons are rebuilt from the restored sheets once Initialize reaches
		// NextLesson.
		ResetStepLesson();
		ResetSupplementaryLesson();
		currentWordIndex = -1; // to be able to get your last word
		removeAlreadyEncounteredWords = true;
		// Starts at the saved lesson and drops words already attempted there, because
		// removeAlreadyEncounteredWords was just set.
		Initialize(p_child.lastLesson.ToString());
	}

	//* INITIALIZE WORDLIST DATA USING SERVER OR LOCAL DATA * /
	public void InitializeWordlistData(int p_version, List<WordList> p_wordEntries)
	{
		List<WordList> items = new List<WordList>();
		items.AddRange(p_wordEntries);

		// Only a strictly newer version replaces the list; equal or older versions are ignored.
		// Score sheets are not rebuilt here, so words new to this list have no sheet until
		// ClearScoreSheets runs.
		if (wordlistVersion < p_version)
		{
			// Server contains new Wordlist Version

			// Apply wordlist
			wordlistVersion = p_version;

			// Entries are copied into new WordList objects with upper-cased words and fresh
			// phonics lists, so the phonics filled in afterwards go onto these copies.
			words.Clear();
			for (int i = 0; i < items.Count; i++)
			{
				words.Add(new WordList
				{
					word = items[i].word.ToUpper(),
					lesson = items[i].lesson,
					curriculum = items[i].curriculum,
					family = items[i].family,
					phonics = new List<string>(),
					isEnabled = true
				});
			}
			PopulatePhonicsList();
		}
	}

	//* UPDATE DEFAULT CHILD DATA * /
	public void LoadDefaultChild(string p_childId)
	{
		// Builds zeroed sheets for the current list and sends a new child record that starts at
		// lesson 1, with no last word and with neither the tutorial nor the lessons done.
		ClearScoreSheets();
		Utils.Log("LoadDefaultChild: pChildId: " + p_childId);
		m_serverAccess.UpdateChildData(new ChildData(p_childId, Utilities.GetUniqueKey(), DateTime.UtcNow, wordlistVersion, 1, string.Empty, false, false, scoreSheets));
	}

	//* UPDATE DEFAULT WORD LIST * /
	public void LoadDefaultWordlist()
	{
		// Clear words and reload from local source
		Awake();

		Utils.Log("LoadDefaultWordlist: word list contains " + words.Count + " entries.");
		// Awake has reloaded the bundled CSV and reset every score sheet before this; the list is
		// sent with version 0.
		m_serverAccess.UpdateWordlistData(0, words);
	}

	/// <summary>
	/// Grades each board slot against the expected word and returns one ContinueState per slot. A
	/// first pass fills slots whose letter can no longer be placed and marks exact matches; a
	/// second pass labels each remaining slot as upside down, misplaced, wrong, removed or
	/// unchanged. Strike counters rise only when p_shouldRecordStats is set. Example on a fresh
	/// board: expected "CAT", board "TAC"; A is AllClear, T matches expected index 2 and C matches
	/// index 0, so both are IncorrectPosition, and the five blank slots stay NoChange.
	/// </summary>
	private ContinueState[] howToContinueForWord(string p_onBoardWord, string p_expectedWord, ref bool[] p_shouldIgnoreSlot, bool p_shouldRecordStats, out string p_adjustedLatestWord)	// also sets GREEN / RED / BLACK colors on the board.
	{
		// Underscores count as blanks only for this emptiness test; the grading below compares
		// spaces alone.
		string onBoardWordTrimmed = p_onBoardWord.Trim(new char[] { ' ', '_' });		// "trim" means remove whitespaces from start and end of the string. " AB " => "AB".
		int trimmedLength = onBoardWordTrimmed.Length;
		// The board string is expected to hold eight slots, matching correctPositions and the
		// eight entries logged below.
		ContinueState[] continueStates = new ContinueState[p_onBoardWord.Length];
		bool[] ignoreState = new bool[p_onBoardWord.Length];
		p_adjustedLatestWord = null;

		// initially, assume that every tile is still empty. black or nothing colored to the sprite.
		for (int i = 0; i < continueStates.Length; i++)
		{
			continueStates[i] = ContinueState.NoChange;		// no correct placements yet.
			correctPositions[i] = -1;
			ignoreState[i] = false;
		}

		// After a correct word, a board that was emptied between words returns here without
		// touching the strikes or the board tracking.
		if (endRound && trimmedLength == 0)
		{
			Utils.Log("NEW Continue State 0: " + continueStates[0] + "\n" +
				"NEW Continue State 1: " + continueStates[1] + "\n" +
				"NEW Continue State 2: " + continueStates[2] + "\n" +
				"NEW Continue State 3: " + continueStates[3] + "\n" +
				"NEW Continue State 4: " + continueStates[4] + "\n" +
				"NEW Continue State 5: " + continueStates[5] + "\n" +
				"NEW Continue State 6: " + continueStates[6] + "\n" +
				"NEW Continue State 7: " + continueStates[7]);
			previouslyAttemptedWord = latestAttemptedWord;
			return continueStates;
		}

		// Both strings are padded to eight characters so that indexing by slot never runs past a
		// short word.
		latestAttemptedWord = p_onBoardWord;
		latestAttemptedWord = latestAttemptedWord.PadRight(8);
		latestExpectedWord = p_expectedWord;
		latestExpectedWord = latestExpectedWord.PadRight(8);

		// Rebuilds the letters still free: the full set minus one copy of each letter on the board
		// within the expected word's length. A W on the board also uses up an M, and an M uses up
		// a W.
		m_mainGameManager.m_currentAvailableLetters.Clear();
		m_mainGameManager.m_currentAvailableLetters.AddRange(m_mainGameManager.m_totalAvailableLetters);

		char onBoardChar;
		for (int cc = 0; cc < p_expectedWord.Trim().Length; cc++)
		{
			onBoardChar = latestAttemptedWord[cc];

			m_mainGameManager.m_currentAvailableLetters.Remove(onBoardChar);

			if (onBoardChar == 'W')
			{
				m_mainGameManager.m_currentAvailableLetters.Remove('M');
			}
			else if (onBoardChar == 'M')
			{
				m_mainGameManager.m_currentAvailableLetters.Remove('W');
			}
		}

		char onBoard, previous, expected;
		for (int cc = 0; cc < continueStates.Length; cc++)
		{
			onBoard = latestAttemptedWord[cc];
			previous = previouslyAttemptedWord[cc];
			expected = latestExpectedWord[cc];

			// A slot is filled automatically when it was already ignored, or when it is empty and
			// its expected letter has no free copy left. The expected letter is written into the
			// attempt, the slot is marked ignored for this call and for later calls through the
			// ref array, and p_adjustedLatestWord returns the corrected string.
			if (p_shouldIgnoreSlot[cc] || (onBoard == ' ' && expected != ' ' && !m_mainGameManager.m_currentAvailableLetters.Contains(expected)))
			{
				char[] newChars = latestAttemptedWord.ToCharArray();
				newChars[cc] = expected;
				latestAttemptedWord = new string(newChars);
				p_adjustedLatestWord = latestAttemptedWord;
				ignoreState[cc] = true;
				p_shouldIgnoreSlot[cc] = true;

				// An empty slot filled this way counts as correct; a slot that held a letter
				// becomes ExcessLetter, which boardStateChanged also accepts as correct.
				if (onBoard == ' ')
				{
					continueStates[cc] = ContinueState.AllClear;
				}
				else
				{
					continueStates[cc] = ContinueState.ExcessLetter;
				}
			}
			else if (onBoard != ' ' && (char.ToUpper(onBoard) == expected) && !char.IsLower(onBoard))
			{
				// An exact upright match is settled here so that the misplaced-letter search below
				// never claims this slot.
				continueStates[cc] = ContinueState.AllClear;
			}
		}

		// iterate through each letter of board
		for (int cc = 0; cc < continueStates.Length; cc++)
		{
			onBoard = latestAttemptedWord[cc];
			previous = previouslyAttemptedWord[cc];
			expected = latestExpectedWord[cc];

			// Ignored slots keep the state set in the first pass.
			if (p_shouldIgnoreSlot[cc])
			{
				continue;
			}

			if (onBoard != ' ' && !ignoreState[cc])
			{
				// for each letter on the board that is still not ' ',
				if (char.ToUpper(onBoard) == expected)	// if same letter as that in the same position in the exptected word
				{
					if (char.IsLower(onBoard))			// if 'upside down' letter
					{
						// Right letter in the wrong orientation counts only as an orientation
						// strike.
						continueStates[cc] = ContinueState.UpsideDownLetter;
						if (p_shouldRecordStats) strikeOrientation++;
					}
					else
					{
						continueStates[cc] = ContinueState.AllClear;
					}
				}
				else // if different letter at a position
				{
					bool existsAtOtherPosition = false;

					// Searches the expected word for the same letter at a slot that is not yet
					// correct, not claimed by another misplaced letter and not filled
					// automatically; the first such slot is claimed in correctPositions.
					for (int ee = 0; ee < latestExpectedWord.Length; ee++)
					{
						if (char.ToUpper(onBoard) == latestExpectedWord[ee] && continueStates[ee] != ContinueState.AllClear && !correctPositions.Contains(ee) && !ignoreState[ee])	// if the card letter can be found elsewhere in the expected word
						{
							continueStates[cc] = ContinueState.IncorrectPosition;
							correctPositions[cc] = ee;
							if (p_shouldRecordStats) strikeIncPosition++;
							existsAtOtherPosition = true;
							break;
						}
					}

					if (!existsAtOtherPosition)	// if the letter cannot be found in the expected word,
					{
						continueStates[cc] = ContinueState.IncorrectLetter;
						if (p_shouldRecordStats) strikeIncLetter++;
					}
					else
					{
						// A misplaced letter that is also upside down earns both a position strike
						// and an orientation strike.
						if (char.IsLower(onBoard) && p_shouldRecordStats) strikeOrientation++;
					}
				}
			}
			else if (onBoard == ' ' && previous != ' ')
			{
				// for each letter on the board that just changed to ' ',
				continueStates[cc] = ContinueState.RemovedLetter;
			}
			else
			{
				// for each unchanged ' ' letter on the board,
				continueStates[cc] = ContinueState.NoChange;
			}
		}

		Utils.Log("Board: \"" + p_onBoardWord + "\", Previous: \"" + previouslyAttemptedWord + "\", Expected: \"" + p_expectedWord + "\"\n" +
			"NEW Continue State 0: " + continueStates[0] + "\n" +
			"NEW Continue State 1: " + continueStates[1] + "\n" +
			"NEW Continue State 2: " + continueStates[2] + "\n" +
			"NEW Continue State 3: " + continueStates[3] + "\n" +
			"NEW Continue State 4: " + continueStates[4] + "\n" +
			"NEW Continue State 5: " + continueStates[5] + "\n" +
			"NEW Continue State 6: " + continueStates[6] + "\n" +
			"NEW Continue State 7: " + continueStates[7]);
		// Stores the graded attempt, including any automatic fills, so the next call can detect
		// removed letters.
		previouslyAttemptedWord = latestAttemptedWord;

		return continueStates;	// special return value, to be processed by MainGameManager to give feedbacks to the child (feedback text and sound).
	}

	/// <summary>
	/// Grades the board and, once the whole word is right, scores it. A word counts as right when
	/// every slot within the expected length is AllClear or ExcessLetter. When stats are recorded,
	/// reaching any one strike threshold scores the word incorrect. For example, three wrong
	/// letters in step 1 (threshold 3) fail the word, while two wrong letters and one upside-down
	/// letter stay under every step 1 threshold and score it correct.
	/// </summary>
	public ContinueState[] boardStateChanged(string p_onBoardWord, string p_expectedWord, ref bool[] p_shouldIgnoreSlot, bool p_shouldRecordStats, out string p_adjustedLatestWord)
	{
		Utils.Log("boardStateChanged() called.");

		ContinueState[] result = new ContinueState[8];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = ContinueState.NoChange;
		}

		result = howToContinueForWord(p_onBoardWord, p_expectedWord, ref p_shouldIgnoreSlot, p_shouldRecordStats, out p_adjustedLatestWord);
		bool wordCorrect = true; bool anyStrikes = false;

		for (int i = 0; i < result.Length; i++)
		{
			ContinueState state = result[i];
			// Any wrong, misplaced or upside-down slot counts as a strike for the timer check
			// below.
			if (state == ContinueState.IncorrectLetter || state == ContinueState.IncorrectPosition || state == ContinueState.UpsideDownLetter)
			{
				anyStrikes = true;
				break;
			}
		}
		for (int i = 0; i < p_expectedWord.Trim().Length; i++)
		{
			ContinueState state = result[i];

			if (state != ContinueState.AllClear && state != ContinueState.ExcessLetter)
			{
				wordCorrect = false; break;
			}
		}

		// With no strikes and an unfinished word, a running Timer invoke is cancelled and the
		// countdown is reset to -1, unless strikeTimer is set.
		if (!wordCorrect && !anyStrikes)
		{
			if (!strikeTimer)
			{
				CancelInvoke("Timer"); // cancel timer if previously correct, now incorrect
				timeRemaining = -1;
			}
		}
		else if (wordCorrect && p_expectedWord.Trim().Length >= currentWord.word.Length)
		{
			// Setting endRound makes later empty boards return early in howToContinueForWord.
			if (!endRound)
			{
				endRound = true;
			}

			if (p_shouldRecordStats)
			{
				// A failed word goes to the step lesson when it was failed during the
				// supplementary lesson; otherwise it goes into the supplementary lesson together
				// with one family partner.
				if (strikeIncLetter >= thresholdIncLetter || strikeIncPosition >= thresholdIncPosition || strikeOrientation >= thresholdOrientation)
				{
					Utils.LogError("Threshold reached! " + currentScoreSheet.word + " now has incorrect value of " + (currentScoreSheet.incorrect + 1));
					currentScoreSheet.incorrect++;
					currentScoreSheet.score = false;
					UpdateWordInWordlist(currentScoreSheet);

					if (playingSupplementaryLesson)
					{
						BuildStepLesson();
					}
					else
					{
						BuildSupplementaryLesson();
					}
				}
				else
				{
					Utils.LogError(currentScoreSheet.word + " now has correct value of " + (currentScoreSheet.correct + 1));
					currentScoreSheet.correct++;
					currentScoreSheet.score = true;
					// A word now passed leaves the step lesson, so a failed pass check no longer
					// replays it.
					RemoveFromStepLesson();
					UpdateWordInWordlist(currentScoreSheet);
				}
			}
		}
		return result;  // special return, to be processed by MainGameManager (if the childId has answered everything correct to us!)
	}

	/// <summary>
	/// Decides what follows a finished lesson. Pending supplementary words are played first, once.
	/// At lesson 6 or 11 the step's score is checked: correct sheets over the step's words and
	/// their lesson-0 family reviews must reach 80% of the step's own word count, truncated; for 7
	/// words that is 5 (7 × 0.8 = 5.6). Passing resets the extra lessons and moves on; failing
	/// replays the step lesson, or builds a zero-points lesson when that lesson is empty. Any other
	/// lesson simply advances.
	/// </summary>
	private void moveToNextLevel()
	{
		// A NullReferenceException anywhere below is caught and dropped, leaving whatever state
		// was set before it.
		try
		{
			if (!playingSupplementaryLesson && supplementaryLesson.Any())
			{
				currentLesson.Clear();
				currentLesson.AddRange(supplementaryLesson);
				playingSupplementaryLesson = true;
			}
			else
			{
				// The check applies only at the last lesson of step 1 and at the last lesson of
				// step 2.
				if (currentLessonNumber == START_LVL_MEDIUM - 1 || currentLessonNumber == START_LVL_HARD - 1)
				{
					int pointsForTheLevel = 0;
					int lvlMin = 0;
					int lvlMax = 0;
					Utils.Log("Attempting to move to next level. Calculating points for this level...");

					if (currentLessonNumber < START_LVL_MEDIUM)
					{
						lvlMin = 1;
						lvlMax = START_LVL_MEDIUM - 1;
					}
					else if (currentLessonNumber >= START_LVL_MEDIUM && currentLessonNumber < START_LVL_HARD)
					{
						lvlMin = START_LVL_MEDIUM;
						lvlMax = START_LVL_HARD - 1;
					}
					else
					{
						lvlMin = START_LVL_HARD;
						lvlMax = END_LVL_HARD;
					}

					List<WordList> originalLevelWords, appendLevelWords;
					// get all scoresheets of lesson
					List<ScoreSheet> result = GetLevelWords(lvlMin, lvlMax, out originalLevelWords, out appendLevelWords);
					pointsForTheLevel = result.Where(s => s.score).ToList().Count;
					Utils.LogError("moveToNextLevel: points required to move to next level: " + pointsForTheLevel + "/" + (int)(originalLevelWords.Count * 0.8));

					if (pointsForTheLevel >= (int)(originalLevelWords.Count * 0.8))
					{
						Utils.LogError("moveToNextLevel: proceeding to next level");
						playingZeroPtsLesson = false; playingSupplementaryLesson = false;
						ResetStepLesson();
						ResetSupplementaryLesson();
						NextLesson(currentLessonNumber + 1);
					}
					else
					{
						Utils.LogError("moveToNextLevel: proceeding to zero pts lesson");
						// use Step Lesson
						currentLesson.Clear();
						currentLesson.AddRange(stepLesson);

						// if step lesson failed to build
						if (currentLesson.Count == 0)
						{
							// One slot per missing point; for example, 7 words and 3 points give 4
							// words drawn without repeats from the step's words and their reviews.
							int pointCount = originalLevelWords.Count - pointsForTheLevel;
							originalLevelWords.AddRange(appendLevelWords);
							// build a new one
							BuildZeroPtsLesson(originalLevelWords, pointCount);
						}

						// The flag stops NextLesson from replacing the list just built, and
						// forceLesson lets it play even after all lessons are done.
						playingZeroPtsLesson = true;
						NextLesson(currentLessonNumber, true);
					}
				}
				else
				{
					playingZeroPtsLesson = false; playingSupplementaryLesson = false;
					ResetSupplementaryLesson();
					NextLesson(currentLessonNumber + 1);
				}
			}
		}
		catch (NullReferenceException) { }
	}

	/// <summary>
	/// Collects score sheets for lessons min to max, plus all lesson-0 words of each distinct
	/// curriculum/family pair found in them. originalLevelWords returns the lesson words alone and
	/// appendLevelWords the lesson-0 additions; words without a sheet add nothing to the result.
	/// </summary>
	private List<ScoreSheet> GetLevelWords(int min, int max, out List<WordList> originalLevelWords, out List<WordList> appendLevelWords)
	{
		Utils.Log("GetLevelWords: initiate");

		List<ScoreSheet> result = new List<ScoreSheet>();
		List<WordList> wordsSubset = words.Where(w => w.lesson >= min && w.lesson <= max).ToList();
		List<WordList> initialReviews = new List<WordList>();

		List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
		for (int i = 0; i < wordsSubset.Count; i++)
		{
			var word = wordsSubset[i];

			// Each pair is looked up once, so a family spread over several lessons adds its
			// reviews only once.
			if (keyValuePairs.Exists(kv => kv.Key == word.curriculum && kv.Value == word.family))
			{
				continue;
			}

			initialReviews.AddRange(words.Where(w => w.lesson == 0 && w.curriculum == word.curriculum && w.family == word.family).ToList()); ;
			keyValuePairs.Add(new KeyValuePair<string, string>(word.curriculum, word.family));
		}

		originalLevelWords = new List<WordList>();
		originalLevelWords.AddRange(wordsSubset);
		appendLevelWords = new List<WordList>();
		appendLevelWords.AddRange(initialReviews);
		wordsSubset.AddRange(initialReviews);

		for (int i = 0; i < wordsSubset.Count; i++)
		{
			int index = scoreSheets.FindIndex(sheet => sheet.word == wordsSubset[i].word && sheet.curriculum == wordsSubset[i].curriculum && sheet.family == wordsSubset[i].family);
			if (index >= 0)
			{
				result.Add(this.scoreSheets[index]);
			}
		}

		Utils.Log("GetLevelWords: scoreSheet result size: " + result.Count);
		return result;
	}

	/// <summary>
	/// Public entry point that loads a lesson without forcing it.
	/// </summary>
	public void NextLesson(int lesson)
	{
		NextLesson(lesson, false);
	}

	/// <summary>
	/// Loads a lesson into currentLesson and sets its thresholds. For lessons up to 16, while
	/// lessons are not done, words with a failed sheet (incorrect above 0 and score false) seed the
	/// supplementary and step lessons. An empty result, or a saved child who finished all lessons
	/// without forcing, is redirected: past lesson 16 or when finished, a random lesson in the
	/// selected step is cycled; otherwise moveToNextLevel chooses what follows. Steps 2 and 3 are
	/// reordered by BuildNonLinearLesson, and every lesson then gets a random starting family and
	/// its custom words.
	/// </summary>
	private void NextLesson(int lesson, bool forceLesson)
	{
		Utils.Log("NextLesson called. Lesson " + lesson);

		if (!playingZeroPtsLesson)
			currentLesson = words.Where(w => w.lesson == lesson).ToList();

		if (lesson <= END_LVL_HARD && !lessonsDone)
		{
			Utils.Log("NextLesson: building initial supplementary lesson from previous incorrect words.");

			for (int i = 0; i < currentLesson.Count; i++)
			{
				int index = scoreSheets.FindIndex(sheet => sheet.word == currentLesson[i].word && sheet.curriculum == currentLesson[i].curriculum && sheet.family == currentLesson[i].family && sheet.incorrect > 0 && !sheet.score);
				if (index >= 0)
				{
					BuildSupplementaryLesson(currentLesson[i]);
					BuildStepLesson(currentLesson[i]);
				}
			}

			string msg = "Supplementary lesson list:";
			for (int i = 0; i < supplementaryLesson.Count; i++)
			{
				msg += "\n" + supplementaryLesson[i].word;
			}
			Utils.Log(msg);

			if (removeAlreadyEncounteredWords)
			{
				// remove if already encountered in this session
				// remove words encountered in this level before

				Utils.Log("NextLesson: removing already encountered words.");
				removeAlreadyEncounteredWords = false;
				msg = "Removed words:";
				for (int i = currentLesson.Count - 1; i >= 0; i--)
				{
					int index = scoreSheets.FindIndex(sheet => sheet.word == currentLesson[i].word && sheet.curriculum == currentLesson[i].curriculum && sheet.family == currentLesson[i].family && (sheet.correct > 0 || sheet.incorrect > 0));
					if (index >= 0)
					{
						msg += "\n" + currentLesson[i].word;
						currentLesson.RemoveAt(i);
					}
				}
				Utils.Log(msg);
			}
		}

		Utils.Log("current lesson number: " + lesson + ", count: " + currentLesson.Count);
		// A saved child (childId set) who has finished all lessons always reaches the cycling
		// branch unless forceLesson is set.
		if (currentLesson.Count == 0 || (!forceLesson && (childId != string.Empty && lessonsDone)))
		{
			if (lesson > END_LVL_HARD || lessonsDone)
			{
				// Unity's integer Random.Range excludes its maximum, so step 3 picks lessons
				// 12–16, step 2 picks 7–11, step 1 picks 1–6, and no selected step picks 1–16.
				lessonsDone = true;
				// Cycle from the specified Step

				if(selectedStep == 3)
					NextLesson(UnityEngine.Random.Range(START_LVL_HARD, END_LVL_HARD + 1), true);
				else if(selectedStep == 2)
					NextLesson(UnityEngine.Random.Range(START_LVL_MEDIUM, START_LVL_HARD), true);
				else if(selectedStep == 1)
					NextLesson(UnityEngine.Random.Range(1, START_LVL_MEDIUM), true);
				else
					NextLesson(UnityEngine.Random.Range(1, END_LVL_HARD + 1), true);
			}
			else
			{
				// next level!
				moveToNextLevel();
			}

			return;
		}
		else
		{
			if (!playingZeroPtsLesson)
			{
				// The lesson number comes from the first word, which still belongs to this lesson
				// because nothing has been reordered yet.
				currentLessonNumber = currentLesson[0].lesson;
				UpdateChildData();
			}
		}

		if (lesson < START_LVL_MEDIUM)
		{
			Utils.Log("Step 1: Easy");
			thresholdIncLetter = 3;
			thresholdOrientation = 2;
			thresholdIncPosition = 4;
			UIManager.SetStepButtonActive(1);
		}
		else if (lesson < START_LVL_HARD)
		{
			Utils.Log("Step 2: Medium");
			thresholdIncLetter = 2;
			thresholdOrientation = 2;
			thresholdIncPosition = 3;
			UIManager.SetStepButtonActive(2);

			// Zero-points lessons keep their own order.
			if(!playingZeroPtsLesson)
				currentLesson = BuildNonLinearLesson(currentLesson, lesson, true);
		}
		else
		{
			Utils.Log("Step 3: Hard");
			thresholdIncLetter = 1;
			thresholdOrientation = 1;
			thresholdIncPosition = 1;
			UIManager.SetStepButtonActive(3);

			if(!playingZeroPtsLesson)
				currentLesson = BuildNonLinearLesson(currentLesson, lesson, true);
		}

		// Randomizing comes before custom-word insertion, so custom words land at their random
		// offsets from the lesson's new start.
		RandomizeLessonStart();
		InsertCustomWords();
			
		string log = "CurrentLesson:";
		for (int i = 0; i < currentLesson.Count; i++)
		{
			log += "\n" + currentLesson[i].word;
		}
		Utils.Log(log);

		lessonManagerIsInitialized = true;
	}

	/// <summary>
	/// Orders a lesson by curriculum, then family, and after each group appends up to three random
	/// words from the same family in other lessons that are not already chosen. With
	/// p_insertReviewWord, two random words from a random earlier lesson are appended: lessons 1–6
	/// for step 2, 1–11 for step 3. A chosen lesson of 7 or above is first reordered the same way,
	/// without its own review insertion.
	/// </summary>
	List<WordList> BuildNonLinearLesson(List<WordList> sourceList, int lesson, bool p_insertReviewWord)
	{
		List<WordList> sortedLesson = sourceList.OrderBy(word => word.curriculum).ThenBy(word => word.family).ToList();
		List<WordList> result = new List<WordList>();

		for (int i = 0; i < sortedLesson.Count; i++)
		{
			// A group ends at the last word, or where the next word's family or curriculum
			// differs.
			if (i == sortedLesson.Count - 1 || sortedLesson[i].family != sortedLesson[i + 1].family || sortedLesson[i].curriculum != sortedLesson[i + 1].curriculum)
			{
				List<WordList> reviewWords = words.Where(w => w.curriculum == sortedLesson[i].curriculum && w.family == sortedLesson[i].family && w.lesson != sortedLesson[i].lesson).ToList();
				List<WordList> existingWords = sourceList.Where(w => w.family == sortedLesson[i].family && w.curriculum == sortedLesson[i].curriculum).ToList();
				// At most three review words per group, or fewer when the family has fewer words
				// elsewhere.
				int count = reviewWords.Count >= 3 ? 3 : reviewWords.Count;
				List<WordList> rand = new List<WordList>();
				int j = 0;

				while (j < count)
				{
					WordList item = reviewWords[random.Next(0, reviewWords.Count)];
					if (!rand.Contains(item) && !result.Contains(item))
					{
						rand.Add(item);
						j++;
					}
				}

				existingWords.AddRange(rand);
				result.AddRange(existingWords);
			}
		}

		if (!p_insertReviewWord)
		{
			Utils.Log("Number of words: " + result.Count);
			return result;
		}

		// insert initial review
		int randomLesson = -1;

		if (lesson < START_LVL_HARD)
		{
			randomLesson = UnityEngine.Random.Range(1, START_LVL_MEDIUM);
		}
		else
		{
			randomLesson = UnityEngine.Random.Range(1, START_LVL_HARD);
		}

		if (randomLesson != -1)
		{
			List<WordList> reviewLessonWords = words.Where(winner => winner.lesson == randomLesson).ToList();

			if(randomLesson >= START_LVL_MEDIUM)
			{
				reviewLessonWords = BuildNonLinearLesson(reviewLessonWords, randomLesson, false);
			}

			if (reviewLessonWords.Count > 0)
			{
				const  int addCount = 2;
				for (int ac = 0; ac < addCount; ac++)
				{
					WordList add = reviewLessonWords[UnityEngine.Random.Range(0, reviewLessonWords.Count)];
					result.Add(add);
					Utils.Log("Number of initial review words on lesson " + randomLesson + ": " + (reviewLessonWords.Count) + ", added word: " + add.word);
					reviewLessonWords.Remove(add);
				}
			}
		}

		Utils.Log("Number of words: " + result.Count);
		return result;
	}

	// get a random phonics and move it to the beginning of currentLesson
	void RandomizeLessonStart()
	{
		Utils.Log("Lesson families randomized.");

		int i;
		string familyToMove;
		List<string> families = new List<string>();

		for (i = 0; i < currentLesson.Count; i++)
		{
			if (!families.Contains(currentLesson[i].family))
			{
				families.Add(currentLesson[i].family);
			}
		}

		// Rotates currentLesson left until the first word of a randomly chosen family is at the
		// front, keeping the order otherwise; for example, families A,A,B,C with B chosen rotate
		// twice into B,C,A,A.
		familyToMove = families.ElementAt(random.Next(families.Count));

		Queue<WordList> queue = new Queue<WordList>(currentLesson);

		for (i = 0; i < currentLesson.Count && currentLesson[i].family != familyToMove; i++)
		{
			WordList q = queue.Dequeue();
			queue.Enqueue(q);
		}

		currentLesson = queue.ToList();
	}

	// insert custom words
	void InsertCustomWords()
	{
		Utils.Log("InsertCustomWords() called.");
		int indexToInsertInto;

		List<WordList> customWords = words.Where(w => w.curriculum == "custom").ToList();
		if (customWordsPlayed >= customWords.Count)
		{
			// repeat from beginning of custom words			
			customWordsPlayed = 0;
		}

		// Custom words go in at gaps of 4 to 14 words (Next excludes 15), starting at index 4–14,
		// until all are placed or the index passes the lesson's end. For example, a 12-word lesson
		// with gaps 5 then 9 gets one custom word at index 5, then stops at 14 because the lesson
		// now has 13 words. Unplaced custom words continue in the next lesson through
		// customWordsPlayed.
		indexToInsertInto = random.Next(4, 15); // starting 
		while (customWordsPlayed < customWords.Count && indexToInsertInto <= currentLesson.Count)
		{
			Utils.Log("Custom Word Interval: " + indexToInsertInto);
			currentLesson.Insert(indexToInsertInto, customWords[customWordsPlayed]);
			indexToInsertInto += random.Next(4, 15);
			customWordsPlayed++;
		}
	}
	void BuildSupplementaryLesson()
	{
		BuildSupplementaryLesson(currentWord);
	}
	/// <summary>
	/// Adds the word and one random other word of the same curriculum and family; custom words go
	/// in alone. A word failed again is added again each time.
	/// </summary>
	void BuildSupplementaryLesson(WordList word)
	{
		if (word.curriculum != "custom")
		{
			List<WordList> wordsInFamily = words.Where(w => w.word != word.word && w.curriculum == word.curriculum && w.family == word.family).ToList();
			Utils.LogError("family size is: " + wordsInFamily.Count);

			// add current word familstep
			supplementaryLesson.Add(word);

			// add word from family
			if (wordsInFamily.Count > 0)
			{
				supplementaryLesson.Add(wordsInFamily.ElementAt(random.Next(wordsInFamily.Count)));
			}
		}
		else
		{
			supplementaryLesson.Add(word);
		}
	}
	void ResetSupplementaryLesson()
	{
		supplementaryLesson = new List<WordList>();
	}

    void BuildStepLesson()
    {
        BuildStepLesson(currentWord);
    }
    /// <summary>
    /// Keeps each word at most once.
    /// </summary>
    void BuildStepLesson(WordList word)
    {
        if (!stepLesson.Contains(word))
        {
            stepLesson.Add(word);
        }
        Utils.LogError("step lesson count is " + stepLesson.Count);
    }
    void RemoveFromStepLesson()
    {
        if (stepLesson.Contains(currentWord))
        {
            stepLesson.Remove(currentWord);
        }
    }
    void ResetStepLesson()
    {
        stepLesson = new List<WordList>();
    }

	/// <summary>
	/// This uses every failed score sheet, not just one level. The lookup is by spelling only, and
	/// a failed word missing from the list is left out.
	/// </summary>
	void BuildZeroPtsLesson()
	{
		currentLesson.Clear();
		List<ScoreSheet> zeroPtWords = scoreSheets.Where(w => !w.score).ToList();
		for (int i = 0; i < zeroPtWords.Count; i++)
		{
			int setIndex = words.FindIndex(w => w.word == zeroPtWords[i].word);
			WordList word = setIndex != -1 ? words[setIndex] : null;

			if (setIndex != -1 && word.curriculum != "custom")
			{
				currentLesson.Add(word);
			}
		}
	}

	/// <summary>
	/// Replaces currentLesson with p_count distinct random entries of p_source; p_count must not
	/// exceed the size of the source.
	/// </summary>
	void BuildZeroPtsLesson(List<WordList> p_source, int p_count)
	{
		List<WordList> sortedLesson = p_source.OrderBy(word => word.curriculum).ThenBy(word => word.family).ToList();
		currentLesson.Clear();

		for (int i = 0; i < p_count; i++)
		{
			WordList w = sortedLesson[UnityEngine.Random.Range(0, sortedLesson.Count)];
			sortedLesson.Remove(w);
			currentLesson.Add(w);
		}
	}

    /// <summary>
    /// Returns the next word and links its score sheet, after clearing the per-word strikes. A
    /// saved lastWord found in the lesson wins once: the lesson is rotated so that word comes
    /// first, e.g. A,B,C,D with lastWord C becomes C,D,A,B at index 0. At a lesson's end, a lesson
    /// below 16 goes through moveToNextLevel, while lesson 16 or above replays every failed word as
    /// a zero-points lesson and falls back to moveToNextLevel when none remain.
    /// </summary>
    public WordList NextWord()
    {
        ResetWordVariables();

		if (lastWord != string.Empty && currentLesson.Exists(sheet => sheet.word == lastWord))
		{
			Utils.Log("NextWord: Moving to last word '" + lastWord + "'.");
			List<WordList> temp = new List<WordList>();
			int lastIndex = currentLesson.FindIndex(sheet => sheet.word == lastWord);

			// The modulo wraps past the end, so the words before lastWord follow after the last
			// entry.
			for (int i = 0; i < currentLesson.Count; i++)
			{
				temp.Add(currentLesson[lastIndex % currentLesson.Count]);
				lastIndex++;
			}

			currentLesson = temp;
			lastIndex = currentLesson.FindIndex(sheet => sheet.word == lastWord);

			currentWord = currentLesson[lastIndex];
			currentWordIndex = lastIndex;

			lastWord = string.Empty;
		}
       	else if (currentWordIndex + 1 == currentLesson.Count && currentLesson[0].lesson < END_LVL_HARD)
       	{
        	Utils.Log("NextWord: Moving to next lesson.");
        	moveToNextLevel();

	        // moveToNextLevel has replaced currentLesson, so play restarts at its first word.
	        currentWord = currentLesson[0];
	        currentWordIndex = 0;
	        UpdateChildData();
	    }
	    else if (currentWordIndex + 1 == currentLesson.Count && currentLesson[0].lesson >= END_LVL_HARD)
	    {
	        Utils.Log("NextWord: Moving to Zero Points lesson.");
	       	BuildZeroPtsLesson();
	       	if (currentLesson.Count == 0)
	       	{
	           Utils.Log("NextWord: Zero Points lesson not generated! Moving to next level.");
	           moveToNextLevel();
	       	}
	       
	       	currentWord = currentLesson[0];
	       	currentWordIndex = 0;
	       	UpdateChildData();
	    }
	    else
	    {
	        Utils.Log("NextWord: Moving to next word.");
	        currentWord = currentLesson[currentWordIndex + 1];
	        currentWordIndex++;
	        UpdateChildData();
	    }
	    UpdateScoreSheet();
	    return currentWord;
	}

	/// <summary>
	/// Lowers the countdown by one per invoke; the CancelInvoke in boardStateChanged stops it by
	/// name.
	/// </summary>
	void Timer()
	{
		timeRemaining--;
		Utils.Log("Timer: " + timeRemaining);
	}

	public string GetCurrentWord()
	{
		return currentWord.word;
	}

	public bool GetCurrentWordScore()
	{
		return currentScoreSheet.score;
	}

	public int GetCurrentWordCorrect()
	{
		return currentScoreSheet.correct;
	}

	public int GetCurrentWordIncorrect()
	{
		return currentScoreSheet.incorrect;
	}

	public string[] GetCurrentWordPhonics()
	{
		return currentWord.phonics.ToArray();
	}

	public bool GetCurrentWordIsEnabled()
	{
		return currentWord.isEnabled;
	}

	//***** Tutorial *****//
	public WordList SetTutorialWord()
	{
		// hardcoded CAT @ first index
		string tutorialWord = "CAT";
		// Removing the lesson's copy first keeps the word from appearing twice when words[0] is
		// that same word.
		int CATIndex = currentLesson.FindIndex(w => w.word == tutorialWord);
		if (CATIndex > -1)
		{
			currentLesson.RemoveAt(CATIndex);
		}

		// words[0] is the first entry of the loaded list.
		currentLesson.Insert(0, words[0]);
		currentWord = currentLesson[0];
		currentWordIndex = 0;
		// Marked unfinished until RemoveTutorialWord sets it again.
		tutorialDone = false;

		UpdateScoreSheet();

		string log = "CurrentLesson:";
		for (int i = 0; i < currentLesson.Count; i++)
		{
			log += "\n" + currentLesson[i].word;
		}
		Utils.Log(log);

		return currentWord;
	}

	public void RemoveTutorialWord()
	{
		tutorialDone = true;

		// Advances from index 0, so the tutorial word is followed by the lesson's next word.
		currentWord = NextWord();

		UIManager.TransitionToMainGame();

		string log = "CurrentLesson:";
		for (int i = 0; i < currentLesson.Count; i++)
		{
			log += "\n" + currentLesson[i].word;
		}
		Utils.Log(log);
	}
	//******************//

	public WordList SetCurrentWord(string p_string)
	{
		// Inserts the named word at the current word's position and makes it current; an unknown
		// word is only logged, and the current word stays.
		ResetWordVariables();

		// get from wordlist
		int index = words.FindIndex(w => w.word == p_string);
		int insertIndex = currentLesson.IndexOf(currentWord);

		// check if word exist in dictionary
		if (index >= 0)
		{
			// The displaced word moves one slot later, so advancing from currentWordIndex reaches
			// it next when that index held it.
			currentLesson.Insert(insertIndex, words[index]);
			currentWord = currentLesson[insertIndex];
			Utils.Log("WORD OVERRIDE: " + currentWord.word);
			UpdateScoreSheet();

			string log = "Word phonics:";
			for (int l = 0; currentWord.phonics.Any() && l < currentWord.phonics.Count; l++)
			{
				log += "\n" + currentWord.phonics[l];
			}
			Utils.Log(log);
		}
		else
		{
			Utils.LogError("WORD DOES NOT EXIST IN WORDLIST: " + p_string);
		}

		return currentWord;
	}

	/// <summary>
	/// Jumps straight to a lesson, forced past the lessons-done redirect, and starts at its first
	/// enabled word.
	/// </summary>
	public void GoToLesson(int lesson)
	{
		ResetWordVariables();
		ResetSupplementaryLesson();
		NextLesson(lesson, true);

		int whilecount = 0;
		currentWord = currentLesson[whilecount];
		currentWordIndex = whilecount;

		// Skips disabled words. If a whole lesson is disabled, it loads the next lesson and starts
		// from its first word.
		while (!currentWord.isEnabled)
		{
			whilecount++;
			if (whilecount < currentLesson.Count)
			{
				currentWord = currentLesson[whilecount];
				currentWordIndex = whilecount;
			}
			else
			{
				if (currentLessonNumber <= END_LVL_HARD)
				{
					NextLesson(++lesson);
					// Set to -1 so the increment at the top of the loop restarts at index 0 of the
					// new lesson.
					whilecount = -1;
				}
			}
		}

		UpdateScoreSheet();

		// The save is forced only when GoToStep made this call.
		UpdateChildData(switchedStep);
	}

	/// <summary>
	/// Records the step for later cycling and jumps to its first lesson: step 2 goes to lesson 7,
	/// step 3 to lesson 12, anything else to lesson 1.
	/// </summary>
	public void GoToStep(int step)
	{
		selectedStep = step;
		switchedStep = true;
		if (step == 2)
		{
			GoToLesson(START_LVL_MEDIUM);
		}
		else if (step == 3)
		{
			GoToLesson(START_LVL_HARD);
		}
		else
		{
			GoToLesson(1);
		}
		switchedStep = false;
	}

	/// <summary>
	/// Replaces all custom words with the given ones as lesson-0 words with an empty family. Each
	/// gets the phonics whose upper-cased text occurs in it, and a zeroed score sheet is added only
	/// where none exists, so earlier progress on the same custom word is kept.
	/// </summary>
	public void AssignPrivateWords(PrivateWord[] p_privateWords)
	{
		// Removal happens even for an empty array, so passing none clears every custom word.
		words.RemoveAll(w => w.curriculum == "custom");
		if (p_privateWords.Length > 0)
		{
			// Add custom words to wordlist
			string log = "Private words called:";
			for (int w = 0; w < p_privateWords.Length; w++)
			{
				log += "\n" + p_privateWords[w].wordName;
				words.Add(new WordList { word = p_privateWords[w].wordName.ToUpper(), lesson = 0, curriculum = "custom", family = string.Empty, phonics = new List<string>(), isEnabled = true });
			}
			Utils.Log(log);

			// Assign phonics & scoreSheets for custom words
			log = "Private words in WordList:";
			List<WordList> customWords = words.Where(w => w.curriculum == "custom").ToList();
			for (int w = 0; w < customWords.Count; w++)
			{
				log += "\n" + customWords[w].word;
				for (int p = 0; p < phonics.Count; p++)
				{
					if (customWords[w].word.Contains(phonics[p].ToUpper()))
					{
						customWords[w].phonics.Add(phonics[p]);
					}
				}

				bool exist = scoreSheets.Exists(sheet => sheet.word == customWords[w].word && sheet.curriculum == customWords[w].curriculum && sheet.family == customWords[w].family);
				if (!exist)
				{
					scoreSheets.Add(new ScoreSheet { word = customWords[w].word, curriculum = customWords[w].curriculum, family = customWords[w].family, incorrect = 0, correct = 0 });
				}
			}
			Utils.Log(log);
		}
		else
		{
			Utils.Log("No custom words!");
		}
	}

	/// <summary>
	/// Disables every word that contains any skipped letter; this method only disables, and words
	/// come back enabled when the list is rebuilt.
	/// </summary>
	public void SetSkippedWords(List<SkippedLetters> skippedLetters)
	{
		for (int w = 0; w < words.Count; w++)
		{
			for (int l = 0; l < skippedLetters.Count; l++)
			{
				if (words[w].word.Contains(skippedLetters[l].letter))
				{
					words[w].isEnabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Runs at each word change and clears the strikes, the round state and the board tracking;
	/// latestExpectedWord is left as is.
	/// </summary>
	void ResetWordVariables()
	{
		pendingCount = 0;
		latestAttemptedWord = "        ";
		previouslyAttemptedWord = "        ";
		endRound = false;
		strikeIncLetter = 0;
		strikeIncPosition = 0;
		strikeOrientation = 0;

		strikeTimer = false;
	}

	/// <summary>
	/// One zeroed sheet per distinct triple in words; duplicate entries share a sheet.
	/// </summary>
	void ClearScoreSheets()
	{
		scoreSheets.Clear();

		for (int w = 0; w < words.Count; w++)
		{
			bool exist = scoreSheets.Exists(sheet => sheet.word == words[w].word && sheet.curriculum == words[w].curriculum && sheet.family == words[w].family);
			if (!exist)
			{
				scoreSheets.Add(new ScoreSheet { word = words[w].word, curriculum = words[w].curriculum, family = words[w].family, incorrect = 0, correct = 0 });
			}
		}
	}

	/// <summary>
	/// Phonics candidates are the distinct family names outside the "rhyme" curriculum. Only
	/// lesson-0 words and words from lesson 7 up receive phonics: each candidate whose upper-cased
	/// text occurs in the word, so a family "at" would attach to "CAT".
	/// </summary>
	void PopulatePhonicsList()
	{
		phonics.Clear();
		for (int w = 0; w < words.Count; w++)
		{
			if (!phonics.Contains(words[w].family) && words[w].curriculum != "rhyme")
			{
				phonics.Add(words[w].family);
			}
		}

		string log = "Phonics List:";
		for (int p = 0; p < phonics.Count; p++)
		{
			log += "\n" + phonics[p];
		}
		Utils.Log(log);

		int n;
		for(int w = 0; w < words.Count; w++)
		{
			// The lesson test sits in the loop condition, so words of lessons 1–6 skip the loop
			// entirely.
			for (n = 0; (words[w].lesson >= START_LVL_MEDIUM || words[w].lesson == 0) && n < phonics.Count; n++)
			{
				if(words[w].word.Contains(phonics[n].ToUpper()))
				{
					words[w].phonics.Add(phonics[n]);
				}
			}
		}
	}

	/// <summary>
	/// Puts the given sheet back into the list at its matching slot and saves; it returns false
	/// without saving when no sheet matches.
	/// </summary>
	private bool UpdateWordInWordlist(ScoreSheet w)
	{
		int index = scoreSheets.FindIndex(sheet => sheet.word == w.word && sheet.curriculum == w.curriculum && sheet.family == w.family);
		if (index >= 0)
		{
			scoreSheets[index] = w;
			UpdateChildData();
			return true;
		}

		return false;
	}

	private void UpdateChildData()
	{
		UpdateChildData(false);
	}

	/// <summary>
	/// Sends the whole child record, with the lesson number, the current word as the resume point,
	/// the flags and all sheets, but only after NextLesson has finished once.
	/// </summary>
	private void UpdateChildData(bool p_forceUpdate)
	{
		if (lessonManagerIsInitialized)
		{
			m_serverAccess.UpdateChildData(new ChildData(childId, saveId, DateTime.UtcNow, wordlistVersion, currentLessonNumber,
														currentWord.word, tutorialDone, lessonsDone, scoreSheets), p_forceUpdate);
		}
	}

	public bool GetTutorialDone()
	{
		return tutorialDone;
	}

	public void SetTutorialDone(bool p_tutorialDone)
	{
		tutorialDone = p_tutorialDone;
		UpdateChildData();
	}

	/// <summary>
	/// Links currentScoreSheet to the current word's sheet; when none matches, the previous sheet
	/// stays linked.
	/// </summary>
	void UpdateScoreSheet()
	{
		int index = scoreSheets.FindIndex(sheet => sheet.word == currentWord.word && sheet.curriculum == currentWord.curriculum && sheet.family == currentWord.family);
		if (index >= 0)
		{
			currentScoreSheet = scoreSheets[index];
			Utils.Log("Current ScoreSheet for: " + currentScoreSheet.word);
		}
		else
		{
			Utils.LogError("SCORESHEET FOR '" + currentWord.word + "' NOT FOUND!");
		}
	}

	/// <summary>
	/// Returns the sheets of words from lessons below p_level, excluding lesson 0, or of all listed
	/// words when p_level is -1, after setting each to one correct, no incorrect and passed. These
	/// are the same objects held in scoreSheets, so the live scores change too.
	/// </summary>
	public List<ScoreSheet> GetClearedScoreSheets(int p_level)
	{
		List<ScoreSheet> cleared = new List<ScoreSheet>();

		for (int s = 0; s < scoreSheets.Count; s++)
		{
			int index = words.FindIndex(sheet => sheet.word == scoreSheets[s].word && sheet.curriculum == scoreSheets[s].curriculum && sheet.family == scoreSheets[s].family && ((sheet.lesson < p_level && sheet.lesson != 0) || p_level == -1));
			if(index >= 0)
			{
				cleared.Add(scoreSheets[s]);
                cleared[cleared.Count - 1].correct = 1;
                cleared[cleared.Count - 1].incorrect = 0;
                cleared[cleared.Count - 1].score = true;
            }
		}
		return cleared;
	}
}
