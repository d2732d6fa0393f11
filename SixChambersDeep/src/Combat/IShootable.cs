using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Combat;

/// <summary>Something a shot can hit; it says whether it took the shot.</summary>
public interface IShootable
{
    Aabb Bounds { get; }

    /// <summary>
    /// False means the shot passes on rather than being taken.
    /// </summary>
    bool TryReceiveShot(ShotImpact impact);
}
