namespace SixChambersDeep.Audio;

/// <summary>
/// Pure mixing: which clips play, at what fade, from what point. No
/// device, no file I/O, no clock — <see cref="MusicPlayer"/> supplies
/// those — so the arithmetic can be driven one buffer at a time.
/// </summary>
public sealed class MusicMixer
{
    public const int SampleRate = 44100;
    public const float FadeSeconds = 1.5f;
    // Per frame.
    const float FadeStep = 1f / (SampleRate * FadeSeconds);

    readonly List<Voice> _voices = [];

    public IReadOnlyList<Voice> Voices => _voices;

    /// <summary>
    /// Aims the mix at <paramref name="track"/> — a clip being faded in
    /// wherever it has no voice — or, with null, fades everything out.
    /// A voice already fading out is turned back towards full rather than
    /// restarted: entering a boss door mid-exit shouldn't cut.
    /// </summary>
    public void Play(MusicTrack? track, MusicClip? clip)
    {
        // Retargets every voice, including one fading out, so returning to its track reverses the
        // fade instead of starting a second copy.
        foreach (var voice in _voices)
            voice.Target = voice.Track == track ? 1 : 0;
        // With no clip yet (still loading) nothing is added; the next call with the same track
        // adds it once the clip lands.
        if (track is { } wanted && clip is not null
                && _voices.All(voice => voice.Track != wanted))
            _voices.Add(new Voice(wanted, clip) { Target = 1 });
    }

    /// <summary>
    /// Fills <paramref name="buffer"/> — interleaved L/R, length a multiple
    /// of two — with the next span of the mix, after advancing every
    /// position and fade by exactly that many frames.
    /// </summary>
    public void Mix(float[] buffer)
    {
        // Voices add into the buffer, so it must start at silence.
        Array.Clear(buffer);
        foreach (var voice in _voices)
            voice.Mix(buffer);
        // Only voices fully faded and still aimed at zero are dropped; one turned back mid-fade
        // stays.
        _voices.RemoveAll(voice => voice.Gain <= 0 && voice.Target <= 0);
    }

    /// <summary>One track being mixed: where it is, how loud, where it's going.</summary>
    public sealed class Voice(MusicTrack track, MusicClip clip)
    {
        public MusicTrack Track { get; } = track;

        public MusicClip Clip { get; } = clip;

        /// <summary>The next frame to play.</summary>
        public int Position { get; private set; }

        /// <summary>The current fade, 0 to 1.</summary>
        public float Gain { get; private set; }

        /// <summary>Where the fade is heading.</summary>
        public float Target { get; set; }

        /// <summary>Set once a play-once piece has reached its end.</summary>
        public bool IsFinished { get; private set; }

        internal void Mix(float[] buffer)
        {
            if (IsFinished)
            {
                // A finished play-once voice outputs nothing; its gain is forced to 0 once
                // targeted out so the removal above can drop it.
                Gain = Target > 0 ? Gain : 0;
                return;
            }
            var loop = Clip.Loop;
            var samples = Clip.Samples;
            var length = loop.End - loop.Start;
            // Can be negative on a short loop; then the guard below keeps crossfading off.
            var seamStart = loop.End - MusicLoop.SeamFrames;
            // The seam needs a full lead-in before the loop start to fade into.
            var crossfades = !loop.Once && loop.Start >= MusicLoop.SeamFrames;
            for (var i = 0; i + 1 < buffer.Length && !IsFinished; i += 2)
            {
                // Gain steps once per frame, before the sample is scaled, so the fade advances
                // exactly with frames mixed.
                Gain = Target > Gain
                    ? Math.Min(Target, Gain + FadeStep)
                    : Math.Max(Target, Gain - FadeStep);
                var left = samples[Position * 2];
                var right = samples[Position * 2 + 1];
                if (crossfades && Position >= seamStart)
                {
                    // Ramps from 0 at seamStart towards 1 at the loop end: with 2048 seam frames,
                    // 1024 frames in gives 0.5.
                    var weight = (Position - seamStart) / (float)MusicLoop.SeamFrames;
                    // The frame one loop length back, just before Start, which the wrap then
                    // continues from.
                    var lead = Position - length;
                    left = left * (1 - weight) + samples[lead * 2] * weight;
                    right = right * (1 - weight) + samples[lead * 2 + 1] * weight;
                }
                buffer[i] += left * Gain;
                buffer[i + 1] += right * Gain;
                Position++;
                // A play-once piece runs to the file's last frame and ignores the loop end; a
                // looping one wraps at End.
                if (loop.Once ? Position >= Clip.Frames : Position >= loop.End)
                {
                    if (loop.Once)
                        IsFinished = true;
                    else
                        Position = loop.Start;
                }
            }
        }
    }
}
