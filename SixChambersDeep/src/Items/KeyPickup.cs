using SixChambersDeep.Physics;

namespace SixChambersDeep.Items;

/// <summary>A key or a dungeon's boss key, lying where the room put it.</summary>
public sealed class KeyPickup
{
    public const int Size = 12;

    public KeyPickup(string iid, Vector2 position, bool isBossKey)
    {
        Iid = iid;
        IsBossKey = isBossKey;
        // Unlike a heart, a key's position is the top-left corner of its box, not its center.
        Bounds = new Aabb(position.X, position.Y, Size, Size);
    }

    /// <summary>The key's identifier.</summary>
    public string Iid { get; }

    public bool IsBossKey { get; }

    public Aabb Bounds { get; }

    public bool IsCollected { get; private set; }

    public void Collect()
    {
        IsCollected = true;
    }
}
