using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

/// <summary>
/// A cat who wanders: she sits for a while, stands for a moment, then strolls somewhere or sits again.
/// Now and then she strolls over to sit beside the player, she trots away when the player comes too
/// close, and she gives up a walk she is stuck on.
/// </summary>
public sealed class Cat
{
    public const int Width = 10;
    public const int Height = 6;
    public const float StrollSpeed = 22f;
    public const float TrotSpeed = 48f;
    public const float ShyReach = 16f;
    public const float VisitReach = 24f;
    private const float VisitRange = 96f;
    private const double VisitChance = .3;
    private const double StrollChance = .7;
    private const float MinSit = 2f;
    private const float MaxSit = 6f;
    private const float MinStand = .4f;
    private const float MaxStand = 1.2f;
    private const float MinStroll = 24f;
    private const float MaxStroll = 80f;
    private const float TrotDistance = 40f;
    private const float Arrived = 1f;
    private const float StuckSeconds = .3f;

    private readonly Random _random;
    private Vector2 _target;
    private float _speed;
    private float _timer;
    private float _stuck;

    public Cat(Vector2 position, int seed)
    {
        _random = new Random(seed);
        Bounds = new Aabb(position.X, position.Y, Width, Height);
        // The first sit lasts half a normal one, so a fresh cat stands up sooner.
        _timer = Between(MinSit, MaxSit) * .5f;
        SitsMirrored = _random.Next(2) == 0;
    }

    public Aabb Bounds { get; private set; }
    public CatState State { get; private set; }
    public bool FacingLeft { get; private set; }

    /// <summary>Which way round she sits, chosen afresh each time she sits down.</summary>
    public bool SitsMirrored { get; private set; }

    /// <summary>Travelled so far, in pixels.</summary>
    public float WalkDistance { get; private set; }

    /// <summary>Whether she is trotting away from the player.</summary>
    public bool IsTrotting => State == CatState.Walking && _speed == TrotSpeed;

    public void Update(float dt, CollisionGrid grid, Aabb? player, IReadOnlyList<Aabb> obstacles)
    {
        // Only a cat not yet trotting picks an escape; otherwise every tick near the player would
        // choose a new one.
        if (player is { } target && !IsTrotting && Vector2.Distance(target.Center, Bounds.Center) < ShyReach)
            TrotAwayFrom(target.Center, grid);

        switch (State)
        {
            case CatState.Sitting:
                if ((_timer -= dt) <= 0f)
                    StandUp();
                break;
            case CatState.Standing:
                if ((_timer -= dt) <= 0f)
                {
                    if (_random.NextDouble() < StrollChance && PickStroll(grid, player))
                        State = CatState.Walking;
                    else
                        SitDown();
                }
                break;
            case CatState.Walking:
                Walk(dt, grid, player, obstacles);
                break;
        }
    }

    private void Walk(float dt, CollisionGrid grid, Aabb? player, IReadOnlyList<Aabb> obstacles)
    {
        var toTarget = _target - Bounds.Position;
        var distance = toTarget.Length();
        if (distance <= Arrived)
        {
            StandUp();
            return;
        }

        // The step is capped at the distance left, so she stops on the target rather than past it.
        var velocity = toTarget / distance * MathF.Min(_speed * dt, distance);
        // A near-vertical step leaves her facing as she was.
        if (MathF.Abs(velocity.X) > .01f)
            FacingLeft = velocity.X < 0f;

        // The player blocks her walk as the obstacles do.
        List<Aabb> blocked = player is { } playerBox
            ? [.. obstacles, playerBox]
            : obstacles.ToList();
        var before = Bounds.Position;
        var moved = TileMover.Move(grid, Bounds, velocity, MovementRules.Walker, obstacles: blocked);
        Bounds = Bounds with { X = moved.Position.X, Y = moved.Position.Y };
        var ground = Vector2.Distance(before, Bounds.Position);
        WalkDistance += ground;
        // Moving less than a quarter of the intended step counts as stuck; StuckSeconds of that in
        // a row ends the walk.
        _stuck = ground < _speed * dt * .25f ? _stuck + dt : 0f;
        if (_stuck >= StuckSeconds)
            StandUp();
    }

