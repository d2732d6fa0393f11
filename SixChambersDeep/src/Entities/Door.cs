/*
 * Describes a door as a rectangle of tiles and opens or closes it by writing Empty or Solid tiles
 * into the collision grid, so blocking is done by the grid itself. IsOpen only records the last
 * Open or Close call. It starts false without touching the grid.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

public sealed class Door
{
    public Door(string iid, Rectangle tileArea)
    {
        Iid = iid;
        TileArea = tileArea;
    }

    public string Iid { get; }
    public Rectangle TileArea { get; }
    public bool IsOpen { get; private set; }
    /// <summary>
    /// Converts tile units to pixels. For example, a tile area at (2, 3) that is 1 wide and 2 high
    /// becomes a box at (2T, 3T) of size T by 2T, where T is CollisionGrid.TileSize.
    /// </summary>
    public Aabb Bounds => new(TileArea.X * CollisionGrid.TileSize, TileArea.Y * CollisionGrid.TileSize,
        TileArea.Width * CollisionGrid.TileSize, TileArea.Height * CollisionGrid.TileSize);

    public void Close(CollisionGrid grid)
    {
        SetTiles(grid, TileType.Solid);
        IsOpen = false;
    }

    public void Open(CollisionGrid grid)
    {
        SetTiles(grid, TileType.Empty);
        IsOpen = true;
    }

    private void SetTiles(CollisionGrid grid, TileType tile)
    {
        // Right and Bottom are exclusive. Tiles outside the grid are skipped, so a door that lies
        // partly off the map still updates its in-bounds tiles.
        for (int y = TileArea.Top; y < TileArea.Bottom; y++)
        for (int x = TileArea.Left; x < TileArea.Right; x++)
            if (grid.IsInBounds(x, y))
                grid[x, y] = tile;
    }
}
