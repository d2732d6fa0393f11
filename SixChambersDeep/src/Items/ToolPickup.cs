using Microsoft.Xna.Framework;
using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>
/// A tool lying in the level, found by walking into it.
/// </summary>
public sealed class ToolPickup
{
    /// <summary>The pickup's square, in pixels.</summary>
    public const int Size = 12;

    public ToolPickup(ToolType tool, Vector2 position)
    {
        Tool = tool;
        Bounds = new Aabb(position.X, position.Y, Size, Size);
    }

    public ToolType Tool { get; }

    public Aabb Bounds { get; }

    /// <summary>Whether the player has taken it. Taken once, stays taken.</summary>
    public bool IsCollected { get; private set; }

    public void Collect() => IsCollected = true;
}
