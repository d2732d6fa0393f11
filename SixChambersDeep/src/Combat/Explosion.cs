using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Combat;

/// <summary>
/// A visible blast from a barrel. Distinct from a shockwave.
///
/// Damages any shootable it reaches — enemy or player — applying a short stun
/// and knockback.
/// </summary>
public sealed class Explosion
{
    public const float Radius = 40f;
    public const float Duration = 0.5f;
    public const int EnemyDamage = 3;
    public const int PlayerDamage = 1;
    public const float KnockbackSpeed = 200f;
    public const float StunSeconds = 0.5f;

    public Explosion(Vector2 center)
    {
        Center = center;
    }

    // The explosion's center in the world.
    public Vector2 Center { get; }

    // Visual lifespan so the explosion can be drawn for a moment.
    public float Elapsed { get; private set; }

    public bool IsFinished => Elapsed >= Duration;
    public float Progress => MathF.Min(1f, Elapsed / Duration);

    public void Update(float dt) => Elapsed += dt;

    // Does this shootable fall inside? Nearest point on the target's box to the
    // centre, then a distance check.
    public static bool Reaches(Vector2 center, Aabb target)
    {
        var nearest = new Vector2(
            MathHelper.Clamp(center.X, target.Left, target.Right),
            MathHelper.Clamp(center.Y, target.Top, target.Bottom));

        // Compares squared distances to avoid a square root: 40 * 40 = 1600.
        return Vector2.DistanceSquared(center, nearest) <= Radius * Radius;
    }
}
