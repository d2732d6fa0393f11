/*
 * Runs a world prop that slides on a SlidingBody when it is kicked, pulled or shoved with a pick.
 * Flame, shots, pits and fast collisions break it, stop it or detonate it, depending on its type.
 * Update ticks an explosive barrel's fuse first, then moves the body, breaks the prop over a pit,
 * and turns a collision at projectile speed into Impact. Detonation only raises ExplosionPending;
 * TryConsumeExplosion reads and clears that flag, so each explosion is reported once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

public sealed class KickableProp : IKickable, IShootable, IPullable, ILassoTarget, IFlammable, IPickTarget
{
    public const int Size = 12;
    public const float Deceleration = 150f;
    public const float ProjectileSpeed = 60f;
    public const int ImpactDamage = 2;
    public const float FuseTime = 1.2f;

    private readonly SlidingBody _body;
    /// <summary>
    /// True while a lasso pull drives the body. It selects Rope movement rules and keeps the prop
    /// from counting as a projectile. A kick clears it, and so does the body coming to rest.
    /// </summary>
    private bool _pulled;

    public KickableProp(PropType type, Vector2 position)
    {
        Type = type;
        _body = new SlidingBody(position, new Vector2(Size), Deceleration);
    }

    public PropType Type { get; }

    public Aabb Bounds => _body.Bounds;

    public Vector2 Velocity => _body.Velocity;

    public bool IsDestroyed { get; private set; }

    public bool ExplosionPending { get; private set; }

    public float? FuseRemaining { get; private set; }

    public bool IsFragile => Type is PropType.Crate or PropType.Skull;

    /// <summary>
    /// Speed is compared squared to avoid a square root; a velocity of (40, 50) gives 4100 &gt;=
    /// 3600, so it counts as a projectile.
    /// </summary>
    public bool IsProjectile => !IsDestroyed && !_pulled && _body.Velocity.LengthSquared() >= ProjectileSpeed * ProjectileSpeed;

    public bool CanBePulled => !IsDestroyed;

    public bool IsBeingPulled => _pulled && _body.IsMoving;

    public float PullDeceleration => Deceleration;

    public void ReceiveKick(KickImpact impact)
    {
        if (IsDestroyed)
            return;

        _body.Velocity = impact.Velocity;
        _pulled = false;
    }

    /// <summary>Pulled props ride the lasso's rope speed instead of sliding freely.</summary>
    public void ReceivePull(Vector2 velocity)
    {
        if (IsDestroyed)
            return;

        _body.Velocity = velocity;
        _pulled = true;
    }

    public void ReceiveFlame(Vector2 direction)
    {
        if (IsDestroyed)
            return;

        if (IsFragile)
        {
            Break();
        }
        else if (Type == PropType.ExplosiveBarrel)
        {
            // ??= keeps a running fuse from restarting when the barrel is lit again.
            FuseRemaining ??= FuseTime;
        }
    }

    public void ReceivePick(Direction8 facing)
    {
        if (IsDestroyed)
            return;

        if (Type == PropType.Barrel)
        {
            // A pick strike shoves a barrel like a kick; every other type takes an impact.
            ReceiveKick(Pick.Impact(facing));
        }
        else
        {
            Impact();
        }
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        if (IsDestroyed)
            return false;

        if (IsFragile)
        {
            Break();
        }
        else if (Type == PropType.ExplosiveBarrel && impact.Chamber == ChamberType.Brimstone)
        {
            // Only a Brimstone shot detonates an explosive barrel; other shots on barrels change
            // nothing but still count as landed.
            Detonate();
        }

        return true;
    }

    public void Update(float dt, CollisionGrid grid, IReadOnlyList<Aabb> obstacles)
    {
        if (IsDestroyed)
            return;

        // The fuse burns even while the prop is still; when it runs out the barrel detonates and
        // skips movement that frame.
        if (FuseRemaining is { } remaining)
        {
            FuseRemaining = remaining - dt;
            if (FuseRemaining <= 0f)
            {
                Detonate();
                return;
            }
        }

        if (!_body.IsMoving)
            return;

        // Sampled before the move, because the body decelerates during Update and a hit that drops
        // it below 60 px/s must still count.
        bool wasProjectile = IsProjectile;
        var result = _body.Update(
            dt,
            grid,
            _pulled ? MovementRules.Rope : MovementRules.SlidingBody,
            obstacles);

        if (!_body.IsMoving)
            _pulled = false;

        // The pit check uses the box centre after the move, so a prop only breaks once its centre
        // is over a pit tile.
        if (grid.TileAtPixel(Bounds.Center) == TileType.Pit)
        {
            Break();
            return;
        }

        // Only a prop already at projectile speed before this step reacts to hitting a wall on
        // either axis.
        if (wasProjectile && (result.BlockedX || result.BlockedY))
        {
            Impact();
        }
    }

    public void Impact()
    {
        if (IsDestroyed)
            return;

        if (Type == PropType.ExplosiveBarrel)
        {
            Detonate();
        }
        else if (IsFragile)
        {
            Break();
        }
        else
        {
            // Sturdy props that are neither fragile nor explosive just stop dead.
            _body.Velocity = Vector2.Zero;
        }
    }

    public bool TryConsumeExplosion()
    {
        if (!ExplosionPending)
            return false;

        ExplosionPending = false;
        return true;
    }

    private void Detonate()
    {
        Break();
        // Break sets IsDestroyed, so later Update calls return early while the explosion waits to
        // be consumed.
        ExplosionPending = true;
    }

    private void Break()
    {
        IsDestroyed = true;
        _body.Velocity = Vector2.Zero;
    }
}
