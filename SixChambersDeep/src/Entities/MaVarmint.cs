using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Input;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

/// <summary>The mine's owner. In phase one Ma Varmint ducks behind low cover at her home spot, rises to fire
/// a three-barrel cone (a second one right after the first), and between eruptions hollers for her sons. At
/// half health she throws the lamp and, in phase two, leaps off her spot if she can and stalks the player:
/// backing off and blasting up close, throwing dynamite bundles at range.</summary>
/// <remarks>A state machine on <see cref="Body"/>.</remarks>
public sealed class MaVarmint : IEnemy, IKickable, IShootable, IPullable, ILassoTarget, IFlammable, IPickTarget, IDoorTrigger
{
    /// <summary>
    /// Also her leave to leap: the lamp leap needs her centre within this many pixels of home.
    /// </summary>
    public const int Size = 14;
    public const int MaxHealth = 12;
    /// <summary>At or below this, the lamp and phase two.</summary>
    public const int PhaseTwoHealth = MaxHealth / 2;
    /// <summary>Ducked, for a random time between these.</summary>
    public const float MinDuckTime = 1.2f;
    public const float MaxDuckTime = 2f;
    /// <summary>Straightening and raising the gun – the tell between eruptions, and your window.</summary>
    public const float RiseTime = 0.6f;
    /// <summary>The quicker rise for the second barrel, and for coming up close in phase two.</summary>
    public const float SecondRiseTime = 0.35f;
    /// <summary>Standing exposed after the first barrel, before the second rise.</summary>
    public const float ExposedTime = 0.4f;
    /// <summary>Standing exposed after her last barrel.</summary>
    public const float LastExposedTime = 0.7f;
    /// <summary>Hollering, before her sons are called.</summary>
    public const float HollerTime = 0.8f;
    /// <summary>Seconds before her first holler is due.</summary>
    public const float FirstHoller = 3f;
    /// <summary>Between hollers.</summary>
    public const float HollerEvery = 7f;
    /// <summary>She only hollers while fewer than this many sons are alive.</summary>
    public const int MaxSons = 2;
    public const float BlastSpread = 15f;
    /// <summary>The walk back to her home spot.</summary>
    public const float ScrambleSpeed = 60f;
    public const float LampTime = 0.5f;
    public const float LeapTime = 0.5f;
    public const float LeapDistance = 56f;
    /// <summary>Closer than this she won't leap, whatever the heading says.</summary>
    public const float MinLeapDistance = 24f;
    /// <summary>How far short of the player she wants to land.</summary>
    public const float LeapShortOfPlayer = 72f;
    public const float BackOffTime = 0.6f;
    public const float ThrowRange = 120f;
    /// <summary>Closer than this in phase two she backs off, then comes up firing.</summary>
    public const float BlastRange = 48f;
    public const float WalkSpeed = 40f;
    public const float MinStalkTime = 2.2f;
    public const float MaxStalkTime = 3f;
    public const float WindupTime = 0.8f;
    public const float ThrowTime = 0.4f;
    public const float BundleSpread = 25f;
    /// <summary>Low cover within this of her bounds counts as cover.</summary>
    public const float CoverReach = 4f;
    /// <summary>Within this of home the walk ends and she crouches.</summary>
    public const float HomeSlop = 3f;
    /// <summary>Snagged for this long while scrambling re-plans the path.</summary>
    private const float StuckTime = 0.3f;
    /// <summary>Closing less than this fraction of a step is a snag.</summary>
    private const float SnagFraction = 0.25f;
    /// <summary>The spacing of the probes along a leap.</summary>
    private const float ProbeStep = 4f;
    /// <summary>
    /// Seeded, so the same seed gives the same duck and stalk times.
    /// </summary>
    private readonly System.Random _random;
    private PathField? _way;
    private float _stuck;
    private bool _secondBarrel;
    private bool _hollerPending;
    private bool _lampPending;
    /// <summary>Interrupted mid-wind-up: she drops a lit stick at her feet.</summary>
    private bool _fumbled;
    private Vector2 _leapFrom;
    private Vector2 _leapTo;
    /// <summary>Half a turn either way in 22.5° steps.</summary>
    private const int LeapTurns = 8;
    /// <summary>Starts so that the first holler comes <see cref="FirstHoller"/> seconds in; reset to 0 at each holler.</summary>
    private float _sinceHoller = HollerEvery - FirstHoller;

