using Microsoft.Xna.Framework;

namespace SixChambersDeep.Combat;

/// <summary>A kick landing on an enemy: the shove velocity and how long it stuns.</summary>
public readonly record struct KickImpact(Vector2 Velocity, float StunSeconds);
