using Microsoft.Xna.Framework;
using SixChambersDeep.World;

namespace SixChambersDeep.Physics;

/// <summary>
/// A body that coasts: it keeps sliding after its initial push, shedding speed at a constant
/// <see cref="Deceleration"/> and coming to rest on its own.
/// </summary>
public sealed class SlidingBody
{
    public SlidingBody(Vector2 position, Vector2 size, float deceleration)
    {
        Position = position;
        Size = size;
        Deceleration = deceleration;
    }

    public Vector2 Position { get; set; }

    public Vector2 Size { get; }

    public Vector2 Velocity { get; set; }

    public float Deceleration { get; }

    public Aabb Bounds => new(Position.X, Position.Y, Size.X, Size.Y);

    public bool IsMoving => Velocity != Vector2.Zero;

    /// <summary>
    /// Advances the slide by <paramref name="dt"/> seconds, stopping on contact with the tile grid
    /// and the obstacle bounds given. Returns what happened on the tile grid.
    /// </summary>
    public MoveResult Update(float dt, CollisionGrid grid, Func<TileType, bool> blocks,
        IReadOnlyList<Aabb>? obstacles = null)
    {
        // A body at rest does no grid query and reports no contact.
        if (!IsMoving)
            return new MoveResult(Position, false, false);

        MoveResult moved = TileMover.Move(grid, Bounds, Velocity * dt, blocks, obstacles: obstacles);
        Position = moved.Position;

        Vector2 velocity = Velocity;
        // A wall contact kills speed on that axis only, so the body keeps sliding along the wall
        // on the other.
        if (moved.BlockedX)
            velocity.X = 0f;
        if (moved.BlockedY)
            velocity.Y = 0f;

        float speed = velocity.Length();
        // Speed drops linearly and is clamped at zero, so a large dt stops the body rather than
        // reversing it.
        float newSpeed = MathF.Max(0f, speed - Deceleration * dt);
        // The blocked axes were zeroed above, so the remaining speed is rescaled along the
        // unblocked direction only; a zero result skips the division by zero speed.
        Velocity = newSpeed > 0f ? velocity * (newSpeed / speed) : Vector2.Zero;

        return moved;
    }
}
