using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

/// <summary>
/// A fixed gatling gun. It answers only to the shot, counting the hits it takes —
/// it has no body to kick and nothing to pull.
/// </summary>
public sealed class GatlingGun : IShootable
{
    public const int Size = 16;

    public GatlingGun(Vector2 position)
    {
        Bounds = new Aabb(position.X, position.Y, Size, Size);
    }

    public Aabb Bounds { get; }

    /// <summary>How many shots have struck it.</summary>
    public int TimesHit { get; private set; }

    /// <summary>
    /// Every shot counts and is accepted, with no health or targetable check.
    /// </summary>
    public bool TryReceiveShot(ShotImpact impact)
    {
        TimesHit++;
        return true;
    }
}

/// <summary>
/// An enemy that mans a <see cref="GatlingGun"/>: it tracks the player, spins up,
/// fires a spread burst from the muzzle, overheats, and starts over at tracking.
/// Pulled off its seat, it walks back to it along whatever way is open.
/// </summary>
public sealed class GatlingGunner : IEnemy, IKickable, IShootable, IPullable, ILassoTarget, IFlammable, IPickTarget, IDoorTrigger
{
    public const int Size = 14;

    public const int MaxHealth = 10;

    /// <summary>How far behind the gun, along the aim, the gunner sits.</summary>
    public const float SeatDistance = 15f;

    public const float TrackTime = 1.2f;

    public const float SpinUpTime = 0.7f;

    public const float FireTime = 2f;

    public const float OverheatTime = 1.6f;

    /// <summary>Seconds between shots in a burst.</summary>
    public const float FireInterval = 0.09f;

    /// <summary>Turn rates, in degrees a second, while tracking, spinning up and firing.</summary>
    public const float TrackTurnRate = 70f;

    public const float SpinUpTurnRate = 50f;

    public const float FireTurnRate = 32f;

    /// <summary>How far off the aim a burst shot is flung either way, in degrees.</summary>
    public const float Spread = 4f;

    /// <summary>The bullet's start along the aim from the gun's centre.</summary>
    public const float MuzzleDistance = 13f;

    /// <summary>How fast a dislodged gunner walks back to its seat.</summary>
    public const float WalkSpeed = 40f;

    /// <summary>Standing within this of the seat counts as being there.</summary>
    private const float SeatSlop = 3f;

    /// <summary>How long a walking gunner may be stuck before the way is found again.</summary>
    private const float StuckTime = 0.3f;

    /// <summary>The way into its seat, built when the walk begins and followed thereafter.</summary>
    private PathField? _way;

    /// <summary>How long it has been walking without getting anywhere.</summary>
    private float _stuck;

    private float _sinceShot;

    private int _shots;

    private bool _aimed;

    public GatlingState State { get; private set; }

    public float StateTime { get; private set; }

    /// <summary>The direction the gun — and so the gunner — is aimed, radians.</summary>
    public float Aim { get; private set; }

    /// <summary>How long since the gun last fired, every shot restarting it.</summary>
    public float SinceFired { get; private set; } = float.PositiveInfinity;

    public GatlingGunner(
        Vector2 gunPosition,
        string? doorIid = null,
        float aim = MathHelper.PiOver2)
    {
        // Gun and Aim must be set before the body, because Seat is worked out from both. With the
        // gun at (0, 0) and the default aim π/2, the gun centre is (8, 8), the seat (8, −7) and
        // the body's corner (1, −14).
        Gun = new GatlingGun(gunPosition);
        DoorIid = doorIid;
        Aim = aim;

        // The body starts centred on its seat.
        Body = new EnemyBody(Seat - new Vector2(Size / 2f), Size, MaxHealth);
    }

    public GatlingGun Gun { get; }

    public EnemyBody Body { get; }

    public Aabb Bounds => Body.Bounds;

    public bool IsDead => Body.IsDead;

    /// <summary>The door this gunner is tied to, if any.</summary>
    public string? DoorIid { get; }