    /// <summary>Stand for a moment before choosing whether to stroll or sit.</summary>
    private void StandUp()
    {
        State = CatState.Standing;
        _timer = Between(MinStand, MaxStand);
        // Clears the stuck time so the next walk starts fresh.
        _stuck = 0f;
    }

    /// <summary>Sit for a while, the timer in seconds.</summary>
    private void SitDown()
    {
        State = CatState.Sitting;
        _timer = Between(MinSit, MaxSit);
        SitsMirrored = _random.Next(2) == 0;
    }

    /// <summary>
    /// Choose where to stroll: sometimes to the player's side when the player is near but not too near,
    /// otherwise a few random directions until one can be walked straight.
    /// </summary>
    private bool PickStroll(CollisionGrid grid, Aabb? player)
    {
        // Set before any target is chosen, so a stroll never keeps the trot speed.
        _speed = StrollSpeed;

        // Sometimes she goes to sit beside the player.
        if (player is { } playerBox && Vector2.Distance(playerBox.Center, Bounds.Center) is < VisitRange
            and > 36f && _random.NextDouble() < VisitChance)
        {
            // The distance is over 36 here, so this direction is never zero.
            var beside = Vector2.Normalize(Bounds.Center - playerBox.Center);
            // Adding Position minus Center turns the wanted center into a top-left corner, which
            // is what targets use.
            if (TrySetTarget(grid, playerBox.Center + beside * VisitReach - Bounds.Center + Bounds.Position))
                return true;
        }

        for (var attempt = 0; attempt < 6; attempt++)
        {
            var angle = (float)(_random.NextDouble() * MathF.PI * 2);
            // A full 80-pixel stroll straight down covers only 48 pixels.
            var direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle) * .6f); // flattened vertically
            if (TrySetTarget(grid, Bounds.Position + direction * Between(VisitReach, MaxStroll)))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Trot away from the player: straight away first, then turning ever wider; if no way is clear she stays as she was.
    /// </summary>
    private void TrotAwayFrom(Vector2 player, CollisionGrid grid)
    {
        var away = Bounds.Center - player;
        // Standing right on the player's center, she flees toward positive x.
        away = away == Vector2.Zero ? Vector2.UnitX : Vector2.Normalize(away);
        _speed = TrotSpeed;
        // Turns in radians: straight away, then about 34 and about 69 degrees to either side.
        foreach (var turn in new[] { 0f, .6f, -.6f, 1.2f, -1.2f })
        {
            var direction = Vector2.Transform(away, Matrix.CreateRotationZ(turn));
            if (TrySetTarget(grid, Bounds.Position + direction * TrotDistance))
            {
                State = CatState.Walking;
                return;
            }
        }

        // No clear way out: restoring the speed keeps a stroll under way from reading as a trot.
        _speed = StrollSpeed;
    }

    /// <summary>
    /// Take the target if she can walk her whole body there in a straight line, checked every quarter tile.
    /// A point she could only reach around is no target.
    /// </summary>
    private bool TrySetTarget(CollisionGrid grid, Vector2 target)
    {
        var start = Bounds.Position;
        // Samples every quarter tile, the last exactly at the target; a target where she already
        // stands gives zero samples and is taken.
        var steps = (int)MathF.Ceiling(Vector2.Distance(start, target) / (CollisionGrid.TileSize * .25f));
        for (var step = 1; step <= steps; step++)
        {
            var at = Vector2.Lerp(start, target, (float)step / steps);
            // Only the grid is checked here; obstacles and the player are met later, in Walk.
            if (grid.Overlaps(Bounds with { X = at.X, Y = at.Y }, MovementRules.Walker))
                return false;
        }

        _target = target;
        _stuck = 0f;
        return true;
    }

    private float Between(float min, float max) => min + (float)_random.NextDouble() * (max - min);
}
