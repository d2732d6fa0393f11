using Microsoft.Xna.Framework;

namespace SixChambersDeep.Physics;

/// <summary>
/// An axis-aligned bounding box: the collision shape used by the game's physics.
/// </summary>
public readonly record struct Aabb(float X, float Y, float Width, float Height)
{
    public float Left  => X;
    public float Right => X + Width;
    public float Top    => Y;
    public float Bottom => Y + Height;

    /// <summary>Top-left corner.</summary>
    public Vector2 Position => new(X, Y);

    public Vector2 Center => new(X + Width / 2f, Y + Height / 2f);

    public static Aabb FromCenter(Vector2 center, float width, float height) =>
        new(center.X - width / 2f, center.Y - height / 2f, width, height);

    public Aabb Offset(float dx, float dy) => this with { X = X + dx, Y = Y + dy };

    /// <summary>
    /// Grows the box by amount on every side, so width and height grow by twice amount; a negative
    /// amount shrinks it.
    /// </summary>
    public Aabb Inflate(float amount) => new(X - amount, Y - amount, Width + 2f * amount, Height + 2f * amount);

    /// <summary>Strict overlap: boxes that only share an edge do not count.</summary>
    public bool Intersects(Aabb other)
    {
        // Edges are compared strictly, so a body resting flush against an obstacle does not count
        // as overlapping it and can slide along its face.
        return Left < other.Right && other.Left < Right
            && Top < other.Bottom && other.Top < Bottom;
    }

    /// <summary>The box as an integer rectangle, its position floored.</summary>
    public Rectangle ToRectangle() => new((int)MathF.Floor(X), (int)MathF.Floor(Y), (int)Width, (int)Height);
}
