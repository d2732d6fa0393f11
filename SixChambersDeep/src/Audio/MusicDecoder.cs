using NLayer;

namespace SixChambersDeep.Audio;

/// <summary>
/// Decodes MP3 music into interleaved stereo float PCM and its sample rate.
/// </summary>
public static class MusicDecoder
{
    public static (float[] Samples, int SampleRate) Decode(Stream mp3)
    {
        // The source is copied into memory first so the decoder gets a seekable stream regardless
        // of what was passed in.
        using var copy = new MemoryStream();
        mp3.CopyTo(copy);
        copy.Position = 0;

        using var reader = new MpegFile(copy);
        var interleaved = new List<float>();
        // Buffer sized for 8192 frames of whatever channel count the file has.
        var chunk = new float[8192 * reader.Channels];
        int read;

        while ((read = reader.ReadSamples(chunk, 0, chunk.Length)) > 0)
        {
            if (reader.Channels == 2)
            {
                // Only the read count is copied; the buffer tail may hold stale samples from the
                // previous chunk.
                interleaved.AddRange(chunk.AsSpan(0, read));
            }
            else
            {
                // Mono sources would play back at double speed as interleaved stereo.
                foreach (var sample in chunk.AsSpan(0, read))
                {
                    // Each mono sample is written twice to make left/right pairs. Sources other
                    // than mono or stereo are duplicated the same way.
                    interleaved.Add(sample);
                    interleaved.Add(sample);
                }
            }
        }

        return (interleaved.ToArray(), reader.SampleRate);
    }
}
