using System.Text;
using System.Text.Json;
using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Levels;

/// <summary>
/// Parses a world exported from LDtk as one .ldtk file (JSON). Pure data --
/// never touches the engine's rendering.
///
/// Each Level is one room: a tile grid from its "Collision" IntGrid layer and
/// a list of typed entities from its "Entities" layer.
///
/// Stable keys:
///   * Level.Iid        -- the key for a room (never Identifier).
///   * Entity.Iid+Level -- the key for a cross-level entity reference.
/// </summary>
public static class LdtkLoader
{
    public const string CollisionLayer = "Collision";
    public const string EntitiesLayer = "Entities";
    public const string DarkField = "Dark";
    public const string MineField = "Mine";

    public static LdtkWorld Load(Stream stream)
    {
        using JsonDocument doc = JsonDocument.Parse(stream);
        JsonElement root = doc.RootElement;

        // Levels saved to separate files are not followed; refuse at load
        // rather than silently loading a world without them.
        if (root.TryGetProperty("externalLevels", out JsonElement ext) &&
            ext.ValueKind == JsonValueKind.True)
            throw new InvalidDataException(
                "External level files are not supported. Turn off \"Save levels to " +
                "separate files\" in the LDtk project settings.");

        // Levels keep file order, which decides FindLevelAt's pick when rooms overlap.
        var levels = new List<LevelData>();
        foreach (JsonElement level in root.GetProperty("levels").EnumerateArray())
            levels.Add(ReadLevel(level));

        return new LdtkWorld(levels);
    }

    private static LevelData ReadLevel(JsonElement level)
    {
        string identifier = level.GetProperty("identifier").GetString() ?? "";
        JsonElement layers = level.GetProperty("layerInstances");
        // layerInstances is null for levels whose layer data lives elsewhere, so it is checked
        // before enumerating.
        if (layers.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException($"Level '{identifier}' has no layer data.");

        CollisionGrid? collision = null;
        var entities = new List<EntityData>();

        foreach (JsonElement layer in layers.EnumerateArray())
        {
            // Layers with any other identifier are ignored. If two layers share the Collision
            // name, the last one wins.
            switch (layer.GetProperty("__identifier").GetString())
            {
                case CollisionLayer:
                    collision = ReadIntGrid(layer, identifier);
                    break;
                case EntitiesLayer:
                    foreach (JsonElement entity in layer.GetProperty("entityInstances").EnumerateArray())
                        entities.Add(ReadEntity(entity));
                    break;
            }
        }

        // A level may omit the Entities layer, but never the Collision layer.
        if (collision is null)
            throw new InvalidDataException($"Level '{identifier}' has no '{CollisionLayer}' IntGrid layer.");

        var position = new Point(level.GetProperty("worldX").GetInt32(), level.GetProperty("worldY").GetInt32());

        // The level's own boolean field values (Dark, Mine). A missing field
        // (absent or unset checkbox) means false.
        bool hasFields = level.TryGetProperty("fieldInstances", out JsonElement levelFields);
        // Only a JSON true counts; false, null or a non-boolean value all read as unset.
        bool IsSet(string name) =>
            hasFields && levelFields.EnumerateArray().Any(field =>
                field.GetProperty("__identifier").GetString() == name &&
                field.GetProperty("__value").ValueKind == JsonValueKind.True);

        return new LevelData(
            identifier,
            level.GetProperty("iid").GetString() ?? "",
            position,
            collision,
            entities,
            IsSet(DarkField),
            IsSet(MineField));
    }

    private static CollisionGrid ReadIntGrid(JsonElement layer, string levelIdentifier)
    {
        int gridSize = layer.GetProperty("__gridSize").GetInt32();
        // Tile size is fixed at 16px here and in LevelData's pixel sizes, so any other grid size
        // is refused rather than misplaced.
        if (gridSize != CollisionGrid.TileSize)
            throw new InvalidDataException(
                $"Level '{levelIdentifier}': '{CollisionLayer}' grid size is {gridSize}px; " +
                $"expected {CollisionGrid.TileSize}px.");

        int width = layer.GetProperty("__cWid").GetInt32();
        int height = layer.GetProperty("__cHei").GetInt32();
        var grid = new CollisionGrid(width, height);

        // Row-major, top-left origin.
        int index = 0;
        foreach (JsonElement cell in layer.GetProperty("intGridCsv").EnumerateArray())
        {
            int value = cell.GetInt32();
            if (!Enum.IsDefined((TileType)value))
                throw new InvalidDataException(
                    $"Level '{levelIdentifier}': unknown '{CollisionLayer}' value {value}.");

            // Cells past width*height are dropped, but each is still validated against TileType
            // first, so an unknown value anywhere in the array fails the load.
            if (index >= width * height) break;
            // Row-major fill: with width 20, index 45 lands at column 5, row 2.
            grid[index % width, index / width] = (TileType)value;
            index++;
        }

        // Catches a short array; a long one can never reach here, since index stops at
        // width*height.
        if (index != width * height)
            throw new InvalidDataException(
                $"Level '{levelIdentifier}': '{CollisionLayer}' has {index} cells; expected {width * height}.");

        return grid;
    }

    private static EntityData ReadEntity(JsonElement entity)
    {
        float width = entity.GetProperty("width").GetSingle();
        float height = entity.GetProperty("height").GetSingle();

        // px is the pivot point; the level-local Bounds is its top-left corner.
        JsonElement px = entity.GetProperty("px");
        JsonElement pivot = entity.GetProperty("__pivot");
        // Pivot is a 0..1 fraction of the size. With px (100, 80), pivot (0.5, 1) and size 16x24,
        // the top-left is (92, 56).
        float left = px[0].GetSingle() - pivot[0].GetSingle() * width;
        float top = px[1].GetSingle() - pivot[1].GetSingle() * height;

        var fields = new Dictionary<string, object?>();
        if (entity.TryGetProperty("fieldInstances", out JsonElement fieldInstances))
        {
            foreach (JsonElement field in fieldInstances.EnumerateArray())
                fields[field.GetProperty("__identifier").GetString() ?? ""] =
                    ReadValue(field.GetProperty("__value"));
        }

        return new EntityData(
            entity.GetProperty("__identifier").GetString() ?? "",
            entity.GetProperty("iid").GetString() ?? "",
            new Aabb(left, top, width, height),
            fields);
    }

    private static object? ReadValue(JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.String:                   return value.GetString();
            // Every number, integer or not, comes back as double, so callers must unbox as double.
            case JsonValueKind.Number:                   return value.GetDouble();
            case JsonValueKind.True:                     return true;
            case JsonValueKind.False:                    return false;
            case JsonValueKind.Array:
                return value.EnumerateArray().Select(ReadValue).ToList();
            // An entity-reference field is an object holding entityIid; this is tested before the
            // cx/cy case, so an object with both reads as an EntityRef.
            case JsonValueKind.Object
                when value.TryGetProperty("entityIid", out JsonElement eIid):
            {
                // A reference without levelIid keeps an empty LevelIid rather than failing.
                string levelIid = value.TryGetProperty("levelIid", out JsonElement lIid)
                    ? lIid.GetString() ?? "" : "";
                return new EntityRef(eIid.GetString() ?? "", levelIid);
            }
            // A grid-point field becomes a Point in cells, not pixels.
            case JsonValueKind.Object
                when value.TryGetProperty("cx", out JsonElement cx) &&
                     value.TryGetProperty("cy", out JsonElement cy):
                return new Point(cx.GetInt32(), cy.GetInt32());
            default:
                // Any other value kind reads as null.
                return null;
        }
    }
}

