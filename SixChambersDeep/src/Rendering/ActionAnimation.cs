namespace SixChambersDeep.Rendering;

/// <summary>
/// Maps a normalized action progress (0..1) onto a frame of an action strip. Pure
/// game logic, so headless tests cover it; the screen owns the drawing and the timings.
/// </summary>
public static class ActionAnimation
{
    /// <summary>
    /// Frame index for a progress value: the action spans the whole progress range,
    /// clamped so 0 shows frame 0 and 1 shows the last frame.
    /// </summary>
    public static int FrameIndex(float progress, int frameCount) =>
        frameCount <= 0 ? 0 : Math.Clamp((int)(progress * frameCount), 0, frameCount - 1);
}
