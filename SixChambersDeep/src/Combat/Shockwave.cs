using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;
using SixChambersDeep.World;

namespace SixChambersDeep.Combat;

/// <summary>
/// A ground shockwave.
///
/// A thin ring that expands slowly enough to outrun. Distinct from an
/// <see cref="Explosion"/>: no knockback. Any shootable the front reaches
/// takes <see cref="Damage"/> once.
/// </summary>
public sealed class Shockwave
{
    // Slow enough to pace rather than to surprise.
    public const float Speed = 150f;
    public const float MaxRadius = 112f;
    public const int Damage = 1;

    // How thick the strike front is, in pixels.
    public const float FrontWidth = 8f;
    private const float SampleStep = 4f;

    public Shockwave(Vector2 center) => Center = center;

    public Vector2 Center { get; }

    public float Radius { get; private set; }
    public float Progress => Radius / MaxRadius;
    public bool IsFinished => Radius >= MaxRadius;
    public bool HasHit { get; private set; }

    public void Update(float dt) => Radius = MathF.Min(MaxRadius, Radius + Speed * dt);

    /// <summary>
    /// Does the expanding edge reach this target?
    ///
    /// The edge only counts where nothing solid stands between it and the target,
    /// so solid tiles give cover.
    /// </summary>
    public bool Catches(Aabb target, CollisionGrid grid)
    {
        // Damage lands once per shockwave: after MarkHit no other target is caught either.
        if (HasHit)
        {
            return false;
        }

        var distance = Vector2.Distance(Center, target.Center);
        var targetRadius = target.Width / 2f;

        // Off the ring by more than half its thickness plus half the target's
        // width, the front has not reached it.
        if (MathF.Abs(distance - Radius) > FrontWidth / 2f + targetRadius)
        {
            return false;
        }

        return IsGroundUnbroken(target.Center, grid);
    }

    public void MarkHit() => HasHit = true;

    private bool IsGroundUnbroken(Vector2 to, CollisionGrid grid)
    {
        var length = Vector2.Distance(Center, to);
        // Samples every 4 px from the centre toward the target; any solid, low-cover or cracked tile
        // in between blocks it. Zero length samples just the centre.
        for (var travelled = 0f; travelled <= length; travelled += SampleStep)
        {
            var point = Center + (to - Center) * (length > 0f ? travelled / length : 0f);
            var tile = grid.TileAtPixel(point);
            if (tile is TileType.Solid or TileType.LowCover or TileType.Cracked)
            {
                return false;
            }
        }

        return true;
    }
}
