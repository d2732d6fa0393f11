using Microsoft.Xna.Framework;
using SixChambersDeep.Entities;
using SixChambersDeep.Gym;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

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
