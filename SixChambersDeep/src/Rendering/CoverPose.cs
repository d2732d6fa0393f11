using System;
using SixChambersDeep.Entities;

namespace SixChambersDeep.Rendering;

/// <summary>How much of a bandit shows from behind his cover.</summary>
/// <remarks>
/// A bandit with no cover of his own, or one who is stunned, is drawn whole. Lives in Core so
/// the rule can be tested without booting MonoGame.
/// </remarks>
public static class CoverPose
{
    /// <summary>The share of his height still standing in cover at mid-rise.</summary>
    public const float RiseFraction = 0.6f;

    /// <summary>
    /// How long the bandit takes to duck back down at the end of his exposure.
    /// </summary>
    /// <remarks>
    /// Well under the half second a bandit stays exposed, so the duck fills only its tail end:
    /// he stands clear for most of the exposure and is back behind cover as it closes.
    /// </remarks>
    public const float DuckSeconds = 0.15f;

    /// <summary>How long the muzzle flash from a shot lasts on screen.</summary>
    /// <remarks>
    /// A tenth of a second: long enough to be seen at 60 frames a second.
    /// </remarks>
    public const float FlashSeconds = 0.1f;

    /// <summary>
    /// The share of this man's height that is standing clear of his cover just now.
    /// </summary>
    /// <remarks>
    /// 1 is the full man, 0 is the man fully behind cover. The rise and the duck are eased,
    /// so a shot can land mid-way.
    /// </remarks>
    public static float Reveal(Bandit bandit)
    {
        // Stunned or coverless men skip the state switch entirely, so a stunned bandit mid-duck is
        // drawn whole.
        if (bandit.Body.IsStunned || !bandit.HasCover)
        {
            return 1f;
        }

        // Any state not listed, including one added later, draws the full man.
        return bandit.State switch
        {
            BanditState.Ducked => 0f,
            BanditState.Rising => Smooth(bandit.StateTime / 0.3f),
            BanditState.Exposed => Smooth((Bandit.ExposedTime - bandit.StateTime) / DuckSeconds),
            _ => 1f,
        };
    }

    /// <summary>
    /// Whether the muzzle flash from his last shot is still on screen.
    /// </summary>
    public static bool ShowsMuzzleFlash(Bandit bandit) => bandit.SinceFired < FlashSeconds;

    /// <summary>Ease in and out, rather than crossing over on a linear ramp.</summary>
    private static float Smooth(float t)
    {
        // The clamp keeps StateTime past the window from overshooting, so Reveal stays within 0 to
        // 1.
        t = Math.Clamp(t, 0f, 1f);
        // Smoothstep: 0 and 1 map to themselves with zero slope, and 0.5 maps to 0.5.
        return t * t * (3f - 2f * t);
    }
}