/// <summary>A reference to an Entity in another level, stable across save and load.</summary>
public sealed record EntityRef(string EntityIid, string LevelIid);

/// <summary>One placed entity with its level-local bounds and field values.</summary>
public sealed record EntityData(
    string Identifier,
    string Iid,
    Aabb Bounds,
    IReadOnlyDictionary<string, object?> Fields)
{
    /// <summary>
    /// Returns null for a missing field or one of another type.
    /// </summary>
    public string? GetString(string field) => Fields.GetValueOrDefault(field) as string;
    /// <summary>
    /// Only a stored true gives true; a missing or non-boolean field gives false.
    /// </summary>
    public bool GetBool(string field) => Fields.GetValueOrDefault(field) is true;
    public EntityRef? GetEntityRef(string field) => Fields.GetValueOrDefault(field) as EntityRef;
}

/// <summary>
/// One authored room: a Collision grid plus the entities placed in it.
/// WorldPosition is LDtk's world X/Y -- where this room sits in the world.
/// IsDark and IsMine come from the level's Dark and Mine fields.
/// </summary>
public sealed record LevelData(
    string Identifier,
    string Iid,
    Point WorldPosition,
    CollisionGrid Collision,
    IReadOnlyList<EntityData> Entities,
    bool IsDark = false,
    bool IsMine = false)
{
    /// <summary>
    /// Assumes the 16px cells enforced in ReadIntGrid.
    /// </summary>
    public int PixelWidth => Collision.Width * CollisionGrid.TileSize;
    public int PixelHeight => Collision.Height * CollisionGrid.TileSize;
    /// <summary>
    /// World-space rectangle of the room, used for point lookups.
    /// </summary>
    public Rectangle WorldBounds => new(WorldPosition.X, WorldPosition.Y, PixelWidth, PixelHeight);
}

/// <summary>The whole game world: every level.</summary>
public sealed record LdtkWorld(IReadOnlyList<LevelData> Levels)
{
    /// <summary>The level whose world bounds contain this point, if any.</summary>
    public LevelData? FindLevelAt(Vector2 worldPoint) =>
        Levels.FirstOrDefault(level => level.WorldBounds.Contains(worldPoint));
}