    /// <summary>1 or 2.</summary>
    public int Phase { get; private set; } = 1;

    public MaVarmint(Vector2 position, string? doorIid = null, int seed = 0)
    {
        Body = new EnemyBody(position, Size, MaxHealth, 0);
        Home = Body.Bounds.Center;
        DoorIid = doorIid;
        _random = new System.Random(seed);
        // State starts as Ducked, the enum's zero, without a ChangeState call, so the first duck
        // time is set here.
        Duration = Between(MinDuckTime, MaxDuckTime);
    }

    public EnemyBody Body { get; }
    public Aabb Bounds => Body.Bounds;
    public bool IsDead => Body.IsDead;
    public string? DoorIid { get; }
    /// <summary>Her door opens once she's dead.</summary>
    public bool IsActive => IsDead;
    /// <summary>Where she crouches in phase one.</summary>
    public Vector2 Home { get; private set; }
    public MaState State { get; private set; }
    public float StateTime { get; private set; }
    public float Duration { get; private set; }
    public Vector2 Aim { get; private set; } = Vector2.UnitY;
    /// <summary>Cached at the top of each update.</summary>
    public bool HasCover { get; private set; } = true;
    /// <summary>Seconds since her last barrel – infinity until she first fires.</summary>
    public float SinceFired { get; private set; } = float.PositiveInfinity;
    /// <summary>The eight-way direction of <see cref="Aim"/>.</summary>
    public Direction8 Facing => Direction8Extensions.FromVector(Aim, Direction8.South);
    /// <summary>
    /// Crouched without low cover nearby, or while stunned, she can still be hit.
    /// </summary>
    public bool IsDucked => State == MaState.Ducked && HasCover && !Body.IsStunned;
    public float LeapProgress => State == MaState.Leap ? MathF.Min(1, StateTime / LeapTime) : 0;
    /// <summary>Ducked in cover, mid-leap, or not targetable: shots, kicks and pulls pass her by.</summary>
    private bool Untouchable => IsDucked || State == MaState.Leap || !Body.IsTargetable;

    public void ReceiveKick(KickImpact impact)
    {
        // Ducked in cover or mid-leap, the kick is dropped whole: no knockback, no interrupt.
        if (Untouchable)
            return;

        Body.ApplyKick(impact);
        Interrupt();
    }

    public bool TryReceiveShot(ShotImpact impact)
    {
        if (Untouchable)
            return false;

        Body.ApplyDamage(impact.Damage);
        Interrupt();
        return true;
    }

    /// <summary>For explosions: nothing mid-leap, otherwise the damage and then the kick.</summary>
    public void TakeImpact(int damage, KickImpact knockback)
    {
        // Only the leap stops explosions. When she is ducked in cover, the damage still lands, but
        // ReceiveKick then drops the knockback.
        if (State == MaState.Leap)
            return;

        Body.ApplyDamage(damage);
        ReceiveKick(knockback);
    }

    public bool CanBePulled => !Untouchable;
    public bool IsBeingPulled => Body.IsBeingPulled;
    public float PullDeceleration => EnemyBody.KnockbackDeceleration;

    public void ReceivePull(Vector2 velocity)
    {
        if (Untouchable)
            return;

        Body.ApplyPull(velocity);
        Interrupt();

        // This runs after Interrupt, so in phase one a pull always sends her back home, whatever
        // Interrupt picked.
        if (Phase == 1)
            ChangeState(MaState.Scramble);
    }

