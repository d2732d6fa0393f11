using Microsoft.Xna.Framework;

namespace SixChambersDeep.Combat;

/// <summary>A bullet landing on a target: its damage, travel direction and chamber.</summary>
public readonly record struct ShotImpact(int Damage, Vector2 Direction, ChamberType Chamber);
