/*
 * A short-lived marker at a position and height, aged by Update until 0.18 s passes; Progress runs
 * 0 to 1 for drawing.
 */
using Microsoft.Xna.Framework;

namespace SixChambersDeep.Combat;

public sealed class ImpactEffect
{
    public const float Duration = 0.18f;

    /// <summary>
    /// Without an elevation it sits at standing gun height.
    /// </summary>
    public ImpactEffect(Vector2 position, ImpactKind kind, float elevation = StanceRules.StandingGunHeight)
    {
        Position = position;
        Kind = kind;
        Elevation = elevation;
    }

    public Vector2 Position { get; }
    public float Elevation { get; }
    public ImpactKind Kind { get; }
    public float Elapsed { get; private set; }
    public bool IsFinished => Elapsed >= Duration;
    public float Progress => MathF.Min(1f, Elapsed / Duration);

    public void Update(float dt) => Elapsed += dt;
}
