/*
 * Exercises the SFX manager's pool of emitters and the random choices a sound cue makes, using
 * generated clips and no level except in the last test. Emitters can play at a point or follow a
 * transform. They are released when their clip ends, and when every emitter is busy the pool takes
 * the one furthest from the listener. The Started list records only clips whose names start with
 * "clip" or "radio".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.Audio;
using Belvovan.RuntimeTerminal.Core;
using UnityEngine;
using Xunit;

public class SoundTests : IDisposable
{
    private readonly List<string> Started = new List<string>();

    public SoundTests()
    {
        Game.Boot();
        AudioSource.PlayStarted += OnPlayStarted;
    }

    public void Dispose() => AudioSource.PlayStarted -= OnPlayStarted;

    private void OnPlayStarted(AudioSource source)
    {
        if (source.clip.name.StartsWith("clip") || source.clip.name.StartsWith("radio")) Started.Add(source.clip.name);
    }

    /// <summary>
    /// Builds a cue whose private Clips field is set through reflection to one generated mono clip
    /// per length, named clip0, clip1 and so on. For example, Cue(0.5f) gives clip0 with 22050
    /// samples at 44100 Hz.
    /// </summary>
    private static JHSoundCue Cue(params float[] lengths) => ScriptableObject.CreateInstance<JHSoundCue>()
        .Set("Clips", lengths.Select((length, i) => AudioClip.Create($"clip{i}", (int)(length * 44100), 1, 44100, false)).ToList());

    [Fact]
    public void EmittersPlayAtAPointOrOnATransformAndAreReleasedWhenTheSoundEnds()
    {
        var cue = Cue(0.5f);
        var atPoint = JHSFXManager.Play(cue, new Vector3(1, 2, 3));
        var holder = new GameObject("Holder");
        var onHolder = JHSFXManager.Play(cue, holder.transform);
        holder.transform.position = new Vector3(5, 0, 0);
        Assert.True(atPoint.IsPlaying && onHolder.IsPlaying);
        Assert.Equal(new Vector3(1, 2, 3), atPoint.Position);
        Assert.Equal(new Vector3(5, 0, 0), onHolder.Position);
        // Playing on an emitter that is already in use returns that same emitter and starts the
        // clip again.
        Assert.Same(onHolder, JHSFXManager.Play(onHolder, cue, Vector3.one));
        Assert.Equal(new[] { "clip0", "clip0", "clip0" }, Started);

        // After 35 frames the emitter on the holder has been released and its position reset to
        // zero, and the next Play returns the point emitter.
        Game.Frames(35);
        Assert.False(onHolder.IsPlaying);
        Assert.Equal(Vector3.zero, onHolder.Position);
        Assert.Same(atPoint, JHSFXManager.Play(cue, Vector3.zero));
    }

    [Fact]
    public void WithAllEmittersBusyTheOneFurthestFromTheListenerIsTaken()
    {
        // With the listener at x -150, the emitter at index 50 is placed at -200, 50 units away,
        // and index 127 sits 277 units away. The 128 distinct emitters are all busy with the
        // 5-second clip, so the next Play takes emitters[127], the one furthest from the listener.
        new GameObject("Listener", typeof(AudioListener)).transform.position = new Vector3(-150, 0, 0);
        Game.Frames(1);
        var cue = Cue(5f).Set("SpatialBlend", 1f);
        var emitters = Enumerable.Range(0, 128).Select(i => JHSFXManager.Play(cue, new Vector3(i == 50 ? -200 : i, 0, 0))).ToList();
        Assert.Equal(128, emitters.Distinct().Count());
        Assert.Same(emitters[127], JHSFXManager.Play(cue, Vector3.zero));
    }

    [Fact]
    public void ANullCueIsAnErrorInTheLog()
    {
        // A null cue returns no emitter, and the error shows up in the terminal buffer one frame
        // later.
        Assert.Null(JHSFXManager.Play(null, Vector3.zero));
        Game.Frames(1);
        Assert.Equal(LogType.Error, Terminal.MessageBufferStatic[0].LogType);
        Assert.Contains("cue must not be null", Terminal.MessageBufferStatic[0].Message);
    }

    [Fact]
    public void ACueOfThreeClipsNeverRepeatsTheLastOne()
    {
        var cue = Cue(1, 1, 1);
        var picks = Enumerable.Range(0, 200).Select(_ => cue.GetRandomClip()).ToList();
        // Over 200 picks, no clip comes up twice in a row, and all three clips are used.
        Assert.All(picks.Zip(picks.Skip(1)), pair => Assert.NotSame(pair.First, pair.Second));
        Assert.Equal(3, picks.Distinct().Count());
    }

    [Fact]
    public void VolumeAndPitchStayInTheirRanges()
    {
        // Both ranges are given with their larger value first. Volume comes from 0.4 to 0.8
        // multiplied by 0.5, giving 0.2 to 0.4, and pitch is 1 plus an offset from -0.1 to 0.2,
        // giving 0.9 to 1.2.
        var cue = Cue(1).Set("VolumeRange", new Vector2(0.8f, 0.4f)).Set("VolumeMultiplier", 0.5f).Set("PitchOffsetRange", new Vector2(0.2f, -0.1f));
        for (int i = 0; i < 200; i++)
        {
            Assert.InRange(cue.GetRandomVolume(), 0.2f, 0.4f);
            Assert.InRange(cue.GetRandomPitch(), 0.9f, 1.2f);
        }
    }

    [Fact]
    public void TheCuePlayerPlaysOnStartAndRetriggersAfterItsClipAndADelay()
    {
        // In the level, one clip starts on the first frame and no other starts in the next 145
        // frames. A second clip, different from the first, starts within the following 45.
        Game.Boot(withLevel: true);
        Game.Frames(1);
        Assert.Single(Started);
        Game.Frames(145);
        Assert.Single(Started);
        Game.Frames(45);
        Assert.Equal(2, Started.Count);
        Assert.NotEqual(Started[0], Started[1]);
    }
}
