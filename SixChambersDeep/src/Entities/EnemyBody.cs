/*
 * Holds the physical state shared by enemies: a SlidingBody for knockback, plus health, armor
 * plates, stun, hit flash and falling into pits. Kicks and pulls set a velocity and a stun. Update
 * slides the body, drops the pull mode once it stops, and starts a fall when its centre lands on a
 * Pit tile. The fall turns into death after FallDuration. Walk is separate from sliding: the
 * owning enemy calls it to move under Walker rules with corner tolerance.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Items;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Entities;

public sealed class EnemyBody
{
    public const float KnockbackDeceleration = 500;
    public const float FallDuration = 0.5f;
    public const float HitFlashDuration = 0.1f;
    public const int CornerTolerance = 3;

    private readonly SlidingBody _body;
    /// <summary>
    /// While set, sliding uses Rope movement rules. It is cleared by a kick or as soon as the body
    /// stops moving.
    /// </summary>
    private bool _pulled;

    public EnemyBody(Vector2 position, int size, int health, int armorPlates = 0)
    {
        _body = new SlidingBody(position, new Vector2(size), KnockbackDeceleration);
        Health = health;
        ArmorPlates = armorPlates;
    }

    public bool IsArmored => ArmorPlates > 0;
    public int ArmorPlates { get; private set; }
    public void BreakArmor()
    {
        // Each call removes one plate and restarts the SinceArmorBroke timer. Calling it with no
        // plates left has no effect.
        if (!IsArmored)
            return;
        ArmorPlates--;
        SinceArmorBroke = 0;
    }
    public Aabb Bounds => _body.Bounds;
    public int Health { get; private set; }
    public float StunRemaining { get; private set; }
    public float HitFlashRemaining { get; private set; }
    public bool IsFalling { get; private set; }
    public float FallProgress { get; private set; }
    public bool IsDead { get; private set; }
    public int TimesHit { get; private set; }
    public float SinceArmorBroke { get; private set; } = float.PositiveInfinity;
    public float WalkDistance { get; private set; }

    public bool IsTargetable => !IsDead && !IsFalling;
    /// <summary>
    /// Counts as stunned while still sliding even after StunRemaining reaches zero, so a knocked
    /// enemy cannot act until it stops.
    /// </summary>
    public bool IsStunned => StunRemaining > 0 || _body.IsMoving;
    public bool CanAct => IsTargetable && !IsStunned;
    public bool IsBeingPulled => _pulled && _body.IsMoving;

    public void ApplyKick(KickImpact impact)
    {
        if (!IsTargetable)
            return;
        _body.Velocity = impact.Velocity;
        // Taking the maximum means a short kick never shortens a longer stun that is already
        // running.
        StunRemaining = MathF.Max(StunRemaining, impact.StunSeconds);
        _pulled = false;
    }

    public void ApplyPull(Vector2 velocity)
    {
        if (!IsTargetable)
            return;
        _body.Velocity = velocity;
        StunRemaining = MathF.Max(StunRemaining, Lasso.PullStun);
        _pulled = true;
    }

    public void ApplyDamage(int amount)
    {
        if (!IsTargetable || amount <= 0)
            return;
        TimesHit++;
        HitFlashRemaining = HitFlashDuration;
        // While armored, a hit counts and flashes but costs no health. Only BreakArmor removes
        // armor.
        if (IsArmored)
            return;
        Health -= amount;
        // For example, 2 health minus 3 damage gives -1, which marks the enemy dead.
        if (Health <= 0)
            IsDead = true;
    }

    public void Update(float dt, CollisionGrid grid, IReadOnlyList<Aabb> obstacles)
    {
        // The flash and armor timers keep running even while the enemy is dead or falling.
        HitFlashRemaining = MathF.Max(0, HitFlashRemaining - dt);
        SinceArmorBroke += dt;
        if (IsDead)
            return;
        if (IsFalling)
        {
            // With FallDuration 0.5, each 0.1-second frame adds 0.2 to the progress, so death
            // comes on the fifth such frame.
            FallProgress = MathF.Min(1, FallProgress + dt / FallDuration);
            if (FallProgress >= 1)
                IsDead = true;
            return;
        }

        StunRemaining = MathF.Max(0, StunRemaining - dt);
        _body.Update(dt, grid, _pulled ? MovementRules.Rope : MovementRules.SlidingBody, obstacles);
        if (!_body.IsMoving)
            _pulled = false;
        // The pit is checked after moving. Zeroing velocity stops the slide, and IsFalling makes
        // the enemy untargetable from then on.
        if (grid.TileAtPixel(Bounds.Center) == TileType.Pit)
        {
            IsFalling = true;
            _body.Velocity = Vector2.Zero;
        }
    }

    public MoveResult Walk(Vector2 delta, CollisionGrid grid, IReadOnlyList<Aabb> obstacles)
    {
        Vector2 before = _body.Position;
        // Walk does not check stun or targetability; callers decide when walking is allowed.
        MoveResult result = TileMover.Move(grid, Bounds, delta, MovementRules.Walker, CornerTolerance, obstacles);
        _body.Position = result.Position;
        WalkDistance += Vector2.Distance(before, _body.Position);
        return result;
    }
}
