using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using SixChambersDeep.Input;

namespace SixChambersDeep.Rendering;

/// <summary>
/// The five-direction + mirror naming convention on the generated pixel-art sprites.
/// </summary>
/// <remarks>
/// The art exports five directions — south, south-east, east, north-east and north; the three
/// west-facing directions are their east-facing counterparts mirrored. So facing is a name plus,
/// where needed, a horizontal flip — never rotation.
/// </remarks>
public static class DirectionalSprites
{
    /// <summary>
    /// The direction suffixes the generator keeps. North-west falls back to a
    /// horizontal flip of north-east the way west falls back to a flip of east.
    /// </summary>
    public static readonly string[] Suffixes = ["s", "se", "e", "ne", "n"];

    /// <summary>
    /// The sprite suffix and flip a facing resolves to.
    /// </summary>
    public static (string Name, SpriteEffects Flip) For(Direction8 facing)
    {
        // Every west-facing direction reuses its east-facing counterpart with a horizontal flip,
        // so only the five suffixes in Suffixes need art.
        return facing switch
        {
            Direction8.South => ("s", SpriteEffects.None),
            Direction8.SouthEast => ("se", SpriteEffects.None),
            Direction8.East => ("e", SpriteEffects.None),
            Direction8.NorthEast => ("ne", SpriteEffects.None),
            Direction8.North => ("n", SpriteEffects.None),
            Direction8.NorthWest => ("ne", SpriteEffects.FlipHorizontally),
            Direction8.West => ("e", SpriteEffects.FlipHorizontally),
            Direction8.SouthWest => ("se", SpriteEffects.FlipHorizontally),
            _ => ("s", SpriteEffects.None),
        };
    }

    /// <summary>
    /// The directional names for a pose, one per suffix.
    /// </summary>
    public static IEnumerable<string> NamesFor(string baseName)
    {
        // Each name is the base, an underscore and the suffix: "walk" gives walk_s, walk_se,
        // walk_e, walk_ne and walk_n.
        return Suffixes.Select(suffix => baseName + "_" + suffix);
    }

    /// <summary>
    /// The sprite and flip for a pose facing a direction; a pose with no directional sprite
    /// falls back to its bare name, unflipped.
    /// </summary>
    public static (Sprite? Sprite, SpriteEffects Flip) Get(SpriteLibrary sprites, string baseName, Direction8 facing)
    {
        var (suffix, flip) = For(facing);
        var sprite = sprites.Get(baseName + "_" + suffix);
        if (sprite != null)
        {
            return (sprite, flip);
        }

        // The bare fallback is left unflipped: flipping art with no facing would mirror it for no
        // reason. The result is null when the bare name is missing too.
        return (sprites.Get(baseName), SpriteEffects.None);
    }
}
