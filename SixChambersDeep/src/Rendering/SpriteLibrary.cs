using Microsoft.Xna.Framework.Graphics;

namespace SixChambersDeep.Rendering;

/// <summary>
/// An image from Content/Sprites: one square frame, or an animation strip of square frames
/// laid side by side.
/// </summary>
public sealed record Sprite(Texture2D Texture)
{
    /// <summary>Frames are as wide as the strip is tall.</summary>
    public int FrameSize => Texture.Height;

    /// <summary>How many frames the strip holds, at least one.</summary>
    public int FrameCount => Math.Max(1, Texture.Width / FrameSize);

    /// <summary>The source rectangle of a frame, clamped to the strip.</summary>
    public Rectangle Frame(int index) =>
        new(Math.Clamp(index, 0, FrameCount - 1) * FrameSize, 0, FrameSize, FrameSize);
}

/// <summary>
/// The game's sprites by name, read as raw PNGs from Content/Sprites (no content pipeline).
/// </summary>
public sealed class SpriteLibrary : IDisposable
{
    private readonly Dictionary<string, Sprite> _sprites;

    private SpriteLibrary(Dictionary<string, Sprite> sprites) => _sprites = sprites;

    /// <summary>
    /// Reads Content/Sprites/&lt;name&gt;.png for each name; a name with no file is left out,
    /// so the renderer draws its plain stand-in.
    /// </summary>
    public static SpriteLibrary Load(GraphicsDevice device, IEnumerable<string> names)
    {
        var sprites = new Dictionary<string, Sprite>();
        foreach (var name in names.Distinct())
        {
            try
            {
                using var stream = TitleContainer.OpenStream(Path.Combine("Content", "Sprites", name + ".png"));
                sprites[name] = new Sprite(Texture2D.FromStream(device, stream));
            }
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
        }

        return new SpriteLibrary(sprites);
    }

    /// <summary>The named sprite, or null when it has no file.</summary>
    public Sprite? Get(string name) => _sprites.GetValueOrDefault(name);

    public void Dispose()
    {
        foreach (var sprite in _sprites.Values)
        {
            sprite.Texture.Dispose();
        }

        _sprites.Clear();
    }
}
