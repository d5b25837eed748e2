/*
 * Walks a child with no stored progress through the welcome screen and the practice swipe into the
 * main game. It checks the tutorial's letter request, and then that the first word, CAT, is
 * finished and spoken.
 */
using Xunit;

public class TutorialTests
{
    [Fact]
    public void FirstPlayRunsTheTutorialIntoTheMainGame()
    {
        using (Session s = new Session())
        {
            s.StartPlaying();
            Assert.Contains("state WelcomeScreen", s.Lines);
            Assert.Equal("PracticeSwipe", s.State);
            s.Do("roll 40\nwait 3");
            Assert.Contains("sdk StartNewActivityWithGameWord  CAT 0", s.Lines);
            Assert.Equal("WaitingForShot", s.State);
            s.Do("roll\nwait 3");
            Assert.Equal("WaitingForLetters", s.State);
            // The tutorial asks the board for C with exactly this request line.
            Assert.Contains("sdk RequestNewLetter C 1b,2a", s.Lines);
            int mark = s.Mark;
            s.Do("sdk OnUpdateCharacters C\nwait 6");
            Assert.Contains("sdk PlacedRequestedLetter", s.Since(mark));
            // Placing C ends the tutorial but keeps CAT as the current word.
            Assert.Contains("state TutorialDone", s.Since(mark));
            Assert.Equal("WaitingForShot", s.State);
            Assert.Equal("CAT", s.Word);
            s.Do("roll\nwait 3\nsdk OnUpdateCharacters CA\nwait 3\nroll\nwait 3\nsdk OnUpdateCharacters CAT\nwait 8");
            Assert.Contains("audio Wrd-Cat", s.Lines);
        }
    }
}
