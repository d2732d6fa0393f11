using SixChambersDeep.Audio;
using SixChambersDeep.Flow;
using SixChambersDeep.Input;

namespace SixChambersDeep.Tests;

/// <summary>The shipped sound and music files, through the game's own audio classes.</summary>
public class AudioTests
{
    private static string ContentFile(string folder, string name) =>
        Path.Combine(AppContext.BaseDirectory, "Content", folder, name);

    private static MusicClip ShippedClip(MusicTrack track)
    {
        using var mp3 = File.OpenRead(ContentFile("Music", track.FileName() + ".mp3"));
        var (samples, _) = MusicDecoder.Decode(mp3);
        return new MusicClip(samples, MusicLoop.Parse(File.ReadAllText(ContentFile("Music", track.FileName() + ".json"))));
    }

    [Fact]
    public void EverySoundCueHasItsWav()
    {
        var missing = Enum.GetValues<SoundCue>().Where(cue => !File.Exists(ContentFile("Audio", cue.FileName() + ".wav")));

        Assert.Empty(missing);
    }

    [Fact]
    public void EveryTrackDecodesAt44100IntoStereo()
    {
        foreach (var track in Enum.GetValues<MusicTrack>())
        {
            using var mp3 = File.OpenRead(ContentFile("Music", track.FileName() + ".mp3"));
            var (samples, rate) = MusicDecoder.Decode(mp3);

            Assert.Equal(MusicMixer.SampleRate, rate);
            Assert.True(samples.Length > MusicMixer.SampleRate * 2, $"{track} is shorter than a second");
            Assert.Equal(0, samples.Length % 2);
        }
    }

    [Fact]
    public void TheTitleWrapsBackToItsLoopStartThroughTheSeam()
    {
        var clip = ShippedClip(MusicTrack.Title);
        Assert.False(clip.Loop.Once);
        Assert.InRange(clip.Loop.Start, MusicLoop.SeamFrames, clip.Loop.End - 1);
        var mixer = new MusicMixer();
        mixer.Play(MusicTrack.Title, clip);

        mixer.Mix(new float[(clip.Loop.End + 100) * 2]);

        Assert.Equal(clip.Loop.Start + 100, mixer.Voices.Single().Position);
    }

    [Fact]
    public void TheEndingPlaysThroughOnceAndStops()
    {
        var clip = ShippedClip(MusicTrack.Ending);
        Assert.True(clip.Loop.Once);
        var mixer = new MusicMixer();
        mixer.Play(MusicTrack.Ending, clip);

        mixer.Mix(new float[(clip.Frames + 10) * 2]);
        var after = new float[2048];
        mixer.Mix(after);

        Assert.True(mixer.Voices.Single().IsFinished);
        Assert.All(after, sample => Assert.Equal(0f, sample));
    }

    [Fact]
    public void TheTrackFollowsTheScreenAndTheLevel()
    {
        var world = GymMapTests.LoadGym();
        var flow = new GameFlow(world);
        Assert.Equal(MusicTrack.Title, MusicTracks.For(flow));

        flow.SkipRooms(0);
        Assert.Equal(MusicTrack.Desert, MusicTracks.For(flow));
        Assert.Equal(1f, MusicTracks.VolumeFor(flow));
        Assert.Equal(MusicTrack.Mine, MusicTracks.For(new GameFlow(world, startLevel: "Mine")));

        flow.Update(new InputSnapshot(Vector2.Zero, InputButtons.Pause, InputButtons.Pause), 1f / 60f);
        Assert.Equal(FlowState.Paused, flow.State);
        Assert.Equal(MusicTrack.Desert, MusicTracks.For(flow));
        Assert.Equal(MusicTracks.PausedVolume, MusicTracks.VolumeFor(flow));
    }
}
