using Microsoft.Xna.Framework;
using SixChambersDeep.World;

namespace SixChambersDeep.Physics;

/// <summary>Outcome of moving a body against the tile grid.</summary>
public readonly record struct MoveResult(Vector2 Position, bool BlockedX, bool BlockedY);

/// <summary>Sweep-and-slide movement of a small body against a <see cref="CollisionGrid"/>.</summary>
public static class TileMover
{
    /// <summary>
    /// Maximum distance travelled per sub-step, in pixels. Larger movements are walked in
    /// pieces, so a big per-call movement cannot overshoot and tunnel through a wall a
    /// single integration step would have skipped over.
    /// </summary>
    private const float MaxStep = 8f;

    /// <summary>Positional epsilon for tile-boundary snapping, in pixels.</summary>
    private const float EdgeEpsilon = 0.001f;

    /// <summary>
    /// Moves <paramref name="box"/> by <paramref name="delta"/> (top-left by top-left) against the
    /// tile grid flags <paramref name="blocks"/>. The movement is split into <see cref="MaxStep"/>
    /// sub-steps; within a sub-step, each axis is applied independently and clamped flush
    /// against the obstructing tile, so the body slides along the wall rather than overlapping
    /// it. A blocked contact also stops the body on the faces of any
    /// <paramref name="obstacles"/> it clips, so live bodies do not overlap either.
    /// </summary>
    /// <param name="cornerTolerance">
    /// Pixels a blocked move may be nudged perpendicular to its travel to find a free path. When
    /// the target is blocked, offsets of 1 up to this many pixels to either side are probed; at
    /// the first free one the body, snapped to contact, is moved that way along the other axis
    /// by that offset, capped at the move's own size. Only used for single-axis moves.
    /// </param>
    public static MoveResult Move(CollisionGrid grid, Aabb box, Vector2 delta,
        Func<TileType, bool> blocks, int cornerTolerance = 0, IReadOnlyList<Aabb>? obstacles = null)
    {
        obstacles ??= Array.Empty<Aabb>();
        // Sub-step count comes from the longer axis: a delta of (20, 3) gives ceil(20 / 8) = 3
        // steps of about (6.67, 1).
        int steps = Math.Max(1, (int)MathF.Ceiling(MathF.Max(MathF.Abs(delta.X), MathF.Abs(delta.Y)) / MaxStep));
        // Both axes are divided by the same count, so the path keeps its direction across
        // sub-steps.
        Vector2 step = delta / steps;

        bool blockedX = false;
        bool blockedY = false;
        for (int i = 0; i < steps; i++)
        {
            // X is resolved before Y in every sub-step, so a diagonal move into a corner slides
            // along whichever wall the X pass leaves open.
            if (step.X != 0f)
            {
                box = MoveAxis(grid, box, step.X, horizontal: true, blocks, obstacles,
                    step.Y == 0f ? cornerTolerance : 0, out bool hit);
                blockedX |= hit;
            }

            if (step.Y != 0f)
            {
                box = MoveAxis(grid, box, step.Y, horizontal: false, blocks, obstacles,
                    step.X == 0f ? cornerTolerance : 0, out bool hit);
                blockedY |= hit;
            }
        }

        return new MoveResult(box.Position, blockedX, blockedY);
    }

    private static Aabb MoveAxis(CollisionGrid grid, Aabb box, float amount, bool horizontal,
        Func<TileType, bool> blocks, IReadOnlyList<Aabb> obstacles, int cornerTolerance, out bool blocked)
    {
        Aabb target = horizontal ? box.Offset(amount, 0f) : box.Offset(0f, amount);
        if (!IsBlocked(grid, box, target, blocks, obstacles))
        {
            blocked = false;
            return target;
        }

        blocked = true;
        Aabb snapped = SnapToContact(grid, box, target, amount, horizontal, blocks, obstacles);
        // Offsets are tried nearest first, and at each offset -1 before +1, so ties go toward the
        // negative side.
        for (int i = 1; i <= cornerTolerance; i++)
        {
            foreach (int sign in NudgeSigns)
            {
                // The probe is taken from the full target, not the snapped box, so it tests
                // whether the whole move would clear the corner.
                Aabb probe = horizontal ? target.Offset(0f, sign * i) : target.Offset(sign * i, 0f);
                if (!IsBlocked(grid, box, probe, blocks, obstacles))
                {
                    // The sideways nudge never exceeds the blocked move's own length, so a 2 pixel
                    // move with a 3 pixel clearance shifts only 2.
                    float nudge = sign * MathF.Min(i, MathF.Abs(amount));
                    // The nudge runs with tolerance 0, so the recursion stops after one level.
                    return MoveAxis(grid, snapped, nudge, !horizontal, blocks, obstacles,
                        cornerTolerance: 0, out _);
                }
            }
        }

        return snapped;
    }

