using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.World;

/// <summary>
/// A circle of light: points and boxes that reach Center within Radius are lit;
/// everything else stays dark.
/// </summary>
public readonly record struct LightSource(Vector2 Center, float Radius)
{
    /// <summary>True if a point sits inside this patch of light.</summary>
    public bool Reaches(Vector2 point) => Vector2.DistanceSquared(Center, point) <= Radius * Radius;

    /// <summary>True if any part of the box reaches the patch of light.</summary>
    public bool Touches(Aabb box) => Reaches(new Vector2(Math.Clamp(Center.X, box.Left, box.Right), Math.Clamp(Center.Y, box.Top, box.Bottom)));
}
