namespace SixChambersDeep.World;

/// <summary>
/// The handful of tile-blocking predicates the movement systems share.
/// Tile semantics by body class.
/// </summary>
public static class MovementRules
{
    /// <summary>Walking: every tile but empty space blocks.</summary>
    public static readonly Func<TileType, bool> Walker = static tile => tile != TileType.Empty;

    /// <summary>Sliding: solid stone, low cover and cracked tiles block; pits let the body pass.</summary>
    public static readonly Func<TileType, bool> SlidingBody = static tile => tile is TileType.Solid or TileType.LowCover or TileType.Cracked;

    /// <summary>Rope: the same blocking set as a bullet — solid and cracked tiles.</summary>
    public static readonly Func<TileType, bool> Rope = static tile => tile is TileType.Solid or TileType.Cracked;

    /// <summary>Bullets: solid and cracked tiles.</summary>
    public static readonly Func<TileType, bool> Bullet = static tile => tile is TileType.Solid or TileType.Cracked;
}
