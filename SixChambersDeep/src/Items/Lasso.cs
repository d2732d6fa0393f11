using Microsoft.Xna.Framework;
using SixChambersDeep.Input;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Items;

/// <summary>
/// The lasso tool: throw it up to 80 pixels in a compass direction, hook a post to swing
/// from, or hook a barrel or a badman and reel them in. A blocked throw coils the rope back.
/// </summary>
public sealed class Lasso
{
    /// <summary>Maximum throw length, in pixels.</summary>
    public const float Range = 80f;

    /// <summary>Throw speed, in pixels per second.</summary>
    public const float ThrowSpeed = 320f;

    /// <summary>Return speed, 480px/s: a full 80px rope reels in under a fifth of a second.</summary>
    public const float ReturnSpeed = 480f;

    /// <summary>The tip's square, in pixels; what the rope catches a target with.</summary>
    public const float TipSize = 6f;

    /// <summary>Seconds a reeled target may lag before the rope lets go on its own.</summary>
    public const float MaxReelTime = 0.6f;

    /// <summary>Seconds a gang man spends stunned by the pull.</summary>
    public const float PullStun = 0.6f;

    /// <summary>Sub-step while extending, so the rope cannot tunnel a thin wall.</summary>
    private const float MaxStep = 2f;

    /// <summary>
    /// Seconds since the rope hooked; reset by Hook and read only while hooked, to give up on a
    /// reeled target that lags.
    /// </summary>
    private float _reelTime;

    public LassoPhase Phase { get; private set; }

    /// <summary>The direction the rope is thrown. Held while it is out; the player does not
    /// turn round mid-throw.</summary>
    public Direction8 Direction { get; private set; }

    /// <summary>How far the rope reaches from its origin, in pixels.</summary>
    public float Length { get; private set; }

    /// <summary>What the tip is hooked on; null unless the rope is hooked.</summary>
    public ILassoTarget? Hooked { get; private set; }

    /// <summary>Whether the tool is anywhere but coiled.</summary>
    public bool IsOut => Phase != LassoPhase.Coiled;

    /// <summary>Where the tip is for a player whose hand is at <paramref name="origin"/>.</summary>
    public Vector2 Tip(Vector2 origin) => Phase == LassoPhase.Hooked && Hooked is not null
        ? Hooked.Bounds.Center
        : origin + Direction.ToVector() * Length;

    /// <summary>The tip's square, for the level to catch the rope on.</summary>
    public Aabb TipBounds(Vector2 origin) => Aabb.FromCenter(Tip(origin), TipSize, TipSize);

    /// <summary>Fling the rope off in a direction.</summary>
    public void Throw(Direction8 direction)
    {
        // Direction is fixed here for the whole throw; Update and Tip read it until the rope
        // coils.
        Direction = direction;
        Length = 0f;
        Hooked = null;
        Phase = LassoPhase.Throwing;
    }

    /// <summary>Catch the rope on a target the level reported touching.</summary>
    public void Hook(ILassoTarget target)
    {
        // The reel timer restarts on every hook, so a second catch gets its full MaxReelTime.
        Hooked = target;
        _reelTime = 0f;
        Phase = LassoPhase.Hooked;
    }

    /// <summary>Drop what the tip is hooked on and reel the rope in.</summary>
    /// <param name="origin">Where the player's hand is.</param>
    public void Release(Vector2 origin)
    {
        if (Phase is LassoPhase.Coiled)
        {
            return;
        }
        // The length is taken from the tip as it stands, so a hooked target that has moved still
        // reels back from where it actually is.
        Length = Vector2.Distance(origin, Tip(origin));
        Hooked = null;
        Phase = LassoPhase.Returning;
    }

    /// <summary>Coil the rope at once, from wherever it is.</summary>
    public void Coil()
    {
        Length = 0f;
        Hooked = null;
        Phase = LassoPhase.Coiled;
    }

