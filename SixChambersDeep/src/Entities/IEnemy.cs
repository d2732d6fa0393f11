/*
 * Defines what every enemy exposes. Its default implementations send picks and flames through
 * TakeImpact, so each enemy's own damage and knockback rules apply to them.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Entities;

public interface IEnemy : IKickable, IShootable, IPullable, ILassoTarget, IFlammable, IPickTarget
{
    Aabb Bounds { get; }
    EnemyBody Body { get; }
    bool IsDead { get; }
    void TakeImpact(int damage, KickImpact knockback);
    void IPickTarget.ReceivePick(Input.Direction8 facing)
    {
        if (!Body.IsTargetable)
            return;
        // One plate breaks before the pick's damage lands, so when this removes the last plate the
        // damage is handled under the enemy's unarmored rules.
        Body.BreakArmor();
        TakeImpact(Pick.Damage, Pick.Impact(facing));
    }
    void IFlammable.ReceiveFlame(Vector2 direction)
        => TakeImpact(Lantern.FlameDamage, new KickImpact(direction * Lantern.FlameKnockback, Lantern.FlameStun));
}
