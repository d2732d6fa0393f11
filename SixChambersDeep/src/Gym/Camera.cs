using SixChambersDeep.Levels;

namespace SixChambersDeep.Gym;

public static class Camera
{
    /// <summary>The play stage's size in pixels.</summary>
    public const int ViewWidth = 320;
    public const int ViewHeight = 176;

    /// <summary>The level's own camera for a target, in whole pixels for the blit.</summary>
    public static Point Focus(LevelData level, Vector2 target)
    {
        var track = Track(level, target);
        // Only Focus rounds; Track stays exact.
        return new((int)MathF.Round(track.X), (int)MathF.Round(track.Y));
    }

    /// <summary>
    /// The camera's exact position: centered on the target and kept inside the level, or pinned to the
    /// level's edge on an axis where the level is no larger than the view. Never rounded; <see cref="Focus"/> does that.
    /// </summary>
    public static Vector2 Track(LevelData level, Vector2 target) =>
        new(Axis(target.X, ViewWidth, level.PixelWidth), Axis(target.Y, ViewHeight, level.PixelHeight));

    private static float Axis(float target, int view, int room) =>
        room > view ? Math.Clamp(target - view / 2f, 0f, room - view) : 0f;
}
