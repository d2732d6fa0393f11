/*
 * Builds a boot kick's hit area and its knockback from the kicker's box and facing, using the
 * fixed reach, size, speed and stun values below.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Input;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Combat;

public static class BootKick
{
    public const float HitboxSize = 12f;
    public const float Reach = 12f;
    public const float KnockbackSpeed = 240f;
    public const float StunSeconds = 0.5f;

    /// <summary>
    /// The 12x12 hit box is centred on the kicker's centre, shifted by Reach times the facing
    /// vector.
    /// </summary>
    public static Aabb ComputeHitbox(Aabb kicker, Direction8 facing) =>
        Aabb.FromCenter(kicker.Center + facing.ToVector() * Reach, HitboxSize, HitboxSize);

    public static KickImpact CreateImpact(Direction8 facing) =>
        new(facing.ToVector() * KnockbackSpeed, StunSeconds);
}
