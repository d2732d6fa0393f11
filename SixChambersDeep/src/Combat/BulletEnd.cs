using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Combat;

/// <summary>Why a bullet came to rest.</summary>
public enum BulletEnd
{
    /// <summary>
    /// None reads as a bullet still in flight.
    /// </summary>
    None, Wall, Target, Expired
}

/// <summary>A dust puff or a spark.</summary>
public enum ImpactKind { Dust, Spark }

/// <summary>Whose bullet it is.</summary>
public enum BulletOwner { Player, Enemy }
