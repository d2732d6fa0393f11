using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using SixChambersDeep.Flow;

namespace SixChambersDeep.Audio;

/// <summary>
/// Mp3 tracks through one dynamic device stream. Stream-decoding won't do:
/// the loop has to seam sample-exact, and
/// <see cref="DynamicSoundEffectInstance"/> takes buffers straight from us
/// rather than from a decoder with its own idea of where the end is.
/// </summary>
public sealed class MusicPlayer : IDisposable
{
    /// <summary>
    /// The device volume is this times the slewed user volume, so full volume still plays at half.
    /// </summary>
    public const float MasterVolume = 0.5f; // Levels are set at half

    // 2048 frames is ~46ms.
    const int BufferFrames = 2048;

    /// <summary>
    /// The device is kept topped up to three 2048-frame buffers; each tick refills only what it has
    /// drained.
    /// </summary>
    const int QueuedBuffers = 3; // ~140ms ahead of the device

    readonly DynamicSoundEffectInstance? _output;
    readonly MusicMixer _mixer = new();
    readonly ConcurrentDictionary<MusicTrack, Task<MusicClip?>> _loading = new();
    readonly float[] _mix = new float[BufferFrames * 2];
    /// <summary>
    /// Two bytes per 16-bit sample, two samples per frame.
    /// </summary>
    readonly byte[] _bytes = new byte[BufferFrames * 4];

    float _volume = 1;

    MusicPlayer(DynamicSoundEffectInstance? output) => _output = output;

    /// <summary>The user's mute toggle.</summary>
    public bool IsMuted { get; set; }

    /// <summary>Audio absent on the host silences music, never the game.</summary>
    public static MusicPlayer Create()
    {
        try
        {
            var output = new DynamicSoundEffectInstance(
                MusicMixer.SampleRate, AudioChannels.Stereo);
            output.Play();
            return new MusicPlayer(output);
        }
        catch (NoAudioHardwareException)
        {
            return new MusicPlayer(null);
        }
    }

    /// <summary>
    /// Aims the mix at <paramref name="track"/> (null for silence) and tops
    /// the device queue back up. Idempotent per room: call it every tick.
    /// </summary>
    public void Update(MusicTrack? track, float volume, float dt)
    {
        if (_output is null)
            return;
        // Retargets the mixer every tick; a clip still loading yields null and joins on a later
        // call.
        _mixer.Play(track, track is { } t ? Clip(t) : null);

        // A track that is neither wanted nor still fading is dropped, so
        // switching back reloads it fresh.
        foreach (var loaded in _loading.Keys)
            if (loaded != track
                    && _mixer.Voices.All(voice => voice.Track != loaded))
                _loading.TryRemove(loaded, out _);

        // Muting fades out at the same rate rather than cutting.
        var target = IsMuted ? 0 : volume;
        // Moves by at most 3 per second: at dt 1/60 that is 0.05 a tick.
        _volume = target > _volume
            ? Math.Min(target, _volume + VolumeRate * dt)
            : Math.Max(target, _volume - VolumeRate * dt);
        _output.Volume = MasterVolume * _volume;

        while (_output.PendingBufferCount < QueuedBuffers)
        {
            _mixer.Mix(_mix);
            for (var i = 0; i < _mix.Length; i++)
            {
                // Clamped rather than trusted: a summed fade crossing can
                // poke a frame past ±1, and the wrap to short is the click.
                var v = Math.Clamp(_mix[i], -1, 1);
                // Scaled by 32767 so ±1 stays in range of a short.
                var sample = (short)(v * short.MaxValue);
                // Little-endian: low byte first, as the device stream expects 16-bit PCM.
                _bytes[i * 2] = (byte)sample;
                _bytes[i * 2 + 1] = (byte)(sample >> 8);
            }
            _output.SubmitBuffer(_bytes);
        }
    }

    /// <summary>The track's clip, off the main thread so a decode doesn't
    /// take a frame; null until it lands, and for a failed load —
    /// music absent is never a crash.</summary>
    MusicClip? Clip(MusicTrack track)
    {
        // The decode is started only once per track while it stays in the dictionary.
        var task = _loading.GetOrAdd(track,
            wanted => Task.Run(() => Load(wanted)));
        // A faulted or still-running task both read as null, so a failed load plays as silence.
        return task.IsCompletedSuccessfully ? task.Result : null;
    }

    static MusicClip? Load(MusicTrack track)
    {
        var directory = Path.Combine("Content", "Music");
        try
        {
            float[] samples;
            int rate;
            using (var stream = TitleContainer.OpenStream(
                    Path.Combine(directory, track.FileName() + ".mp3")))
                (samples, rate) = MusicDecoder.Decode(stream);
            // The mixer plays samples at 44.1 kHz with no resampling, so another rate is refused.
            if (rate != MusicMixer.SampleRate)
                return null; // Pipeline failure, not a crash
            MusicLoop? loop = null;
            try
            {
                using var reader = new StreamReader(
                    TitleContainer.OpenStream(
                        Path.Combine(directory, track.FileName() + ".json")));
                // The arrangement file is optional; without it the whole piece loops.
                loop = MusicLoop.Parse(reader.ReadToEnd());
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
            return new MusicClip(samples, loop);
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
    }

    /// <summary>Slew towards the target, per second.</summary>
    const float VolumeRate = 3f;

    public void Dispose()
    {
        _output?.Stop();
        _output?.Dispose();
    }
}