    /// <summary>True once per holler; the director calls her sons then.</summary>
    public bool TryConsumeHoller()
    {
        // Reading clears the flag, so each holler is reported once.
        var pending = _hollerPending;
        _hollerPending = false;
        return pending;
    }

    /// <summary>True once, when she throws the lamp.</summary>
    public bool TryConsumeLamp()
    {
        var pending = _lampPending;
        _lampPending = false;
        return pending;
    }

    /// <param name="sons">Her living sons.</param>
    public void Update(float dt, CollisionGrid grid, Player player,
        IReadOnlyList<Aabb> obstacles, IReadOnlyList<Aabb> fixtures, ICollection<Bullet> enemyBullets,
        ICollection<KickableProp> thrown, int sons)
    {
        // This runs before every early return, so the clock keeps counting through leaps and
        // stuns.
        SinceFired += dt;

        // The leap skips the body's own update, the cover check and the stun check. Fly places her
        // directly.
        if (State == MaState.Leap)
        {
            Fly(dt, grid);
            return;
        }

        Body.Update(dt, grid, obstacles);
        // Recomputed before any hit handling this frame, so IsDucked reflects where she now
        // stands.
        HasCover = grid.Overlaps(Bounds.Inflate(CoverReach), tile => tile == TileType.LowCover);

        // Interrupt only sets the flag. The stick drops on the next update, at her feet, and not
        // at all if she is falling.
        if (_fumbled)
        {
            _fumbled = false;

            if (!Body.IsFalling)
                thrown.Add(KickableProp.ThrownDynamite(Bounds.Center, Bounds.Center, 1f));
        }

        // While she can't act, her state timer and holler timer both stand still.
        if (!Body.CanAct)
            return;

        StateTime += dt;
        _sinceHoller += dt;

        var toPlayer = player.Bounds.Center - Bounds.Center;
        var distance = toPlayer.Length();

        // The zero check keeps the division finite. Aim stays frozen while she scrambles and after
        // she throws.
        if (!player.IsDead && toPlayer != Vector2.Zero && State != MaState.Scramble && State != MaState.Throw)
            Aim = toPlayer / distance;

        // Checked ahead of the switch, so crossing half health cuts off any state. Phase becomes
        // 2, so it fires once.
        if (Phase == 1 && Body.Health <= PhaseTwoHealth)
        {
            Phase = 2;
            ChangeState(MaState.Lamp, LampTime);
            return;
        }

        switch (State)
        {
            case MaState.Ducked:
                // Knocked more than 7 px from home (HomeSlop + CoverReach), she walks back before
                // anything else.
                if (Vector2.Distance(Bounds.Center, Home) > HomeSlop + CoverReach)
                {
                    ChangeState(MaState.Scramble);
                    break;
                }

                // Once the player is dead she stays ducked for good.
                if (StateTime < Duration || player.IsDead)
                    break;

                // A due holler replaces a rise. With two sons alive the timer keeps running, so
                // she hollers as soon as one falls.
                if (_sinceHoller >= HollerEvery && sons < MaxSons)
                    ChangeState(MaState.Holler, HollerTime);
                else
                    ChangeState(MaState.Rising, RiseTime);
                break;
            case MaState.Holler:
                if (StateTime < Duration)
                    break;
                // Sent only when the holler finishes. A hit mid-holler cancels it, and since the
                // timer isn't reset she tries again after the next duck.
                _hollerPending = true;
                _sinceHoller = 0;
                ChangeState(MaState.Ducked, Between(MinDuckTime, MaxDuckTime));
                break;
            case MaState.Rising:
                if (StateTime < Duration)
                    break;
                Blast(enemyBullets);
                // In phase one the first barrel sets the flag and the second clears it, so volleys
                // come in pairs. In phase two every volley is single.
                var further = Phase == 1 && !_secondBarrel;
                _secondBarrel = further;
                ChangeState(MaState.Exposed, further ? ExposedTime : LastExposedTime);
                break;
            case MaState.Exposed:
                if (StateTime < Duration)
                    break;

                if (Phase == 2)
                    ChangeState(MaState.Stalk, Between(MinStalkTime, MaxStalkTime));
                else if (_secondBarrel && !player.IsDead)
                    ChangeState(MaState.Rising, SecondRiseTime);
                else
                    ChangeState(MaState.Ducked, Between(MinDuckTime, MaxDuckTime));
                break;
            case MaState.Scramble:
                ScrambleHome(dt, grid, obstacles, fixtures);
                break;
            case MaState.Lamp:
                if (StateTime < Duration)
                    break;

                _lampPending = true;

                // The lamp is flagged either way. Away from home, or with no landing found, she
                // goes straight to stalking.
                if (Vector2.Distance(Bounds.Center, Home) <= Size
                    && LandingToward(grid, toPlayer) is { } landing)
                {
                    _leapFrom = Bounds.Center;
                    _leapTo = landing;
                    ChangeState(MaState.Leap, LeapTime);
                }
                else
                    ChangeState(MaState.Stalk, Between(MinStalkTime, MaxStalkTime));
                break;
            case MaState.Stalk:
                if (player.IsDead)
                    break;

                // StateTime counts from the start of the stalk. If the player closes in after 0.6
                // s, she skips backing off and rises at once.
                if (distance < BlastRange)
                {
                    // Back off first a little, then come up practically already firing.
                    if (StateTime < BackOffTime)
                        Walk(dt, grid, -Aim, obstacles);
                    else
                        ChangeState(MaState.Rising, SecondRiseTime);
                }
                else if (distance > ThrowRange)
                    Walk(dt, grid, Aim, obstacles);
                else if (StateTime >= Duration)
                    ChangeState(MaState.Windup, WindupTime);
                break;
            case MaState.Windup:
                if (StateTime < Duration)
                    break;

                // Reach uses the player's current distance, which may have changed during the
                // wind-up.
                ThrowBundle(toPlayer, thrown);
                ChangeState(MaState.Throw, ThrowTime);
                break;
            case MaState.Throw:
                if (StateTime >= Duration)
                    ChangeState(MaState.Stalk, Between(MinStalkTime, MaxStalkTime));
                break;
        }
    }

