/*
 * Drives the player each frame from an input snapshot through a state machine. Idle and Walk
 * handle movement, facing, tool actions, kneeling and firing, while Kick, the tool swings, Kneel,
 * StandUp, Lasso and Swing each run until a timer or condition returns to Idle. The caller
 * resolves hits separately by passing candidate targets to ResolveKick, ResolveFlame, ResolvePick
 * and ResolveLasso. Each hit set is cleared when its action starts, so a target is struck once per
 * action. Outside locomotion and kneeling, the revolver still gets a no-button Update so its
 * timing keeps advancing.
 */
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
/// Walk-and-aim player with 12x12 body, 8-way shooting, boot kicking,
/// revolver ownership, and invulnerable recovery after damage.
/// </summary>
public sealed class Player : IShootable
{
    public const float WalkSpeed = 80f;
    public const int HitboxSize = 12;
    public const int CornerTolerance = 3;
    public const int MaxHealth = 6;
    public const float InvulnerabilityDuration = 1f;
    public const float KickDuration = 0.3f;
    /// <summary>
    /// Within the 0.3 s kick, only the span from 0.06 s up to 0.16 s can hit.
    /// </summary>
    public const float KickActiveStart = 0.06f;
    public const float KickActiveEnd = 0.16f;
    public const float KneelDelay = 0.4f;
    public const float KneelDownTime = 0.15f;
    public const float StandUpTime = 0.2f;

    public Player(Vector2 position, ToolKit? tools = null)
    {
        Position = position;
        Tools = tools ?? new ToolKit();
    }

    public Vector2 Position { get; private set; }

    public Direction8 Facing { get; private set; } = Direction8.South;

    public PlayerState State { get; private set; } = PlayerState.Idle;

    public float StateTime { get; private set; }

    /// <summary>
    /// Starts at infinity, so before the first shot the player reads as not having fired for an
    /// unbounded time.
    /// </summary>
    public float SinceFired { get; private set; } = float.PositiveInfinity;

    /// <summary>Seconds the player has been still; a committed stance when a shot comes.</summary>
    public float StillTime { get; private set; }

    /// <summary>
    /// Entering Kneel does not kneel at once; for the first 0.15 s Stance reports Steady.
    /// </summary>
    public bool IsKneeling => State == PlayerState.Kneel && StateTime >= KneelDownTime;

    /// <summary>
    /// Idle or Walk gives Steady once StillTime reaches StanceRules.SteadyDelay and Moving before
    /// that; Kick, swings, Lasso, StandUp and Swing always give Moving.
    /// </summary>
    public ShotStance Stance => State switch
    {
        PlayerState.Idle or PlayerState.Walk => StillTime >= StanceRules.SteadyDelay ? ShotStance.Steady : ShotStance.Moving,
        PlayerState.Kneel => IsKneeling ? ShotStance.Kneeling : ShotStance.Steady,
        _ => ShotStance.Moving,
    };

    public int Health { get; private set; } = MaxHealth;

    public Revolver Revolver { get; } = new();

    public Lasso Lasso { get; } = new();

    public ToolKit Tools { get; }

    public ChamberType LastShotChamber { get; private set; }

    public ShotStance LastShotStance { get; private set; }

    public float WalkDistance { get; private set; }

    public float InvulnerableRemaining { get; private set; }

    public bool IsDead => Health <= 0;

    public Aabb Bounds => new(Position.X, Position.Y, HitboxSize, HitboxSize);

    public bool IsKickActive =>
        State == PlayerState.Kick && StateTime >= KickActiveStart && StateTime < KickActiveEnd;

    public Aabb KickHitbox => BootKick.ComputeHitbox(Bounds, Facing);

    /// <summary>
    /// The flame is live from 0.06 s to 0.2 s of the 0.3 s lantern swing.
    /// </summary>
    public bool IsFlameActive =>
        State == PlayerState.LanternSwing && StateTime >= Lantern.FlameActiveStart && StateTime < Lantern.FlameActiveEnd;

    public Aabb FlameHitbox => Lantern.FlameHitbox(Bounds, Facing);

    public bool IsPickActive =>
        State == PlayerState.PickSwing && StateTime >= Pick.ActiveStart && StateTime < Pick.ActiveEnd;

    public Aabb PickHitbox => Pick.Hitbox(Bounds, Facing);

    private const float SwingArrivalDistance = 11f;

