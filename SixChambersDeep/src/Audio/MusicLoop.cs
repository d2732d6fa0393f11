using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SixChambersDeep.Audio;

/// <summary>The part of a track that repeats.</summary>
// `Start` and `End` are in frames; a frame is one left/right pair of
// samples, and the end is the first frame *not* to play.
// `Once` plays the whole piece through and stops: a finale that resolves
// and is left.
public sealed record MusicLoop(
    [property: JsonPropertyName("loopStart")] int Start,
    [property: JsonPropertyName("loopEnd")] int End,
    [property: JsonPropertyName("once")] bool Once = false)
{
    /// <summary>
    /// Frames before the loop end that are crossfaded with the frames just
    /// before the loop start, so the wrap back to the start lands on audio
    /// that already continues what was playing.
    /// </summary>
    public const int SeamFrames = 2048;

    /// <summary>The whole piece, for a track with no arrangement file.</summary>
    public static MusicLoop Whole(int frames) =>
        new(0, frames, Once: false);

    /// <summary>
    /// Throws on a literal null document; a missing field keeps its default, so an absent "once"
    /// reads as a repeating loop.
    /// </summary>
    public static MusicLoop Parse(string json) =>
        JsonSerializer.Deserialize<MusicLoop>(json)
        ?? throw new InvalidDataException("Empty music loop file.");

    /// <summary>
    /// Writes the same JSON names Parse reads, so a saved arrangement round-trips.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, Options);

    static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
}
