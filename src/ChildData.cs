using System;
using System.Collections.Generic;

/// <summary>
/// A child's save record: who the child is, where they stopped, and their score sheets.
/// </summary>
public class ChildData
{
	#region definitions
	public string childId;
	public string saveId;
	public DateTime childLastUpdate;
	public int lastWordlistVersion;
	public int lastLesson;
	public string lastWord;
	public bool tutorialDone;
	public bool lessonsDone;
	public List<ScoreSheet> scoreSheets;
	#endregion

	#region constructors
	/// <summary>
	/// Empty record: empty ids and last word, and no score sheets.
	/// </summary>
	public ChildData()
	{
		childId = string.Empty;
		saveId = string.Empty;
		lastWord = string.Empty;
		scoreSheets = new List<ScoreSheet>();
	}

	/// <summary>
	/// Filled record. The score-sheet list is copied, so the record does not share the caller's
	/// list (the sheets themselves are shared).
	/// </summary>
	public ChildData(string p_childId, string p_saveId, DateTime p_childLastUpdate, int p_lastWordlistVersion, int p_lastLesson,
					 string p_lastWord, bool p_tutorialDone, bool p_lessonsDone, List<ScoreSheet> p_scoreSheets)
	{
		childId = p_childId;
		saveId = p_saveId;
		childLastUpdate = p_childLastUpdate;
		lastWordlistVersion = p_lastWordlistVersion;
		lastLesson = p_lastLesson;
		lastWord = p_lastWord;
		tutorialDone = p_tutorialDone;
		lessonsDone = p_lessonsDone;
		scoreSheets = new List<ScoreSheet>(p_scoreSheets);
	}
	#endregion
}
