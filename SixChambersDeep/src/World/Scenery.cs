using SixChambersDeep.Physics;

namespace SixChambersDeep.World;

/// <summary>A piece of a room's fixture art — a wall, a doorway's stone, a stand of pillars. Its <see cref="Bounds"/> are its own rectangle, exactly where the art draws it; whether that is a wall is <see cref="CollisionGrid"/>'s business.</summary>
public sealed record Scenery(string Sprite, Aabb Bounds);
