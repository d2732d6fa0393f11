using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SixChambersDeep.World;

namespace SixChambersDeep.Rendering;

/// <summary>
/// How dark the dark is, cell by cell.
/// </summary>
/// <remarks>
/// Each cell is shaded by the light it sits closest to, measured as a share of that light's
/// range: lit near the light, dim further out, a checkerboard of dim and dark toward the edge,
/// then dark. Drawn with whole cells so the blocky art carries it without shimmer.
/// <para>
/// Lives in Core so what it produces can be pinned under a test.
/// </para>
/// </remarks>
public static class Darkness
{
    /// <summary>
    /// The side of one square of lit-ness, in pixels.
    /// </summary>
    public const int CellSize = 2;

    /// <summary>
    /// The share of a light's range within which a cell reads as fully lit.
    /// </summary>
    public const float LitFraction = 0.7f;

    /// <summary>
    /// The share of a light's range out to which a cell reads as dim.
    /// </summary>
    /// <remarks>
    /// Past it, out to the light's edge, dim and dark alternate in a checkerboard.
    /// </remarks>
    private const float DitherFraction = 0.9f;

    /// <summary>
    /// The lights actually used this frame, their radii flickering.
    /// </summary>
    /// <remarks>
    /// Each radius swells and shrinks by up to 4% on a sine wave, over a per-light phase
    /// (<c>i * 2.3</c>) so two lights over the same room do not pulse in step.
    /// </remarks>
    public static IReadOnlyList<LightSource> Flicker(IEnumerable<LightSource> lights, float elapsed)
    {
        // The list is built once, so the caller can walk it for every cell without re-running the
        // lazy Select.
        var result = new List<LightSource>();
        result.AddRange(lights.Select((light, i) =>
            // Speed 9 radians a second makes one pulse about 0.7 seconds; with a 100 pixel radius
            // the light ranges 96 to 104. LightSource is a record struct, so `with` builds a copy.
            light with { Radius = light.Radius * (1f + 0.04f * MathF.Sin(elapsed * 9f + i * 2.3f)) }));
        return result;
    }

    /// <summary>
    /// How lit this world point is: lit within the nearest light's core, dimmer outward,
    /// dark past every light's edge.
    /// </summary>
    /// <remarks>
    /// Lights with no radius are ignored. Between <see cref="DitherFraction"/> and the edge the
    /// cell alternates between dim and dark by its position.
    /// </remarks>
    public static Shade ShadeAt(Vector2 point, IReadOnlyList<LightSource> lights, int cellX, int cellY)
    {
        // With no usable light this stays infinite and every branch below falls through to Dark.
        var nearest = float.PositiveInfinity;
        foreach (var light in lights)
        {
            // Skipping zero or negative radii avoids dividing by zero or reading a negative share
            // as lit.
            if (light.Radius > 0f)
            {
                // Distance is a share of each light's own range, so a small close light and a
                // large far one compete fairly: 30 pixels from a light of radius 60 gives 0.5,
                // lit.
                nearest = MathF.Min(nearest, Vector2.Distance(point, light.Center) / light.Radius);
            }
        }

        if (nearest <= LitFraction)
        {
            return Shade.Lit;
        }

        if (nearest <= DitherFraction)
        {
            return Shade.Dim;
        }

        if (nearest <= 1f)
        {
            // Alternating on the sum of the cell indices makes a checkerboard. A negative odd sum
            // gives -1, not 1, so it still reads as Dark.
            return ((cellX + cellY) % 2 == 0) ? Shade.Dim : Shade.Dark;
        }

        return Shade.Dark;
    }
}
