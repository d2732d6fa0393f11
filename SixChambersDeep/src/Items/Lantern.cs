using Microsoft.Xna.Framework;
using SixChambersDeep.Input;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>
/// The lantern item: tuning for its swing and the flame it carries, and the
/// flame's hitbox.
/// </summary>
public static class Lantern
{
    /// <summary>One full swing, in seconds.</summary>
    public const float SwingDuration = 0.3f;

    /// <summary>Seconds into the swing at which the flame becomes ACTIVE.</summary>
    public const float FlameActiveStart = 0.06f;

    /// <summary>Seconds into the swing at which the flame stops being ACTIVE.</summary>
    public const float FlameActiveEnd = 0.2f;

    /// <summary>How far from the swinger's center the flame sits along the
    /// facing, px.</summary>
    public const float FlameReach = 14f;

    /// <summary>Flame square side in px.</summary>
    public const float FlameSize = 20f;

    /// <summary>Damage per flame hit.</summary>
    public const int FlameDamage = 1;

    /// <summary>Knockback impulse, px/s, pushed away from the swinging player.</summary>
    public const float FlameKnockback = 120f;

    /// <summary>Stun, seconds.</summary>
    public const float FlameStun = 0.3f;

    /// <summary>Light radius, px.</summary>
    public const float LightRadius = 64f;

    /// <summary>Light radius of the bare lantern, px.</summary>
    public const float BareLightRadius = 18f;

    /// <summary>Light radius of the flame, px.</summary>
    public const float FlameLightRadius = 44f;

    /// <summary>The flame's square, centered FlameReach along the facing from
    /// the swinger's center.</summary>
    public static Aabb FlameHitbox(Aabb swinger, Direction8 facing) =>
        Aabb.FromCenter(swinger.Center + facing.ToVector() * FlameReach, FlameSize, FlameSize);
}