    /// <summary>
    /// The door trigger counts as active once the gunner is dead.
    /// </summary>
    public bool IsActive => IsDead;

    /// <summary>The unit vector along <see cref="Aim"/>.</summary>
    public Vector2 AimVector => new Vector2(MathF.Cos(Aim), MathF.Sin(Aim));

    /// <summary>Where bullets leave the gun, out along the aim.</summary>
    public Vector2 Muzzle => Gun.Bounds.Center + AimVector * MuzzleDistance;

    /// <summary>The gunner's seat, behind the gun along the aim.</summary>
    public Vector2 Seat => Gun.Bounds.Center - AimVector * SeatDistance;

    /// <summary>Whether the gunner is at its gun rather than knocked off it.</summary>
    public bool IsManning => State != GatlingState.Off;

    public void ReceiveKick(KickImpact impact)
    {
        // A gunner at its gun cannot be kicked away.
        if (!Body.IsTargetable || IsManning)
        {
            return;
        }

        Body.ApplyKick(impact);
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        if (!Body.IsTargetable)
        {
            return false;
        }

        Body.ApplyDamage(impact.Damage);
        return true;
    }

    public void TakeImpact(int damage, KickImpact knockback)
    {
        // Damage lands even on a manned gunner; ReceiveKick drops only the knockback.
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

        // A pull works from any state, even mid-burst. Leaving the state clears the shot timer,
        // the stuck time and any way home.
        Body.ApplyPull(velocity);

        // A pull drags the gunner off its gun.
        ChangeState(GatlingState.Off);
    }

    public void Update(
        float dt,
        CollisionGrid grid,
        Player player,
        IReadOnlyList<Aabb> obstacles,
        IReadOnlyList<Aabb> fixtures,
        ICollection<Bullet> enemyBullets)
    {
        // SinceFired counts before the early returns, so it keeps growing while the gunner is off
        // or untargetable. Starting at infinity means it has never fired, and infinity plus dt
        // stays infinity.
        SinceFired += dt;
        Body.Update(dt, grid, obstacles);
        if (!Body.IsTargetable)
        {
            return;
        }

        // An Off gunner's StateTime does not advance.
        if (State == GatlingState.Off)
        {
            // One that can act walks back to its seat.
            if (Body.CanAct)
            {
                WalkBack(dt, grid, obstacles, fixtures);
            }

            return;
        }

        StateTime += dt;
        if (!player.IsDead)
        {
            // The gun turns toward the player at a rate that depends on the state.
            Vector2 toPlayer = player.Bounds.Center - Gun.Bounds.Center;
            float target = MathF.Atan2(toPlayer.Y, toPlayer.X);
            // _aimed is never cleared, so only the very first look snaps. After a walk home the
            // gun turns from wherever it was left.
            if (!_aimed)
            {
                // The first look snaps straight onto the player.
                Aim = target;
                _aimed = true;
            }

            // Overheat turns at 0, so the gun holds still while cooling.
            float rate = State switch
            {
                GatlingState.Track => TrackTurnRate,
                GatlingState.SpinUp => SpinUpTurnRate,
                GatlingState.Fire => FireTurnRate,
                _ => 0f,
            };

            // WrapAngle picks the short way round, and the step is clamped to rate times dt. At 70
            // degrees a second and 60 frames, that is about 1.17 degrees a frame.
            float difference = MathHelper.WrapAngle(target - Aim);
            float limit = MathHelper.ToRadians(rate) * dt;
            Aim = MathHelper.WrapAngle(Aim + MathHelper.Clamp(difference, -limit, limit));
        }

        // The body stays on the seat, which moves with the aim.
        Body.Place(Seat - new Vector2(Size / 2f));

        switch (State)
        {
            case GatlingState.Track:
                // A spin-up starts only while the player lives.
                if (StateTime >= TrackTime && !player.IsDead)
                {
                    ChangeState(GatlingState.SpinUp);
                }
                break;

            case GatlingState.SpinUp:
                if (StateTime >= SpinUpTime)
                {
                    ChangeState(GatlingState.Fire);
                }
                break;

            case GatlingState.Fire:
                // Each shot is fanned out to either side of the aim by up to Spread.
                _sinceShot += dt;
                // A long frame fires several shots, and the remainder carries over to the next
                // frame. A 2-second burst at 0.09 seconds gives about 22 shots.
                while (_sinceShot >= FireInterval)
                {
                    _sinceShot -= FireInterval;

                    // The offset follows the sine of shot count times 1.7. The first shot flies
                    // straight and the next about 3.97 degrees off. _shots never resets, so the
                    // pattern runs on across bursts.
                    float spread = MathHelper.ToRadians(Spread) * MathF.Sin(_shots++ * 1.7f);
                    enemyBullets.Add(new Bullet(
                        Muzzle,
                        new Vector2(MathF.Cos(Aim + spread), MathF.Sin(Aim + spread)),
                        0));
                    SinceFired = 0f;
                }

                if (StateTime >= FireTime)
                {
                    // Leaving Fire zeroes _sinceShot, so no partial interval carries into the next
                    // burst.
                    ChangeState(GatlingState.Overheat);
                }
                break;

            case GatlingState.Overheat:
                if (StateTime >= OverheatTime)
                {
                    ChangeState(GatlingState.Track);
                }
                break;
        }
    }