    /// <summary>
    /// How close a swing has come: 0 when it begins, 1 once the player
    /// reaches the post.
    /// </summary>
    public float SwingProgress
    {
        get
        {
            // Returns 0 when not swinging, when nothing is hooked, or when the swing began within
            // arrival distance; the last case also keeps the divisor positive.
            if (State != PlayerState.Swing || Lasso.Hooked is not { } post || _swingDistance <= SwingArrivalDistance)
                return 0f;

            // Starting 51 px from the post and now at 31 px gives (51 - 31) / (51 - 11) = 0.5.
            return Math.Clamp(
                (_swingDistance - Vector2.Distance(Bounds.Center, post.Bounds.Center))
                    / (_swingDistance - SwingArrivalDistance),
                0f,
                1f);
        }
    }

    /// <summary>
    /// Time spent standing still with strafe held; reaching KneelDelay (0.4 s) drops the player
    /// into Kneel.
    /// </summary>
    private float _strafeStillTime;
    /// <summary>
    /// Where the swing began; landing in a pit sends the player back here.
    /// </summary>
    private Vector2 _swingStart;
    private float _swingDistance;
    /// <summary>
    /// Hash sets give one hit per target per action, because Add returns false for a target already
    /// hit.
    /// </summary>
    private readonly HashSet<IKickable> _kickedThisKick = new();
    private readonly HashSet<IFlammable> _burnedThisSwing = new();
    private readonly HashSet<IPickTarget> _struckThisSwing = new();

    public void Update(
        in InputSnapshot input,
        float dt,
        CollisionGrid grid,
        IReadOnlyList<Aabb> obstacles,
        ICollection<Bullet> spawnedBullets)
    {
        if (IsDead)
            return;

        // Counts down and stops at zero, so invulnerability never goes negative.
        InvulnerableRemaining = MathF.Max(0f, InvulnerableRemaining - dt);
        SinceFired += dt;
        StateTime += dt;

        // Cycling works from any state.
        if (input.CycleToolPressed)
            Tools.Cycle(1);
        if (input.CycleToolBackPressed)
            Tools.Cycle(-1);

        switch (State)
        {
            case PlayerState.Idle:
            case PlayerState.Walk:
                UpdateLocomotion(in input, dt, grid, obstacles, spawnedBullets);
                break;

            case PlayerState.Kick:
                Revolver.Update(false, false, false, dt);
                if (StateTime >= KickDuration)
                    ChangeState(PlayerState.Idle);
                break;

            case PlayerState.LanternSwing:
                Revolver.Update(false, false, false, dt);
                if (StateTime >= Lantern.SwingDuration)
                    ChangeState(PlayerState.Idle);
                break;

            case PlayerState.PickSwing:
                Revolver.Update(false, false, false, dt);
                if (StateTime >= Pick.SwingDuration)
                    ChangeState(PlayerState.Idle);
                break;

            case PlayerState.Kneel:
                // Kneeling holds only while strafe is held and there is no movement; it keeps
                // firing. Any other input stands the player up.
                if (input.StrafeHeld && input.MoveVector == Vector2.Zero)
                {
                    Fire(in input, dt, spawnedBullets);
                }
                else
                {
                    ChangeState(PlayerState.StandUp);
                    Revolver.Update(false, false, false, dt);
                }
                break;

            case PlayerState.StandUp:
                Revolver.Update(false, false, false, dt);
                if (StateTime >= StandUpTime)
                    ChangeState(PlayerState.Idle);
                break;

            case PlayerState.Lasso:
                Revolver.Update(false, false, false, dt);
                Lasso.Update(dt, grid, Bounds.Center);
                // The throw state ends as soon as the lasso is no longer out, whether it hooked a
                // pullable or came back empty.
                if (!Lasso.IsOut)
                    ChangeState(PlayerState.Idle);
                break;

            case PlayerState.Swing:
                Revolver.Update(false, false, false, dt);
                UpdateSwing(dt, grid, obstacles);
                break;
        }
    }

