using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.World;

/// <summary>
/// Tile collision grid, 16px cells in room-local pixel coordinates with the
/// origin at the top-left, y growing downward.
///
/// Everything outside the grid reads as <see cref="TileType.Solid"/>, which
/// makes room bounds a solid frame without special-casing in entity code.
/// </summary>
public sealed class CollisionGrid
{
    public const int TileSize = 16;
    /// <summary>
    /// Subtracting this from right and bottom edges keeps a box ending exactly on x=32 in tiles 0-1
    /// instead of also touching tile 2.
    /// </summary>
    private const float EdgeEpsilon = 0.001f;

    private readonly TileType[] _tiles;

    public CollisionGrid(int width, int height)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height);
        Width = width;
        Height = height;
        _tiles = new TileType[width * height];
    }

    public int Width { get; }
    public int Height { get; }

    /// <summary>Tile at tile coordinates. Out of bounds is <see cref="TileType.Solid"/>.</summary>
    public TileType this[int x, int y]
    {
        // Reading outside the grid returns Solid, but writing outside throws, so a stray write
        // cannot be mistaken for a room edge.
        get => IsInBounds(x, y) ? _tiles[y * Width + x] : TileType.Solid;
        set
        {
            if (!IsInBounds(x, y))
            {
                throw new ArgumentOutOfRangeException(nameof(x), $"Tile ({x}, {y}) is outside the {Width}x{Height} grid.");
            }

            _tiles[y * Width + x] = value;
        }
    }

    public bool IsInBounds(int x, int y) => x >= 0 && y >= 0 && x < Width && y < Height;

    /// <summary>A deep copy; level state is mutable for destructible tiles.</summary>
    public CollisionGrid Clone()
    {
        var copy = new CollisionGrid(Width, Height);
        Array.Copy(_tiles, copy._tiles, _tiles.Length);
        return copy;
    }

    /// <summary>Tile under a room-local pixel position. O(1).</summary>
    public TileType TileAtPixel(Vector2 pixel) => this[ToTile(pixel.X), ToTile(pixel.Y)];

    /// <summary>
    /// True if any tile overlapping the rectangle passes the predicate. The
    /// right/bottom edges are nudged in so a box flush against a tile boundary
    /// does not also count the neighbouring tile.
    /// </summary>
    public bool Overlaps(Aabb box, Func<TileType, bool> blocks)
    {
        var minX = ToTile(box.Left);
        // A 16-wide box at Left 0 gives Right 16, and 15.999 floors to tile 0, so it spans one
        // tile column.
        var maxX = ToTile(box.Right - EdgeEpsilon);
        var minY = ToTile(box.Top);
        var maxY = ToTile(box.Bottom - EdgeEpsilon);
        for (var y = minY; y <= maxY; y++)
        {
            for (var x = minX; x <= maxX; x++)
            {
                if (blocks(this[x, y]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True if <paramref name="to"/> overlaps any blocking tile that the original
    /// <paramref name="from"/> box did not already overlap, so only *new* contact
    /// with a tile counts.
    /// </summary>
    public bool OverlapsNew(Aabb from, Aabb to, Func<TileType, bool> blocks)
    {
        // Tile span of the original box (inclusive).
        var fromMinX = ToTile(from.Left);
        var fromMaxX = ToTile(from.Right - EdgeEpsilon);
        var fromMinY = ToTile(from.Top);
        var fromMaxY = ToTile(from.Bottom - EdgeEpsilon);

        // Tile span of the new box.
        var toMaxX = ToTile(to.Right - EdgeEpsilon);
        var toMinY = ToTile(to.Top);

        // Only tiles outside the original span are tested, so a body already touching a blocking
        // tile can still move away or along it without being stopped.
        for (var y = toMinY; y <= ToTile(to.Bottom - EdgeEpsilon); y++)
        {
            for (var x = ToTile(to.Left); x <= toMaxX; x++)
            {
                // Skip tiles already present in the original box.
                if (x >= fromMinX && x <= fromMaxX && y >= fromMinY && y <= fromMaxY)
                {
                    continue;
                }

                if (blocks(this[x, y]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a grid from text rows: <c>.</c> empty, <c>#</c> solid, <c>O</c> pit,
    /// <c>=</c> low cover, <c>X</c> cracked.
    /// </summary>
    public static CollisionGrid FromRows(params string[] rows)
    {
        if (rows.Length == 0)
        {
            throw new ArgumentException("At least one row is required.", nameof(rows));
        }

        // The first row sets the width; every later row must match it exactly.
        var grid = new CollisionGrid(rows[0].Length, rows.Length);
        for (var y = 0; y < rows.Length; y++)
        {
            if (rows[y].Length != grid.Width)
            {
                throw new ArgumentException($"Row {y} has length {rows[y].Length}; expected {grid.Width}.", nameof(rows));
            }

            for (var x = 0; x < grid.Width; x++)
            {
                grid[x, y] = rows[y][x] switch
                {
                    '.' => TileType.Empty,
                    '#' => TileType.Solid,
                    'O' => TileType.Pit,
                    '=' => TileType.LowCover,
                    'X' => TileType.Cracked,
                    var c => throw new ArgumentException($"Unknown tile '{c}' at ({x}, {y}).", nameof(rows)),
                };
            }
        }

        return grid;
    }

    /// <summary>
    /// Destroys every cracked tile overlapping the rectangle, leaving empty
    /// space behind. Returns the tile coordinates that were destroyed so callers can
    /// show them.
    /// </summary>
    public List<Point> BreakCracked(Aabb area)
    {
        var broken = new List<Point>();
        var minX = ToTile(area.Left);
        var maxX = ToTile(area.Right - EdgeEpsilon);
        var minY = ToTile(area.Top);
        var maxY = ToTile(area.Bottom - EdgeEpsilon);
        for (var y = minY; y <= maxY; y++)
        {
            for (var x = minX; x <= maxX; x++)
            {
                if (this[x, y] == TileType.Cracked)
                {
                    this[x, y] = TileType.Empty;
                    broken.Add(new Point(x, y));
                }
            }
        }

        return broken;
    }

    /// <summary>
    /// Destroys every cracked (X) tile whose closest point to <paramref name="center"/>
    /// falls within <paramref name="radius"/>, leaving empty space behind. Returns the
    /// tile coordinates that were destroyed so callers can show them.
    /// </summary>
    public List<Point> BreakCracked(Vector2 center, float radius)
    {
        var broken = new List<Point>();
        // Scans the whole grid, so cost grows with room size, not radius; tiles partly inside the
        // circle count because the nearest tile point is used.
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                // Clamping the center into the tile's pixel rectangle gives its nearest point; a
                // center inside the tile gives distance zero.
                var closest = Vector2.Clamp(center, new Vector2(x * TileSize, y * TileSize), new Vector2((x + 1) * TileSize, (y + 1) * TileSize));
                if (this[x, y] == TileType.Cracked && Vector2.DistanceSquared(center, closest) <= radius * radius)
                {
                    this[x, y] = TileType.Empty;
                    broken.Add(new Point(x, y));
                }
            }
        }

        return broken;
    }

    /// <summary>Tile column/row holding a room-local pixel: floor division, not truncation.</summary>
    private static int ToTile(float pixel) => (int)MathF.Floor(pixel / TileSize);
}
