/*
 * Drives the menus by feeding a game Session script lines (hold, click, sdk, slider, tap, roll,
 * wait), then checks the result: the sdk and audio lines it logs, the game state name,
 * Time.timeScale, and which named objects GameObject.Find returns.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Logout, the pause prompt, the main-menu panel, the board connection and taps.</summary>
public class MenuTests
{
    [Fact]
    public void LoggingOutFromTheMainMenuClearsTheChildAndStopsMusicAndPrompts()
    {
        using (Session s = new Session())
        {
            s.StartPlaying();
            s.Do("hold SettingsButton\nclick InGamePrompt OnMainMenuBtnClick");
            // Leaving for the main menu first asks the SDK for the parental check, and the menu
            // appears only once OnLockScreenUnlocked arrives.
            Assert.Equal("sdk StartParentalCheckActivity", s.Lines.Last());
            s.Do("sdk OnLockScreenUnlocked {}\nwait 0.5");
            Assert.Equal("OnUI", s.State);
            int mark = s.Mark;
            s.Do("click MainMenu OnClickLogoutBtn\nwait 0.5");
            // Logout logs three lines in this order: the button sound, the SDK logout, then the
            // music toggled off.
            Assert.Equal(new[] { "audio Sfx-Button", "sdk LogoutUser", "sdk ToggleBGMPlay False" }, s.Since(mark));
            Assert.Equal(string.Empty, Object.FindObjectOfType<RenterelInterface>().GetCurrentUser());
            Assert.False(Object.FindObjectOfType<AudioManager>().IsPlaying());
        }
    }

    [Fact]
    public void ThePausePromptResumesChangesStepBehindTheLockAndKeepsVolumes()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do("hold SettingsButton");
            // Holding the settings button pauses play, so timeScale drops to 0 and the pause
            // canvas is active.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(GameObject.Find("PauseCanvas").activeSelf);
            s.Do("click InGamePrompt OnGameResumeBtnClick\nwait 0.5");
            Assert.Equal(1f, Time.timeScale);
            // GameObject.Find skips inactive objects, so null here means that after resuming the
            // prompt canvas is gone or hidden; the step buttons below likewise stay unseen until
            // the lock reports unlocked.
            Assert.Null(GameObject.Find("PromptCanvas"));
            s.Do("hold SettingsButton\nclick InGamePrompt OnOpenStepSelectBtnClick");
            Assert.Null(GameObject.Find("StepButtonsCanvas"));
            s.Do("sdk OnLockScreenUnlocked {}\nwait 0.5");
            Assert.NotNull(GameObject.Find("StepButtonsCanvas"));
            s.Do("click MainGameManager OnSelectStepTapped 2\nwait 1");
            Assert.Equal("CURRICULUM:\nSTEP 2", GameObject.Find("StepSelectLabel").GetComponent<UnityEngine.UI.Text>().text);
            s.Do("hold SettingsButton\nslider BGMSlider 0.5\nslider VOXSlider 0");
            // The slider value 0.5 reaches the SDK as the whole number 50.
            Assert.Equal("sdk SetBGMVolume 50", s.Lines.Last(l => l.StartsWith("sdk")));
            // A second Session on the same folder starts from the saved settings: it sends the BGM
            // volume again, and the VOX slider left at 0 puts VFXVolume at -80 dB.
            using (Session again = new Session(s.Folder))
            {
                again.Do("wait 0.5");
                Assert.Contains("sdk SetBGMVolume 50", again.Lines);
                Assert.Equal(-80f, again.Decibels("VFXVolume"));
            }
        }
    }

    [Fact]
    public void TheMainMenuPanelOpensTheSdkScreensAndResumesOnceTheChildAndBoardAreThere()
    {
        using (Session s = new Session())
        {
            s.Do("wait 3\nsdk OnDefaultLoginModeSuccesswithProfile {}\nsdk OnZPadConnected Board-1\nwait 1\nclick MainMenu OnClickResume");
            // Even with a login and a connected board, Resume still opens the SDK's player
            // selection first.
            Assert.Equal("sdk StartSelectPlayerActivity", s.Lines.Last());
            s.Do("sdk OnDidSelectedChild " + Session.CHILD + "\nwait 3");
            // Choosing a child is not enough: the welcome screen waits for OnZPadFinishSDKFlow.
            Assert.DoesNotContain("state WelcomeScreen", s.Lines);
            s.Do("sdk OnZPadFinishSDKFlow {}\nwait 1");
            Assert.Equal("WelcomeScreen", s.State);
        }
        using (Session s = new Session())
        {
            string[] buttons = { "OnClickChangePlayer", "OnClickManagePlayers", "OnClickManagePlayset", "OnClickLostLetters", "OnClickCredits", "OnClickPrivacyPolicies", "OnClickTermsAndConditions", "OnClickVisitPortal" };
            // This first portal check is cancelled, so the unlock that follows opens nothing, and
            // this VisitPortal adds only StartParentalCheckActivity to the expected list.
            s.Do("click MainMenu OnClickVisitPortal\nsdk OnLockScreenCancelled {}\nsdk OnLockScreenUnlocked {}\nwait 0.1");
            s.Do(string.Join("\n", buttons.Select(b => "click MainMenu " + b)) + "\nsdk OnLockScreenUnlocked {}\nwait 0.1");
            // Each button gives one SDK call, in click order; the second VisitPortal's check is
            // unlocked, which adds StartPlaygroundActivity last. The filter drops lines mentioning
            // BGM, Download, Upload or HasUserCache.
            Assert.Equal(new[] { "StartParentalCheckActivity", "StartSelectPlayerActivity", "StartManagePlayerActivity", "StartManagePlaysetActivity", "StartLostLettersActivity", "ShowCredits", "ShowPrivacyPolicy", "ShowTermsAndConditions", "StartParentalCheckActivity", "StartPlaygroundActivity" },
                s.Lines.Where(l => l.StartsWith("sdk ") && !l.Contains("BGM") && !l.Contains("Download") && !l.Contains("Upload") && !l.Contains("HasUserCache")).Select(l => l.Substring(4)));
            s.Do("click MainMenu OnClickAbout\nwait 0.5");
            Assert.Equal(1f, s.Find<CanvasGroup>("AboutPanel").alpha);
            s.Do("click MainMenu OnClickManage\nwait 0.5");
            // Opening Manage sets About's CanvasGroup alpha back to 0.
            Assert.Equal(0f, s.Find<CanvasGroup>("AboutPanel").alpha);
            Assert.Equal(1f, s.Find<CanvasGroup>("ManagePanel").alpha);
            s.Do("click MainMenu OnClickToggleDebug");
            Assert.NotNull(GameObject.Find("DebugPanel"));
            s.Do("hold SettingsButton\nclick InGamePrompt OnMainMenuBtnClick\nsdk OnLockScreenUnlocked {}\nwait 0.1");
            Assert.NotNull(GameObject.Find("MainMenu"));
        }
    }

    [Fact]
    public void LosingTheBoardStopsPlayAndReconnectingLightsItForAResume()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do("sdk OnZPadDisconnected Board-1\nwait 0.5");
            Assert.Equal("OnUI", s.State);
            // The background FSM is a private field read by reflection; losing the board moves it
            // to ShowingDeviceList, while the game state falls back to OnUI.
            Assert.Equal("ShowingDeviceList", ((BELVITOR.FSM)typeof(MainGameManager).GetField("m_backgroundFsm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s.Scene.game)).GetCurrentState().GetName());
            s.Do("sdk OnZPadConnected Board-1\nwait 0.5");
            // Reconnecting sends the board an LED command, and play resumes only after a trip
            // through the main menu.
            Assert.Contains("sdk SetLEDsStatus 0,0,0,0,0,2-4,2-4,2-4", s.Lines);
            s.Do("hold SettingsButton\nclick InGamePrompt OnMainMenuBtnClick\nsdk OnLockScreenUnlocked {}\nsdk OnNavigateToMainMenu {}\nwait 0.5\nclick MainMenu OnClickResume\nwait 3");
            Assert.Equal("WaitingForShot", s.State);
        }
    }

    [Fact]
    public void TapsAnimateTheSceneryAndSpeakLettersAndWords()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            Vector3 tree = GameObject.Find("PalmTree").transform.eulerAngles;
            Vector3 coconut = GameObject.Find("Coconut").transform.position;
            Vector3 front = GameObject.Find("FrontCoconut").transform.position;
            int mark = s.Mark;
            s.Do("tap -16 40\ntap -70 50\ntap -70 80\ntap 70 -40\ntap 70 60\ntap 0 150\nwait 0.3");
            // Five of the six scenery taps log the Ontap(1) sound, and together they trigger
            // Pin0's OnTouch, move the palm tree and both coconuts, and spawn a shooting star.
            Assert.Equal(5, s.Since(mark).Count(l => l == "audio Ontap(1)"));
            Assert.Equal("OnTouch", s.Find<Animator>("Pin0").lastTrigger);
            Assert.NotEqual(tree, GameObject.Find("PalmTree").transform.eulerAngles);
            Assert.NotEqual(coconut, GameObject.Find("Coconut").transform.position);
            Assert.NotEqual(front, GameObject.Find("FrontCoconut").transform.position);
            Assert.NotNull(GameObject.Find("ShootingStar(Clone)"));
            s.Do("roll\nwait 3\ntap -13.9 -31.3\nwait 0.1");
            // After a roll, this tap makes the game speak H, the first letter of HAT.
            Assert.Equal("audio H", s.Lines.Last());
            // OnUpdateCharacters reports the letters H, then HA, then HAT, with a roll between
            // each, so the word is complete before the next tap.
            s.Do("sdk OnUpdateCharacters H\nwait 3\nroll\nwait 3\nsdk OnUpdateCharacters HA\nwait 3\nroll\nwait 3\nsdk OnUpdateCharacters HAT\nwait 7\nwait 7");
            mark = s.Mark;
            s.Do("tap 0 0\nwait 7");
            // Once HAT is spelled, tapping at 0,0 logs the Wrd-Zip clip within seven seconds.
            Assert.Contains("audio Wrd-Zip", s.Since(mark));
            s.Do("hold AvatarButton");
            Assert.Equal("sdk StartSelectPlayerActivity", s.Lines.Last());
        }
    }
}
