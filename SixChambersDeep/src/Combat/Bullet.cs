/*
 * A bullet is built from its chamber's profile and the shooter's stance, then moves through the
 * collision grid in short steps. It bounces off blocking tiles while it has ricochets left. It
 * ends by expiring, by hitting a wall, by a target accepting it, or by an outside Block call.
 * Update drives movement and lifetime, Ricochet flips velocity components, and TryHit and Block
 * end it from outside. Callers must read RicochetsThisUpdate before the next Update clears it.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Input;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Combat;

public sealed class Bullet
{
    /// <summary>
    /// Speeds are in pixels per second; a steadied shot scales them, e.g. 240 × 1.35 = 324 for the
    /// player.
    /// </summary>
    public const float PlayerSpeed = 240f;
    public const float EnemySpeed = 140f;
    public const float MaxLifetime = 1.5f;
    public const float HitboxSize = 4f;
    /// <summary>
    /// Longest single move in pixels; Update splits each frame's travel into steps no longer than
    /// this.
    /// </summary>
    private const float MaxStep = 2f;
    private readonly int _damagePerRicochet;
    /// <summary>
    /// Positions where the bullet bounced during the latest Update.
    /// </summary>
    private readonly List<Vector2> _ricochetsThisUpdate = [];

    public Bullet(
        Vector2 position,
        Direction8 direction,
        ChamberType chamber,
        BulletOwner owner = BulletOwner.Player,
        ShotStance stance = ShotStance.Moving)
    {
        var profile = BulletProfile.For(chamber);
        // Any stance other than Moving counts as steady, so a kneeling shot gets the speed boost
        // and extra ricochet as well as its damage bonus.
        var steady = stance != ShotStance.Moving;

        Owner = owner;
        Stance = stance;
        Speed = (owner == BulletOwner.Player ? PlayerSpeed : EnemySpeed)
            * (steady ? StanceRules.SteadySpeedMultiplier : 1f);
        Position = position;
        Velocity = direction.ToVector() * Speed;
        Chamber = chamber;
        Profile = profile;
        Damage = profile.Damage + (stance == ShotStance.Kneeling ? StanceRules.KneelDamageBonus : 0);
        RicochetsRemaining = profile.Ricochets + (steady ? StanceRules.SteadyExtraRicochets : 0);
        _damagePerRicochet = profile.DamagePerRicochet;
    }

    public Vector2 Position { get; private set; }
    public Vector2 Velocity { get; private set; }
    public float Speed { get; }
    public bool IsAlive { get; private set; } = true;
    public BulletOwner Owner { get; }
    public ShotStance Stance { get; }
    public float Elevation => StanceRules.Elevation(Stance);
    public ChamberType Chamber { get; }
    public BulletProfile Profile { get; }
    public int Damage { get; private set; }
    public int RicochetsRemaining { get; private set; }
    public float Age { get; private set; }
    public BulletEnd End { get; private set; }
    public IReadOnlyList<Vector2> RicochetsThisUpdate => _ricochetsThisUpdate;
    public Aabb Bounds => Aabb.FromCenter(Position, HitboxSize, HitboxSize);

    public void Update(float dt, CollisionGrid grid)
    {
        // Reset the per-frame ledger before any early return, so a bullet that has
        // already died does not keep reporting ricochets from the step before.
        _ricochetsThisUpdate.Clear();

        if (!IsAlive)
        {
            return;
        }

        Age += dt;
        if (Age >= MaxLifetime)
        {
            IsAlive = false;
            End = BulletEnd.Expired;
            return;
        }

        // Short steps keep the bullet from tunnelling through a tile in a single frame.
        var remaining = Speed * dt;
        while (remaining > 0f && IsAlive)
        {
            // At speed 240 and dt 1/60 the frame's 4 px is walked as two 2 px steps.
            var step = MathF.Min(MaxStep, remaining);
            remaining -= step;

            // Velocity / Speed is the unit direction, which stays unit length after ricochets flip
            // its components.
            var next = Position + Velocity / Speed * step;
            if (BlocksBullet(grid, next))
            {
                Ricochet(grid, next);
                // A bounce uses up the step without moving, so the next step starts from the same
                // spot along the new velocity.
                continue;
            }

            Position = next;
        }
    }

    public bool TryHit(IShootable target)
    {
        if (!IsAlive || !Bounds.Intersects(target.Bounds))
        {
            return false;
        }

        // The bullet is spent only once the target has accepted the shot.
        var direction = Velocity / Speed;
        if (!target.TryReceiveShot(new ShotImpact(Damage, direction, Chamber)))
        {
            return false;
        }

        IsAlive = false;
        End = BulletEnd.Target;
        return true;
    }

    /// <summary>
    /// Ends the bullet as a wall hit from outside Update; an already dead bullet keeps its first
    /// End.
    /// </summary>
    public void Block()
    {
        if (!IsAlive)
        {
            return;
        }

        IsAlive = false;
        End = BulletEnd.Wall;
    }

    private void Ricochet(CollisionGrid grid, Vector2 next)
    {
        var horizontal = BlocksBullet(grid, new Vector2(next.X, Position.Y));
        var vertical = BlocksBullet(grid, new Vector2(Position.X, next.Y));

        if (!horizontal && !vertical)
        {
            horizontal = vertical = true;
        }

        // A corner hit sets both flags and dies, and so does a hit on the axis a bullet travels
        // straight along: moving straight right into a wall gives horizontal true and zero Y
        // speed. Only a diagonal bullet blocked on one axis bounces, and only while ricochets
        // remain.
        if ((horizontal || Velocity.X == 0f) && (vertical || Velocity.Y == 0f) || RicochetsRemaining == 0)
        {
            IsAlive = false;
            End = BulletEnd.Wall;
            return;
        }

        Velocity = new Vector2(horizontal ? -Velocity.X : Velocity.X, vertical ? -Velocity.Y : Velocity.Y);
        RicochetsRemaining--;
        // Each bounce adds the profile's per-ricochet damage and records the position from before
        // the bounce.
        Damage += _damagePerRicochet;
        _ricochetsThisUpdate.Add(Position);
    }

    private static bool BlocksBullet(CollisionGrid grid, Vector2 point) =>
        MovementRules.Bullet(grid.TileAtPixel(point));
}