    /// <summary>Resolves a throw: hooks the nearest post or pull target under the hook's tip.</summary>
    public void ResolveLasso(IEnumerable<ILassoTarget> targets)
    {
        if (State != PlayerState.Lasso || Lasso.Phase != LassoPhase.Throwing)
            return;

        Aabb tip = Lasso.TipBounds(Bounds.Center);
        // Pullables that cannot be pulled are skipped. Among overlapping targets, the one nearest
        // the player's centre wins, and MinBy yields null when none overlap.
        ILassoTarget? hit = targets
            .Where(t => (t is not IPullable pull || pull.CanBePulled) && t.Bounds.Intersects(tip))
            .MinBy(t => Vector2.DistanceSquared(t.Bounds.Center, Bounds.Center));

        switch (hit)
        {
            case null:
                break;

            // Posts are matched before IPullable, so a hooked post always starts a swing; the
            // start position and distance feed SwingProgress and the pit fall-back.
            case LassoPost post:
                Lasso.Hook(post);
                _swingStart = Position;
                _swingDistance = Vector2.Distance(Bounds.Center, post.Bounds.Center);
                ChangeState(PlayerState.Swing);
                break;

            case IPullable pull:
                Lasso.Hook(pull);
                // The player stays in Lasso state while the pulled target is dragged in.
                pull.ReceivePull(Lasso.PullVelocity(Bounds, pull));
                break;

            default:
                // A target that is neither a post nor pullable frees the lasso at the player's
                // centre.
                Lasso.Release(Bounds.Center);
                break;
        }
    }

    /// <summary>Moves the player straight to the given position.</summary>
    public void Teleport(Vector2 position)
    {
        Position = position;
    }

    public bool TakeDamage(int amount)
    {
        // After a hit, further damage is refused for 1 s; zero or negative amounts and hits on a
        // dead player are refused too.
        if (IsDead || InvulnerableRemaining > 0f || amount <= 0)
            return false;

        // Health never drops below zero, so IsDead stays true once reached.
        Health = Math.Max(0, Health - amount);
        InvulnerableRemaining = InvulnerabilityDuration;
        return true;
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        return TakeDamage(impact.Damage);
    }

    public bool ResolveKick(IEnumerable<IKickable> targets)
    {
        if (!IsKickActive)
            return false;

        Aabb hitbox = KickHitbox;
        bool hitSomething = false;

        foreach (var target in targets)
        {
            // A target that overlaps across several active frames is kicked only once, because the
            // set rejects a repeat.
            if (target.Bounds.Intersects(hitbox) && _kickedThisKick.Add(target))
            {
                target.ReceiveKick(BootKick.CreateImpact(Facing));
                hitSomething = true;
            }
        }

        return hitSomething;
    }

    public bool ResolveFlame(IEnumerable<IFlammable> targets)
    {
        if (!IsFlameActive)
            return false;

        var hitbox = FlameHitbox;
        bool hitSomething = false;
        foreach (var target in targets)
        {
            if (target.Bounds.Intersects(hitbox) && _burnedThisSwing.Add(target))
            {
                target.ReceiveFlame(Facing.ToVector());
                hitSomething = true;
            }
        }
        return hitSomething;
    }

    public bool ResolvePick(IEnumerable<IPickTarget> targets)
    {
        if (!IsPickActive)
            return false;

        var hitbox = PickHitbox;
        bool hitSomething = false;
        foreach (var target in targets)
        {
            if (target.Bounds.Intersects(hitbox) && _struckThisSwing.Add(target))
            {
                target.ReceivePick(Facing);
                hitSomething = true;
            }
        }
        return hitSomething;
    }

