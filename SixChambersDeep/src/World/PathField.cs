using SixChambersDeep.Physics;

namespace SixChambersDeep.World;

/// <summary>
/// Where everything that wants to reach a spot moves: a field of walkable tiles measured in steps from a goal, so
/// following it downhill always arrives, and arrives by the shortest way there is. One per goal, walked once and then
/// asked any number of times. Eight ways to step, a diagonal only where both tiles beside it are open, so no step
/// cuts a corner.
/// </summary>
public sealed class PathField
{
    private const int Unreachable = -1;

    private readonly CollisionGrid _grid;
    private readonly bool[] _blocked;
    private readonly int[] _steps;
    private readonly Vector2 _goal;

    public static PathField Toward(CollisionGrid grid, Vector2 goal, IEnumerable<Aabb> fixtures)
    {
        // A tile counts as blocked wherever MovementRules.Walker answers true for it.
        var blocked = new bool[grid.Width * grid.Height];
        for (var y = 0; y < grid.Height; y++)
        for (var x = 0; x < grid.Width; x++)
            blocked[y * grid.Width + x] = MovementRules.Walker(grid[x, y]);

        var goalTile = ToTile(goal);

        foreach (var fixture in fixtures)
        {
            // A fixture blocks only the single tile under its center, not every tile its box
            // covers.
            var holding = ToTile(fixture.Center);
            // The tile the goal stands on is never treated as blocked, even with a fixture on it.
            if (grid.IsInBounds(holding.X, holding.Y) && holding != goalTile)
                blocked[holding.Y * grid.Width + holding.X] = true;
        }

        var steps = new int[grid.Width * grid.Height];
        Array.Fill(steps, Unreachable);
        var field = new PathField(grid, blocked, steps, goal);
        // A goal on a blocked or out-of-bounds tile leaves every tile Unreachable, so StepsFrom
        // answers null everywhere.
        if (!field.IsOpen(goalTile))
            return field;

        // Plain breadth-first out from the goal, stepping the opposite way: a tile nine steps from a
        // destination is nine steps from it walked either way, so the same numbers serve everyone.
        var queue = new Queue<Point>();
        steps[goalTile.Y * grid.Width + goalTile.X] = 0;
        queue.Enqueue(goalTile);
        while (queue.TryDequeue(out var tile))
        {
            // Breadth-first order reaches each tile first by a shortest route, so the first number
            // written is final.
            var next = steps[tile.Y * grid.Width + tile.X] + 1;
            foreach (var step in Steps)
            {
                var there = tile + step;
                // CanStep checks bounds before the array is read; a tile already numbered was
                // reached no later and keeps its count.
                if (!field.CanStep(tile, step) || steps[there.Y * grid.Width + there.X] != Unreachable)
                    continue;
                steps[there.Y * grid.Width + there.X] = next;
                queue.Enqueue(there);
            }
        }
        return field;
    }

    /// <summary>How many steps from here to the goal, or nothing if the goal cannot be reached from here.</summary>
    public int? StepsFrom(Vector2 position)
    {
        var tile = ToTile(position);
        // A position off the grid or on a blocked tile reads as unreachable rather than indexing
        // out of range.
        var steps = IsOpen(tile) ? _steps[tile.Y * _grid.Width + tile.X] : Unreachable;
        return steps == Unreachable ? null : steps;
    }

    /// <summary>
    /// The pixel to walk toward from here: the center of the neighboring tile that is one step nearer,
    /// or nothing if standing where you are is as close as the field gets.
    /// </summary>
    public Vector2? NextWaypoint(Vector2 position)
    {
        var here = StepsFrom(position);
        // Null covers both an unreachable tile and standing on the goal tile itself, at zero
        // steps.
        if (here is not > 0)
            return null;

        var tile = ToTile(position);

        // Among equally near tiles, the one whose center lies closest to the goal itself wins.
        return Steps
            .Where(step => CanStep(tile, step)
                && _steps[(tile.Y + step.Y) * _grid.Width + tile.X + step.X] == here.Value - 1)
            .Select(step => new Vector2(
                (tile.X + step.X + .5f) * CollisionGrid.TileSize,
                (tile.Y + step.Y + .5f) * CollisionGrid.TileSize))
            .OrderBy(center => Vector2.DistanceSquared(center, _goal))
            .Cast<Vector2?>()
            .FirstOrDefault();
    }

    private PathField(CollisionGrid grid, bool[] blocked, int[] steps, Vector2 goal)
    {
        _grid = grid;
        _goal = goal;
        _blocked = blocked;
        _steps = steps;
    }

    private bool IsOpen(Point tile) =>
        _grid.IsInBounds(tile.X, tile.Y) && !_blocked[tile.Y * _grid.Width + tile.X];

    /// <summary>Whether a step lands on an open tile; a diagonal also needs both tiles beside it open.</summary>
    private bool CanStep(Point from, Point step) =>
        IsOpen(from + step)
        && (step.X == 0 || step.Y == 0
            || IsOpen(new Point(from.X + step.X, from.Y)) && IsOpen(new Point(from.X, from.Y + step.Y)));

    /// <summary>
    /// Floor rather than truncation, so a pixel just left of or above zero maps to tile -1 and
    /// stays out of bounds instead of folding onto tile 0.
    /// </summary>
    private static Point ToTile(Vector2 pixel) =>
        new((int)MathF.Floor(pixel.X / CollisionGrid.TileSize), (int)MathF.Floor(pixel.Y / CollisionGrid.TileSize));

    /// <summary>The eight ways to step: sideways and ahead first, then the diagonals.</summary>
    private static readonly Point[] Steps =
    [
        new(1, 0), new(-1, 0), new(0, 1), new(0, -1),
        new(1, 1), new(1, -1), new(-1, 1), new(-1, -1),
    ];
}