    /// <summary>The cone: three bullets, <see cref="BlastSpread"/> degrees apart around <see cref="Aim"/>.</summary>
    private void Blast(ICollection<Bullet> enemyBullets)
    {
        // Facing east, the three shots go at -15°, 0° and +15°.
        var centre = MathF.Atan2(Aim.Y, Aim.X);
        var spread = MathHelper.ToRadians(BlastSpread);

        foreach (var angle in new[] { centre - spread, centre, centre + spread })
            enemyBullets.Add(new Bullet(Bounds.Center, new Vector2(MathF.Cos(angle), MathF.Sin(angle)), 0));

        SinceFired = 0;
    }

    /// <summary>A fan of three bundles, <see cref="BundleSpread"/> degrees apart, out to the player's distance
    /// capped at <see cref="ThrowRange"/>.</summary>
    private void ThrowBundle(Vector2 toPlayer, ICollection<KickableProp> thrown)
    {
        // With the player 200 px away, the bundles land 120 px out. At zero distance all three
        // land on her own centre.
        var reach = MathF.Min(toPlayer.Length(), ThrowRange);
        var centre = MathF.Atan2(Aim.Y, Aim.X);
        var spread = MathHelper.ToRadians(BundleSpread);

        foreach (var angle in new[] { centre - spread, centre, centre + spread })
            thrown.Add(KickableProp.ThrownDynamite(
                Bounds.Center,
                Bounds.Center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * reach,
                MinStalkTime));
    }

