using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace SixChambersDeep.Audio;

/// <summary>
/// Every sample as it was rendered, no streaming: these are fractions of a
/// second, and <see cref="SoundEffect"/> mixes the overlapping ones on the
/// audio thread.
/// </summary>
public sealed class SoundBoard : IDisposable
{
    public const float MasterVolume = 0.7f;

    // How far a sound at the room's edge is panned.
    const float PanWidth = 0.6f;

    readonly Dictionary<SoundCue, SoundEffect> _effects = [];

    /// <summary>The user's mute toggle.</summary>
    public bool IsMuted { get; set; }

    /// <summary>Loads whatever files exist; a missing one stays silent, and
    /// so does the whole board on a host with no device.</summary>
    public static SoundBoard Load()
    {
        // Sound effects go through here; the loop stops at the first no-hardware error, leaving
        // the board partial or empty.
        var board = new SoundBoard();
        foreach (var cue in Enum.GetValues<SoundCue>())
        {
            try
            {
                using var stream = TitleContainer.OpenStream(
                    Path.Combine("Content", "Audio", cue.FileName() + ".wav"));
                board._effects[cue] = SoundEffect.FromStream(stream);
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
            catch (NoAudioHardwareException) { break; }
        }
        return board;
    }

    /// <summary>
    /// Plays what the tick reported rather than deriving sounds from entity
    /// state. One voice per cue per tick — a burst of pellets is one shot,
    /// not a chorus of them.
    /// </summary>
    public void Play(IEnumerable<SoundEvent> sounds, float roomWidth)
    {
        if (IsMuted)
            return;
        // Keeps the first event of each cue, so its position sets the pan.
        foreach (var sound in sounds.DistinctBy(sound => sound.Cue))
        {
            if (_effects.TryGetValue(sound.Cue, out var effect))
                effect.Play(MasterVolume, 0f, Pan(sound.Position.X, roomWidth));
        }
    }

    /// <summary>The position across the room as pan, from −PanWidth at the
    /// left edge to +PanWidth at the right; centred for a room with no
    /// width.</summary>
    public static float Pan(float x, float roomWidth) =>
        roomWidth <= 0 ? 0
            : Math.Clamp((x / roomWidth * 2 - 1) * PanWidth, -PanWidth, PanWidth);

    public void Dispose()
    {
        foreach (var effect in _effects.Values)
            effect.Dispose();
        _effects.Clear();
    }
}
