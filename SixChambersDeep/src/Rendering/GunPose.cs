using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;

namespace SixChambersDeep.Rendering;

/// <summary>
/// How the gun is carried — and from where it fires.
/// </summary>
/// <remarks>
/// Pure, and in Core so what the aim looks like is something a test can pin down.
/// </remarks>
public static class GunPose
{
    /// <summary>How long after a shot the bearer is held in the two-handed firing stance.</summary>
    public const float HoldSeconds = 0.3f;

    /// <summary>
    /// How far out from the hitbox a facing holds the barrel: shortest looking down, a little
    /// longer looking up, furthest to the sides and diagonals.
    /// </summary>
    public static float Reach(Direction8 aim)
    {
        // Looking down gives 4, looking up 6, and every side or diagonal 10.
        return aim switch
        {
            Direction8.South => 4f,
            Direction8.North => 6f,
            _ => 10f,
        };
    }

    /// <summary>
    /// Where the gun's muzzle is this frame — above the hitbox centre by <paramref name="height"/>,
    /// pushed out along the facing, so a bullet is born at the barrel rather than under it.
    /// </summary>
    public static Vector2 Muzzle(Vector2 hitboxCenter, Direction8 aim, float height = StanceRules.StandingGunHeight)
    {
        // The reach is laid out along the facing's vector, then the height is taken off y because
        // screen y grows downward. With a unit vector, south gives a muzzle 4 below the centre,
        // less 10 for height.
        return hitboxCenter + Direction8Extensions.ToVector(aim) * Reach(aim) - new Vector2(0f, height);
    }

    /// <summary>Whether the gun is composed behind the body — only when looking up.</summary>
    public static bool MuzzleBehindBody(Direction8 aim)
    {
        return aim == Direction8.North;
    }

    /// <summary>Whether the player is in a firing stance: shooting now, or just shot.</summary>
    public static bool IsAiming(float sinceFired)
    {
        return sinceFired < HoldSeconds;
    }

    /// <summary>
    /// Which frame of the direction's aim animation to draw, clamped to the frames the
    /// animation has.
    /// </summary>
    public static int AimFrame(Direction8 aim, int frameCount)
    {
        var (suffix, _) = DirectionalSprites.For(aim);
        var last = Math.Max(0, frameCount - 1);
        // A short animation stops at its last frame rather than indexing past it; a frameCount of
        // 0 or 1 always gives frame 0.
        return Math.Clamp(AimFrames[suffix], 0, last);
    }

    /// <summary>A position raised by an elevation.</summary>
    public static Vector2 Lifted(Vector2 position, float elevation)
    {
        return position - new Vector2(0, elevation);
    }

    /// <summary>
    /// Whether a <see cref="Bullet"/> has travelled past the gun's reach for its direction of
    /// travel.
    /// </summary>
    public static bool HasClearedBarrel(Bullet bullet)
    {
        // The fallback direction is South. A zero velocity will therefore measure against the
        // shortest reach, 4.
        return bullet.Age * bullet.Speed >= Reach(Direction8Extensions.FromVector(bullet.Velocity, Direction8.South));
    }

    /// <summary>
    /// The table is keyed by suffix, not facing, so a mirrored west facing shares its east
    /// counterpart's frame. It must hold every entry in DirectionalSprites.Suffixes.
    /// </summary>
    private static readonly Dictionary<string, int> AimFrames = new()
    {
        ["s"] = 2,
        ["se"] = 5,
        ["e"] = 5,
        ["ne"] = 5,
        ["n"] = 5,
    };
}