    /// <summary>A hit while rising, hollering or winding up sends her back to cover, or in phase two to a
    /// fresh stalk; a broken wind-up drops its stick.</summary>
    private void Interrupt()
    {
        // Set before the state change below, which leaves Windup.
        if (State == MaState.Windup)
            _fumbled = true;

        if (State is MaState.Rising or MaState.Holler or MaState.Windup)
        {
            // Cleared so that the next rise starts a fresh pair. Left set, the next volley would
            // fire only one barrel.
            _secondBarrel = false;
            ChangeState(Phase == 2 ? MaState.Stalk : MaState.Ducked,
                Phase == 2 ? Between(MinStalkTime, MaxStalkTime) : Between(MinDuckTime, MaxDuckTime));
        }
    }

    /// <summary>The path back home around the fixtures, re-planned around the obstacles when she snags.</summary>
    private void ScrambleHome(float dt, CollisionGrid grid, IReadOnlyList<Aabb> obstacles, IReadOnlyList<Aabb> fixtures)
    {
        if (Vector2.Distance(Bounds.Center, Home) <= HomeSlop)
        {
            ChangeState(MaState.Ducked, Between(MinDuckTime, MaxDuckTime));
            return;
        }

        // Built once and kept until a state change clears it.
        _way ??= PathField.Toward(grid, Home, fixtures);

        if (_way.StepsFrom(Bounds.Center) is null)
        {
            // No way home: she crouches where she is, and this spot becomes home.
            Home = Bounds.Center;
            ChangeState(MaState.Ducked, Between(MinDuckTime, MaxDuckTime));
            return;
        }

        // No waypoint means heading straight for home.
        var waypoint = _way.NextWaypoint(Bounds.Center) ?? Home;
        var toward = waypoint - Bounds.Center;

        // Guards the normalise against a zero vector.
        if (toward == Vector2.Zero)
            return;

        // Capped so she never overshoots the waypoint.
        var step = MathF.Min(ScrambleSpeed * dt, toward.Length());
        var before = Bounds.Center;
        Body.Walk(Vector2.Normalize(toward) * step, grid, obstacles);
        // At 60 px/s and 1/60 s a frame, the step is 1 px, so moving less than 0.25 px counts as a
        // snag. Any good step resets the count.
        _stuck = Vector2.Distance(before, Bounds.Center) < step * SnagFraction ? _stuck + dt : 0;

        if (_stuck >= StuckTime)
        {
            _stuck = 0;
            // Obstacles she already overlaps are left out, so her own spot is not among the
            // blocked ones.
            _way = PathField.Toward(grid, Home, [.. fixtures, .. obstacles.Where(obstacle => !obstacle.Intersects(Bounds))]);
        }
    }

    /// <summary>A clear step along <paramref name="heading"/>, else either side of it.</summary>
    private void Walk(float dt, CollisionGrid grid, Vector2 heading, IReadOnlyList<Aabb> obstacles)
    {
        var speed = WalkSpeed * dt;

        // She tries the heading, then one side, then the other. A failed try may still move her a
        // little, so one frame can move her along more than one direction.
        foreach (var direction in new[] { heading, new Vector2(-heading.Y, heading.X), new Vector2(heading.Y, -heading.X) })
        {
            var before = Bounds.Center;
            Body.Walk(direction * speed, grid, obstacles);

            if (Vector2.Distance(before, Bounds.Center) >= speed * SnagFraction)
                break;
        }
    }

