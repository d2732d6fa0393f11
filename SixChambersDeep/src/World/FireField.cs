using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.World;

/// <summary>
/// The room's fire tiles, 16px cells in room-local pixel coordinates like
/// <see cref="CollisionGrid"/>. This object carries the oil and fire state and its timing.
///
/// Oil ignites into burning fire; a burning tile after 0.1s ignites its four
/// neighbours exactly once; and every tile burns for 3s, after which it is bare.
/// </summary>
public sealed class FireField
{
    public const float SpreadDelay = 0.1f;
    public const float BurnTime = 3;

    private enum Cell
    {
        Bare,
        Oil,
        Burning,
    }

    private readonly Cell[] _cells;
    /// <summary>
    /// Only meaningful while a tile burns; Ignite resets it to zero.
    /// </summary>
    private readonly float[] _burnAge; // seconds since ignition, burning tiles only
    /// <summary>
    /// Set once per ignition so a burning tile spreads a single time, however long it burns.
    /// </summary>
    private readonly bool[] _spread;

    public FireField(int width, int height)
    {
        Width = width;
        Height = height;
        _cells = new Cell[width * height];
        _burnAge = new float[width * height];
        _spread = new bool[width * height];
    }

    public int Width { get; }
    public int Height { get; }

    /// <summary>True if the tile holds oil that has not caught yet.</summary>
    public bool IsOil(int x, int y) => At(x, y) == Cell.Oil;

    /// <summary>True if the tile is on fire right now.</summary>
    public bool IsBurning(int x, int y) => At(x, y) == Cell.Burning;

    /// <summary>Seconds since ignition; zero for tiles that are not burning.</summary>
    public float BurnAge(int x, int y) => IsBurning(x, y) ? _burnAge[y * Width + x] : 0;

    /// <summary>True if the tile under a room-local pixel is on fire right now.</summary>
    public bool IsBurningAt(Vector2 pixel) => IsBurning(ToTile(pixel.X), ToTile(pixel.Y));

    /// <summary>Tiles currently on fire, for the screen to draw.</summary>
    public IEnumerable<Point> BurningTiles
    {
        get
        {
            for (var i = 0; i < _cells.Length; i++)
            {
                if (_cells[i] == Cell.Burning)
                {
                    yield return new Point(i % Width, i / Width);
                }
            }
        }
    }

    /// <summary>Marks a tile as holding oil.</summary>
    public void AddOil(int x, int y)
    {
        if (InBounds(x, y))
        {
            _cells[y * Width + x] = Cell.Oil;
        }
    }

    /// <summary>True if this call ignites the tile: oil catches on the spot, nothing else burns.</summary>
    public bool Ignite(int x, int y)
    {
        // Only oil catches: bare and already-burning tiles return false, so re-igniting cannot
        // reset a fire's age.
        if (!IsOil(x, y))
        {
            return false;
        }

        var i = y * Width + x;
        _cells[i] = Cell.Burning;
        _burnAge[i] = 0;
        _spread[i] = false;
        return true;
    }

    /// <summary>Ignites the oil under a room-local pixel area.</summary>
    public void Ignite(Aabb area)
    {
        for (var y = ToTile(area.Top); y <= ToTile(area.Bottom - 0.001f); y++)
        {
            for (var x = ToTile(area.Left); x <= ToTile(area.Right - 0.001f); x++)
            {
                Ignite(x, y);
            }
        }
    }

    /// <summary>Ignites every oil tile whose center is within <paramref name="radius"/> of <paramref name="center"/>.</summary>
    public void Ignite(Vector2 center, float radius)
    {
        for (var y = 0; y < Height; y++)
        {
            for (var x = 0; x < Width; x++)
            {
                // Tile centers are used here, unlike CollisionGrid's nearest-point test, so a
                // circle clipping a tile's corner leaves it unlit.
                if (Vector2.DistanceSquared(TileCenter(x, y), center) <= radius * radius)
                {
                    Ignite(x, y);
                }
            }
        }
    }

    /// <summary>True if fire touches any of the rectangle's tiles right now.</summary>
    public bool AnyBurning(Aabb area)
    {
        for (var y = ToTile(area.Top); y <= ToTile(area.Bottom - 0.001f); y++)
        {
            for (var x = ToTile(area.Left); x <= ToTile(area.Right - 0.001f); x++)
            {
                if (IsBurning(x, y))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Advances the burning tiles by one frame's delta: a tile that has burned for
    /// <see cref="SpreadDelay"/> ignites the oil of its four neighbours in the same tick,
    /// and a tile that has burned for <see cref="BurnTime"/> goes bare.
    /// </summary>
    public void Update(float dt)
    {
        // Neighbours are collected and ignited after the scan, so fire reached this tick does not
        // also age or spread in the same tick.
        var reached = new List<Point>();
        for (var i = 0; i < _cells.Length; i++)
        {
            if (_cells[i] != Cell.Burning)
            {
                continue;
            }

            _burnAge[i] += dt;
            var x = i % Width;
            var y = i / Width;
            // With dt of 1/60, age passes 0.1 on the sixth or seventh update depending on float
            // rounding, and the neighbouring oil catches that tick.
            if (!_spread[i] && _burnAge[i] >= SpreadDelay)
            {
                _spread[i] = true;
                reached.AddRange([new Point(x - 1, y), new Point(x + 1, y), new Point(x, y - 1), new Point(x, y + 1)]);
            }

            // A tile can spread and go bare in the same tick if one large dt covers the whole
            // burn.
            if (_burnAge[i] >= BurnTime)
            {
                _cells[i] = Cell.Bare;
            }
        }

        foreach (var tile in reached)
        {
            // Out-of-range neighbours read as Bare through At, so Ignite ignores them without a
            // bounds check here.
            Ignite(tile.X, tile.Y);
        }
    }

    /// <summary>Room-local pixel center of a tile: the screen owns its drawing style, this owns its position.</summary>
    public static Vector2 TileCenter(int x, int y) => new((x + 0.5f) * CollisionGrid.TileSize, (y + 0.5f) * CollisionGrid.TileSize);

    private Cell At(int x, int y) => InBounds(x, y) ? _cells[y * Width + x] : Cell.Bare;
    private bool InBounds(int x, int y) => x >= 0 && y >= 0 && x < Width && y < Height;

    private static int ToTile(float pixel) => (int)MathF.Floor(pixel / CollisionGrid.TileSize);
}