    /// <summary>Advance the rope one tick. Throwing advances the tip a sub-step at a time and
    /// retracts the moment one is blocked or the range is reached; hooked, the rope lets go
    /// when a reeled target stops coming; returning winds the length back in and coils when
    /// it reaches nothing.</summary>
    /// <param name="dt">Seconds in this tick.</param>
    /// <param name="grid">The level, for walls the throw meets.</param>
    /// <param name="origin">Where the player's hand is.</param>
    public void Update(float dt, CollisionGrid grid, Vector2 origin)
    {
        switch (Phase)
        {
            case LassoPhase.Coiled:
                return;
            case LassoPhase.Throwing:
                // At 320px/s and a 1/60s tick this is about 5.3px, walked as two 2px steps and one
                // of about 1.3px.
                float remaining = ThrowSpeed * dt;
                while (remaining > 0f)
                {
                    float step = MathF.Min(MaxStep, remaining);
                    remaining -= step;
                    // The wall test uses the next position before committing it, so Length never
                    // ends up inside a blocking tile.
                    Vector2 tip = origin + Direction.ToVector() * (Length + step);
                    if (MovementRules.Rope(grid.TileAtPixel(tip)))
                    {
                        Phase = LassoPhase.Returning;
                        return;
                    }
                    Length += step;
                    // Length only grows by MaxStep or less, so it can overshoot Range by under 2px
                    // before the rope turns back.
                    if (Length >= Range)
                    {
                        Phase = LassoPhase.Returning;
                        return;
                    }
                }
                return;
            case LassoPhase.Hooked:
                _reelTime += dt;
                // Only pullable targets are let go of; a post or any other non-pullable hook holds
                // until Release or Coil is called.
                if (Hooked is IPullable reeled && (!reeled.IsBeingPulled || _reelTime >= MaxReelTime))
                {
                    Release(origin);
                }
                return;
            case LassoPhase.Returning:
                // From the full 80px at 480px/s this takes about 0.17s, and the length is clamped
                // to zero rather than going negative.
                Length -= ReturnSpeed * dt;
                if (Length <= 0f)
                {
                    Length = 0f;
                    Phase = LassoPhase.Coiled;
                }
                return;
        }
    }

    /// <summary>The knockback velocity to give a target reeled in by a puller: straight in,
    /// just fast enough for the target's own deceleration to carry it up to the puller, with
    /// 2px added so it arrives with some speed left rather than exactly at rest.</summary>
    public static Vector2 PullVelocity(Aabb puller, IPullable target)
    {
        Vector2 toward = puller.Center - target.Bounds.Center;
        float distance = toward.Length();
        // When both centers coincide there is no direction to pull in, so this returns no velocity
        // instead of dividing by zero.
        if (distance <= 0f)
        {
            return Vector2.Zero;
        }
        Vector2 direction = toward / distance;
        // The target stops where the two boxes meet along the pull, which lies further out
        // on a diagonal than on an axis.
        float alongEachAxis = MathF.Max(MathF.Abs(direction.X), MathF.Abs(direction.Y));
        // For example two 10px boxes on a diagonal have an axis part of about 0.707, so the gap is
        // 10 / 0.707, about 14.1px instead of 10.
        float contactGap = (puller.Width + target.Bounds.Width) / 2f / alongEachAxis;
        float covered = MathF.Max(0f, distance - contactGap) + 2f;
        // From v² = 2ad, a target slowing at a over the covered distance d comes to rest just at
        // the puller.
        return direction * MathF.Sqrt(2f * target.PullDeceleration * covered);
    }
}

/// <summary>Where the lasso is in its throw.</summary>
public enum LassoPhase { Coiled, Throwing, Hooked, Returning }

/// <summary>Something the lasso can catch.</summary>
public interface ILassoTarget
{
    Aabb Bounds { get; }
}

/// <summary>Something the lasso can drag towards the player.</summary>
public interface IPullable : ILassoTarget
{
    /// <summary>
    /// Kept apart from IsBeingPulled: one says a pull may start, the other that one is on.
    /// </summary>
    bool CanBePulled { get; }

    bool IsBeingPulled { get; }

    float PullDeceleration { get; }

    void ReceivePull(Vector2 velocity);
}
