/*
 * Runs a cover-shooting enemy that loops Ducked, Rising and Exposed, and fires one bullet at the
 * player at the end of each rise if the player is in range. EnemyBody handles movement, health and
 * stun. Update advances the body first, then works out again whether low cover is nearby, and runs
 * the state timers only while the body can act. Shots are refused while the bandit is ducked
 * beside cover and not stunned. Kicks and pulls knock it out of cover by forcing the Exposed
 * state.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

public sealed class Bandit : IEnemy
{
    public const int Size = 12;
    public const int MaxHealth = 2;
    public const float DuckTime = 1.6f;
    public const float RiseTime = 0.5f;
    public const float ExposedTime = 0.5f;
    public const float FireRange = 240f;
    public const float CoverReach = 4f;

    public Bandit(Vector2 position) => Body = new EnemyBody(position, Size, MaxHealth);

    public EnemyBody Body { get; }
    public Aabb Bounds => Body.Bounds;
    public bool IsDead => Body.IsDead;
    public BanditState State { get; private set; }
    public float StateTime { get; private set; }
    public Direction8 Aim { get; private set; } = Direction8.West;
    public float SinceFired { get; private set; } = float.PositiveInfinity;
    public bool HasCover { get; private set; } = true;
    /// <summary>
    /// A Ducked bandit with no LowCover tile within CoverReach pixels, or one that is still stunned
    /// or sliding, can still be shot.
    /// </summary>
    public bool IsDucked => State == BanditState.Ducked && HasCover && !Body.IsStunned;

    public void ReceiveKick(KickImpact impact)
    {
        if (!Body.IsTargetable) return;
        Body.ApplyKick(impact);
        // Forcing Exposed restarts StateTime, so once the stun ends the bandit stays exposed for a
        // full ExposedTime before it ducks again.
        ChangeState(BanditState.Exposed);
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        // Returns false when the shot is refused and true once damage has been applied.
        if (IsDucked || !Body.IsTargetable) return false;
        Body.ApplyDamage(impact.Damage);
        return true;
    }

    public void TakeImpact(int damage, KickImpact knockback)
    {
        // Damage is applied before the kick because ReceiveKick does nothing once the body is
        // dead, so a lethal impact gives no knockback.
        Body.ApplyDamage(damage);
        ReceiveKick(knockback);
    }

    public bool CanBePulled => Body.IsTargetable;
    public bool IsBeingPulled => Body.IsBeingPulled;
    public float PullDeceleration => EnemyBody.KnockbackDeceleration;

    public void ReceivePull(Vector2 velocity)
    {
        if (!Body.IsTargetable) return;
        Body.ApplyPull(velocity);
        ChangeState(BanditState.Exposed);
    }

    public void Update(float dt, CollisionGrid grid, Player player,
        IReadOnlyList<Aabb> obstacles, ICollection<Bullet> enemyBullets)
    {
        SinceFired += dt;
        Body.Update(dt, grid, obstacles);
        // Cover is checked again after moving, so a bandit kicked or pulled away from its cover
        // becomes shootable even while in the Ducked state.
        HasCover = grid.Overlaps(Bounds.Inflate(CoverReach),
            tile => tile == TileType.LowCover);
        // StateTime does not advance while the bandit is stunned or sliding, so its cycle pauses
        // rather than skipping ahead.
        if (!Body.CanAct)
            return;

        StateTime += dt;
        Vector2 toPlayer = player.Bounds.Center - Bounds.Center;
        switch (State)
        {
            case BanditState.Ducked:
                // The bandit stays ducked while the player is dead. Each full cycle takes 1.6 +
                // 0.5 + 0.5 = 2.6 seconds.
                if (StateTime >= DuckTime && !player.IsDead)
                    ChangeState(BanditState.Rising);
                break;
            case BanditState.Rising:
                // Aim follows the player on every frame of the rise, so the bullet heads toward
                // where the player is on the frame it fires.
                Aim = Direction8Extensions.FromVector(toPlayer, Aim);
                if (StateTime >= RiseTime)
                {
                    // When the player is beyond 240 pixels, no bullet is fired and SinceFired
                    // keeps growing, but the bandit still moves to Exposed.
                    if (toPlayer.Length() <= FireRange)
                    {
                        enemyBullets.Add(new Bullet(Bounds.Center, Aim,
                            ChamberType.Standard, BulletOwner.Enemy, ShotStance.Moving));
                        SinceFired = 0;
                    }
                    ChangeState(BanditState.Exposed);
                }
                break;
            case BanditState.Exposed:
                if (StateTime >= ExposedTime)
                    ChangeState(BanditState.Ducked);
                break;
        }
    }

    private void ChangeState(BanditState next)
    {
        State = next;
        StateTime = 0;
    }
}
