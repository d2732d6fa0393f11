using Microsoft.Xna.Framework;
using SixChambersDeep.Input;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>Something the lantern's flame acts on.</summary>
public interface IFlammable
{
    Aabb Bounds { get; }

    /// <summary>
    /// Receives the flame's direction rather than a position.
    /// </summary>
    void ReceiveFlame(Vector2 direction);
}

/// <summary>Something the pick can strike.</summary>
public interface IPickTarget
{
    Aabb Bounds { get; }

    /// <summary>
    /// The facing is one of eight fixed directions, not a vector.
    /// </summary>
    void ReceivePick(Direction8 facing);
}
