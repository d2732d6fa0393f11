using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Entities;

/// <summary>The melee state machine.</summary>
public enum GhoulState
{
    /// <summary>
    /// Idle is the default value.
    /// </summary>
    Idle, Chase, Windup, Strike, Recover
}
