/*
 * Drives a boss enemy that is also a door trigger, active only once dead. It sleeps until the
 * player comes near or something hits it. While armored, it stalks slowly and charges after
 * ChargeDelay. A charge into a wall stuns it and leaves a crash box for the caller to collect
 * through TryConsumeCrash. Once every plate is gone it roars once, then chases faster with close
 * lunges and periodic slams. Roar and slam are reported through one-shot flags that the caller
 * consumes. Health damage lands only while it is unarmored, has roared, stands in light and is not
 * roaring.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

public sealed class Foreman : IEnemy, IDoorTrigger
{
    public string Iid { get; }
    public string DoorIid { get; }
    public bool IsActive => IsDead;
    public const int Size = 24;
    public const int ArmorPlates = 3;
    public const int MaxHealth = 8;
    public const float WakeRange = 144f;
    public const float StalkSpeed = 28f;
    public const float ChaseSpeed = 44f;
    public const float LitSpeedFactor = 0.5f;
    public const float ChargeDelay = 1.4f;
    public const float ChargeWindupTime = 0.9f;
    public const float ChargeSpeed = 190f;
    public const float MaxChargeTime = 1.5f;
    public const float StunTime = 1.8f;
    public const float RecoverTime = 0.8f;
    public const float RoarTime = 1.5f;
    public const float LungeRange = 30f;
    public const float LungeWindupTime = 0.5f;
    public const float LungeTime = 0.2f;
    public const float LungeSpeed = 170f;
    public const float SlamInterval = 5f;
    public const float SlamRange = 112f;
    public const float SlamWindupTime = 1f;
    public const int ContactDamage = 1;
    public const float KickKnockbackFactor = 0.35f;
    public const float KickStun = 0.25f;
    public const float FlinchStun = 0.25f;
    /// <summary>
    /// Knockback speed applied along the shot direction when a vulnerable shot hurts it.
    /// </summary>
    private const float FlinchKnockback = 40f;
    private const float DetourTime = 1f;
    private const float StuckTime = 0.25f;
    /// <summary>
    /// Farthest sideways distance, in pixels, that GapDistance probes for a way around an obstacle.
    /// </summary>
    private const float GapSearch = 112f;
    /// <summary>
    /// Inflation applied in TryHit: Walk treats the player as an obstacle, so the two boxes meet
    /// edge to edge, and this half pixel lets that count as contact.
    /// </summary>
    private const float ContactSlop = 0.5f;

    public EnemyBody Body { get; }
    public Aabb Bounds => Body.Bounds;
    public bool IsDead => Body.IsDead;
    public ForemanState State { get; private set; }
    public float StateTime { get; private set; }
    public Direction8 Facing { get; private set; } = Direction8.West;
    public Vector2 AttackDirection => _attackDirection;
    public bool IsInLight { get; private set; }

    private Vector2 _attackDirection;
    private Vector2 _detour;
    private float _detourRemaining, _stuckTime;
    private bool _attackLanded;
    private float _slamTimer;
    /// <summary>
    /// Set by the state machine and cleared by the TryConsume methods, so each roar and each slam
    /// is reported exactly once.
    /// </summary>
    private bool _roarPending, _slamPending;
    private bool _roared;
    /// <summary>
    /// Holds the box probed ahead when a charge hit a wall. It stays null until then and is cleared
    /// when consumed.
    /// </summary>
    private Aabb? _crash;

    public Foreman(string iid, Vector2 position, string doorIid)
    {
        Iid = iid;
        DoorIid = doorIid;
        Body = new EnemyBody(position, Size, MaxHealth, ArmorPlates);
    }

    public bool IsAwake => State != ForemanState.Asleep;
    public bool IsExposed => !Body.IsArmored;
    /// <summary>
    /// IsInLight comes from the value passed into Update, so it reflects the most recent frame.
    /// </summary>
    public bool IsVulnerable => IsExposed && _roared && IsInLight && State != ForemanState.Roar;
    public bool CanBePulled => false;
    public bool IsBeingPulled => false;
    public float PullDeceleration => EnemyBody.KnockbackDeceleration;

    public bool TryConsumeRoar() => Consume(ref _roarPending);
    public bool TryConsumeSlam() => Consume(ref _slamPending);

    /// <summary>Hands over, once, the box a charge crashed into a wall with.</summary>
    public bool TryConsumeCrash(out Aabb rock)
    {
        // Returns a default box when there was no crash, so callers should use rock only when the
        // method returns true.
        rock = _crash.GetValueOrDefault();
        bool crashed = _crash.HasValue;
        _crash = null;
        return crashed;
    }

    /// <summary>
    /// Pulls are ignored, matching CanBePulled being false.
    /// </summary>
    public void ReceivePull(Vector2 velocity) { }

    public void ReceiveKick(KickImpact impact)
    {
        // Kicks have no effect during a charge or a roar.
        if (!Body.IsTargetable || State is ForemanState.Charge or ForemanState.Roar)
            return;
        // Knockback is scaled down and the stun is capped. For example, a kick at (200, 0) with a
        // 1-second stun becomes (70, 0) with 0.25 seconds.
        Body.ApplyKick(new KickImpact(impact.Velocity * KickKnockbackFactor,
            MathF.Min(impact.StunSeconds, KickStun)));
        Wake();
        // A kick cancels a lunge or slam in progress. Since Stalk restarts StateTime, the foreman
        // chooses its next attack from scratch.
        if (State is ForemanState.LungeWindup or ForemanState.Lunge or ForemanState.SlamWindup)
            ChangeState(ForemanState.Stalk);
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        if (!Body.IsTargetable)
            return false;
        Wake();
        // Shots against armor are absorbed but only count and flash, because EnemyBody ignores
        // health damage while plates remain.
        if (Body.IsArmored)
        {
            Body.ApplyDamage(impact.Damage);
            return true;
        }
        // An unarmored foreman that is not vulnerable lets the shot go unabsorbed by returning
        // false.
        if (!IsVulnerable)
            return false;
        Hurt(impact.Damage, impact.Direction);
        return true;
    }

    public void TakeImpact(int damage, KickImpact knockback)
    {
        if (!Body.IsTargetable)
            return;
        Wake();
        // Damage taken while armored only counts and flashes; health drops only while vulnerable.
        // The knockback is still applied either way.
        if (Body.IsArmored || IsVulnerable)
            Body.ApplyDamage(damage);
        ReceiveKick(knockback);
    }

    public void Update(float dt, CollisionGrid grid, Player player,
        IReadOnlyList<Aabb> obstacles, IReadOnlyList<KickableProp> props, bool inLight)
    {
        IsInLight = inLight;
        // Sliding knockback collides with intact props as well as obstacles. The body moves before
        // any state logic runs.
        Body.Update(dt, grid, obstacles.Concat(PropBounds(props)).ToList());
        if (!Body.IsTargetable)
            return;
        // The roar starts on the first update after the last plate breaks, and _roared makes sure
        // it happens only once.
        if (!Body.IsArmored && State != ForemanState.Roar && !_roared)
        {
            _roared = true;
            ChangeState(ForemanState.Roar);
        }
        // A roar keeps timing even while the body is stunned or sliding, so it cannot be stalled.
        if (!Body.CanAct && State != ForemanState.Roar)
            return;

        StateTime += dt;
        Vector2 delta = player.Bounds.Center - Bounds.Center;
        float distance = delta.Length();
        // At zero distance the heading falls back to UnitY to avoid dividing by zero.
        Vector2 heading = distance > 0 ? delta / distance : Vector2.UnitY;

        switch (State)
        {
            case ForemanState.Asleep:
                if (!player.IsDead && distance <= WakeRange)
                    Wake();
                break;
            case ForemanState.Stalk:
                if (player.IsDead)
                    break;
                Facing = Direction8Extensions.FromVector(delta, Facing);
                // ChargeDelay counts from entering Stalk. Every state change resets StateTime, so
                // after a Recover the next charge comes 1.4 seconds later at the earliest.
                if (Body.IsArmored && StateTime >= ChargeDelay)
                {
                    _attackDirection = heading;
                    ChangeState(ForemanState.ChargeWindup);
                    break;
                }
                if (!Body.IsArmored)
                {
                    // The slam timer only builds up while stalking unarmored, and state changes do
                    // not reset it. After 5 seconds it keeps waiting and slams on the first frame
                    // the player is within 112 pixels.
                    _slamTimer += dt;
                    if (_slamTimer >= SlamInterval && distance <= SlamRange)
                    {
                        _slamTimer = 0;
                        ChangeState(ForemanState.SlamWindup);
                        break;
                    }
                    if (distance <= LungeRange)
                    {
                        _attackDirection = heading;
                        ChangeState(ForemanState.LungeWindup);
                        break;
                    }
                }
                // Armored it moves at 28, unarmored at 44, and light halves either speed, so 44
                // becomes 22.
                float speed = (Body.IsArmored ? StalkSpeed : ChaseSpeed)
                    * (inLight ? LitSpeedFactor : 1);
                // The player is passed as an obstacle, so the foreman walks up to the player
                // instead of overlapping them.
                Stalk(dt, heading, speed, grid, [.. obstacles, .. PropBounds(props), .. PlayerBounds(player)], delta);
                break;
            case ForemanState.ChargeWindup:
                if (StateTime >= ChargeWindupTime)
                {
                    // Clearing _attackLanded lets each new charge or lunge deal contact damage
                    // once.
                    _attackLanded = false;
                    ChangeState(ForemanState.Charge);
                }
                break;
            case ForemanState.Charge:
                UpdateCharge(dt, grid, player, obstacles, props);
                break;
            case ForemanState.Stunned:
            case ForemanState.Recover:
                // A wall crash leads to 1.8 seconds of Stunned. Other charge endings, lunges and
                // slams go through 0.8 seconds of Recover.
                if (StateTime >= (State == ForemanState.Stunned ? StunTime : RecoverTime))
                    ChangeState(ForemanState.Stalk);
                break;
            case ForemanState.Roar:
                if (StateTime >= RoarTime)
                {
                    _roarPending = true;
                    ChangeState(ForemanState.Stalk);
                }
                break;
            case ForemanState.LungeWindup:
                if (StateTime >= LungeWindupTime)
                {
                    _attackLanded = false;
                    ChangeState(ForemanState.Lunge);
                }
                break;
            case ForemanState.Lunge:
                // _attackDirection was fixed when the windup began, so the player can sidestep
                // during the windup.
                Body.Walk(_attackDirection * LungeSpeed * dt, grid,
                    obstacles.Concat(PropBounds(props)).Concat(PlayerBounds(player)).ToArray());
                TryHit(player);
                if (StateTime >= LungeTime)
                    ChangeState(ForemanState.Recover);
                break;
            case ForemanState.SlamWindup:
                if (StateTime >= SlamWindupTime)
                {
                    _slamPending = true;
                    ChangeState(ForemanState.Recover);
                }
                break;
        }
    }

    private void Stalk(float dt, Vector2 heading, float speed, CollisionGrid grid,
        IReadOnlyList<Aabb> obstacles, Vector2 toPlayer)
    {
        // While a detour is running, the foreman walks sideways for DetourTime without checking
        // progress or the player's position.
        if (_detourRemaining > 0)
        {
            _detourRemaining -= dt;
            Body.Walk(_detour * speed * dt, grid, obstacles);
            return;
        }
        Vector2 before = Bounds.Position;
        Body.Walk(heading * speed * dt, grid, obstacles);
        // Counts as blocked when it moved less than a quarter of the intended step while the
        // player is more than 24 pixels away. At speed 28 and 1/60 second, the step is about 0.47
        // pixels and the threshold about 0.12.
        bool blocked = Vector2.Distance(before, Bounds.Position) < speed * dt * 0.25f
            && toPlayer.Length() > 24f;
        _stuckTime = blocked ? _stuckTime + dt : 0;
        // A detour starts only after 0.25 seconds of continuous blocking; any frame of real
        // progress resets the count.
        if (_stuckTime < StuckTime)
            return;

        // side is heading turned 90 degrees. The nearer gap wins. On a tie, the sign of the dot
        // product with the player picks the side facing them, and a zero result, for example when
        // both sides are blocked and the player is straight ahead, falls back to side.
        Vector2 side = new(-heading.Y, heading.X);
        float left = GapDistance(grid, obstacles, heading, side);
        float right = GapDistance(grid, obstacles, heading, -side);
        float choice = left == right
            ? MathF.Sign(Vector2.Dot(side, toPlayer))
            : left < right ? 1 : -1;
        _detour = side * (choice == 0 ? 1 : choice);
        _detourRemaining = DetourTime;
        _stuckTime = 0;
    }

    private float GapDistance(CollisionGrid grid, IReadOnlyList<Aabb> obstacles,
        Vector2 heading, Vector2 side)
    {
        static bool Blocked(CollisionGrid grid, IReadOnlyList<Aabb> obstacles, Aabb box)
            => grid.Overlaps(box, MovementRules.Walker) || obstacles.Any(obstacle => obstacle.Intersects(box));

        // Probes sideways in 8-pixel steps up to 112, which is 14 probes. A shifted box that hits
        // something means that side is walled off and returns infinity. A shifted box that is
        // clear when moved a further 16 pixels forward marks a gap at that step.
        for (float step = 8f; step <= GapSearch; step += 8f)
        {
            Aabb wall = Bounds.Offset(side.X * step, side.Y * step);
            if (Blocked(grid, obstacles, wall))
                return float.PositiveInfinity;
            if (!Blocked(grid, obstacles, wall.Offset(heading.X * 16f, heading.Y * 16f)))
                return step;
        }
        return float.PositiveInfinity;
    }

    private void UpdateCharge(float dt, CollisionGrid grid, Player player,
        IReadOnlyList<Aabb> obstacles, IReadOnlyList<KickableProp> props)
    {
        Vector2 motion = _attackDirection * ChargeSpeed * dt;
        Aabb front = Bounds.Offset(motion.X, motion.Y);
        // Intact props in the next step's path are kicked away at 1.5 times charge speed, 285,
        // with no stun, before the foreman moves.
        foreach (KickableProp prop in props.Where(prop => !prop.IsDestroyed))
            if (prop.Bounds.Intersects(front))
                prop.ReceiveKick(new KickImpact(_attackDirection * ChargeSpeed * 1.5f, 0));

        // Props are left out of the obstacle list here, unlike in Stalk and Lunge.
        MoveResult result = Body.Walk(motion, grid,
            obstacles.Concat(PlayerBounds(player)).ToArray());
        // Hitting the player ends the charge before any wall check.
        if (TryHit(player))
        {
            ChangeState(ForemanState.Recover);
            return;
        }
        if (result.BlockedX || result.BlockedY)
        {
            // Probes 2 pixels ahead along the sign of each axis of motion. Only Solid or Cracked
            // tiles or an obstacle count as a wall that stuns it; any other block just leads to
            // Recover.
            Aabb ahead = Bounds.Offset(MathF.Sign(motion.X) * 2, MathF.Sign(motion.Y) * 2);
            bool wall = grid.Overlaps(ahead, tile => tile is TileType.Solid or TileType.Cracked)
                || obstacles.Any(obstacle => obstacle.Intersects(ahead));
            if (wall)
            {
                _crash = ahead;
                ChangeState(ForemanState.Stunned);
            }
            else
                ChangeState(ForemanState.Recover);
        }
        else if (StateTime >= MaxChargeTime)
            ChangeState(ForemanState.Recover);
    }

    private bool TryHit(Player player)
    {
        // At most one hit per attack: _attackLanded stays true until the next charge or lunge
        // begins.
        if (_attackLanded || player.IsDead
            || !Bounds.Inflate(ContactSlop).Intersects(player.Bounds))
            return false;
        player.TakeDamage(ContactDamage);
        _attackLanded = true;
        return true;
    }

    private void Hurt(int damage, Vector2 direction)
    {
        Body.ApplyDamage(damage);
        // The flinch pushes the foreman 40 pixels per second along the shot direction and stuns it
        // for 0.25 seconds.
        Body.ApplyKick(new KickImpact(direction * FlinchKnockback, FlinchStun));
        if (State is ForemanState.LungeWindup or ForemanState.Lunge or ForemanState.SlamWindup)
            ChangeState(ForemanState.Stalk);
    }

    private void Wake()
    {
        if (State == ForemanState.Asleep)
            ChangeState(ForemanState.Stalk);
    }

    private void ChangeState(ForemanState next)
    {
        State = next;
        StateTime = 0;
        // Clearing the detour and stuck counters makes every new state start without a leftover
        // sidestep.
        _detourRemaining = 0;
        _stuckTime = 0;
    }

    private static bool Consume(ref bool pending)
    {
        bool value = pending;
        pending = false;
        return value;
    }

    private static IEnumerable<Aabb> PropBounds(IReadOnlyList<KickableProp> props)
        => props.Where(prop => !prop.IsDestroyed).Select(prop => prop.Bounds);

    /// <summary>
    /// A dead player is not treated as an obstacle.
    /// </summary>
    private static IEnumerable<Aabb> PlayerBounds(Player player)
        => player.IsDead ? Array.Empty<Aabb>() : [player.Bounds];
}
