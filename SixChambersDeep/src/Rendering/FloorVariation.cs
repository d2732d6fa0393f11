using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework.Graphics;

namespace SixChambersDeep.Rendering;

/// <summary>
/// Which straight flip a floor tile is drawn under, worked out from its cell coordinates
/// alone.
/// </summary>
/// <remarks>
/// The floor is one tile repeated; mirroring it by cell position breaks up the repeat,
/// identically on every machine, because nothing here touches a <c>Random</c>. It is a pure
/// function of the cell, so it lives where it can be tested.
/// </remarks>
public static class FloorVariation
{
    /// <summary>
    /// Of every hundred floor cells, how many carry pebbles scattered on them.
    /// </summary>
    private const int PebblesChance = 8;

    /// <summary>
    /// Of every hundred floor cells, how many show a patch of grass.
    /// </summary>
    private const int GrassChance = 6;

    /// <summary>
    /// Of every hundred floor cells, how many show a small stone.
    /// </summary>
    private const int RockChance = 4;

    /// <summary>
    /// A stable per-room seed from the room's identifier (FNV-1a).
    /// </summary>
    [SuppressMessage("OPTS", "1003: Replace magic numbers with symbolic references", Justification = "FNV-1a hash offset basis and prime constants")]
    public static uint RoomSeed(string identifier)
    {
        // The FNV-1a offset basis. Each step XORs in one UTF-16 char, then multiplies by the
        // prime; uint multiplication wraps, so the same identifier always gives the same seed.
        uint hash = 2166136261;
        foreach (var c in identifier)
        {
            hash ^= c;
            hash *= 16777619;
        }

        return hash;
    }

    /// <summary>
    /// Which of the four tile orientations a cell is drawn in.
    /// </summary>
    /// <remarks><paramref name="roomSeed"/> varies the pattern from room to room.</remarks>
    public static SpriteEffects Flip(int tileX, int tileY, uint roomSeed = 0)
    {
        // Only the low two bits pick from the four orientations, so each turns up about as often
        // as the others.
        return FlipFromBits(Hash(tileX, tileY, roomSeed));
    }

    /// <summary>
    /// What, if anything, has been scattered on a floor cell, and whether it is mirrored.
    /// A decal is dropped when the cell to its left or above already carries one, so decals
    /// never touch along those sides.
    /// </summary>
    public static (FloorDecal Decal, SpriteEffects Flip) Decal(int tileX, int tileY, uint roomSeed = 0)
    {
        var (decal, effects) = RawDecal(tileX, tileY, roomSeed);
        // The neighbours are checked with RawDecal, not Decal, so the result does not recurse. A
        // cell can lose its decal to a neighbour that lost its own, which leaves some gaps larger
        // than needed.
        if (decal != FloorDecal.None
            && (RawDecal(tileX - 1, tileY, roomSeed).Decal != FloorDecal.None
            || RawDecal(tileX, tileY - 1, roomSeed).Decal != FloorDecal.None))
        {
            return (FloorDecal.None, SpriteEffects.None);
        }

        return (decal, effects);
    }

    private static (FloorDecal Decal, SpriteEffects Flip) RawDecal(int tileX, int tileY, uint roomSeed)
    {
        // XORing a constant into the seed gives decals a hash separate from the tile flip, so a
        // decal's presence does not follow the tile's orientation.
        var h = Hash(tileX, tileY, roomSeed ^ 2654435769);
        // Cutting to 0 to 99 matches the per-hundred chances: 0 to 7 pebbles, 8 to 13 grass, 14 to
        // 17 rock, and the other 82 bare.
        var choice = (int)(h % 100);
        var decal = choice < PebblesChance
            ? FloorDecal.Pebbles
            : choice < PebblesChance + GrassChance
                ? FloorDecal.Grass
                : choice < PebblesChance + GrassChance + RockChance
                    ? FloorDecal.Rock
                    : FloorDecal.None;
        // Bit 8 lies well clear of the low bits behind the choice above, so the mirroring is not
        // tied to which decal was picked.
        return (decal, (h >> 8 & 1) == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
    }

    /// <summary>
    /// The hash whose low bits pick the orientation.
    /// </summary>
    /// <remarks>
    /// Arithmetic over plain ints, so it is stable across runs and machines — the floor must
    /// not reshuffle under the player's feet.
    /// </remarks>
    private static uint Hash(int tileX, int tileY, uint salt)
    {
        // Int multiplication wraps here because the project does not check overflow, and it wraps
        // the same way on every platform.
        var mixed = (tileX * -1918454973) + (tileY * -669632447) + (int)salt * -887442657;
        // The unsigned shift (>>>) brings high bits down without smearing the sign bit. XOR, shift
        // and multiply rounds spread one changed coordinate across every output bit.
        var spread = (mixed ^ mixed >>> 16) * -2048144789;
        var avalanche = (spread ^ spread >>> 13) * -1028477387;
        return unchecked((uint)(avalanche ^ avalanche >>> 16));
    }

    /// <summary>
    /// Maps the hash's low bits onto an orientation.
    /// </summary>
    private static SpriteEffects FlipFromBits(uint h)
    {
        return (h & 3) switch
        {
            0 => SpriteEffects.None,
            1 => SpriteEffects.FlipHorizontally,
            2 => SpriteEffects.FlipVertically,
            _ => SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically,
        };
    }
}
