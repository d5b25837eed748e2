using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PrivateWordsTests
{
    /// <summary>
    /// Builds one word record; the same extension-less URL gets .wav for the audio and .png for the
    /// image.
    /// </summary>
    private static string Word(string name, string id, string folder)
    {
        string url = "file://" + Path.Combine(folder, name);
        return "{\"wordName\":\"" + name + "\",\"id\":\"" + id + "\",\"audioURL\":\"" + url + ".wav\",\"owner\":\"c1\",\"updatedAt\":\"1\",\"imageURL\":\"" + url + ".png\",\"createdAt\":\"1\"}";
    }

    [Fact]
    public void AChildsOwnWordsAreCachedWithTheirFilesAndJoinTheLessons()
    {
        using (Session s = new Session())
        {
            foreach (string name in new[] { "sun", "mop" })
            {
                File.WriteAllBytes(Path.Combine(s.Folder, name + ".png"), new Texture2D(4, 4).EncodeToPNG());
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Audio", "Words", "Wrd-Zip.wav"), Path.Combine(s.Folder, name + ".wav"));
            }
            string both = "sdk OnGetPrivateWords [" + Word("sun", "w1", s.Folder) + "," + Word("mop", "w2", s.Folder) + "]";
            s.Do(both);
            s.PlayingAt(1, "HAT");
            s.Do(both + "\nwait 0.1");
            string device = Path.Combine(s.Folder, "device");
            // The cache file names come from owner c1 and word ids w1 and w2.
            Assert.True(File.Exists(Path.Combine(device, "ACCc1.txt")));
            Assert.True(File.Exists(Path.Combine(device, "IMGw1.png")) && File.Exists(Path.Combine(device, "VFXw2.wav")));
            Assert.Equal(new[] { "SUN", "MOP" }, s.Scene.lessons.words.Where(w => w.curriculum == "custom").Select(w => w.word));
            bool met = false;
            for (int lesson = 7; lesson <= 16 && !met; lesson++)
            {
                s.Scene.lessons.GoToLesson(lesson);
                // currentLesson is private, so reflection reads the word list that GoToLesson just
                // built.
                List<WordList> words = (List<WordList>)typeof(LessonManager).GetField("currentLesson", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s.Scene.lessons);
                met = words.Any(w => w.word == "SUN" || w.word == "MOP");
            }
            Assert.True(met);

            // Resending only sun deletes w2's cached image and keeps w1's; an empty list then
            // removes every custom word.
            s.Do("sdk OnGetPrivateWords [" + Word("sun", "w1", s.Folder) + "]\nwait 0.5");
            Assert.False(File.Exists(Path.Combine(device, "IMGw2.png")));
            Assert.True(File.Exists(Path.Combine(device, "IMGw1.png")));
            s.Do("sdk OnGetPrivateWords []\nwait 0.1");
            Assert.DoesNotContain(s.Scene.lessons.words, w => w.curriculum == "custom");
        }
    }
}
