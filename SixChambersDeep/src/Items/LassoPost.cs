using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>
/// A lasso post: something for the rope to hook on, so the player can swing from it.
/// </summary>
public sealed class LassoPost : ILassoTarget
{
    /// <summary>The post's square, in pixels.</summary>
    public const int Size = 10;

    /// <summary>
    /// The position is the post's top-left corner, not its center.
    /// </summary>
    public LassoPost(Vector2 position)
    {
        Bounds = new Aabb(position.X, position.Y, Size, Size);
    }

    public Aabb Bounds { get; }
}
