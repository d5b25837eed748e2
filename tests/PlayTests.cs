/*
 * Plays the main game through Session command scripts and checks the state text, the output lines
 * and scene objects. Most tests seed a lesson-1 HAT save with PlayingAt. They then mix rolls,
 * board updates, clicks and waits, since the game reacts only as simulated time passes. Mark
 * counts the lines before a step and Since returns only the later ones, so output from an earlier
 * step cannot satisfy an assertion.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A main-game word, misses, lost tiles, the debug actions, the voice loop and fireworks.</summary>
public class PlayTests
{
    /// <summary>
    /// GameObject.Find returns null when no active tile has that clone name, so asking for a letter
    /// that is not on the board throws.
    /// </summary>
    private static Alphabet Letter(char letter)
    {
        return GameObject.Find(letter + "(Clone)").GetComponent<Alphabet>();
    }

    [Fact]
    public void AWordIsJudgedSlotBySlotCompletedSpokenAndClearedForTheNext()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do("roll\nwait 3");
            Assert.Equal("WaitingForLetters", s.State);
            int mark = s.Mark;
            // Each board update lists every letter on the board, as the later H, HA and HAT steps
            // show. X alone is a letter HAT lacks, and the game answers with its name and then
            // Dia-TryAgain.
            s.Do("sdk OnUpdateCharacters X\nwait 2");
            Assert.Equal(new[] { "audio X", "audio Dia-TryAgain" }, s.Since(mark).Where(l => l.StartsWith("audio")).TakeLast(2));
            s.Do("sdk OnUpdateCharacters H\nwait 3\nroll\nwait 3");
            mark = s.Mark;
            // The right letters in the wrong order bring Dia-FirstSlot and show Arrow1.
            s.Do("sdk OnUpdateCharacters AH\nwait 1");
            Assert.Contains("audio Dia-FirstSlot", s.Since(mark));
            Assert.True(GameObject.Find("Arrow1").activeSelf);
            s.Do("sdk OnUpdateCharacters HA\nwait 3\nroll\nwait 3");
            // Find only sees active objects, so Arrow1 must be hidden or gone after this roll.
            Assert.False(GameObject.Find("Arrow1") != null);
            s.Do("sdk OnUpdateCharacters HT\nwait 0.05\nsdk OnUpdateCharacters HA\nwait 2");
            Assert.Equal(Letter('T').GetRotation().z, Letter('T').transform.eulerAngles.z, 1);
            mark = s.Mark;
            // A lowercase t turns the T tile: Dia-Around plays, and the tile's angle sits exactly
            // 180 degrees from GetRotation, rounded to whole degrees.
            s.Do("sdk OnUpdateCharacters HAt\nwait 1");
            Assert.Contains("audio Dia-Around", s.Since(mark));
            Assert.Equal(180f, System.Math.Abs(Letter('T').transform.eulerAngles.z - Letter('T').GetRotation().z), 0);
            s.Do("sdk OnUpdateCharacters H\nwait 1");
            Assert.False(Letter('A').m_letterPlacedCorrectly);
            mark = s.Mark;
            s.Do("sdk OnUpdateCharacters HATS\nwait 11");
            Assert.Contains("audio Dia-ExtraLetter", s.Since(mark));
            mark = s.Mark;
            s.Do("sdk OnUpdateCharacters HAT\nwait 8");
            Assert.Contains("sdk EndActivity 1", s.Since(mark));
            // Joining with | makes Contains check order as well: H, A, T and Wrd-Zip must be
            // consecutive audio lines.
            Assert.Contains("audio H|audio A|audio T|audio Wrd-Zip", string.Join("|", s.Since(mark).Where(l => l.StartsWith("audio"))));
            Assert.Equal("WaitingForVoice", s.State);
            // Removes anything in angle brackets before the letters are compared.
            Assert.Equal("HAT", System.Text.RegularExpressions.Regex.Replace(s.Find<Text>("WordText").text, "<[^>]*>", ""));
            s.Do("click WordImageCanvas OnContinueButtonTapped\nwait 1");
            Assert.Equal("WaitingForBoardClear", s.State);
            // Only the removed T drops: its Rigidbody gets gravity, while A, still on the board,
            // stays put.
            s.Do("sdk OnUpdateCharacters HA\nwait 1");
            Assert.True(Letter('T').GetComponent<Rigidbody>().useGravity);
            Assert.False(Letter('A').GetComponent<Rigidbody>().useGravity);
            mark = s.Mark;
            // Clearing the board starts BAT at lesson 1. The expected line has two spaces after
            // the command name.
            s.Do("sdk OnUpdateCharacters\nwait 5");
            Assert.Contains("sdk StartNewActivityWithGameWord  BAT 1", s.Since(mark));
            Assert.Equal("WaitingForShot", s.State);
        }
    }

    [Fact]
    public void AMissMocksThePinsAndWaitsForAnotherRoll()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            // The pins get OnTouch, the shot state stays, and no letter is requested at any point
            // in the session.
            s.Do("roll 40\nwait 3");
            Assert.Equal("WaitingForShot", s.State);
            Assert.Equal("OnTouch", s.Find<Animator>("Pin0").lastTrigger);
            Assert.DoesNotContain(s.Lines, l => l.StartsWith("sdk RequestNewLetter"));
        }
    }

    [Fact]
    public void ASlotWhoseTileIsLostFillsItself()
    {
        using (Session s = new Session())
        {
            s.Do("sdk OnGetLostCharacters []\nwait 0.1");
            Assert.Contains('T', s.Scene.game.m_totalAvailableLetters);
            // Sent before play starts, this list flags the T tile, id 3, as missing.
            s.Do("sdk OnGetLostCharacters [{\"id\":\"1\",\"letter\":\"H\",\"missingCharacter\":false},{\"id\":\"2\",\"letter\":\"A\",\"missingCharacter\":false},{\"id\":\"3\",\"letter\":\"T\",\"missingCharacter\":true}]");
            s.PlayingAt(1, "HAT");
            Assert.Equal(new[] { 'H', 'A' }, s.Scene.game.m_totalAvailableLetters);
            // Only H and A are placed, yet the word still ends, so T's slot fills without a tile.
            s.Do(Session.HAT_UP_TO_T);
            Assert.Contains("sdk EndActivity 1", s.Lines);
        }
    }

    [Fact]
    public void TheDebugActionsMoveThroughWordsAndLessonsAndSkipALetter()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do("click MainGameManager DebugResetGame\nwait 1");
            Assert.Equal("BAT", s.Word);
            s.Do("click MainGameManager DebugSkipLesson\nwait 1");
            Assert.Equal(2, s.Scene.lessons.currentLessonNumber);
            s.Do("click MainGameManager ResetGameFor crab\nwait 1");
            Assert.Equal("CRAB", s.Word);
            s.Do("click MainGameManager ResetGameFor bug\nwait 3\nroll\nwait 3\nsdk OnUpdateCharacters B\nwait 3\nclick MainGameManager OnSkipLetterClicked\nwait 1");
            Assert.Equal("BUG", s.Word);
            // A second skip leaves BUG for a word without U. JUMP ends up disabled and STOP stays
            // enabled.
            s.Do("roll\nwait 3\nclick MainGameManager OnSkipLetterClicked\nwait 1");
            Assert.DoesNotContain('U', s.Word);
            Assert.False(s.Scene.lessons.words.First(w => w.word == "JUMP").isEnabled);
            Assert.True(s.Scene.lessons.words.First(w => w.word == "STOP").isEnabled);
        }
    }

    [Fact]
    public void AfterAWordTheChildIsRecordedHeardBackAskedAgainFasterThenTheLoopEnds()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do(Session.HAT_UP_TO_T + "\nsdk OnUpdateCharacters HAT\nwait 7");
            Assert.Equal("WaitingForVoice", s.State);
            AudioManager audio = Object.FindObjectOfType<AudioManager>();
            Assert.True(audio.m_microphoneIcon.activeSelf);
            // The recording plays back as audio Microphone and the icon hides.
            s.Do("wait 6.5");
            Assert.Equal("audio Microphone", s.Lines.Last());
            Assert.False(audio.m_microphoneIcon.activeSelf);
            s.Do("wait 7");
            Assert.True(audio.m_shouldSayItFast);
            Assert.True(audio.m_microphoneIcon.activeSelf);
            // The loop has ended once there have been exactly two playbacks in all, the fast flag
            // is cleared and the letters are falling.
            s.Do("wait 10");
            Assert.Equal(2, s.Lines.Count(l => l == "audio Microphone"));
            Assert.False(audio.m_shouldSayItFast);
            Assert.True(audio.m_areLettersFalling);
        }
    }

    [Fact]
    public void ARollDowningAPinPerLetterSetsOffFireworksThatPushThePins()
    {
        using (Session s = new Session())
        {
            s.StartPlaying();
            s.Do("roll 40\nwait 3\nroll\nwait 3\nsdk OnUpdateCharacters C\nwait 6");
            s.Do("roll\nwait 0.5");
            // Pin2's velocity is sampled mid-roll, so a push from the fireworks shows up as a
            // changed velocity one second later.
            Rigidbody pin = s.Find<Rigidbody>("Pin2");
            Vector3 hit = pin.velocity;
            s.Do("wait 1");
            Assert.Equal(3, s.Scene.ball.GetCurrentRollHits().Count);
            Assert.NotNull(GameObject.Find("Burst(Clone)"));
            Assert.NotEqual(hit, pin.velocity);
        }
    }
}
