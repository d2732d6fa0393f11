using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Combat;

/// <summary>A revolver chamber and how it loads.</summary>
public enum ChamberType
{
    /// <summary>
    /// Order is the enum's numeric value; code storing these by number depends on it.
    /// </summary>
    Standard, Brimstone, SilverInlaid, DeadMansRicochet
}

/// <summary>How the player is positioned when they fire.</summary>
public enum ShotStance
{
    /// <summary>
    /// Named in order of increasing stillness.
    /// </summary>
    Moving, Steady, Kneeling
}

/// <summary>Something a kick can land on.</summary>
public interface IKickable
{
    Aabb Bounds { get; }

    /// <summary>
    /// Called with the impact only; the bounds decide whether it's hit.
    /// </summary>
    void ReceiveKick(KickImpact impact);
}
