/*
 * Runs the audio manager in a game Session: the "audio" lines logged since a mark show the order
 * in which queued dialog clips play, and Decibels reads the mixer level each settings slider sets.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests
{
    [Fact]
    public void SuccessClipsGoFirstAndDropWhatWasQueuedEarlier()
    {
        using (Session s = new Session())
        {
            AudioManager audio = Object.FindObjectOfType<AudioManager>();
            s.Do("wait 0.1");
            int mark = s.Mark;
            audio.QueueAnnouncementAudio(audio.GetClipForDialog(DIALOG.PROMPT_ROLL), false);
            audio.QueueErrorAudio(audio.GetClipForDialog(DIALOG.PROMPT_TRY_AGAIN));
            audio.QueueSuccessAudio(audio.GetClipForDialog(DIALOG.GREAT));
            s.Do("wait 2");
            // The clips were queued as announcement, error, success, but they play success first,
            // then announcement, then error.
            Assert.Equal(new[] { "audio Dia-Great", "audio Dia-Roll", "audio Dia-TryAgain" }, s.Since(mark));
            mark = s.Mark;
            audio.QueueAnnouncementAudio(audio.GetClipForDialog(DIALOG.PROMPT_KNOCK), false);
            audio.QueueAnnouncementAudio(audio.GetClipForDialog(DIALOG.INFO_PICTURE), false);
            s.Do("wait 0.1");
            audio.QueueSuccessAudio(audio.GetClipForDialog(DIALOG.NICE));
            s.Do("wait 2");
            // Knock, queued first, still plays before NiceWork, and the Picture clip that was
            // still waiting is dropped.
            Assert.Equal(new[] { "audio Dia-Knock", "audio Dia-NiceWork" }, s.Since(mark));
        }
    }

    [Fact]
    public void SliderVolumesAreSquaredIntoDecibels()
    {
        using (Session s = new Session())
        {
            s.PlayingAt(1, "HAT");
            s.Do("hold SettingsButton\nslider BGMSlider 0.5\nslider SFXSlider 0\nslider VOXSlider 1");
            // 0.5 squared is 0.25, and 20·log10(0.25) ≈ -12.04 dB; a slider at 0 floors at -80 dB,
            // and the VOX slider at 1 reads 0 dB on the mixer's VFXVolume.
            Assert.Equal(-12.04f, s.Decibels("BGMVolume"), 2);
            Assert.Equal(0.5f, Object.FindObjectOfType<AudioManager>().GetVolume(VOLUME.BGM), 3);
            Assert.Equal(-80f, s.Decibels("SFXVolume"));
            Assert.Equal(0f, s.Decibels("VFXVolume"));
        }
    }
}