    /// <summary>
    /// Whether the <paramref name="target"/> box would intrude into either the static tile grid
    /// or a live <paramref name="obstacles"/> rectangle. Obstacles the body already overlaps at
    /// its starting position (<paramref name="current"/>) do not count against the move, so a
    /// body that began wedged into another can still leave rather than deadlocking in place.
    /// </summary>
    private static bool IsBlocked(CollisionGrid grid, Aabb current, Aabb target, Func<TileType, bool> blocks,
        IReadOnlyList<Aabb> obstacles)
    {
        if (grid.OverlapsNew(current, target, blocks))
            return true;

        foreach (Aabb obstacle in obstacles)
        {
            // An obstacle already overlapped at the start is ignored, letting wedged bodies
            // separate.
            if (target.Intersects(obstacle) && !current.Intersects(obstacle))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Clamps <paramref name="target"/> back to the flush contact position along the travel axis
    /// against the overlapping tiles and every live obstacle the target newly intersects, never
    /// behind the body's current position. Obstacles the body already overlaps at rest were
    /// excluded from <see cref="IsBlocked"/> in the first place, so they are likewise skipped here.
    /// </summary>
    private static Aabb SnapToContact(CollisionGrid grid, Aabb box, Aabb target, float amount, bool horizontal,
        Func<TileType, bool> blocks, IReadOnlyList<Aabb> obstacles)
    {
        bool positive = amount > 0f;
        float limit = positive ? float.PositiveInfinity : float.NegativeInfinity;

        if (grid.OverlapsNew(box, target, blocks))
            limit = TileContact(box, target, positive, horizontal);

        foreach (Aabb obstacle in obstacles)
        {
            // Only obstacles newly entered by the move limit it, matching the rule in IsBlocked.
            if (!target.Intersects(obstacle) || box.Intersects(obstacle))
                continue;

            float edge = horizontal
                ? (positive ? obstacle.Left - box.Width : obstacle.Right)
                : (positive ? obstacle.Top - box.Height : obstacle.Bottom);
            // Of several contacts, the one nearest the start along the travel direction wins.
            limit = positive ? MathF.Min(limit, edge) : MathF.Max(limit, edge);
        }

        float current = horizontal ? box.X : box.Y;
        // The snap never moves the body backwards past where it began, even if a contact edge lies
        // behind it.
        float resolved = positive ? MathF.Max(current, limit) : MathF.Min(current, limit);
        return horizontal ? box with { X = resolved } : box with { Y = resolved };
    }

    /// <summary>Flush position along the travel axis against the contacted tile band.</summary>
    private static float TileContact(Aabb box, Aabb target, bool positive, bool horizontal)
    {
        // Tile edges are assumed to sit on a 16 pixel grid.
        const float cell = CollisionGrid.TileSize;

        if (horizontal)
        {
            return positive
                ? MathF.Floor((target.Right - EdgeEpsilon) / cell) * cell - box.Width
                : (MathF.Floor(target.Left / cell) + 1f) * cell;
        }

        return positive
            ? MathF.Floor((target.Bottom - EdgeEpsilon) / cell) * cell - box.Height
            : (MathF.Floor(target.Top / cell) + 1f) * cell;
    }

    private static readonly int[] NudgeSigns = { -1, 1 };
}