    /// <summary>A landing near the wanted distance, along the heading and turned either way from it,
    /// first looking for one whose flight goes over low cover.</summary>
    private Vector2? LandingToward(CollisionGrid grid, Vector2 toPlayer)
    {
        if (toPlayer == Vector2.Zero)
            return null;

        var toward = MathF.Atan2(toPlayer.Y, toPlayer.X);
        // With the player 100 px away she wants 28 px. At 200 px, 128 clamps to 56. At 50 px, -22
        // clamps to 24.
        var wanted = Math.Clamp(toPlayer.Length() - LeapShortOfPlayer, MinLeapDistance, LeapDistance);
        // π/8 is 22.5°. Step 8 reaches directly behind her, so that heading is tried twice.
        var turn = MathHelper.Pi / LeapTurns;

        // The first pass takes only flights over low cover; the second takes any clear landing.
        // Headings nearest the player come first.
        foreach (var sides in new[] { true, false })
            for (var step = 0; step <= LeapTurns; step++)
                foreach (var side in step == 0 ? new[] { 1 } : new[] { 1, -1 })
                {
                    var angle = toward + side * step * turn;
                    var heading = new Vector2(MathF.Cos(angle), MathF.Sin(angle));

                    if (LandingAlong(grid, heading, wanted, overRail: sides) is { } landing)
                        return landing;
                }

        return null;
    }

    /// <summary>The landing nearest <paramref name="wanted"/> along <paramref name="direction"/>, probed from
    /// <see cref="MinLeapDistance"/> to <see cref="LeapDistance"/>, inside the grid and on clear floor; with
    /// <paramref name="overRail"/>, only one whose flight crosses low cover.</summary>
    private Vector2? LandingAlong(CollisionGrid grid, Vector2 direction, float wanted, bool overRail)
    {
        Vector2? best = null;
        var bestError = float.MaxValue;

        // Probes at 24, 28, … 56 px: nine in all.
        for (var distance = MinLeapDistance; distance <= LeapDistance; distance += ProbeStep)
        {
            var landing = Bounds.Center + direction * distance;
            var box = Aabb.FromCenter(landing, Size, Size);

            // Both corners must be inside the grid, and every tile under the box must be floor.
            if (!grid.ContainsPixel(box.Position) || !grid.ContainsPixel(new Vector2(box.Right, box.Bottom))
                || grid.Overlaps(box, tile => tile != TileType.Floor))
                continue;

            if (overRail && !CrossesCover(grid, Bounds.Center, landing))
                continue;

            // Strict, so on a tie the shorter distance, found first, is kept.
            if (MathF.Abs(distance - wanted) < bestError)
            {
                best = landing;
                bestError = MathF.Abs(distance - wanted);
            }
        }

        return best;
    }

    /// <summary>True when a point along the flight, probed every <see cref="ProbeStep"/>, sits on low cover.</summary>
    private static bool CrossesCover(CollisionGrid grid, Vector2 from, Vector2 to)
    {
        // A 56 px flight gives 14 steps, probing points 1 to 13. Start and landing are not
        // checked.
        var steps = (int)MathF.Ceiling(Vector2.Distance(from, to) / ProbeStep);

        for (var step = 1; step < steps; step++)
        {
            var point = Vector2.Lerp(from, to, step / (float)steps);

            // The bounds check comes first, so no tile is read off the grid.
            if (grid.ContainsPixel(point) && grid.TileAtPixel(point) == TileType.LowCover)
                return true;
        }

        return false;
    }

    /// <summary>The leap's flight, then a stalk.</summary>
    private void Fly(float dt, CollisionGrid grid)
    {
        StateTime += dt;
        var progress = Vector2.Lerp(_leapFrom, _leapTo, MathF.Min(1, StateTime / LeapTime));
        // Place takes the top-left corner, so half the size is taken off the centre.
        Body.Place(progress - new Vector2(Size / 2f));

        if (StateTime >= LeapTime)
            ChangeState(MaState.Stalk, Between(MinStalkTime, MaxStalkTime));
    }

    /// <summary>
    /// Every state change drops the cached path and the snag count.
    /// </summary>
    private void ChangeState(MaState next, float duration = 0)
    {
        State = next;
        StateTime = 0;
        Duration = duration;
        _stuck = 0;
        _way = null;
    }

    /// <summary>
    /// Uniform over [min, max).
    /// </summary>
    private float Between(float min, float max) => min + (float)_random.NextDouble() * (max - min);
}
