/*
 * Covers start-up, music on sign-in, child selection and avatars, merging of device and cloud
 * saves, conversion of old levels and lesson stepping. The session folder's device and cloud
 * subfolders serve as local and remote storage. Put seeds files there, and Saved parses the child
 * save found in cloud. Each test checks its results through output lines, scene state and those
 * files.
 */
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Start-up, the word list, child selection, progress loading and saving, cloud files.</summary>
public class ProgressTests
{
    [Fact]
    public void StartUpSavesAndUploadsTheDefaultWordListAndMusicFollowsSignIn()
    {
        using (Session s = new Session())
        {
            // Start-up alone, before sign-in, requests the word list, turns music off and writes
            // the 74-word default list to the cloud.
            s.Do("wait 3");
            Assert.Contains("sdk DownloadFile UserDatawordlist.bin", s.Lines);
            Assert.Contains("sdk ToggleBGMPlay False", s.Lines);
            Assert.True(File.Exists(Path.Combine(s.Folder, "cloud", "UserDatawordlist.bin")));
            Assert.Equal("CAT", s.Scene.lessons.words[0].word);
            Assert.Equal(74, s.Scene.lessons.words.Count);
            // Signing in makes music-on the last output line.
            s.Do("sdk OnDefaultLoginModeSuccesswithProfile {}\nwait 0.1");
            Assert.Equal("sdk ToggleBGMPlay True", s.Lines.Last());
        }
    }

    [Fact]
    public void ANewerWordListInTheCloudReplacesTheDeviceCopyAndKeepsItsVersion()
    {
        using (Session s = new Session())
        {
            // The device copy is version 2 with one word; the cloud copy is the newer version 4
            // with three.
            s.Put("device", "UserDatawordlist.bin", "{\"version\":\"2\",\"lastUpdated\":\"2020-01-01T00:00:00\",\"words\":{"
                + "\"wordEntry0\":{\"word\":\"cat\",\"lesson\":\"1\",\"curriculum\":\"short\",\"family\":\"at\"}}}");
            s.Put("cloud", "UserDatawordlist.bin", "{\"version\":\"4\",\"lastUpdated\":\"2030-01-01T00:00:00\",\"words\":{"
                + "\"wordEntry0\":{\"word\":\"cat\",\"lesson\":\"1\",\"curriculum\":\"short\",\"family\":\"at\"},"
                + "\"wordEntry1\":{\"word\":\"dog\",\"lesson\":\"1\",\"curriculum\":\"short\",\"family\":\"og\"},"
                + "\"wordEntry2\":{\"word\":\"log\",\"lesson\":\"1\",\"curriculum\":\"short\",\"family\":\"og\"}}}");
            // SaveFile always writes lastWordlistVersion 0, so Replace sets it to 4 to match the
            // cloud list.
            s.Put("cloud", "UserDatac1.bin", Session.SaveFile("d1", "2025-01-01T00:00:00", 1, "DOG", true).Replace("\"lastWordlistVersion\":\"0\"", "\"lastWordlistVersion\":\"4\""));
            // The constructor started the scene before these files existed, so it is started again
            // with them in place.
            s.Scene = Program.Start(s.Folder);
            s.StartPlaying();
            Assert.Equal(new[] { "CAT", "DOG", "LOG" }, s.Scene.lessons.words.Select(w => w.word));
            // The device copy is overwritten and now carries the cloud's version, 4.
            Assert.Equal("4", JsonMapper.ToObject(File.ReadAllText(Path.Combine(s.Folder, "device", "UserDatawordlist.bin")))["version"].ToString());
            Assert.Contains("sdk StartNewActivityWithGameWord  DOG 1", s.Lines);
        }
    }

