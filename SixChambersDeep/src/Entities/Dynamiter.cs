using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

/// <summary>
/// An enemy that keeps its distance from the player and throws lit dynamite. It
/// <see cref="DynamiterState.Wait">waits</see>, backing off when the player comes
/// close, then lights a fuse (<see cref="DynamiterState.Light"/>) and
/// <see cref="DynamiterState.Throw">throws</see> a
/// <see cref="KickableProp.ThrownDynamite">stick</see> at the player. Being hurt while
/// lighting makes it drop the dynamite at its own feet. A dynamiter that
/// <see cref="Advances">Advances</see> walks toward a player who is out of throwing range.
/// </summary>
public sealed class Dynamiter : IEnemy, IKickable, IShootable, IPullable, ILassoTarget, IFlammable, IPickTarget
{
    public const int Size = 12;

    public const int MaxHealth = 2;

    /// <summary>The farthest it throws; a player beyond this gets a throw cut short.</summary>
    public const float ThrowRange = 120f;

    /// <summary>A player closer than this makes it back off.</summary>
    public const float RetreatDistance = 56f;

    public const float RetreatSpeed = 44f;

    /// <summary>How fast an advancing dynamiter walks toward the player.</summary>
    public const float AdvanceSpeed = 40f;

    /// <summary>
    /// How far inside <see cref="ThrowRange"/> an advancing dynamiter stops walking.
    /// </summary>
    public const float AdvanceMargin = 24f;

    /// <summary>
    /// The wait between throws: random between <see cref="MinWaitTime"/> and
    /// <see cref="MaxWaitTime"/>, or this fixed value without a random stream.
    /// </summary>
    public const float WaitTime = 2f;
    public const float MinWaitTime = 1.5f;
    public const float MaxWaitTime = 2.6f;

    /// <summary>How long it takes to light the fuse before throwing.</summary>
    public const float LightTime = 0.7f;

    /// <summary>How long the throw lasts before it settles back into waiting.</summary>
    public const float ThrowTime = 0.3f;

    /// <summary>A fumbled <c>Light</c> drops the dynamite a second later.</summary>
    public const float FumbleFuseTime = 1f;

    /// <summary>
    /// The fraction of a step a dynamiter must actually move for a heading to count as
    /// open when backing off.
    /// </summary>
    private const float SnagFraction = 0.25f;

    private readonly Random? _random;
    private bool _fumbled;
    private PathField? _way;
    private Point _wayTo;

    /// <summary>Which way it is standing, following the player. Defaults south.</summary>
    public Direction8 Facing { get; private set; } = Direction8.South;

    /// <param name="seed">A seeded run, or <see langword="null"/> for the settled wait times.</param>
    public Dynamiter(Vector2 position, int? seed = null)
    {
        Body = new EnemyBody(position, Size, MaxHealth);
        if (seed is not null)
        {
            _random = new Random(seed.Value);
        }

        // The first wait is drawn here too, so a new dynamiter waits before its first throw: 2
        // seconds unseeded, or 1.5 to 2.6 seconds seeded.
        WaitDuration = Between(MinWaitTime, MaxWaitTime, WaitTime);
    }

    public EnemyBody Body { get; }

    public Aabb Bounds => Body.Bounds;

    public bool IsDead => Body.IsDead;

    public DynamiterState State { get; private set; } = DynamiterState.Wait;

    public float StateTime { get; private set; }

    /// <summary>Whether this one walks toward the player.</summary>
    public bool Advances { get; init; }

    /// <summary>The current <c>Wait</c> time.</summary>
    public float WaitDuration { get; private set; }

    /// <summary>Where its last thrown dynamite was aimed — the player, or the end of its reach.</summary>
    public Vector2? LastTarget { get; private set; }

    public void ReceiveKick(KickImpact impact)
    {
        if (!Body.IsTargetable)
        {
            return;
        }

        Body.ApplyKick(impact);
        Interrupt();
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        if (!Body.IsTargetable)
        {
            return false;
        }

        Body.ApplyDamage(impact.Damage);
        Interrupt();
        return true;
    }

    public void TakeImpact(int damage, KickImpact knockback)
    {
        Body.ApplyDamage(damage);
        ReceiveKick(knockback);
    }

    public bool CanBePulled => Body.IsTargetable;

    public bool IsBeingPulled => Body.IsBeingPulled;

    public float PullDeceleration => EnemyBody.KnockbackDeceleration;

    public void ReceivePull(Vector2 velocity)
    {
        if (!Body.IsTargetable)
        {
            return;
        }

        Body.ApplyPull(velocity);
        Interrupt();
    }

