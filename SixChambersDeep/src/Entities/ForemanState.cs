/*
 * Ten boss states; charge, lunge and slam each get their own windup state.
 */
using Microsoft.Xna.Framework;
using SixChambersDeep.Combat;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Entities;

/// <summary>The boss's state machine.</summary>
public enum ForemanState
{
    Asleep, Stalk, ChargeWindup, Charge, Stunned, Recover, Roar,
    LungeWindup, Lunge, SlamWindup
}