    [Fact]
    public void ChoosingANewChildCachesAndShowsTheAvatarAndSavesADefaultChild()
    {
        using (Session s = new Session())
        {
            string avatar = Path.Combine(s.Folder, "avatar.png");
            Texture2D picture = new Texture2D(40, 80);
            File.WriteAllBytes(avatar, picture.EncodeToPNG());
            // The picture is 40 by 80, so a shown height of 80 ties the sprite to this file.
            s.Do("sdk OnDidSelectedChild {\"ChildInfo\":{\"childId\":\"c1\",\"childLevel\":\"\",\"profileImageURLString\":\"file://" + avatar + "\"}}\nwait 4");
            Sprite shown = GameObject.Find("Avatar").GetComponent<Image>().sprite;
            Assert.Equal(80, shown.texture.height);
            // The file is deleted first, so the lookup must answer from the cache rather than from
            // disk.
            File.Delete(avatar);
            Assert.NotNull(Object.FindObjectOfType<UserDataManager>().GetChildAvatarByURL("file://" + avatar));
            Assert.Equal("c1", Object.FindObjectOfType<RenterelInterface>().GetCurrentUser());
            Assert.Equal("1", s.Saved()["lastLesson"].ToString());
            // With nothing in the cloud the retries time out, and the forced save then uploads too.
            Assert.Equal(5, s.Lines.Count(l => l == "sdk UploadFile " + Path.Combine(s.Folder, "device", "UserDatac1.bin")));
        }
    }

    [Fact]
    public void QuicklySwitchingChildrenShowsTheLastOnesAvatarAndAFailedDownloadIsNotCached()
    {
        using (Session s = new Session())
        {
            string first = Path.Combine(s.Folder, "first.png"), second = Path.Combine(s.Folder, "second.png"), missing = Path.Combine(s.Folder, "missing.png");
            File.WriteAllBytes(first, new Texture2D(40, 80).EncodeToPNG());
            File.WriteAllBytes(second, new Texture2D(40, 60).EncodeToPNG());
            // Two selections with no wait between them: the second child's 60-high picture must be
            // the one shown and cached.
            s.Do("sdk OnDidSelectedChild {\"ChildInfo\":{\"childId\":\"c1\",\"childLevel\":\"\",\"profileImageURLString\":\"file://" + first + "\"}}\n"
                + "sdk OnDidSelectedChild {\"ChildInfo\":{\"childId\":\"c2\",\"childLevel\":\"\",\"profileImageURLString\":\"file://" + second + "\"}}\nwait 4");
            UserDataManager cache = Object.FindObjectOfType<UserDataManager>();
            Assert.Equal(60, GameObject.Find("Avatar").GetComponent<Image>().sprite.texture.height);
            Texture2D cached = new Texture2D(1, 1);
            cached.LoadImage(cache.GetChildAvatarByURL("file://" + second));
            Assert.Equal(60, cached.height);
            s.Do("sdk OnDidSelectedChild {\"ChildInfo\":{\"childId\":\"c3\",\"childLevel\":\"\",\"profileImageURLString\":\"file://" + missing + "\"}}\nwait 4");
            // A download from a missing file leaves nothing cached for that URL.
            Assert.Null(cache.GetChildAvatarByURL("file://" + missing));
        }
    }

    [Fact]
    public void TheNewerOfDeviceAndCloudProgressWinsAndPlayResumesThere()
    {
        using (Session s = new Session())
        {
            // The device save is dated 2020 at lesson 2 on PAN, the cloud save 2025 at lesson 4 on
            // DOT. The later date wins, so play resumes at DOT 4. The second block moves the
            // device date to 2030 and expects PAN 2.
            s.Put("device", "UserDatac1.bin", Session.SaveFile("d1", "2020-01-01T00:00:00", 2, "PAN", true, "CAN,short,an,True,1,0"));
            s.Put("cloud", "UserDatac1.bin", Session.SaveFile("d1", "2025-01-01T00:00:00", 4, "DOT", true, "HOT,short,ot,True,1,0"));
            s.StartPlaying();
            Assert.Contains("sdk StartNewActivityWithGameWord  DOT 4", s.Lines);
        }
        using (Session s = new Session())
        {
            s.Put("device", "UserDatac1.bin", Session.SaveFile("d1", "2030-01-01T00:00:00", 2, "PAN", true, "CAN,short,an,True,1,0"));
            s.Put("cloud", "UserDatac1.bin", Session.SaveFile("d1", "2025-01-01T00:00:00", 4, "DOT", true, "HOT,short,ot,True,1,0"));
            s.StartPlaying();
            Assert.Contains("sdk StartNewActivityWithGameWord  PAN 2", s.Lines);
        }
    }

