using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>
/// A reading sign: a square to stand next to, a line of text to read.
/// </summary>
public sealed class Sign
{
    /// <summary>
    /// The sign's square, in pixels; the position passed in is its top-left corner.
    /// </summary>
    public const int Size = 10;

    /// <summary>How close, in pixels, counts as standing next to one.</summary>
    public const float ReadReach = 12f;

    public Sign(Vector2 position, string text)
    {
        Bounds = new Aabb(position.X, position.Y, Size, Size);
        Text = text;
    }

    public Aabb Bounds { get; }

    /// <summary>The line the player reads when they stand by it.</summary>
    public string Text { get; }

    /// <summary>Whether the player counts as standing by the sign.</summary>
    public bool InReach(Aabb player) => Bounds.Inflate(ReadReach).Intersects(player);
}
