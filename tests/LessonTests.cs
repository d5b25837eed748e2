/*
 * Drives LessonManager inside a game Session and checks its scoring and lesson-picking rules.
 * Sheet builds a save row for a word, Child starts play from a cloud save holding such rows, Field
 * reads private LessonManager fields by reflection, and Board feeds in a whole-word board state.
 * Each test then moves on with NextWord, GoToStep or GoToLesson and checks the current word, the
 * lesson number and the private lesson lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

/// <summary>The lesson rules: strike limits, review lessons, level gates, mixed lessons, cycling.</summary>
public class LessonTests
{
    /// <summary>
    /// These are the four words of each of lessons one to five, in order; Take(n) gives save rows
    /// to the first n of them.
    /// </summary>
    private static readonly string[] LessonsOneToFive = { "CAT", "HAT", "BAT", "RAT", "CAN", "FAN", "PAN", "VAN", "PIG", "BIG", "DIG", "FIG", "HOT", "POT", "DOT", "LOT", "DOG", "LOG", "FOG", "HOG" };

    private static string Sheet(string word)
    {
        // Words ending in none of AT, AN, IG or OT fall through to og; for example, "FAN" gives
        // "FAN,short,an,True,1,0".
        return word + "," + (word.EndsWith("AT") ? "short,at" : word.EndsWith("AN") ? "short,an" : word.EndsWith("IG") ? "short,ig" : word.EndsWith("OT") ? "short,ot" : "short,og") + ",True,1,0";
    }

    private static T Field<T>(LessonManager lessons, string name)
    {
        // GetField returns null for a missing name, so a renamed private field makes GetValue
        // throw NullReferenceException in every test that reads it.
        return (T)typeof(LessonManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lessons);
    }

    /// <summary>The board shows the given tiles for the whole current word.</summary>
    private static void Board(LessonManager lessons, string tiles)
    {
        // Both strings are padded to eight characters, the length of the ignore array; the flags
        // and the adjusted string that boardStateChanged writes back are thrown away.
        bool[] ignore = new bool[8];
        string adjusted;
        lessons.boardStateChanged(tiles.PadRight(8), lessons.GetCurrentWord().PadRight(8), ref ignore, true, out adjusted);
    }

    private static Session Child(int lesson, string word, IEnumerable<string> sheets)
    {
        Session s = new Session();
        s.Put("cloud", "UserDatac1.bin", Session.SaveFile("d1", "2025-01-01T00:00:00", lesson, word, true, sheets.ToArray()));
        return s.StartPlaying();
    }

    [Fact]
    public void StrikeLimitsTightenWithEachStep()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            LessonManager lessons = s.Scene.lessons;
            // Two misses before HAT is solved still leave the word scored.
            Board(lessons, "XAT");
            Board(lessons, "XAT");
            Board(lessons, "HAT");
            Assert.True(lessons.GetCurrentWordScore());
            lessons.NextWord();
            // The same two misses on the next word cost its point and put BAT into
            // supplementaryLesson.
            Board(lessons, "BAt");
            Board(lessons, "BAt");
            Board(lessons, "BAT");
            Assert.False(lessons.GetCurrentWordScore());
            Assert.Contains(Field<List<WordList>>(lessons, "supplementaryLesson"), w => w.word == "BAT");
            lessons.GoToStep(3);
            string word = lessons.GetCurrentWord();
            // Rotating the word (CAT would become ATC) makes one wrong board; after GoToStep(3),
            // that single miss is enough to lose the point.
            Board(lessons, word.Substring(1) + word[0]);
            Board(lessons, word);
            Assert.False(lessons.GetCurrentWordScore());
            Assert.Equal(1, lessons.GetCurrentWordIncorrect());
        }
    }

    [Fact]
    public void AFailedWordReturnsWithAFamilyWordBeforeTheNextLesson()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            LessonManager lessons = s.Scene.lessons;
            for (int i = 0; i < 4; i++) Board(lessons, "XAT");
            Board(lessons, "HAT");
            Assert.False(lessons.GetCurrentWordScore());
            // Three more words bring the lesson round to CAT; the failed HAT then returns, still
            // in lesson 1, and another -at word follows it.
            for (int i = 0; i < 3; i++) lessons.NextWord();
            Assert.Equal("CAT", lessons.GetCurrentWord());
            lessons.NextWord();
            Assert.Equal("HAT", lessons.GetCurrentWord());
            Assert.Equal(1, lessons.currentLessonNumber);
            lessons.NextWord();
            Assert.EndsWith("AT", lessons.GetCurrentWord());
        }
    }

    [Fact]
    public void TheGateAfterLessonSixNeedsEightyPercentOfTheStep()
    {
        // The two runs differ by one saved row: with 19 of the 20 words, four NextWord calls reach
        // lesson 7, while with 18 the child stays in lesson 6.
        using (Session s = Child(6, "BUG", LessonsOneToFive.Take(19).Select(Sheet)))
        {
            for (int i = 0; i < 4; i++) s.Scene.lessons.NextWord();
            Assert.Equal(7, s.Scene.lessons.currentLessonNumber);
        }
        using (Session s = Child(6, "BUG", LessonsOneToFive.Take(18).Select(Sheet)))
        {
            for (int i = 0; i < 4; i++) s.Scene.lessons.NextWord();
            Assert.Equal(6, s.Scene.lessons.currentLessonNumber);
            // A child held back at the gate replays lesson 6 as a six-word zero-points lesson.
            Assert.Equal(6, Field<List<WordList>>(s.Scene.lessons, "currentLesson").Count);
            Assert.True(Field<bool>(s.Scene.lessons, "playingZeroPtsLesson"));
        }
    }

    [Fact]
    public void MiddleStepLessonsMixInFamilyWordsAndReviews()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Scene.lessons.GoToLesson(7);
            List<WordList> lesson = Field<List<WordList>>(s.Scene.lessons, "currentLesson");
            // Lesson 7 keeps four of its own words, adds at least one ch or sh word from another
            // lesson, and adds two review words from lessons 1 to 6.
            Assert.Equal(4, lesson.Count(w => w.lesson == 7));
            Assert.Contains(lesson, w => w.lesson != 7 && (w.family == "ch" || w.family == "sh"));
            Assert.Equal(2, lesson.Count(w => w.lesson >= 1 && w.lesson <= 6));
        }
    }

    [Fact]
    public void ALessonWithEveryWordDisabledGivesWayToTheNextLessonsFirstWord()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            LessonManager lessons = s.Scene.lessons;
            // Every lesson 2 word (CAN, FAN, PAN, VAN) contains N, so skipping N empties that
            // lesson, and GoToLesson(2) lands on lesson 3 with its first word current.
            lessons.SetSkippedWords(new List<SkippedLetters> { new SkippedLetters { letter = 'N' } });
            lessons.GoToLesson(2);
            Assert.Equal(3, lessons.currentLessonNumber);
            Assert.Equal(Field<List<WordList>>(lessons, "currentLesson")[0].word, lessons.GetCurrentWord());
        }
    }

    [Fact]
    public void AfterTheLastLessonIsPassedLessonsCycleWithinTheChosenStep()
    {
        string[] lastLesson = { "BLIP", "BLOCK", "FLOP", "FLED" };
        IEnumerable<string> passed = Session.AllWords().Where(w => !lastLesson.Contains(w.Split(',')[0]));
        using (Session s = Child(16, "BLIP", passed))
        {
            LessonManager lessons = s.Scene.lessons;
            s.Do("click MainGameManager OnSelectStepTapped 3\nwait 1");
            // Each pass solves the current word and advances; the loop is capped at 100 words in
            // case lessonsDone is never set.
            for (int i = 0; i < 100 && !Field<bool>(lessons, "lessonsDone"); i++)
            {
                Board(lessons, lessons.GetCurrentWord());
                lessons.NextWord();
            }
            Assert.True(Field<bool>(lessons, "lessonsDone"));
            Assert.InRange(lessons.currentLessonNumber, 12, 16);
            Assert.NotEmpty(Field<List<WordList>>(lessons, "currentLesson"));
        }
        Session done = new Session();
        // The Replace call works only if SaveFile writes the flag exactly as
        // "lessonsDone":"False"; a game loaded with the flag set must still have a lesson ready
        // and wait for a shot.
        done.Put("cloud", "UserDatac1.bin", Session.SaveFile("d1", "2025-01-01T00:00:00", 3, "PIG", true).Replace("\"lessonsDone\":\"False\"", "\"lessonsDone\":\"True\""));
        using (Session s = done.StartPlaying())
        {
            Assert.True(Field<bool>(s.Scene.lessons, "lessonsDone"));
            Assert.NotEmpty(Field<List<WordList>>(s.Scene.lessons, "currentLesson"));
            Assert.Equal("WaitingForShot", s.State);
        }
    }
}