    /// <summary>
    /// One step of the walk home — along whatever way is open, not straight at the seat.
    /// Reaching the seat puts the gunner back to tracking.
    /// </summary>
    private void WalkBack(
        float dt,
        CollisionGrid grid,
        IReadOnlyList<Aabb> obstacles,
        IReadOnlyList<Aabb> fixtures)
    {
        Vector2 seatHome = Seat;
        Vector2 sit = seatHome - Bounds.Center;
        // Within 3 units of the seat counts as arrived. In Track, the next Update's Place snaps
        // the body exactly onto the seat.
        if (sit.Length() <= SeatSlop)
        {
            _way = null;
            ChangeState(GatlingState.Track);
            return;
        }

        if (_way is null)
        {
            // The first way avoids only fixtures; obstacles are added only after it gets stuck.
            _way = PathField.Toward(grid, seatHome, fixtures);
        }

        // With no waypoint it heads straight for the seat.
        Vector2 toward = _way.NextWaypoint(Bounds.Center) ?? seatHome;
        Vector2 offset = toward - Bounds.Center;
        if (offset == Vector2.Zero)
        {
            return;
        }

        // The step is capped at the distance to the waypoint so it never walks past it.
        float step = MathF.Min(WalkSpeed * dt, offset.Length());
        Vector2 before = Bounds.Center;
        Body.Walk(Vector2.Normalize(offset) * step, grid, obstacles);

        // Stuck too long, the way is found again, this time around the obstacles too —
        // all but those it or the gun already overlaps.
        _stuck = Vector2.Distance(before, Bounds.Center) < step * 0.25f
            ? _stuck + dt
            : 0f;
        // Covering under a quarter of its step counts as stuck. At 60 frames a second that is
        // under about 0.17 units, and 0.3 seconds is about 18 such frames.
        if (_stuck >= StuckTime)
        {
            _stuck = 0f;
            // The null check above keeps the rebuilt way until the walk ends or it gets stuck
            // again.
            _way = PathField.Toward(
                grid,
                seatHome,
                [
                    .. fixtures,
                    .. obstacles.Where(obstacle =>
                        !obstacle.Intersects(Bounds)
                        && !obstacle.Intersects(Gun.Bounds)),
                ]);
        }
    }

    /// <param name="next">The state to change to.</param>
    private void ChangeState(GatlingState next)
    {
        // Every change, including arriving home, drops the shot timer, the stuck time and any way,
        // so each walk builds its own.
        State = next;
        StateTime = 0f;
        _sinceShot = 0f;
        _stuck = 0f;
        _way = null;
    }
}
