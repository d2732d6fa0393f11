namespace SixChambersDeep.Audio;

/// <summary>
/// A decoded track — 44.1 kHz stereo, interleaved L/R — and where it
/// loops.
/// </summary>
public sealed class MusicClip
{
    // Clamps both ends rather than trusting them: a stale arrangement file
    // shouldn't be able to aim the mixer off the end of the buffer.
    public MusicClip(float[] samples, MusicLoop? loop = null)
    {
        Samples = samples;
        // A trailing odd sample is dropped: 9 floats make 4 frames.
        Frames = samples.Length / 2;
        var raw = loop ?? MusicLoop.Whole(Frames);
        // End lands in 1..Frames, so an empty loop or one past the buffer can't reach the mixer.
        var end = Math.Clamp(raw.End, 1, Frames);
        // Start stays strictly before End, so the loop length is at least one frame; for a
        // zero-frame file, End is still 1.
        Loop = raw with { Start = Math.Clamp(raw.Start, 0, end - 1), End = end };
    }

    /// <summary>Interleaved left/right, two floats per frame.</summary>
    public float[] Samples { get; }

    /// <summary>The length of the piece, in frames.</summary>
    public int Frames { get; }

    /// <summary>What part of it repeats, already clamped to the file.</summary>
    public MusicLoop Loop { get; }
}