    [Fact]
    public void DivergedSavesAddUpAndTheLessonNeverGoesBack()
    {
        using (Session s = new Session())
        {
            // The saveIds differ, with the device save newer at lesson 2 and the cloud save older
            // at 5. The merge keeps the higher lesson, 5. It adds CAT's counts to 2 + 3 = 5
            // correct and 0 + 1 = 1 incorrect, and it keeps HAT, which only the cloud has.
            s.Put("device", "UserDatac1.bin", Session.SaveFile("local", "2030-01-01T00:00:00", 2, "PAN", true, "CAT,short,at,True,2,0"));
            s.Put("cloud", "UserDatac1.bin", Session.SaveFile("cloud", "2020-01-01T00:00:00", 5, "LOG", true, "CAT,short,at,False,3,1", "HAT,short,at,True,1,0"));
            // Selecting the child, without pressing Resume, is enough to produce the merged save
            // in cloud.
            s.Do("wait 3\nsdk OnDidSelectedChild " + Session.CHILD + "\nwait 4");
            JsonData saved = s.Saved();
            Assert.Equal("5", saved["lastLesson"].ToString());
            Assert.Equal("5", saved["words"]["wordEntry0"]["correct"].ToString());
            Assert.Equal("1", saved["words"]["wordEntry0"]["incorrect"].ToString());
            Assert.Equal("HAT", saved["words"]["wordEntry1"]["word"].ToString());
        }
    }

    [Fact]
    public void AChildFromTheOldVersionStartsAtItsConvertedLesson()
    {
        using (Session s = new Session())
        {
            PlayerPrefs.SetInt("c1:TutorialDone", 1);
            // An old childLevel of 40, with the PlayerPrefs tutorial flag set, is expected to
            // resume at lesson 11.
            s.StartPlaying("{\"ChildInfo\":{\"childId\":\"c1\",\"childLevel\":\"40\",\"profileImageURLString\":\"\"}}");
            Assert.Equal(11, s.Scene.lessons.currentLessonNumber);
            Assert.Contains(s.Lines, l => l.StartsWith("sdk StartNewActivityWithGameWord ") && l.EndsWith(" 11"));
            JsonData saved = s.Saved();
            Assert.Equal("True", saved["tutorialDone"].ToString());
            // The converted save marks the tutorial as done and scores CAT as passed.
            Assert.Equal("CAT", saved["words"]["wordEntry0"]["word"].ToString());
            Assert.Equal("True", saved["words"]["wordEntry0"]["score"].ToString());
        }
    }

    [Fact]
    public void ScoringAWordSavesAndUploadsAndOnlyAChosenStepMovesTheLessonBack()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do(Session.HAT_UP_TO_T);
            int mark = s.Mark;
            s.Do("sdk OnUpdateCharacters HAT\nwait 1");
            // Scoring the word uploads the device save straight away.
            Assert.Contains("sdk UploadFile " + Path.Combine(s.Folder, "device", "UserDatac1.bin"), s.Since(mark));
            Assert.Equal("HAT", s.Saved()["words"]["wordEntry0"]["word"].ToString());
            // Step 3 moves the saved lesson from 1 up to 12, and step 1 then brings it back to 1.
            s.Do("click MainGameManager OnSelectStepTapped 3\nwait 1");
            Assert.Equal("12", s.Saved()["lastLesson"].ToString());
            s.Do("click MainGameManager OnSelectStepTapped 1\nwait 1");
            Assert.Equal("1", s.Saved()["lastLesson"].ToString());
        }
    }

    [Fact]
    public void AChildsUploadedProgressComesBackOnAFreshDevice()
    {
        using (Session s = new Session())
        {
            s.Put("device", "UserDatac1.bin", Session.SaveFile("d1", "2025-01-01T00:00:00", 4, "DOT", true));
            s.StartPlaying();
            Directory.Delete(Path.Combine(s.Folder, "device"), true);
            // Shares the outer folder, and its constructor points Program's output at its own
            // Lines. With the device folder gone, DOT 4 is expected to come back from the cloud.
            // This Dispose deletes the folder first; the outer Dispose then meets a
            // DirectoryNotFoundException, an IOException that it catches.
            using (Session again = new Session(s.Folder))
            {
                again.StartPlaying();
                Assert.Contains("sdk StartNewActivityWithGameWord  DOT 4", again.Lines);
            }
        }
    }
}
