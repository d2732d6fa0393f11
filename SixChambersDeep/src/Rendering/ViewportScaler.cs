namespace SixChambersDeep.Rendering;

/// <summary>
/// Where the 320x180 virtual screen lands on the back buffer: scaled by the largest
/// whole number that fits, at least 1, and centred, so pixels stay square and the rest is letterbox.
/// </summary>
public static class ViewportScaler
{
    public const int VirtualWidth = 320;
    public const int VirtualHeight = 180;

    /// <summary>The destination rectangle for a back buffer of the given size.</summary>
    public static Rectangle ComputeDestination(int backBufferWidth, int backBufferHeight)
    {
        var scale = Math.Max(1, Math.Min(backBufferWidth / VirtualWidth, backBufferHeight / VirtualHeight));
        var width = VirtualWidth * scale;
        var height = VirtualHeight * scale;
        return new Rectangle((backBufferWidth - width) / 2, (backBufferHeight - height) / 2, width, height);
    }
}