    public void Update(
        float dt,
        CollisionGrid grid,
        Player player,
        IReadOnlyList<Aabb> obstacles,
        ICollection<KickableProp> thrown)
    {
        Body.Update(dt, grid, obstacles);

        // The drop happens here because only Update has the thrown list. It runs before the CanAct
        // check, so one that cannot act after the hit still drops its stick.
        if (_fumbled)
        {
            _fumbled = false;

            // A dynamiter still in the air drops nothing.
            if (!Body.IsFalling)
            {
                // Start and target are both its own centre, so the stick lands at its feet with a
                // one-second fuse.
                thrown.Add(KickableProp.ThrownDynamite(Bounds.Center, Bounds.Center, FumbleFuseTime));
            }
        }

        if (!Body.CanAct)
        {
            return;
        }

        // Timers advance only while it can act, so being unable to act pauses the wait, the
        // lighting and the throw.
        StateTime += dt;
        Vector2 toPlayer = player.Bounds.Center - Bounds.Center;
        float distance = toPlayer.Length();

        // It keeps facing the player while the player lives.
        if (!player.IsDead)
        {
            Facing = Direction8Extensions.FromVector(toPlayer, Facing);
        }

        switch (State)
        {
            case DynamiterState.Wait:
                // With the player dead it stays in Wait without moving or throwing, and StateTime
                // keeps growing.
                if (!player.IsDead)
                {
                    // Backing off wins over advancing. An advancing one walks only beyond 96 units
                    // (120 less 24), so a player who drifts a little stays in reach.
                    if (distance < RetreatDistance)
                    {
                        BackOff(dt, grid, toPlayer, obstacles);
                    }
                    else if (Advances && distance > ThrowRange - AdvanceMargin)
                    {
                        Advance(dt, grid, player, obstacles);
                    }

                    // It throws once the wait is over and the player is within reach.
                    if (StateTime >= WaitDuration && distance <= ThrowRange)
                    {
                        // If the wait runs out while the player is beyond reach, it does not
                        // restart; it lights the moment the player comes within 120.
                        ChangeState(DynamiterState.Light);
                    }
                }

                break;

            case DynamiterState.Light:
                // Only the out-of-range branch divides by distance, and there distance is over
                // 120, so it is never zero. A player 200 units due east gets a target 120 units
                // due east.
                if (StateTime >= LightTime)
                {
                    // A player out of reach gets a throw to the end of the range.
                    Vector2 target = distance > ThrowRange
                        ? Bounds.Center + toPlayer / distance * ThrowRange
                        : player.Bounds.Center;
                    // A thrown stick carries a 2.2-second fuse, longer than the one-second fumble.
                    thrown.Add(KickableProp.ThrownDynamite(Bounds.Center, target, 2.2f));
                    LastTarget = target;
                    ChangeState(DynamiterState.Throw);
                }

                break;

            case DynamiterState.Throw:
                if (StateTime >= ThrowTime)
                {
                    ChangeState(DynamiterState.Wait);
                }

                break;
        }
    }

    /// <summary>
    /// Getting hurt ends <see cref="DynamiterState.Light"/>, dropping the dynamite, and
    /// sends it back to waiting.
    /// </summary>
    private void Interrupt()
    {
        // Any hurt, in any state, restarts the wait with a fresh duration, but only one during
        // Light leaves a stick behind. A hurt during Throw just cuts the follow-through short,
        // since the stick is already out.
        if (State == DynamiterState.Light)
        {
            _fumbled = true;
        }

        ChangeState(DynamiterState.Wait);
    }

    private void Advance(float dt, CollisionGrid grid, Player player, IReadOnlyList<Aabb> obstacles)
    {
        // Dividing by 16 gives the player's tile, so the path is rebuilt per tile rather than per
        // frame.
        Point playerCell = (player.Bounds.Center / CollisionGrid.TileSize).ToPoint();
        if (_way is null || playerCell != _wayTo)
        {
            // The path is rebuilt whenever the player moves to another tile.
            _way = PathField.Toward(grid, player.Bounds.Center, Array.Empty<Aabb>());
            _wayTo = playerCell;
        }

        // With no waypoint it heads straight for the player.
        Vector2 toward = _way.NextWaypoint(Bounds.Center) ?? player.Bounds.Center;
        Vector2 offset = toward - Bounds.Center;
        if (offset != Vector2.Zero)
        {
            // The step is capped at the distance to the waypoint so it never walks past it.
            Body.Walk(
                Vector2.Normalize(offset) * MathF.Min(AdvanceSpeed * dt, offset.Length()),
                grid,
                obstacles);
        }
    }

    /// <summary>
    /// Steps back from the player — straight away from them first, then to either side
    /// if that way is blocked.
    /// </summary>
    private void BackOff(
        float dt,
        CollisionGrid grid,
        Vector2 toPlayer,
        IReadOnlyList<Aabb> obstacles)
    {
        // A player at its exact centre gives no direction, and normalizing a zero vector would
        // give NaN.
        if (toPlayer == Vector2.Zero)
        {
            return;
        }

        Vector2 away = -Vector2.Normalize(toPlayer);
        float step = RetreatSpeed * dt;

        // Each heading is really walked, so a blocked try can still shift it a little before the
        // next. The side headings are the away direction turned a quarter turn each way.
        foreach (Vector2 heading in new[]
        {
            away,
            new Vector2(-away.Y, away.X),
            new Vector2(away.Y, -away.X),
        })
        {
            Vector2 before = Bounds.Center;
            Body.Walk(heading * step, grid, obstacles);

            // At 60 frames a second a step is about 0.73 units, so a heading counts as open at
            // about 0.18. If none reaches that, it gives up for this frame.
            if (Vector2.Distance(before, Bounds.Center) >= step * SnagFraction)
            {
                return;
            }
        }
    }

    private void ChangeState(DynamiterState next)
    {
        State = next;
        StateTime = 0f;

        // A new wait gets a new duration.
        if (next == DynamiterState.Wait)
        {
            WaitDuration = Between(MinWaitTime, MaxWaitTime, WaitTime);
        }
    }

    /// <summary>
    /// NextDouble lies in [0, 1), so a seeded wait lies in [min, max).
    /// </summary>
    private float Between(float min, float max, float usual) =>
        _random is null ? usual : min + (float)_random.NextDouble() * (max - min);
}
