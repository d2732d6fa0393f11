using Microsoft.Xna.Framework;

namespace SixChambersDeep.Input;

/// <summary>
/// The eight compass directions, in screen space: x to the right, y down, clockwise from
/// east. Any non-zero vector snaps to the nearest of them.
/// </summary>
public enum Direction8
{
    East,
    SouthEast,
    South,
    SouthWest,
    West,
    NorthWest,
    North,
    NorthEast
}

/// <summary>
/// Conversions between a direction and a vector.
/// </summary>
public static class Direction8Extensions
{
    /// <summary>
    /// Both parts of a diagonal unit vector equal the square root of one half, about 0.707, so
    /// every entry has length 1.
    /// </summary>
    private static readonly float Diagonal = MathF.Sqrt(0.5f);

    /// <summary>
    /// This array is indexed by the enum's value, so its order must match the order Direction8
    /// declares.
    /// </summary>
    private static readonly Vector2[] Vectors =
    [
        new(1f, 0f),
        new(Diagonal, Diagonal),
        new(0f, 1f),
        new(-Diagonal, Diagonal),
        new(-1f, 0f),
        new(-Diagonal, -Diagonal),
        new(0f, -1f),
        new(Diagonal, -Diagonal)
    ];

    /// <summary>The unit vector this direction names.</summary>
    public static Vector2 ToVector(this Direction8 direction) => Vectors[(int)direction];

    /// <summary>The direction nearest the vector's angle, or <paramref name="fallback"/> for
    /// the zero vector.</summary>
    public static Direction8 FromVector(Vector2 vector, Direction8 fallback)
    {
        if (vector == Vector2.Zero)
        {
            return fallback;
        }
        // Atan2 gives angles in the range -π to π; dividing by π/4 and rounding picks the nearest
        // octant, e.g. (1,-1) gives -1, which wraps to 7, NorthEast.
        int index = (int)MathF.Round(MathF.Atan2(vector.Y, vector.X) / MathHelper.PiOver4);
        return (Direction8)((index % 8 + 8) % 8);
    }
}