    private void UpdateLocomotion(
        in InputSnapshot input,
        float dt,
        CollisionGrid grid,
        IReadOnlyList<Aabb> obstacles,
        ICollection<Bullet> spawnedBullets)
    {
        // Holding strafe locks Facing, so the player can move without turning.
        if (!input.StrafeHeld)
            Facing = Direction8Extensions.FromVector(input.MoveVector, Facing);

        // The kick is checked before any tool, and every action returns early, so that frame
        // neither moves nor fires.
        if (input.KickPressed)
        {
            // A kick cancels any reload in progress.
            Revolver.CancelReload();
            _kickedThisKick.Clear();
            StillTime = 0f;
            ChangeState(PlayerState.Kick);
            return;
        }

        if (input.SubWeaponPressed && Tools.Equipped == ToolType.Lasso)
        {
            Revolver.CancelReload();
            StillTime = 0f;
            Lasso.Throw(Facing);
            ChangeState(PlayerState.Lasso);
            return;
        }

        if (input.SubWeaponPressed && Tools.Equipped == ToolType.Pick)
        {
            Revolver.CancelReload();
            _struckThisSwing.Clear();
            StillTime = 0f;
            ChangeState(PlayerState.PickSwing);
            return;
        }

        if (input.SubWeaponPressed && Tools.Equipped == ToolType.Lantern)
        {
            Revolver.CancelReload();
            _burnedThisSwing.Clear();
            StillTime = 0f;
            ChangeState(PlayerState.LanternSwing);
            return;
        }

        bool stood = input.MoveVector == Vector2.Zero;
        StillTime = stood ? StillTime + dt : 0f;
        // Moving or letting go of strafe resets the count; e.g. holding strafe still for 0.4 s
        // kneels and fires in that same frame.
        _strafeStillTime = stood && input.StrafeHeld ? _strafeStillTime + dt : 0f;
        if (_strafeStillTime >= KneelDelay)
        {
            _strafeStillTime = 0f;
            ChangeState(PlayerState.Kneel);
            Fire(in input, dt, spawnedBullets);
            return;
        }

        var step = input.MoveVector * WalkSpeed * dt;
        Vector2 before = Position;
        var result = TileMover.Move(grid, Bounds, step, MovementRules.Walker, CornerTolerance, obstacles);
        Position = result.Position;
        Vector2 travelled = Position - before;
        // Movement against the facing counts negative: facing east and moving (-1, 0) gives a dot
        // below zero, so WalkDistance drops by 1.
        WalkDistance += Vector2.Dot(travelled, Facing.ToVector()) < 0f
            ? -travelled.Length()
            : travelled.Length();

        // Staying in the same state keeps StateTime running, because ChangeState ignores a repeat.
        ChangeState(stood ? PlayerState.Idle : PlayerState.Walk);
        Fire(in input, dt, spawnedBullets);
    }

    private void UpdateSwing(float dt, CollisionGrid grid, IReadOnlyList<Aabb> obstacles)
    {
        // The dive hangs on the hooked post; a lost post ends the dive.
        if (Lasso.Hooked is not LassoPost post)
        {
            ChangeState(PlayerState.Idle);
            return;
        }

        Vector2 line = post.Bounds.Center - Bounds.Center;
        // A zero-length line would make Normalize undefined, so the step is zero when the centres
        // coincide.
        Vector2 step = line.LengthSquared() > 0f
            ? Vector2.Normalize(line) * SwingSpeed * dt
            : Vector2.Zero;

        Vector2 before = Position;
        // The swing moves under Rope rules with a corner tolerance of 0.
        Position = TileMover.Move(grid, Bounds, step, MovementRules.Rope, 0, obstacles).Position;

        bool arrived = Bounds.Inflate(1f).Intersects(post.Bounds);
        // Moving less than 0.1 px (the square root of 0.01) this frame counts as blocked.
        bool slowed = Vector2.DistanceSquared(before, Position) < 0.01f;

        // Still on the way? The dive continues.
        if (!arrived && !slowed && StateTime < MaxSwingTime)
            return;

        // The swing ends on arrival, on being blocked, or after 0.6 s; in each case the lasso is
        // coiled.
        Lasso.Coil();
        if (grid.TileAtPixel(Bounds.Center) == TileType.Pit)
        {
            // Ending over a pit returns the player to the swing start and costs 1 health, which
            // invulnerability can still block.
            Position = _swingStart;
            TakeDamage(SwingFallDamage);
        }

        ChangeState(PlayerState.Idle);
    }

    private void Fire(in InputSnapshot input, float dt, ICollection<Bullet> spawnedBullets)
    {
        // Revolver.Update gets the fire, hold and reload buttons; a non-null result is the chamber
        // that fired this frame.
        if (Revolver.Update(input.FirePressed, input.FireHeld, input.ReloadPressed, dt) is { } firedChamber)
        {
            spawnedBullets.Add(new Bullet(
                Bounds.Center,
                Facing,
                firedChamber.Etching,
                BulletOwner.Player,
                Stance));

            SinceFired = 0f;
            LastShotChamber = firedChamber.Etching;
            LastShotStance = Stance;
        }
    }

    private const float MaxSwingTime = 0.6f;
    public const float SwingSpeed = 200f;
    public const int SwingFallDamage = 1;

    private void ChangeState(PlayerState next)
    {
        // Re-entering the same state leaves StateTime running, unlike the Ghoul's ChangeState.
        if (next == State)
            return;

        State = next;
        StateTime = 0f;
    }
}
