using SixChambersDeep.Flow;
using SixChambersDeep.Gym;

namespace SixChambersDeep.Audio;

public enum MusicTrack { Title, Desert, Mine, Boss, Ending }

public static class MusicTracks
{
    /// <summary>
    /// What <paramref name="track"/> is called in the content folder: the
    /// enum's own name in lower case — <c>title.mp3</c>, not
    /// <c>Title.mp3</c>.
    /// </summary>
    public static string FileName(this MusicTrack track) =>
        track.ToString().ToLowerInvariant();

    /// <summary>Quieter than the level music, not instead of it — see
    /// <see cref="VolumeFor"/>.</summary>
    public const float PausedVolume = 0.35f;

    /// <summary>Which track the room calls for; null means silence.</summary>
    public static MusicTrack? For(GameFlow flow)
    {
        // Title and Ending pick their track before the room is looked at.
        switch (flow.State)
        {
            case FlowState.Title: return MusicTrack.Title;
            case FlowState.Ending: return MusicTrack.Ending;
        }
        var room = flow.Scene.Room;
        // A dead foreman gives silence rather than falling back to the level music.
        if (room.Foreman is { } foreman && foreman.IsDead)
            // Fade to silence and let the room be the room.
            return null;
        // Any foreman present, alive, means the boss track; otherwise the level decides between
        // mine and desert.
        return room.Foreman is null
            ? room.Level.IsMine ? MusicTrack.Mine : MusicTrack.Desert
            : MusicTrack.Boss;
    }

    /// <summary>
    /// Music plays quieter while paused, so the world is still there
    /// behind the menu.
    /// </summary>
    public static float VolumeFor(GameFlow flow) =>
        flow.State == FlowState.Paused ? PausedVolume : 1f;
}
