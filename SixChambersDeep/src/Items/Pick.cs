using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>
/// What the prospecting pick does, as numbers the game side applies. The pick swings in
/// the player's facing at melee range, deals 2 damage and knocks back with a 0.6s stun.
/// </summary>
public static class Pick
{
    /// <summary>The whole swing, in seconds.</summary>
    public const float SwingDuration = 0.5f;

    /// <summary>Seconds into the swing the head is out at the arm's end.</summary>
    public const float ActiveStart = 0.22f;

    /// <summary>Seconds into the swing the head is back.</summary>
    public const float ActiveEnd = 0.3f;

    /// <summary>How far the head reaches from the player's center, in pixels.</summary>
    public const float Reach = 14f;

    /// <summary>The head's box, in pixels.</summary>
    public const float HitboxSize = 14f;

    /// <summary>Damage per landed hit.</summary>
    public const int Damage = 2;

    /// <summary>Knockback speed, pixels per second.</summary>
    public const float KnockbackSpeed = 280f;

    /// <summary>Seconds the knockback stuns for.</summary>
    public const float StunSeconds = 0.6f;

    /// <summary>The box the pick head covers with the player at this position.</summary>
    public static Aabb Hitbox(Aabb swinger, Direction8 facing)
        => Aabb.FromCenter(swinger.Center + facing.ToVector() * Reach, HitboxSize, HitboxSize);

    /// <summary>The knockback to apply to whatever the pick hit.</summary>
    public static KickImpact Impact(Direction8 facing) => new KickImpact(facing.ToVector() * KnockbackSpeed, StunSeconds);
}
