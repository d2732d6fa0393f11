/*
 * Runs a melee enemy as a timed state machine on top of a shared EnemyBody. Each Update first lets
 * the body move, and skips all behaviour while the body cannot act. Idle turns to Chase when a
 * living player comes within aggro range. Chase walks toward the player until it is within strike
 * range, then locks a lunge direction and winds up. Strike lunges along that direction and damages
 * the player at most once, then Recover waits before chasing again. Kicks, pulls and shots feed
 * into the same machine by forcing or nudging it into Chase.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

/// <summary>Mindless ghoul with idle, chase, telegraph, strike, and recover states.</summary>
public sealed class Ghoul : IEnemy, IKickable, IShootable, IPullable, ILassoTarget, IFlammable, IPickTarget
{
    public const int Size = 12;
    public const int MaxHealth = 3;
    public const float AggroRange = 112f;
    public const float ChaseSpeed = 52f;
    public const float StrikeRange = 20f;
    public const float WindupTime = 0.35f;
    public const float StrikeTime = 0.15f;
    public const float StrikeSpeed = 150f;
    public const float RecoverTime = 0.5f;
    public const int StrikeDamage = 1;

    /// <summary>
    /// Fixed when the wind-up begins, so the lunge keeps that heading and does not track the player
    /// during Windup or Strike.
    /// </summary>
    private Vector2 _strikeDirection;
    private const float StrikeContactSlop = 0.5f;
    /// <summary>
    /// Cleared on entering Strike, so one lunge deals damage at most once even if the boxes overlap
    /// over several frames.
    /// </summary>
    private bool _strikeLanded;

    public Ghoul(Vector2 position, bool armored = false)
    {
        Body = new EnemyBody(position, Size, MaxHealth, armored ? 1 : 0);
    }

    public EnemyBody Body { get; }

    public Aabb Bounds => Body.Bounds;

    public bool IsDead => Body.IsDead;

    public GhoulState State { get; private set; }

    public float StateTime { get; private set; }

    public Direction8 Facing { get; private set; } = Direction8.South;

    public void ReceiveKick(KickImpact impact)
    {
        if (!Body.IsTargetable)
            return;

        Body.ApplyKick(impact);
        // Entering Chase resets StateTime, so a kick cancels a wind-up, strike or recovery in
        // progress.
        ChangeState(GhoulState.Chase);
    }

    public bool CanBePulled => Body.IsTargetable;

    public bool IsBeingPulled => Body.IsBeingPulled;

    public float PullDeceleration => EnemyBody.KnockbackDeceleration;

    /// <summary>The hunt begins: a hooked ghoul is as good as found.</summary>
    public void ReceivePull(Vector2 velocity)
    {
        if (!Body.IsTargetable)
            return;

        Body.ApplyPull(velocity);
        ChangeState(GhoulState.Chase);
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        if (!Body.IsTargetable)
            return false;

        Body.ApplyDamage(impact.Damage);

        // Only Idle is changed, so a shot during Windup, Strike or Recover leaves that attack
        // running.
        if (State == GhoulState.Idle)
            ChangeState(GhoulState.Chase);

        return true;
    }

    /// <summary>Rope impact: takes the hit, then is knocked away like any enemy.</summary>
    public void TakeImpact(int damage, KickImpact knockback)
    {
        // Damage is applied first, with no targetable check of its own; the kick that follows
        // returns early when the body is not targetable.
        Body.ApplyDamage(damage);
        ReceiveKick(knockback);
    }

    public void Update(float dt, CollisionGrid grid, Player player, IReadOnlyList<Aabb> obstacles)
    {
        Body.Update(dt, grid, obstacles);

        // While the body cannot act, StateTime is frozen, so attack timers pause rather than run
        // out.
        if (!Body.CanAct)
            return;

        StateTime += dt;
        var toPlayer = player.Bounds.Center - Bounds.Center;
        float distance = toPlayer.Length();

        switch (State)
        {
            case GhoulState.Idle:
                if (!player.IsDead && distance <= AggroRange)
                {
                    ChangeState(GhoulState.Chase);
                }
                break;

            case GhoulState.Chase:
                if (player.IsDead)
                {
                    ChangeState(GhoulState.Idle);
                    break;
                }

                if (distance <= StrikeRange)
                {
                    // At zero distance it falls back to UnitY, so the direction stays a unit
                    // vector and nothing is divided by zero.
                    _strikeDirection = distance > 0f ? toPlayer / distance : Vector2.UnitY;
                    Facing = Direction8Extensions.FromVector(_strikeDirection, Facing);
                    ChangeState(GhoulState.Windup);
                    break;
                }

                Facing = Direction8Extensions.FromVector(toPlayer, Facing);
                // Here distance is greater than StrikeRange, so the division is defined; at dt =
                // 0.016 the step is about 52 * 0.016 = 0.83 px.
                Body.Walk(toPlayer / distance * ChaseSpeed * dt, grid, obstacles);
                break;

            case GhoulState.Windup:
                if (StateTime >= WindupTime)
                {
                    _strikeLanded = false;
                    ChangeState(GhoulState.Strike);
                }
                break;

            case GhoulState.Strike:
                // The lunge moves every Strike frame, about 150 * 0.15 = 22.5 px over the whole
                // strike if nothing blocks it.
                Body.Walk(_strikeDirection * StrikeSpeed * dt, grid, obstacles);
                if (!_strikeLanded)
                {
                    // Inflating by half a pixel lets a ghoul that stopped flush against the player
                    // still count as touching.
                    Aabb strikeBox = Bounds.Inflate(StrikeContactSlop);
                    if (strikeBox.Intersects(player.Bounds))
                    {
                        player.TakeDamage(StrikeDamage);
                        _strikeLanded = true;
                    }
                }
                if (StateTime >= StrikeTime)
                {
                    ChangeState(GhoulState.Recover);
                }
                break;

            case GhoulState.Recover:
                if (StateTime >= RecoverTime)
                {
                    ChangeState(GhoulState.Chase);
                }
                break;
        }
    }

    private void ChangeState(GhoulState next)
    {
        // StateTime is reset even when next equals the current state, so a kick while already
        // chasing still restarts the timer.
        State = next;
        StateTime = 0f;
    }
}
